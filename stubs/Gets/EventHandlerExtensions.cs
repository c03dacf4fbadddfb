/*
 * Stand-in for the maker's outside library, which can't be had: raises an event with no data
 * when it has listeners.
 */
using System;

namespace Gets.CrosscuttingConcerns
{
    public static class EventHandlerExtensions
    {
        public static void OnEvent(this EventHandler handler, object sender)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }
}
