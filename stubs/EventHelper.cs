// Stand-in for the host platform's event helper: only the member AscentBaseSimulator calls.
using System;

namespace Brimerel.MIP.Platform.Common
{
    public static class EventHelper
    {
        /// <summary>
        /// Raises the event when it has subscribers.
        /// </summary>
        public static void RaiseEvent<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
