// Stand-in for the Skyline utilities library (not available here).
using System;
using System.Threading;

namespace NationalInstruments.Skyline.SkylineUtilities.Utility
{
    public static class Retry
    {
        /// <summary>Runs the call up to the number of attempts while it throws InvalidOperationException.</summary>
        public static T Run<T>(int attempts, TimeSpan delay, Func<T> call, Action<Exception> onRetry)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return call();
                }
                catch (InvalidOperationException ex) when (attempt < attempts)
                {
                    onRetry(ex);
                    Thread.Sleep(delay);
                }
            }
        }
    }
}
