/*
 * Creates TaskCompletionSource objects that fault with TimeoutException unless completed in time,
 * defaulting to 15 seconds, with -1 meaning no timeout. The shorter overloads all pass through to
 * the last one, which arms a cancellation timer and, once the task finishes for any reason,
 * releases the timer and logs the time used and left with the caller's tag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using dorviVo.Base;
using GalaSoft.MvvmLight.Ioc;

namespace dorviVo.SoleConnector.Utils
{
    internal static class TimeoutHelper
    {
        private static readonly ILogger Logger = SimpleIoc.Default.GetInstance<ILogger>();

        public const int DEFAULT_TIMEOUT_MS = 15000;
        public const int TIMEOUT_INFINITE = -1;

        public static TaskCompletionSource<T> CreateCompletionSourceWithTimeout<T>(string tag)
        {
            return CreateCompletionSourceWithTimeout<T>(DEFAULT_TIMEOUT_MS, tag);
        }

        public static TaskCompletionSource<object> CreateCompletionSourceWithTimeout(string tag)
        {
            return CreateCompletionSourceWithTimeout<object>(DEFAULT_TIMEOUT_MS, tag);
        }

        public static TaskCompletionSource<object> CreateCompletionSourceWithTimeout(int timeoutMs, string tag)
        {
            return CreateCompletionSourceWithTimeout<object>(timeoutMs, tag);
        }

        public static TaskCompletionSource<T> CreateCompletionSourceWithTimeout<T>(int timeoutMs, string tag)
        {
            // RunContinuationsAsynchronously keeps code awaiting the task from running inline on
            // the thread that completes it, including the timer callback thread.
            TaskCompletionSource<T> taskCompletionSource = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            if (timeoutMs != TIMEOUT_INFINITE)
            {
                CancellationTokenSource cts = new CancellationTokenSource(timeoutMs);
                CancellationTokenRegistration registration = cts.Token.Register(() =>
                {
                    // If a result or exception was set first, the timer does nothing, and
                    // TrySetException also loses any race without throwing.
                    if (!taskCompletionSource.Task.IsCompleted)
                    {
                        taskCompletionSource.TrySetException(new TimeoutException());
                    }
                });
                DateTime startTime = DateTime.Now;
                DateTime deadLine = DateTime.Now.AddMilliseconds(timeoutMs);
                taskCompletionSource.Task.ContinueWith(t =>
                {
                    registration.Dispose();
                    cts.Dispose();
                    DateTime consumeTime = DateTime.Now;
                    TimeSpan consumed = consumeTime - startTime;
                    // For example, completing 4000 ms into a 15000 ms timeout logs 4000ms consumed
                    // and 11000ms left, while a timeout logs about 0 left.
                    TimeSpan left = deadLine - consumeTime;
                    Logger.Log($"{consumed.TotalMilliseconds:F0}ms consumed; {left.TotalMilliseconds:F0}ms left; {tag} {t.Status}", LogTag.SOLEHelper);
                });
            }

            return taskCompletionSource;
        }
    }
}
