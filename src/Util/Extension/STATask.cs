/*
 * Runs a delegate on a new thread set to single-threaded apartment mode and reports its completion
 * or exception through a Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenvaRen.Util.Extension
{
    /// <summary>
    /// STAスレッドで処理を実行するタスク
    /// </summary>
    internal class STATask
    {
        public static Task Run<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    // The result or the thrown exception goes to the TaskCompletionSource, so the
                    // caller sees failures when it awaits the task.
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            // The apartment state must be set before Start; it cannot be changed once the thread
            // is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        public static Task Run(Action act)
        {
            return Run(() =>
            {
                act();
                return true;
            });
        }
    }
}
