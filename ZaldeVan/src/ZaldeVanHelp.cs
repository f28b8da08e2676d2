/*
 * Builds a small fixed help window holding a single bold, centred label.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeVan
{
    /// <summary>
    /// Help window: shows the program's name and is closed with its close box.
    /// </summary>
    public class ZaldeVanHelp : Form
    {
        public ZaldeVanHelp()
        {
            Label HelpNameLabel = new Label();
            HelpNameLabel.Text = "ZaldeVan";
            HelpNameLabel.Font = new Font(HelpNameLabel.Font.FontFamily, 16, FontStyle.Bold);
            HelpNameLabel.TextAlign = ContentAlignment.MiddleCenter;
            // Filling the client area lets MiddleCenter place the name in the middle of the
            // window.
            HelpNameLabel.Dock = DockStyle.Fill;

            this.Text = "ZaldeVan";
            this.ClientSize = new Size(260, 100);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(HelpNameLabel);
        }
    }
}
