/*
 * Stand-in for the maker's outside library, which can't be had: a logger that drops every line it
 * is given, for the parts whose diagnostics nobody reads.
 */
namespace Gets.CrosscuttingConcerns
{
    public class LoggerMock : ILogger
    {
        public void Error(string message)
        {
        }
    }
}
