using System;
using System.Drawing;
using System.Windows.Forms;

namespace ArenaCommon.license
{
    /// <summary>
    /// A message box that closes itself when its time runs out.
    /// </summary>
    public class MessageBoxEx
    {
        /// <summary>
        /// Shows the message until a button is pressed or timeout milliseconds have passed;
        /// a message box that timed out answers Cancel.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, int timeout)
        {
            DialogResult[] results;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
                default: results = new[] { DialogResult.OK }; break;
            }

            using (Form form = new Form())
            using (Timer timer = new Timer())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.TopMost = true;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                FlowLayoutPanel buttonPanel = new FlowLayoutPanel() { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    buttonPanel.Controls.Add(new Button() { Text = results[i].ToString(), DialogResult = results[i] });
                }
                form.Controls.Add(new Label() { Text = text, AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(12) });
                form.Controls.Add(buttonPanel);

                timer.Interval = timeout;
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    form.Close();
                };
                form.Shown += (sender, e) => timer.Start();

                return form.ShowDialog();
            }
        }
    }
}
