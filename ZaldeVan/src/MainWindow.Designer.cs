namespace ZaldeVan
{
    partial class MainWindow
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

            

        #region Vom Windows Form-Designer generierter Code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.FileTopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.NewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.LoadMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.SaveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveasMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveCompleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.CloseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AudioTopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AddFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ViewTopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AddPageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.RenamePageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.DeletePageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SettingsTopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.KeystrokesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.GlobalMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TopPageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this.LanguageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.NetzwerkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.IpAddressMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ExtDevicesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ConfigPlaylistMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.OptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.showLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this.StatusStrip = new System.Windows.Forms.StatusStrip();
            this.StatusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.PlaylistControl = new System.Windows.Forms.TabControl();
            this.Playlist1 = new System.Windows.Forms.TabPage();
            this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.FolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.MainMenuPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.MainMenu.SuspendLayout();
            this.StatusStrip.SuspendLayout();
            this.PlaylistControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FileTopMenuItem,
            this.AudioTopMenuItem,
            this.ViewTopMenuItem,
            this.SettingsTopMenuItem,
            this.toolStripMenuItem8});
            this.MainMenu.Location = new System.Drawing.Point(0, 0);
            this.MainMenu.Name = "MainMenu";
            this.MainMenu.Padding = new System.Windows.Forms.Padding(8, 3, 0, 3);
            this.MainMenu.Size = new System.Drawing.Size(985, 24);
            this.MainMenu.TabIndex = 2;
            this.MainMenu.Text = "menuStrip1";
            this.MainMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            this.MainMenu.KeyDown += new System.Windows.Forms.KeyEventHandler(this.plb_keypressed);
            // 
            // FileTopMenuItem
            // 
            this.FileTopMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewMenuItem,
            this.toolStripMenuItem2,
            this.LoadMenuItem,
            this.toolStripMenuItem3,
            this.SaveMenuItem,
            this.SaveasMenuItem,
            this.SaveCompleteMenuItem,
            this.toolStripMenuItem1,
            this.CloseMenuItem});
            this.FileTopMenuItem.Name = "FileTopMenuItem";
            this.FileTopMenuItem.Size = new System.Drawing.Size(44, 18);
            this.FileTopMenuItem.Text = "Datei";
            // 
            // NewMenuItem
            // 
            this.NewMenuItem.Name = "NewMenuItem";
            this.NewMenuItem.Size = new System.Drawing.Size(164, 22);
            this.NewMenuItem.Text = "Neu";
            this.NewMenuItem.Click += new System.EventHandler(this.NewMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(161, 6);
            // 
            // LoadMenuItem
            // 
            this.LoadMenuItem.Name = "LoadMenuItem";
            this.LoadMenuItem.Size = new System.Drawing.Size(164, 22);
            this.LoadMenuItem.Text = "Öffnen";
            this.LoadMenuItem.Click += new System.EventHandler(this.LoadMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(161, 6);
            // 
            // SaveMenuItem
            // 
            this.SaveMenuItem.Name = "SaveMenuItem";
            this.SaveMenuItem.Size = new System.Drawing.Size(164, 22);
            this.SaveMenuItem.Text = "Speichern";
            this.SaveMenuItem.Click += new System.EventHandler(this.SaveMenuItem_Click);
            // 
            // SaveasMenuItem
            // 
            this.SaveasMenuItem.Name = "SaveasMenuItem";
            this.SaveasMenuItem.Size = new System.Drawing.Size(164, 22);
            this.SaveasMenuItem.Text = "Speichern unter ...";
            this.SaveasMenuItem.Click += new System.EventHandler(this.SaveasMenuItem_Click);
            // 
            // SaveCompleteMenuItem
            // 
            this.SaveCompleteMenuItem.Name = "SaveCompleteMenuItem";
            this.SaveCompleteMenuItem.Size = new System.Drawing.Size(164, 22);
            this.SaveCompleteMenuItem.Text = "Komplett speichern";
            this.SaveCompleteMenuItem.Click += new System.EventHandler(this.SaveCompleteMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(161, 6);
            // 
            // CloseMenuItem
            // 
            this.CloseMenuItem.Name = "CloseMenuItem";
            this.CloseMenuItem.Size = new System.Drawing.Size(164, 22);
            this.CloseMenuItem.Text = "Schließen";
            this.CloseMenuItem.Click += new System.EventHandler(this.CloseMenuItem_Click);
            // 
            // AudioTopMenuItem
            // 
            this.AudioTopMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddFileMenuItem});
            this.AudioTopMenuItem.Name = "AudioTopMenuItem";
            this.AudioTopMenuItem.Size = new System.Drawing.Size(46, 18);
            this.AudioTopMenuItem.Text = "Audio";
            // 
            // AddFileMenuItem
            // 
            this.AddFileMenuItem.Name = "AddFileMenuItem";
            this.AddFileMenuItem.Size = new System.Drawing.Size(154, 22);
            this.AddFileMenuItem.Text = "Datei hinzufügen";
            this.AddFileMenuItem.Click += new System.EventHandler(this.AddFileMenuItem_Click);
            // 
            // ViewTopMenuItem
            // 
            this.ViewTopMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddPageMenuItem,
            this.toolStripMenuItem4,
            this.RenamePageMenuItem,
            this.toolStripMenuItem5,
            this.DeletePageMenuItem});
            this.ViewTopMenuItem.Name = "ViewTopMenuItem";
            this.ViewTopMenuItem.Size = new System.Drawing.Size(42, 18);
            this.ViewTopMenuItem.Text = "View";
            // 
            // AddPageMenuItem
            // 
            this.AddPageMenuItem.Name = "AddPageMenuItem";
            this.AddPageMenuItem.Size = new System.Drawing.Size(142, 22);
            this.AddPageMenuItem.Text = "Add Page";
            this.AddPageMenuItem.Click += new System.EventHandler(this.AddPageMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(139, 6);
            // 
            // RenamePageMenuItem
            // 
            this.RenamePageMenuItem.Name = "RenamePageMenuItem";
            this.RenamePageMenuItem.Size = new System.Drawing.Size(142, 22);
            this.RenamePageMenuItem.Text = "Rename Page";
            this.RenamePageMenuItem.Click += new System.EventHandler(this.RenamePageMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(139, 6);
            // 
            // DeletePageMenuItem
            // 
            this.DeletePageMenuItem.Name = "DeletePageMenuItem";
            this.DeletePageMenuItem.Size = new System.Drawing.Size(142, 22);
            this.DeletePageMenuItem.Text = "Delete Page";
            this.DeletePageMenuItem.Click += new System.EventHandler(this.deletePageToolStripMenuItem_Click);
            // 
            // SettingsTopMenuItem
            // 
            this.SettingsTopMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.KeystrokesMenuItem,
            this.LanguageMenuItem,
            this.toolStripMenuItem7,
            this.NetzwerkMenuItem,
            this.OptionsToolStripMenuItem,
            this.toolStripMenuItem10,
            this.showLogToolStripMenuItem,
            this.UpdatesToolStripMenuItem});
            this.SettingsTopMenuItem.Name = "SettingsTopMenuItem";
            this.SettingsTopMenuItem.Size = new System.Drawing.Size(57, 18);
            this.SettingsTopMenuItem.Text = "Settings";
            // 
            // KeystrokesMenuItem
            // 
            this.KeystrokesMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.GlobalMenuItem,
            this.TopPageMenuItem,
            this.toolStripMenuItem9});
            this.KeystrokesMenuItem.Name = "KeystrokesMenuItem";
            this.KeystrokesMenuItem.Size = new System.Drawing.Size(126, 22);
            this.KeystrokesMenuItem.Text = "Keystrokes";
            // 
            // GlobalMenuItem
            // 
            this.GlobalMenuItem.Checked = true;
            this.GlobalMenuItem.CheckOnClick = true;
            this.GlobalMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.GlobalMenuItem.Name = "GlobalMenuItem";
            this.GlobalMenuItem.Size = new System.Drawing.Size(120, 22);
            this.GlobalMenuItem.Text = "Global";
            this.GlobalMenuItem.Click += new System.EventHandler(this.GlobalMenuItem_Click);
            // 
            // TopPageMenuItem
            // 
            this.TopPageMenuItem.CheckOnClick = true;
            this.TopPageMenuItem.Name = "TopPageMenuItem";
            this.TopPageMenuItem.Size = new System.Drawing.Size(120, 22);
            this.TopPageMenuItem.Text = "Top page";
            this.TopPageMenuItem.Click += new System.EventHandler(this.TopPageMenuItem_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(117, 6);
            // 
            // LanguageMenuItem
            // 
            this.LanguageMenuItem.Name = "LanguageMenuItem";
            this.LanguageMenuItem.Size = new System.Drawing.Size(126, 22);
            this.LanguageMenuItem.Text = "Language";
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(123, 6);
            // 
            // NetzwerkMenuItem
            // 
            this.NetzwerkMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.IpAddressMenuItem,
            this.ExtDevicesMenuItem,
            this.ConfigPlaylistMenuItem});
            this.NetzwerkMenuItem.Name = "NetzwerkMenuItem";
            this.NetzwerkMenuItem.Size = new System.Drawing.Size(126, 22);
            this.NetzwerkMenuItem.Text = "Network";
            // 
            // IpAddressMenuItem
            // 
            this.IpAddressMenuItem.Name = "IpAddressMenuItem";
            this.IpAddressMenuItem.Size = new System.Drawing.Size(154, 22);
            this.IpAddressMenuItem.Text = "IP-Address";
            this.IpAddressMenuItem.Click += new System.EventHandler(this.IpAddressMenuItem_Click);
            // 
            // ExtDevicesMenuItem
            // 
            this.ExtDevicesMenuItem.Name = "ExtDevicesMenuItem";
            this.ExtDevicesMenuItem.Size = new System.Drawing.Size(154, 22);
            this.ExtDevicesMenuItem.Text = "External Devices";
            // 
            // ConfigPlaylistMenuItem
            // 
            this.ConfigPlaylistMenuItem.Name = "ConfigPlaylistMenuItem";
            this.ConfigPlaylistMenuItem.Size = new System.Drawing.Size(154, 22);
            this.ConfigPlaylistMenuItem.Text = "Config Playlists";
            this.ConfigPlaylistMenuItem.Click += new System.EventHandler(this.ConfigPlaylistMenuItem_Click);
            // 
            // OptionsToolStripMenuItem
            // 
            this.OptionsToolStripMenuItem.Name = "OptionsToolStripMenuItem";
            this.OptionsToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
            this.OptionsToolStripMenuItem.Text = "Options";
            this.OptionsToolStripMenuItem.Click += new System.EventHandler(this.OptionsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.toolStripMenuItem10.Size = new System.Drawing.Size(123, 6);
            // 
            // showLogToolStripMenuItem
            // 
            this.showLogToolStripMenuItem.Name = "showLogToolStripMenuItem";
            this.showLogToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
            this.showLogToolStripMenuItem.Text = "Show log";
            this.showLogToolStripMenuItem.Click += new System.EventHandler(this.showLogToolStripMenuItem_Click);
            // 
            // UpdatesToolStripMenuItem
            // 
            this.UpdatesToolStripMenuItem.Name = "UpdatesToolStripMenuItem";
            this.UpdatesToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
            this.UpdatesToolStripMenuItem.Text = "Updates...";
            this.UpdatesToolStripMenuItem.Click += new System.EventHandler(this.updatesToolStripMenuItem_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(25, 18);
            this.toolStripMenuItem8.Text = "?";
            this.toolStripMenuItem8.Click += new System.EventHandler(this.toolStripMenuItem8_Click);
            // 
            // StatusStrip
            // 
            this.StatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusProgressBar,
            this.StatusLabel});
            this.StatusStrip.Location = new System.Drawing.Point(0, 546);
            this.StatusStrip.Name = "StatusStrip";
            this.StatusStrip.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.StatusStrip.Size = new System.Drawing.Size(985, 22);
            this.StatusStrip.TabIndex = 3;
            this.StatusStrip.Text = "statusStrip1";
            this.StatusStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.StatusStrip_ItemClicked);
            // 
            // StatusProgressBar
            // 
            this.StatusProgressBar.Name = "StatusProgressBar";
            this.StatusProgressBar.Size = new System.Drawing.Size(100, 16);
            this.StatusProgressBar.Visible = false;
            // 
            // StatusLabel
            // 
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(118, 17);
            this.StatusLabel.Text = "toolStripStatusLabel1";
            this.StatusLabel.Visible = false;
            // 
            // PlaylistControl
            // 
            this.PlaylistControl.Controls.Add(this.Playlist1);
            this.PlaylistControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PlaylistControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PlaylistControl.Location = new System.Drawing.Point(0, 74);
            this.PlaylistControl.Margin = new System.Windows.Forms.Padding(4);
            this.PlaylistControl.Name = "PlaylistControl";
            this.PlaylistControl.SelectedIndex = 0;
            this.PlaylistControl.Size = new System.Drawing.Size(985, 472);
            this.PlaylistControl.TabIndex = 4;
            this.PlaylistControl.SelectedIndexChanged += new System.EventHandler(this.PlaylistControl_SelectedIndexChanged);
            this.PlaylistControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.plb_keypressed);
            // 
            // Playlist1
            // 
            this.Playlist1.AutoScroll = true;
            this.Playlist1.BackColor = System.Drawing.Color.Gray;
            this.Playlist1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Playlist1.Location = new System.Drawing.Point(4, 22);
            this.Playlist1.Margin = new System.Windows.Forms.Padding(4);
            this.Playlist1.Name = "Playlist1";
            this.Playlist1.Padding = new System.Windows.Forms.Padding(4);
            this.Playlist1.Size = new System.Drawing.Size(977, 446);
            this.Playlist1.TabIndex = 0;
            this.Playlist1.Click += new System.EventHandler(this.Playlist1_Click);
            // 
            // OpenFileDialog
            // 
            this.OpenFileDialog.DefaultExt = "evdevan";
            // 
            // SaveFileDialog
            // 
            this.SaveFileDialog.DefaultExt = "evdevan";
            this.SaveFileDialog.Filter = "\"EVDEVAN-Player|*.evdevan|Alle Dateien|*.*";
            // 
            // MainMenuPanel
            // 
            this.MainMenuPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.MainMenuPanel.Location = new System.Drawing.Point(0, 24);
            this.MainMenuPanel.Name = "MainMenuPanel";
            this.MainMenuPanel.Size = new System.Drawing.Size(985, 50);
            this.MainMenuPanel.TabIndex = 5;
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(985, 568);
            this.Controls.Add(this.PlaylistControl);
            this.Controls.Add(this.MainMenuPanel);
            this.Controls.Add(this.StatusStrip);
            this.Controls.Add(this.MainMenu);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.MainMenu;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "MainWindow";
            this.Text = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.plb_keypressed);
            this.MainMenu.ResumeLayout(false);
            this.MainMenu.PerformLayout();
            this.StatusStrip.ResumeLayout(false);
            this.StatusStrip.PerformLayout();
            this.PlaylistControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.StatusStrip StatusStrip;
        private System.Windows.Forms.TabControl PlaylistControl;
        private System.Windows.Forms.TabPage Playlist1;
        private System.Windows.Forms.ToolStripMenuItem FileTopMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SaveMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SaveasMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem CloseMenuItem;
        private System.Windows.Forms.OpenFileDialog OpenFileDialog;
        private System.Windows.Forms.ToolStripMenuItem AudioTopMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AddFileMenuItem;
        private System.Windows.Forms.SaveFileDialog SaveFileDialog;
        private System.Windows.Forms.ToolStripMenuItem LoadMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ViewTopMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AddPageMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SettingsTopMenuItem;
        private System.Windows.Forms.ToolStripMenuItem KeystrokesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem GlobalMenuItem;
        private System.Windows.Forms.ToolStripMenuItem TopPageMenuItem;
        private System.Windows.Forms.ToolStripProgressBar StatusProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem SaveCompleteMenuItem;
        private System.Windows.Forms.FolderBrowserDialog FolderDialog;
        private System.Windows.Forms.ToolStripMenuItem LanguageMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem RenamePageMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem DeletePageMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem showLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem UpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem OptionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem NetzwerkMenuItem;
        private System.Windows.Forms.ToolStripMenuItem IpAddressMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ExtDevicesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ConfigPlaylistMenuItem;
        private System.Windows.Forms.FlowLayoutPanel MainMenuPanel;

        #endregion
    }
}
