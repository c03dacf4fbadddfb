/*
 * Stand-in for the maker's outside library, which can't be had: the logger that the library's
 * classes write their status and response lines to.
 */
namespace Gets.CrosscuttingConcerns
{
    public interface ILogger
    {
        void Error(string message);
    }
}
