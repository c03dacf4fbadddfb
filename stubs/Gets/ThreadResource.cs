/*
 * Stand-in for the maker's outside library, which can't be had: the resource lock given to the
 * search's command sender.
 */
using Gets.CrosscuttingConcerns;

namespace Gets.Hardware.Ports.Serial
{
    public class ThreadResource : Resource
    {
        public ThreadResource()
            : base(new LoggerMock())
        {
        }
    }
}
