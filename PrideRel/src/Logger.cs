/*
 * Shows timestamped, color-coded log lines in a top-most, resizable tool window that holds a
 * read-only rich text box. Create builds the window once and must run before Show, AddText or
 * Close, because those use the form and box without null checks. AddText can be called from any
 * thread, since it re-runs itself on the UI thread through Invoke. Closing the window only hides
 * it, so the same instance can be shown again until Dispose releases both controls.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PrideRel
{
    public class log : IDisposable
    {
        /// <summary>
        /// Set on the first Dispose so later calls do nothing.
        /// </summary>
        private bool disposed = false;

        private Form LogWindow = null;
        private RichTextBox LogText = null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Controls are released only when disposing is true, the text box before its parent form;
        /// the flag is set either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (LogText != null && !LogText.IsDisposed)
                        LogText.Dispose();
                    if (LogWindow != null && !LogWindow.IsDisposed)
                        LogWindow.Dispose();
                }
                disposed = true;
            }
        }

        public bool Create()
        {
            // Makes Create idempotent: later calls skip building and still return true.
            if (LogWindow == null)
            {
                LogWindow = new Form();
                LogWindow.TopMost = true;
                LogWindow.FormClosing += new FormClosingEventHandler(LogWindow_FormClosing);
                LogWindow.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                LogWindow.StartPosition = FormStartPosition.CenterParent;
                SetDoubleBuffered(LogWindow);

                LogText = new RichTextBox();
                LogText.ReadOnly = true;
                LogText.Parent = LogWindow;
                LogText.Dock = DockStyle.Fill;
                LogText.Text = "";
                // Reading Handle forces the native window to exist so HideCaret has a handle to
                // act on.
                SafeNativeMethods.HideCaret(LogText.Handle);
                LogText.Show();

                AddText("Log started ...", logType.SUCCESS);
            }

            return true;
        }

        public static void SetDoubleBuffered(Control control)
        {
            // DoubleBuffered is protected on Control, so it is set by reflection with the
            // NonPublic and Instance flags.
            typeof(Control).InvokeMember("DoubleBuffered", System.Reflection.BindingFlags.SetProperty
                | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, control, new object[] { true });
        }

        private void LogWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close keeps the form and text box alive, so later Show and AddText
            // calls still work.
            e.Cancel = true;
            LogWindow.Hide();
        }

        public void Close()
        {
            // The FormClosing handler cancels this, so the window is hidden, not destroyed.
            LogWindow.Close();
        }

        public void Show(int width, int height)
        {
            LogWindow.Width = width;
            LogWindow.Height = height;
            LogWindow.StartPosition = FormStartPosition.CenterParent;
            LogWindow.Show();
        }

        public void AddText(string text, logType ltype)
        {
            AddText(text, (int) ltype);
        }

        public void AddText(string text, int type)
        {
            // After Dispose, messages are dropped.
            if (LogText.IsDisposed)
                return;

            // Any int outside the three logType values keeps black.
            Color tcolor = Color.Black;
            if (type == (int) logType.ERROR)
                tcolor = Color.Red;
            if (type == (int)logType.SUCCESS)
                tcolor = Color.Green;
            if (type == (int)logType.INFO)
                tcolor = Color.Black;

            // Off the UI thread, this overload re-enters itself through Invoke, which waits until
            // the UI thread has appended the line.
            if (LogText.InvokeRequired)
            {
                var c = new AddTextCallback(AddText);
                LogText.Invoke(c, new object[] { text, type });
                return;
            }

            // Past 30000 characters the whole log is cleared, not trimmed.
            if (LogText.Text.Length > 30000)
                LogText.Text = "";

            var currentTime = System.DateTime.Now;

            LogText.SelectionBackColor = Color.White;
            LogText.AppendText(currentTime.ToString("dd-MM-yy HH:mm:ss") + "\t\t" + text + "\n");
            // Selects only the message, which ends just before the newline: for "ok" and a total
            // length of 25, the start is 25 - 2 - 1 = 22 and the length is 2, so the timestamp
            // keeps its color.
            LogText.Select(LogText.Text.Length - (text.Length) - 1, text.Length);
            LogText.SelectionColor = tcolor;
            LogText.DeselectAll();

            LogText.SelectionBackColor = System.Drawing.Color.Blue;
            LogText.ScrollToCaret();
        }

        public class LogEventArgs : System.EventArgs
        {
            public string text;
            public int type;

            public LogEventArgs(string text, int type)
            {
                this.text = text;
                this.type = type;
            }

            /// <summary>
            /// Stores the enum's integer value so both constructors fill the same int field.
            /// </summary>
            public LogEventArgs(string text, logType type)
            {
                this.text = text;
                this.type = (int) type;
            }
        }

        public class StatusEventArgs : System.EventArgs
        {
            public string text;
            public int type;
            public int min;
            public int max;
            public int value;

            public StatusEventArgs(string text, int type, int min, int max, int value)
            {
                this.text = text;
                this.type = type;
                this.min = min;
                this.max = max;
                this.value = value;
            }
        }

        /// <summary>
        /// ERROR is 0, SUCCESS is 1 and INFO is 2, the values that the int overload of AddText
        /// compares against.
        /// </summary>
        public enum logType
        {
            ERROR,
            SUCCESS,
            INFO
        }

        /// <summary>
        /// Matches the int overload so Invoke can call AddText back on the UI thread.
        /// </summary>
        private delegate void AddTextCallback(string text, int type);

        private class SafeNativeMethods
        {
            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern bool HideCaret(IntPtr hWnd);
        }
    }
}
