/*
 * Routes line input and screen clearing to either the console or a GUI window, depending on the
 * Mode field. In GUI mode a window thread pushes lines into a blocking queue, and ReadLine waits
 * on that queue. Clear raises an event for the window to handle, and the title is only set on the
 * console.
 */
using System;
using System.Collections.Concurrent;

namespace 猫娘
{
    /// <summary>
    /// 输出后端抽象。
    ///
    /// 控制台模式：直接写 Console。
    /// GUI 模式：输入由 SubmitInput 喂入队列，清屏通过 OnClearRequested 事件通知窗口。
    /// </summary>
    public static class Ui
    {
        public enum UiMode { Console, Gui }
        public static UiMode Mode = UiMode.Console;

        private static readonly BlockingCollection<string> _inputQueue =
            new BlockingCollection<string>();

        /// <summary>由 GUI 线程调用，喂一行输入。</summary>
        public static void SubmitInput(string line)
        {
            // Empty and null lines are dropped, so in GUI mode ReadLine never returns an empty
            // string.
            if (string.IsNullOrEmpty(line)) return;
            _inputQueue.Add(line);
        }

        /// <summary>
        /// 阻塞读取一行。
        /// 控制台模式：Console.ReadLine。
        /// GUI 模式：从队列 Take。
        /// </summary>
        public static string ReadLine()
        {
            if (Mode == UiMode.Console)
                return Console.ReadLine();
            return _inputQueue.Take();
        }

        /// <summary>清屏请求事件。GUI 模式由窗口订阅。</summary>
        public static event Action OnClearRequested;
        public static void Clear()
        {
            if (Mode == UiMode.Console)
            {
                try { Console.Clear(); } catch { }
            }
            else
            {
                OnClearRequested?.Invoke();
            }
        }

        public static void SetTitle(string title)
        {
            try { if (Mode == UiMode.Console) Console.Title = title; } catch { }
        }
    }
}
