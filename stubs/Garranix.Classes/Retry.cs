// Stand-in for the maker's Garranix.Classes (which we don't have): retry on exceptions.
using System;
using System.Threading;

namespace Garranix.Classes
{
    public static class Retry
    {
        public static void OnEx(int retries, int delaySeconds, Action action)
        {
            OnEx(retries, delaySeconds, () => { action(); return 0; });
        }

        /// <summary>
        /// Runs func; after an exception it waits delaySeconds and tries again, at most retries
        /// times, then lets the last exception through.
        /// </summary>
        public static T OnEx<T>(int retries, int delaySeconds, Func<T> func)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return func();
                }
                catch (Exception ex) when (attempt < retries)
                {
                    TheLog.WriteLine(LogType.Warning, "Attempt {0} failed, retrying: {1}", attempt + 1, ex.Message);
                    Thread.Sleep(delaySeconds * 1000);
                }
            }
        }
    }
}
