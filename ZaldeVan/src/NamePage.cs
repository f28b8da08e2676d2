/*
 * Builds a small fixed-size dialog in code, with captions taken from the XML language data; when
 * OK is pressed its handler renames the tab passed in.
 */
using System;
using System.Windows.Forms;
using BRAVEVIA;

namespace ZaldeVan
{
    /// <summary>
    /// Asks for the name of a page. OK writes it to the page's tab, Cancel leaves the tab as it is.
    /// </summary>
    public class NamePage : Form
    {
        TabPage page;
        TextBox NamePageTextBox = new TextBox();

        /// <summary>
        /// text is the current name put up for editing; label, button and caption texts are read by
        /// node name from xml_handle.
        /// </summary>
        public NamePage(bravevia bravevia, int xml_handle, string text, TabPage page)
        {
            this.page = page;

            Label NamePageLabel = new Label();
            NamePageLabel.Text = bravevia.XML_ReadNode(xml_handle, "NamePageLabel", "text");
            NamePageLabel.SetBounds(10, 12, 260, 20);

            NamePageTextBox.Text = text;
            NamePageTextBox.SetBounds(10, 35, 260, 20);

            Button NamePageOKButton = new Button();
            NamePageOKButton.Text = bravevia.XML_ReadNode(xml_handle, "NamePageOKButton", "text");
            NamePageOKButton.SetBounds(110, 70, 75, 25);
            // With DialogResult set, the button closes a modal dialog after its Click handler has
            // run.
            NamePageOKButton.DialogResult = DialogResult.OK;
            NamePageOKButton.Click += new EventHandler(NamePageOKButton_Click);

            Button NamePageCancelButton = new Button();
            NamePageCancelButton.Text = bravevia.XML_ReadNode(xml_handle, "NamePageCancelButton", "text");
            NamePageCancelButton.SetBounds(195, 70, 75, 25);
            NamePageCancelButton.DialogResult = DialogResult.Cancel;

            this.Text = bravevia.XML_ReadNode(xml_handle, "NamePageCaption", "text");
            this.ClientSize = new System.Drawing.Size(280, 105);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            // Enter presses OK, so it renames the tab too; Esc works as Cancel.
            this.AcceptButton = NamePageOKButton;
            this.CancelButton = NamePageCancelButton;
            this.Controls.AddRange(new Control[] { NamePageLabel, NamePageTextBox, NamePageOKButton, NamePageCancelButton });
        }

        private void NamePageOKButton_Click(object sender, EventArgs e)
        {
            // The text is copied as typed, so an empty entry gives the tab an empty name.
            page.Text = NamePageTextBox.Text;
        }
    }
}
