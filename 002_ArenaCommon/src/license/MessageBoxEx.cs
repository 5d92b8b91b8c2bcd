using System.Windows.Forms;

namespace ArenaCommon.license
{
    /// <summary>
    /// A message box that closes itself when its time runs out.
    /// </summary>
    public class MessageBoxEx
    {
        /// <summary>
        /// Shows the message until OK is pressed or timeout milliseconds have passed; a message
        /// box that timed out answers Cancel. Only the OK layout is shown, whatever buttons says.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, int timeout)
        {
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
                buttonPanel.Controls.Add(new Button() { Text = "OK", DialogResult = DialogResult.OK });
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
