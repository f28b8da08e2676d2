/*
 * Builds a tabbed settings window from an XML description and ties each input to a value under
 * HKEY_CURRENT_USER. MakeForm reads the tab list, each tab's registry path and each item's layout,
 * type, key, label and default. It creates a label plus a TextBox ("text"/"num") or CheckBox
 * ("bool") per item and fills it through GetKey, which writes the default when the value is
 * missing. Each input's Tag is an index into the parallel arrays config_items and config_types,
 * and the input's tab position indexes page_path; edits go back through WriteKey. When cform is
 * non-null a window is open and ShowConfig refuses another, and FormClosed clears it again.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MiriRix
{
    public class Config : IDisposable
    {
        #region // Block events from PrideRel //

        /// <summary>
        /// Signature of the OnNewLog event; every message this class raises is prefixed with
        /// "config (" and the method name.
        /// </summary>
        public delegate void Del_OnNewLog(object sender, PrideRel.log.LogEventArgs e);
        public event Del_OnNewLog OnNewLog;

        /// <summary>
        /// Does nothing; public methods attach it when OnNewLog has no subscribers, so raising the
        /// event never hits a null delegate.
        /// </summary>
        private void Config_OnNewLog(object sender, PrideRel.log.LogEventArgs e)
        {
        }

        #endregion

        #region // Config-Form forwarding //

        public void ShowConfig(string xml_config_data_file, string page_name, bool dialog)
        {
            // Ensures OnNewLog has at least one handler before MakeForm or any other call below
            // raises it.
            if (OnNewLog == null) OnNewLog += new Del_OnNewLog(Config_OnNewLog);

            if (cform != null)
            { MessageBox.Show("A Config-Form is always open!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand); return; }

            if (!MakeForm(xml_config_data_file, page_name)) return;

            // Show returns at once and the form lives on; in the modal branch the using block
            // disposes the form after ShowDialog returns.
            if (!dialog) cform.Show();
            else using (Form modal = cform) modal.ShowDialog();
        }

        #endregion

        #region // Registry mini-API //

        public string GetRegistryString(string path, string value)
        {
            if (OnNewLog == null) OnNewLog += new Del_OnNewLog(Config_OnNewLog);

            RegistryKey key = null;
            // CreateSubKey opens the key or creates it if absent; a null path raises
            // ArgumentNullException, which is logged and answered with "".
            try { key = Registry.CurrentUser.CreateSubKey(path); }
            catch (ArgumentNullException ex)
            {
                OnNewLog(this, new PrideRel.log.LogEventArgs("config (GetRegistryString):\n" + ex.Message, PrideRel.log.logType.ERROR));
                return "";
            }
            string res = null;
            // GetValue returns null for a missing value, so ToString throws and the result becomes
            // null; callers must tell "" (null path) from null (no value).
            try { res = key.GetValue(value).ToString(); }
            catch (Exception) { res = null; }
            return res;
        }

        public bool GetRegistryBool(string path, string value)
        {
            if (OnNewLog == null) OnNewLog += new Del_OnNewLog(Config_OnNewLog);

            RegistryKey key = null;
            try { key = Registry.CurrentUser.CreateSubKey(path); }
            catch (ArgumentNullException ex)
            {
                OnNewLog(this, new PrideRel.log.LogEventArgs("config (GetRegistryBool):\n" + ex.Message, PrideRel.log.logType.ERROR));
                return false;
            }
            // The stored value is unboxed as int, so a DWORD value is expected; zero gives false
            // and any other number true.
            int x = (int)key.GetValue(value);
            if (x == 0) return false;
            return true;
        }

        #endregion

        #region // Create Windows-Form //

        /// <summary>
        /// Kept for the object's lifetime; each MakeForm opens its own handle on it and closes that
        /// handle before returning true.
        /// </summary>
        private BRAVEVIA.bravevia kxml = new BRAVEVIA.bravevia();

        private bool MakeForm(string xml_config_data_file, string page_name)
        {
            if (OnNewLog == null) OnNewLog += new Del_OnNewLog(Config_OnNewLog);          

            int handle = kxml.XML_OpenFile(xml_config_data_file, "");
            // A handle of -1 means the file could not be opened, and no form is built.
            if (handle == -1) return false;

            // The parallel arrays are reset on each build so item indices, and the Tags that hold
            // them, start again at 0 for the new form.
            page_startitem = new int[0];
            page_path = new string[0];
            config_items = new string[0];
            config_types = new string[0];

            #region // base form //
            cform = new Form();
            cform.Width = 400;
            cform.Height = 400;
            cform.StartPosition = FormStartPosition.CenterScreen;
            cform.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            // Closing handler moves focus to the Close button so an edited TextBox gets its Leave
            // event and saves its value first.
            cform.FormClosing += new FormClosingEventHandler(cform_FormClosing);
            cform.Name = "miririx_form";
            cform.FormClosed+=new FormClosedEventHandler(cform_FormClosed);
            #endregion

            #region // tabcontrol //
            ctab = new TabControl();
            ctab.Dock = DockStyle.Fill;
            cform.Controls.Add(ctab);
            #endregion

            #region // hide button //
            cbutton = new Button();
            cbutton.Height = 25;
            cbutton.Dock = DockStyle.Bottom;
            cbutton.Text = "Close";
            cbutton.Click += new EventHandler(b_Click);
            cform.Controls.Add(cbutton);
            #endregion

            #region // add tabs to tabcontrol //
            string tab_names = kxml.XML_ReadNode(handle, "config/tabs");
            // An empty tab list aborts the build: the file is closed and cform is disposed and
            // cleared so a later ShowConfig can try again.
            if (tab_names == "") { kxml.XML_CloseFile(handle); cform.Dispose(); cform = null; return false; }
            string[] tabnames = tab_names.Split('|');
            int selected_page = 0, in_pt = 0;
            foreach (string tname in tabnames)
            {
                // The tab's "name" attribute is matched against page_name, while the tab text
                // below uses the node name itself.
                string page_alias = kxml.XML_ReadNode(handle, "config/" + tname, "name");

                TabPage page = new TabPage();
                page.Enabled = false;
                string[] pname = page_name.Split('|');
                int ptnr = 0;
                foreach (string pag_name in pname)
                {
                    // A tab is enabled when its name equals any '|'-separated entry of page_name,
                    // and it is selected only when it matches the first entry. Example: page_name
                    // "net|ui" with tabs A (name ui) and B (name net) enables both and selects
                    // index 1. If the first entry matches no tab, index 0 is selected.
                    if (pag_name != "" & pag_name != null)
                    {
                        if (pag_name == page_alias)
                        {
                            page.Enabled = true;
                            if (ptnr == 0) selected_page = in_pt;
                        }
                    }
                    ptnr++;
                }

                page.Text = tname;
                ctab.TabPages.Add(page);

                in_pt++;
            }
            ctab.SelectedIndex = selected_page;
            #endregion

            #region // control-items //
            int tabs_count = tabnames.Length;
            int item_number = 0;
            for (int t = 0; t < tabs_count; t++)
            {
                // page_startitem records, for each tab, the index of its first item; both arrays
                // grow by one per tab, so their index equals the tab index t.
                Array.Resize(ref page_startitem, page_startitem.Length + 1);
                Array.Resize(ref page_path, page_path.Length + 1);
                page_startitem[page_startitem.Length - 1] = item_number;
                page_path[page_path.Length - 1] = kxml.XML_ReadNode(handle, "config/" + tabnames[t], "path");

                // Items of a tab are read from nodes named after the tab plus a 1-based number,
                // e.g. tab "net" with count 2 reads config/net/net1 and config/net/net2.
                int item_count = Convert.ToInt32(kxml.XML_ReadNode(handle, "config/" + tabnames[t] + "/count"));
                for (int i = 1; i <= item_count; i++)
                {
                    string subnodename = "config/" + tabnames[t] + "/" + tabnames[t] + Convert.ToString(i);

                    int x_left_label = Convert.ToInt32(kxml.XML_ReadNode(handle, subnodename, "x_label"));
                    int y = Convert.ToInt32(kxml.XML_ReadNode(handle, subnodename, "y"));

                    int x_left_input = Convert.ToInt32(kxml.XML_ReadNode(handle, subnodename, "x_input"));
                    int width_input = Convert.ToInt32(kxml.XML_ReadNode(handle, subnodename, "input_width"));

                    // One slot per item is appended, so the last index of config_items and
                    // config_types always equals item_number, the value stored in the control's
                    // Tag.
                    Array.Resize(ref config_items, config_items.Length + 1);
                    Array.Resize(ref config_types, config_types.Length + 1);
                    config_types[config_types.Length - 1] = kxml.XML_ReadNode(handle, subnodename, "type");
                    config_items[config_items.Length - 1] = kxml.XML_ReadNode(handle, subnodename + "/key");

                    TabPage page_select = ctab.TabPages[t];

                    Label l = new Label();
                    l.Left = x_left_label;
                    l.AutoSize = true;
                    l.Top = y;
                    l.Text = kxml.XML_ReadNode(handle, subnodename + "/label");
                    page_select.Controls.Add(l);

                    // An item whose type is neither "text", "num" nor "bool" gets only its label
                    // but still consumes an index.
                    if (config_types[config_types.Length - 1] == "text" | config_types[config_types.Length - 1] == "num")
                    {
                        TextBox t_box = new TextBox();
                        t_box.Left = x_left_input;
                        t_box.Top = y;
                        t_box.Width = width_input;
                        // create_new is true, so a value missing from the registry is written with
                        // the XML default while the form is built.
                        t_box.Text = GetKey(page_path[t], config_items[config_items.Length - 1],
                            kxml.XML_ReadNode(handle, subnodename + "/default"),
                            config_types[config_types.Length - 1], true);
                        t_box.Tag = item_number;
                        t_box.Leave += new EventHandler(t_Leave);
                        page_select.Controls.Add(t_box);
                    }

                    if (config_types[config_types.Length - 1] == "bool")
                    {
                        CheckBox cb_box = new CheckBox();
                        cb_box.Left = x_left_input;
                        cb_box.Top = y;
                        cb_box.Text = "";
                        cb_box.Tag = item_number;
                        cb_box.CheckStateChanged += new EventHandler(c_CheckStateChanged);
                        page_select.Controls.Add(cb_box);
                        // The handler is attached before Checked is set, so a stored "1" raises
                        // CheckStateChanged and writes 1 back once; any other returned string
                        // leaves the box unchecked.
                        if (GetKey(page_path[t], config_items[config_items.Length - 1],
                            kxml.XML_ReadNode(handle, subnodename + "/default"),
                            config_types[config_types.Length - 1], true) == "1") cb_box.Checked = true;
                    }
                    item_number++;
                }
            }
            #endregion

            kxml.XML_CloseFile(handle);
            return true;
        }

        void cform_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing cform lets ShowConfig open a new form after this one has closed.
            cform = null;
        }


        private int[] page_startitem = new int[0];
        private string[] page_path = new string[0];
        private string[] config_items = new string[0];
        private string[] config_types = new string[0];

        private void c_CheckStateChanged(object sender, EventArgs e)
        {
            CheckBox cb_snd = (CheckBox)sender;
            // The Tag holds the item_number assigned in MakeForm, the index into config_items and
            // config_types.
            int index = (int)cb_snd.Tag;
            int val = 0;
            if (cb_snd.Checked) val = 1;
            // The registry path comes from the checkbox's own tab, which is not the selected one
            // while the form is built.
            WriteKey(page_path[ctab.TabPages.IndexOf((TabPage)cb_snd.Parent)], config_items[index], "", val, config_types[index]);
        }

        private void cform_FormClosing(object sender, FormClosingEventArgs e)
        {
            cbutton.Focus();
        }

        private void b_Click(object sender, EventArgs e)
        {
            cform.Close();
        }

        private void t_Leave(object sender, EventArgs e)
        {
            TextBox tb_snd = (TextBox)sender;
            int index = (int)tb_snd.Tag;
            int val = 0;
            // For "num" the trimmed text must parse as Int32; on failure the error is logged and
            // nothing is written, so the registry keeps its old value. For "text" val stays 0 and
            // is ignored.
            if (config_types[index] == "num")
            {
                try { val = Convert.ToInt32(tb_snd.Text.Trim()); }
                catch (Exception ee) { OnNewLog(this, new PrideRel.log.LogEventArgs("config (t_Leave):\n" + ee.Message, PrideRel.log.logType.ERROR)); return; }
            }
            // Both the trimmed text and the parsed number are passed. WriteKey uses only the one
            // that matches the type.
            // The box's own tab: Leave may come after another tab has been selected.
            WriteKey(page_path[ctab.TabPages.IndexOf((TabPage)tb_snd.Parent)], config_items[index], tb_snd.Text.Trim(), val, config_types[index]);
        }

        #endregion

        #region // Registry functions //
        /// <summary>
        /// "text" is written as a REG_SZ string and "num"/"bool" as a DWORD from num_value; any
        /// other type writes nothing, and a null path is logged and skipped.
        /// </summary>
        public void WriteKey(string pfad, string wert, string value, int num_value, string type)
        {
            if (OnNewLog == null) OnNewLog += new Del_OnNewLog(Config_OnNewLog);

            RegistryKey key = null;
            try { key = Registry.CurrentUser.CreateSubKey(pfad); }
            catch (ArgumentNullException ex)
            {
                OnNewLog(this, new PrideRel.log.LogEventArgs("config (WriteKey):\n" + ex.Message, PrideRel.log.logType.ERROR));
                return;
            }
            if (type == "text") key.SetValue(wert, value, RegistryValueKind.String);
            if (type == "num" | type == "bool") key.SetValue(wert, num_value, RegistryValueKind.DWord);
        }
        /// <summary>
        /// Returns the stored value as a string: text as is, DWORDs in decimal (5 becomes "5"). A
        /// missing value returns default_value and, when create_new is set, stores it; an unknown
        /// type returns "" and a null path returns default_value.
        /// </summary>
        public string GetKey(string pfad, string wert, string default_value, string type, bool create_new)
        {
            if (OnNewLog == null) OnNewLog += new Del_OnNewLog(Config_OnNewLog);

            RegistryKey key = null;
            try { key = Registry.CurrentUser.CreateSubKey(pfad); }
            catch (ArgumentNullException ex)
            {
                OnNewLog(this, new PrideRel.log.LogEventArgs("config (GetKey):\n" + ex.Message, PrideRel.log.logType.ERROR));
                return default_value;
            }
            string result = "";
            if (type == "text")
            {
                object stored_value = key.GetValue(wert);
                if (stored_value == null)
                {
                    result = default_value;
                    if (create_new) key.SetValue(wert, default_value, RegistryValueKind.String);
                }
                else result = (string)stored_value;
            }
            if (type == "num" | type == "bool")
            {
                object stored_value = key.GetValue(wert);
                if (stored_value == null)
                {
                    result = default_value;
                    if (create_new) key.SetValue(wert, default_value, RegistryValueKind.DWord);
                }
                else result = Convert.ToString((int)stored_value);
            }
            return result;
        }
        #endregion


        #region // IDisposable //
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool disposed = false;
        /// <summary>
        /// The controls are disposed only on explicit Dispose and only if not disposed already; the
        /// flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (cbutton != null && !cbutton.IsDisposed) cbutton.Dispose();
                    if (ctab != null && !ctab.IsDisposed) ctab.Dispose();
                    if (cform != null && !cform.IsDisposed) cform.Dispose();
                }
            }
            disposed = true;
        }
        #endregion

        /// <summary>
        /// Non-null while a configuration window exists; ShowConfig uses it to refuse a second one.
        /// </summary>
        private Form cform = null;
        private Button cbutton = null;
        private TabControl ctab = null;
    }
}
