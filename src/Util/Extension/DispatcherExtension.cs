/*
 * Extension methods that run an action on a given Dispatcher's thread, either after a delay
 * through a one-shot DispatcherTimer or queued at once through BeginInvoke.
 */
using System;
using System.Windows.Threading;

namespace RenvaRen.Util.Extension
{
    /// <summary>
    /// Dispatcher拡張メソッドクラス
    /// </summary>
    internal static class DispatcherExtension
    {
        /// <summary>
        /// 指定タイマー在りで指定メソッドを実行します
        /// </summary>
        /// <param name="dispatcher">dispatcher</param>
        /// <param name="millis">delayミリ秒</param>
        /// <param name="method">実行メソッド</param>
        public static void DelayInvokeMillis(this Dispatcher dispatcher, int millis, Action method)
        {
            // Converts the milliseconds to a TimeSpan (500 becomes half a second) and leaves the
            // timing to DelayInvoke.
            DelayInvoke(dispatcher, TimeSpan.FromMilliseconds(millis), method);
        }

        /// <summary>
        /// 指定Timeスパン在りで指定メソッドを実行します
        /// </summary>
        /// <param name="dispatcher">dispatcher</param>
        /// <param name="delay">delay秒</param>
        /// <param name="method">実行メソッド</param>
        public static void DelayInvoke(this Dispatcher dispatcher, TimeSpan delay, Action method)
        {
            // The timer is bound to the passed dispatcher, so the action runs on that dispatcher's
            // thread at Normal priority.
            var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            timer.Interval = delay;
            timer.Tick += (s, e) =>
            {
                if (method != null)
                    method();
                // Stopping inside the first tick makes the timer one-shot, so the action runs
                // once; a null action only stops the timer.
                timer.Stop();
            };
            timer.Start();
        }

        /// <summary>
        /// 指定操作をDispatcher バインド内で実行します。
        /// </summary>
        /// <param name="dispatcher"></param>
        /// <param name="method"></param>
        public static void BeginInvoke(this Dispatcher dispatcher, Action method)
        {
            // Dispatcher has its own BeginInvoke that takes a Delegate, and instance methods win
            // over extension methods, so this line queues the action asynchronously instead of
            // calling itself.
            dispatcher.BeginInvoke(method);
        }
    }
}
