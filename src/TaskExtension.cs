/*
 * Runs a task's delegate repeatedly on a background task, pausing between runs, until the token
 * source is cancelled or the run limit is reached.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// Task extension
    /// </summary>
    public static class TaskExtension
    {
        /// <summary>
        /// Repeats the specified task to repeat.
        /// </summary>
        /// <param name="taskToRepeat">The task to repeat.</param>
        /// <param name="cancellationTokenSource">The cancellation token source.</param>
        /// <param name="intervalTimeSpan">The interval time span.</param>
        /// <param name="maxRepeatCounter">The maximum repeat counter.</param>
        public static void Repeat(this Task taskToRepeat, CancellationTokenSource cancellationTokenSource, TimeSpan intervalTimeSpan, int maxRepeatCounter = -1)
        {
            // The delegate is read from the task's non-public m_action field, and the task itself
            // is not started here.
            var action = taskToRepeat.GetType().GetField("m_action", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(taskToRepeat) as Action;
            Task.Factory.StartNew(
                () =>
                {
                    // Any exception from a run ends the loop silently through the empty catch.
                    try
                    {
                        while (true)
                        {
                            // With maxRepeatCounter 3 the counter goes 2, 1, 0, and at 0 the
                            // source is cancelled before the third run. The action therefore runs
                            // three times, and the wait after it returns at once.
                            if (maxRepeatCounter > -1)
                            {
                                maxRepeatCounter--;
                                if (maxRepeatCounter == 0)
                                {
                                    cancellationTokenSource.Cancel();
                                }
                            }

                            action();
                            // WaitOne returns true on cancellation, which ends the loop; otherwise
                            // it times out after the interval.
                            if (cancellationTokenSource.Token.WaitHandle.WaitOne(intervalTimeSpan))
                                break;
                        }
                    }
                    catch
                    {
                    }
                }, cancellationTokenSource.Token);
        }
    }
}
