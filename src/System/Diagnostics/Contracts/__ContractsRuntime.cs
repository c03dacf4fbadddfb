/*
 * Performs contract checks at run time. Requires turns a failed precondition into an exception of
 * the requested type. Ensures sends a failed postcondition through ReportFailure. ReportFailure
 * raises the ContractHelper failure event and throws ContractException only when that event
 * returns a message.
 */
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;

namespace System.Diagnostics.Contracts
{
  internal static class __ContractsRuntime
  {
    /// <summary>
    /// ThreadStatic gives each thread its own copy of this counter.
    /// </summary>
    [ThreadStatic]
    internal static int insideContractEvaluation;

    [DebuggerNonUserCode]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
    internal static void Requires<TException>(bool condition, String msg, String conditionTxt)
      where TException : Exception
    {
      if (!condition) {
        String displayMessage = ContractHelper.RaiseContractFailedEvent(ContractFailureKind.Precondition, msg, conditionTxt, null);
        Exception ex = null;
        Type exType = typeof(TException);
        // Prefers a constructor taking two strings. If its first parameter is named paramName, as
        // in ArgumentNullException, msg goes first. Otherwise the message-first order is used.
        ConstructorInfo ci = exType.GetConstructor(new Type [] {typeof(String), typeof(String)});
        if (ci != null) {
          if (ci.GetParameters()[0].Name == "paramName")
            ex = ci.Invoke(new object[] {msg, displayMessage}) as Exception;
          else
            ex = ci.Invoke(new object[] {displayMessage, msg}) as Exception;  // for ArgumentException(message, paramName)
        } else {
          // Falls back to a constructor taking only the message.
          ci = exType.GetConstructor(new Type[] { typeof(String) });
          if (ci != null)
            ex = ci.Invoke(new object[] { displayMessage }) as Exception;
        }

        // If no usable constructor was found, or the created object was not an Exception, an
        // ArgumentException is thrown instead.
        if (ex != null)
          throw ex;
        else
          throw new ArgumentException(displayMessage, msg);
      }
    }

    internal static void ReportFailure(ContractFailureKind kind, String msg, String conditionTxt, Exception inner)
    {
      String displayMessage = ContractHelper.RaiseContractFailedEvent(kind, msg, conditionTxt, inner);
      // RaiseContractFailedEvent returns null when a handler marked the failure handled. In that
      // case execution simply continues.
      if (displayMessage != null)
        TriggerFailure(kind, displayMessage, msg, conditionTxt, inner);
    }

    internal static void TriggerFailure(ContractFailureKind kind, String msg, String userMessage, String conditionTxt, Exception inner)
    {
      ContractException ex = new ContractException(kind, msg, userMessage, conditionTxt, inner);
      throw ex;
    }

    [DebuggerNonUserCode]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
    internal static void Ensures(bool condition, String msg, String conditionTxt)
    {
      if (!condition)
        ReportFailure(ContractFailureKind.Postcondition, msg, conditionTxt, null);
    }

    [Serializable]
    sealed class ContractException : Exception
    {
      /// <summary>
      /// m_data is left out of normal field serialization. It travels through the
      /// safe-serialization state added below.
      /// </summary>
      [NonSerialized]
      ContractExceptionData m_data;

      public ContractFailureKind Kind => m_data._Kind;

      public String Failure => this.Message;

      public String UserMessage => m_data._UserMessage;

      public String Condition => m_data._Condition;

      public ContractException(ContractFailureKind kind, String failure, String userMessage, String condition, Exception innerException)
        : base(failure, innerException)
      {
        m_data._Kind = kind;
        m_data._UserMessage = userMessage;
        m_data._Condition = condition;

        // On serialization the struct is stored as extra state. CompleteDeserialization then
        // copies it back onto the rebuilt exception, so Kind, UserMessage and Condition survive a
        // round trip.
        SerializeObjectState += (exception, eventArgs) =>
        {
          eventArgs.AddSerializedState(m_data);
        };
      }

      [Serializable]
      struct ContractExceptionData : ISafeSerializationData
      {
        public ContractFailureKind _Kind;
        public String _UserMessage;
        public String _Condition;
        void ISafeSerializationData.CompleteDeserialization(Object obj)
        {
          var ex = obj as ContractException;
          ex.m_data = this;
        }
      }
    }
  }
}
