/*
 * Stand-in for the maker's outside library, which can't be had: a lock on a shared resource, held
 * by CommandSenderModbus around one request and its reply.
 */
using System.Threading;

namespace Gets.CrosscuttingConcerns
{
    public class Resource
    {
        private readonly object sync = new object();

        /// <summary>
        /// The maker's lock reports to this logger; the stand-in has nothing to report.
        /// </summary>
        public Resource(ILogger logger)
        {
        }

        public void Enter()
        {
            Monitor.Enter(this.sync);
        }

        public void Exit()
        {
            Monitor.Exit(this.sync);
        }
    }
}
