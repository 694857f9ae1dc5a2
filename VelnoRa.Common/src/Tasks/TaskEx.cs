/*
 * Task helpers: a shared, already completed task, and retry loops that rerun an async operation
 * when it throws TimeoutException.
 */
using System;
using System.Threading.Tasks;
using NLog;
using ILogger = NLog.ILogger;

namespace VelnoRa.Common.Tasks
{
    public static class TaskEx
    {
        public static readonly Task Completed = Task.FromResult(true);

        /// <summary>
        /// Only TimeoutException is retried, with no delay between attempts, and any other
        /// exception propagates at once. Example: maxRetryAttempts 2 allows three calls and
        /// rethrows a third timeout, while 0 allows one call.
        /// </summary>
        public static async Task RunWithRetry(Func<Task> func, int maxRetryAttempts, ILogger log)
        {
            var counter = 0;
            while (true)
            {
                try
                {
                    await func().ConfigureAwait(false);
                }
                catch (TimeoutException ex)
                {
                    if (++counter > maxRetryAttempts)
                        throw;
                    log.Warn(ex.Message + " Retrying...");
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Runs the same loop as the non-generic overload and returns the value of the first call
        /// that completes without a timeout.
        /// </summary>
        public static async Task<T> RunWithRetry<T>(Func<Task<T>> func, int maxRetryAttempts, ILogger log)
        {
            var counter = 0;
            T result;
            while (true)
            {
                try
                {
                    result = await func().ConfigureAwait(false);
                }
                catch (TimeoutException ex)
                {
                    if (++counter > maxRetryAttempts)
                        throw;
                    log.Warn(ex.Message + " Retrying...");
                    continue;
                }
                break;
            }
            return result;
        }
    }
}
