/*
 * Window front end that stands in for the console. The constructor only builds the controls and
 * wires their events. OnShown runs once the window handle exists: it redirects Console output into
 * the log box, subscribes to the clear and cat-line events, and starts the game loop on a
 * background thread. From then on the game thread writes through LogWriter, which posts every
 * piece of text to the UI thread with BeginInvoke. Typed lines travel the other way through
 * Ui.SubmitInput.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace 猫娘
{
    /// <summary>
    /// 桌宠窗口（GUI 模式的默认启动）。
    /// 游戏主循环 Program.CoreMain 跑在后台线程；Console 输出写进只读日志框，
    /// 输入框回车把一行交给 Ui.SubmitInput，关窗口走 Program.SafeShutdown 保存退出。
    /// </summary>
    public class PetWindow : Form
    {
        private readonly TextBox _log;
        private readonly TextBox _input;
        private readonly Label _catLine;
        private readonly Button _consoleButton;

        public PetWindow()
        {
            Text = "猫娘 " + Program.VersionText;
            ClientSize = new Size(640, 480);
            StartPosition = FormStartPosition.CenterScreen;

            _log = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                WordWrap = true,
                Dock = DockStyle.Fill,
                BackColor = SystemColors.Window
            };
            // Shows the most recent line the cat said, as reported by OnCatSaid.
            _catLine = new Label { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleLeft };
            _input = new TextBox { Dock = DockStyle.Fill };
            _consoleButton = new Button { Dock = DockStyle.Right, Width = 110 };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            bottom.Controls.Add(_input);
            bottom.Controls.Add(_consoleButton);

            // Controls added later dock first, so bottom and _catLine claim their edges and _log
            // fills whatever space remains.
            Controls.Add(_log);
            Controls.Add(_catLine);
            Controls.Add(bottom);

            _input.KeyDown += OnInputKeyDown;
            _consoleButton.Click += (s, e) => Program.SwitchToConsole();
            // Every way of closing the window ends in SafeShutdown with 0.
            FormClosing += (s, e) => Program.SafeShutdown(0);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // 窗口句柄已建好，此后 BeginInvoke 可用
            Console.SetOut(new LogWriter(this));
            // These events are raised on the game thread, so each handler posts its work to the UI
            // thread instead of touching controls directly.
            Ui.OnClearRequested += () => BeginInvoke((Action)(() => _log.Clear()));
            ConsoleHelper.OnCatSaid += (msg, color) => BeginInvoke((Action)(() => _catLine.Text = msg));
            // IsBackground lets the process end when the window closes, even while CoreMain is
            // blocked waiting for input.
            var game = new Thread(() => Program.CoreMain()) { IsBackground = true };
            game.Start();
            _input.Focus();
        }

        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            // Keeps the Enter key from being handled as a normal keypress by the text box.
            e.SuppressKeyPress = true;
            string line = _input.Text;
            _input.Clear();
            // Empty lines are neither echoed nor submitted.
            if (string.IsNullOrEmpty(line)) return;
            Append(line + "\n"); // 像控制台一样回显输入
            Ui.SubmitInput(line);
        }

        /// <summary>在 UI 线程上追加文本；换行统一成 \r\n。</summary>
        private void Append(string text)
        {
            // Strips \r first so that existing \r\n pairs do not become \r\r\n. For example,
            // "a\r\nb" becomes "a\nb" and then "a\r\nb".
            text = text.Replace("\r", "").Replace("\n", "\r\n");
            BeginInvoke((Action)(() =>
            {
                // 按钮文字要等游戏线程里 LocManager.Init 之后才取得到
                if (_consoleButton.Text.Length == 0 && LocManager.IsReady)
                    _consoleButton.Text = LocManager.Get("gui_to_console");
                _log.AppendText(text);
            }));
        }

        /// <summary>把 Console 的输出转到窗口日志框。</summary>
        private class LogWriter : TextWriter
        {
            private readonly PetWindow _window;
            public LogWriter(PetWindow window) { _window = window; }
            public override Encoding Encoding => Encoding.UTF8;
            /// <summary>
            /// Each single character costs one BeginInvoke; the string overloads send a whole piece
            /// at once.
            /// </summary>
            public override void Write(char value) { _window.Append(value.ToString()); }
            public override void Write(string value) { if (!string.IsNullOrEmpty(value)) _window.Append(value); }
            /// <summary>
            /// A buffered write becomes one Append call.
            /// </summary>
            public override void Write(char[] buffer, int index, int count) { Write(new string(buffer, index, count)); }
        }
    }
}
