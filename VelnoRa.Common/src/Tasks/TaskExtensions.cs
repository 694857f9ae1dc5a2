/*
 * Extensions that let an awaiter stop waiting on a task when a cancellation token fires, without
 * stopping the task itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoRa.Common.Tasks
{
    public static class TaskExtensions
    {
        public static void FireAndForget(this Task task)
        { }

        public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            // A task that has already completed, or a token that can never be cancelled, needs no
            // wrapping.
            if (task.IsCompleted || !cancellationToken.CanBeCanceled)
                return task;
            if (cancellationToken.IsCancellationRequested)
                return new Task<T>(() => default(T), cancellationToken);
            return WithCancellationInternal(task, cancellationToken);
        }

        /// <summary>
        /// Takes the completion source as the state argument, so one cached delegate serves every
        /// registration.
        /// </summary>
        private static readonly Action<object> CancellationRegistration = tcs => ((TaskCompletionSource<bool>)tcs).TrySetResult(true);

        /// <summary>
        /// Waits for whichever finishes first. If cancellation wins, it throws
        /// TaskCanceledException while the original task keeps running unobserved. Disposing the
        /// registration detaches the callback once the wait is over.
        /// </summary>
        private static async Task<T> WithCancellationInternal<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(CancellationRegistration, tcs))
                if (task != await Task.WhenAny(task, tcs.Task).ConfigureAwait(false))
                    throw new TaskCanceledException();
            return await task.ConfigureAwait(false);
        }
    }
}
