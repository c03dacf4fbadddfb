/*
 * Stands in the library for the framework's Contract class, whose Requires<TException> ends the
 * process unless a binary rewriter ran. Requires hands a precondition on to __ContractsRuntime,
 * which throws the exception type it names; Ensures stays conditional on CONTRACTS_FULL as in the
 * framework, so its calls are not compiled.
 */
namespace System.Diagnostics.Contracts
{
  internal static class Contract
  {
    [DebuggerNonUserCode]
    internal static void Requires<TException>(bool condition, String userMessage)
      where TException : Exception
    {
      __ContractsRuntime.Requires<TException>(condition, userMessage, null);
    }

    [Conditional("CONTRACTS_FULL")]
    internal static void Ensures(bool condition)
    {
    }

    /// <summary>
    /// Names the return value inside an Ensures condition; it is never evaluated at run time.
    /// </summary>
    internal static T Result<T>()
    {
      return default(T);
    }
  }
}
