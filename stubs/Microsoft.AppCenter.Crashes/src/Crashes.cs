// Stand-in for the App Center crash reporter (Microsoft.AppCenter.Crashes). It sends nothing anywhere.
using System;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>Accepts the exception and reports it nowhere (the program logs it itself beforehand).</summary>
        public static void TrackError(Exception exception)
        {
        }
    }
}
