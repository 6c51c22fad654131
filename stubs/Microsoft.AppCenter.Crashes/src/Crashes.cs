// Stand-in for the App Center crash reporter (Microsoft.AppCenter.Crashes). It sends nothing anywhere:
// a tracked error is only kept in memory for the running process.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        private static readonly List<Exception> Tracked = new List<Exception>();

        /// <summary>Records the exception locally; no report leaves the machine.</summary>
        public static void TrackError(Exception exception)
        {
            lock (Tracked)
            {
                Tracked.Add(exception);
            }
        }
    }
}
