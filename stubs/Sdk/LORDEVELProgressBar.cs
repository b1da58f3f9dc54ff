// Replacement for the vendor SDK's progress window (LORDEVEL.SDK.MstnNet.LORDEVELProgressBar), written from its callers; a small WinForms window.
using System.Drawing;
using System.Windows.Forms;

namespace LORDEVEL.SDK.MstnNet
{
    /// <summary>
    /// One progress window at a time: StartProgressBar shows it, UpdateProgressBar moves the bar
    /// and shows a sub title, EndProgressBar closes it.
    /// </summary>
    public static class LORDEVELProgressBar
    {
        private static Form s_form;
        private static Label s_label;
        private static ProgressBar s_bar;

        public static void StartProgressBar(string title, int min, int max)
        {
            EndProgressBar();
            s_label = new Label { Left = 12, Top = 10, Width = 360, Height = 20 };
            s_bar = new ProgressBar { Left = 12, Top = 34, Width = 360, Height = 22, Minimum = min, Maximum = max, Value = min };
            s_form = new Form
            {
                Text = title,
                ClientSize = new Size(384, 68),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ControlBox = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterScreen,
                TopMost = true
            };
            s_form.Controls.Add(s_label);
            s_form.Controls.Add(s_bar);
            s_form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Moves the bar to position (kept within the range given to StartProgressBar).
        /// </summary>
        public static void UpdateProgressBar(int position, string subTitle)
        {
            if (s_form == null)
            {
                return;
            }
            s_bar.Value = System.Math.Max(s_bar.Minimum, System.Math.Min(s_bar.Maximum, position));
            s_label.Text = subTitle;
            Application.DoEvents();
        }

        public static void EndProgressBar()
        {
            if (s_form == null)
            {
                return;
            }
            s_form.Close();
            s_form.Dispose();
            s_form = null;
            s_label = null;
            s_bar = null;
            Application.DoEvents();
        }
    }
}
