namespace ZaldeVan
{
    partial class OptionForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.OptionTCPage = new System.Windows.Forms.TabPage();
            this.OptionTCAktGroupBox = new System.Windows.Forms.GroupBox();
            this.OptionTCAktLabel = new System.Windows.Forms.Label();
            this.OptionTCEnableCheckBox = new System.Windows.Forms.CheckBox();
            this.OptionTCChannelGroupBox = new System.Windows.Forms.GroupBox();
            this.OptionTCRightRadioButton = new System.Windows.Forms.RadioButton();
            this.OptionTCLeftRadioButton = new System.Windows.Forms.RadioButton();
            this.OptionTCAudioInComboBox = new System.Windows.Forms.ComboBox();
            this.OptionTCAudioInLabel = new System.Windows.Forms.Label();
            this.OptionSerialPage = new System.Windows.Forms.TabPage();
            this.SerialSettingsBaudEdit = new System.Windows.Forms.TextBox();
            this.SerialSettingsParityCombo = new System.Windows.Forms.ComboBox();
            this.SerialSettingsParityLabel = new System.Windows.Forms.Label();
            this.SerialSettingsClearButton = new System.Windows.Forms.Button();
            this.SerialSettingsMonitorEdit = new System.Windows.Forms.RichTextBox();
            this.SerialSettingsMonitorLabel = new System.Windows.Forms.Label();
            this.SerialSettingsCmdEdit = new System.Windows.Forms.TextBox();
            this.SerialSettingsBitsCombo = new System.Windows.Forms.ComboBox();
            this.SerialSettingsStopBitsCombo = new System.Windows.Forms.ComboBox();
            this.SerialSettingsPortCombo = new System.Windows.Forms.ComboBox();
            this.SerialSettingsCommandLength = new System.Windows.Forms.Label();
            this.SerialSettingsPortLabel = new System.Windows.Forms.Label();
            this.SerialSettingsStopBitsLabel = new System.Windows.Forms.Label();
            this.SerialSettingsBitsLabel = new System.Windows.Forms.Label();
            this.SerialSettingsBaudrateLabel = new System.Windows.Forms.Label();
            this.SerialSettingsEnableCheckBox = new System.Windows.Forms.CheckBox();
            this.OptionMidiPage = new System.Windows.Forms.TabPage();
            this.MidiOutListBox = new System.Windows.Forms.CheckedListBox();
            this.MidiInListBox = new System.Windows.Forms.CheckedListBox();
            this.MidiOutputDeviceLabel = new System.Windows.Forms.Label();
            this.MidiInputDeviceLabel = new System.Windows.Forms.Label();
            this.OptionOKButton = new System.Windows.Forms.Button();
            this.OptionTCAktTimer = new System.Windows.Forms.Timer(this.components);
            this.tabControl1.SuspendLayout();
            this.OptionTCPage.SuspendLayout();
            this.OptionTCAktGroupBox.SuspendLayout();
            this.OptionTCChannelGroupBox.SuspendLayout();
            this.OptionSerialPage.SuspendLayout();
            this.OptionMidiPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.OptionTCPage);
            this.tabControl1.Controls.Add(this.OptionSerialPage);
            this.tabControl1.Controls.Add(this.OptionMidiPage);
            this.tabControl1.Location = new System.Drawing.Point(1, 4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(437, 316);
            this.tabControl1.TabIndex = 0;
            // 
            // OptionTCPage
            // 
            this.OptionTCPage.Controls.Add(this.OptionTCAktGroupBox);
            this.OptionTCPage.Controls.Add(this.OptionTCEnableCheckBox);
            this.OptionTCPage.Controls.Add(this.OptionTCChannelGroupBox);
            this.OptionTCPage.Controls.Add(this.OptionTCAudioInComboBox);
            this.OptionTCPage.Controls.Add(this.OptionTCAudioInLabel);
            this.OptionTCPage.Location = new System.Drawing.Point(4, 22);
            this.OptionTCPage.Name = "OptionTCPage";
            this.OptionTCPage.Padding = new System.Windows.Forms.Padding(3);
            this.OptionTCPage.Size = new System.Drawing.Size(429, 290);
            this.OptionTCPage.TabIndex = 0;
            this.OptionTCPage.Text = "TC";
            this.OptionTCPage.UseVisualStyleBackColor = true;
            this.OptionTCPage.Click += new System.EventHandler(this.tabPage1_Click);
            // 
            // OptionTCAktGroupBox
            // 
            this.OptionTCAktGroupBox.Controls.Add(this.OptionTCAktLabel);
            this.OptionTCAktGroupBox.Location = new System.Drawing.Point(9, 135);
            this.OptionTCAktGroupBox.Name = "OptionTCAktGroupBox";
            this.OptionTCAktGroupBox.Size = new System.Drawing.Size(413, 115);
            this.OptionTCAktGroupBox.TabIndex = 4;
            this.OptionTCAktGroupBox.TabStop = false;
            // 
            // OptionTCAktLabel
            // 
            this.OptionTCAktLabel.AutoSize = true;
            this.OptionTCAktLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OptionTCAktLabel.Location = new System.Drawing.Point(18, 26);
            this.OptionTCAktLabel.Name = "OptionTCAktLabel";
            this.OptionTCAktLabel.Size = new System.Drawing.Size(374, 73);
            this.OptionTCAktLabel.TabIndex = 0;
            this.OptionTCAktLabel.Text = "00:00:00:00";
            this.OptionTCAktLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // OptionTCEnableCheckBox
            // 
            this.OptionTCEnableCheckBox.AutoSize = true;
            this.OptionTCEnableCheckBox.Location = new System.Drawing.Point(9, 100);
            this.OptionTCEnableCheckBox.Name = "OptionTCEnableCheckBox";
            this.OptionTCEnableCheckBox.Size = new System.Drawing.Size(59, 17);
            this.OptionTCEnableCheckBox.TabIndex = 3;
            this.OptionTCEnableCheckBox.Text = "Enable";
            this.OptionTCEnableCheckBox.UseVisualStyleBackColor = true;
            this.OptionTCEnableCheckBox.CheckedChanged += new System.EventHandler(this.OptionTCEnableCheckBox_CheckedChanged);
            // 
            // OptionTCChannelGroupBox
            // 
            this.OptionTCChannelGroupBox.Controls.Add(this.OptionTCRightRadioButton);
            this.OptionTCChannelGroupBox.Controls.Add(this.OptionTCLeftRadioButton);
            this.OptionTCChannelGroupBox.Location = new System.Drawing.Point(9, 57);
            this.OptionTCChannelGroupBox.Name = "OptionTCChannelGroupBox";
            this.OptionTCChannelGroupBox.Size = new System.Drawing.Size(167, 37);
            this.OptionTCChannelGroupBox.TabIndex = 2;
            this.OptionTCChannelGroupBox.TabStop = false;
            this.OptionTCChannelGroupBox.Text = "Channel";
            // 
            // OptionTCRightRadioButton
            // 
            this.OptionTCRightRadioButton.AutoSize = true;
            this.OptionTCRightRadioButton.Location = new System.Drawing.Point(84, 14);
            this.OptionTCRightRadioButton.Name = "OptionTCRightRadioButton";
            this.OptionTCRightRadioButton.Size = new System.Drawing.Size(50, 17);
            this.OptionTCRightRadioButton.TabIndex = 1;
            this.OptionTCRightRadioButton.TabStop = true;
            this.OptionTCRightRadioButton.Text = "Right";
            this.OptionTCRightRadioButton.UseVisualStyleBackColor = true;
            // 
            // OptionTCLeftRadioButton
            // 
            this.OptionTCLeftRadioButton.AutoSize = true;
            this.OptionTCLeftRadioButton.Checked = true;
            this.OptionTCLeftRadioButton.Location = new System.Drawing.Point(6, 14);
            this.OptionTCLeftRadioButton.Name = "OptionTCLeftRadioButton";
            this.OptionTCLeftRadioButton.Size = new System.Drawing.Size(43, 17);
            this.OptionTCLeftRadioButton.TabIndex = 0;
            this.OptionTCLeftRadioButton.TabStop = true;
            this.OptionTCLeftRadioButton.Text = "Left";
            this.OptionTCLeftRadioButton.UseVisualStyleBackColor = true;
            this.OptionTCLeftRadioButton.CheckedChanged += new System.EventHandler(this.OptionTCLeftRadioButton_CheckedChanged);
            // 
            // OptionTCAudioInComboBox
            // 
            this.OptionTCAudioInComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.OptionTCAudioInComboBox.FormattingEnabled = true;
            this.OptionTCAudioInComboBox.Location = new System.Drawing.Point(9, 30);
            this.OptionTCAudioInComboBox.Name = "OptionTCAudioInComboBox";
            this.OptionTCAudioInComboBox.Size = new System.Drawing.Size(414, 21);
            this.OptionTCAudioInComboBox.TabIndex = 1;
            this.OptionTCAudioInComboBox.SelectedIndexChanged += new System.EventHandler(this.OptionTCAudioInComboBox_SelectedIndexChanged);
            // 
            // OptionTCAudioInLabel
            // 
            this.OptionTCAudioInLabel.AutoSize = true;
            this.OptionTCAudioInLabel.Location = new System.Drawing.Point(6, 14);
            this.OptionTCAudioInLabel.Name = "OptionTCAudioInLabel";
            this.OptionTCAudioInLabel.Size = new System.Drawing.Size(63, 13);
            this.OptionTCAudioInLabel.TabIndex = 0;
            this.OptionTCAudioInLabel.Text = "Audio input:";
            // 
            // OptionSerialPage
            // 
            this.OptionSerialPage.Controls.Add(this.SerialSettingsBaudEdit);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsParityCombo);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsParityLabel);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsClearButton);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsMonitorEdit);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsMonitorLabel);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsCmdEdit);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsBitsCombo);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsStopBitsCombo);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsPortCombo);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsCommandLength);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsPortLabel);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsStopBitsLabel);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsBitsLabel);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsBaudrateLabel);
            this.OptionSerialPage.Controls.Add(this.SerialSettingsEnableCheckBox);
            this.OptionSerialPage.Location = new System.Drawing.Point(4, 22);
            this.OptionSerialPage.Name = "OptionSerialPage";
            this.OptionSerialPage.Padding = new System.Windows.Forms.Padding(3);
            this.OptionSerialPage.Size = new System.Drawing.Size(429, 290);
            this.OptionSerialPage.TabIndex = 1;
            this.OptionSerialPage.Text = "Serial";
            this.OptionSerialPage.UseVisualStyleBackColor = true;
            // 
            // SerialSettingsBaudEdit
            // 
            this.SerialSettingsBaudEdit.Location = new System.Drawing.Point(225, 34);
            this.SerialSettingsBaudEdit.Name = "SerialSettingsBaudEdit";
            this.SerialSettingsBaudEdit.Size = new System.Drawing.Size(179, 20);
            this.SerialSettingsBaudEdit.TabIndex = 31;
            this.SerialSettingsBaudEdit.Enter += new System.EventHandler(this.SerialSettingsBaudEdit_Enter);
            this.SerialSettingsBaudEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SerialSettingsBaudEdit_KeyDown);
            this.SerialSettingsBaudEdit.Leave += new System.EventHandler(this.SerialSettingsBaudEdit_Leave);
            // 
            // SerialSettingsParityCombo
            // 
            this.SerialSettingsParityCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SerialSettingsParityCombo.FormattingEnabled = true;
            this.SerialSettingsParityCombo.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even"});
            this.SerialSettingsParityCombo.Location = new System.Drawing.Point(225, 59);
            this.SerialSettingsParityCombo.Name = "SerialSettingsParityCombo";
            this.SerialSettingsParityCombo.Size = new System.Drawing.Size(179, 21);
            this.SerialSettingsParityCombo.TabIndex = 30;
            this.SerialSettingsParityCombo.SelectedIndexChanged += new System.EventHandler(this.SerialSettingsParityCombo_SelectedIndexChanged);
            // 
            // SerialSettingsParityLabel
            // 
            this.SerialSettingsParityLabel.AutoSize = true;
            this.SerialSettingsParityLabel.Location = new System.Drawing.Point(122, 62);
            this.SerialSettingsParityLabel.Name = "SerialSettingsParityLabel";
            this.SerialSettingsParityLabel.Size = new System.Drawing.Size(36, 13);
            this.SerialSettingsParityLabel.TabIndex = 29;
            this.SerialSettingsParityLabel.Text = "Parity:";
            // 
            // SerialSettingsClearButton
            // 
            this.SerialSettingsClearButton.Location = new System.Drawing.Point(329, 264);
            this.SerialSettingsClearButton.Name = "SerialSettingsClearButton";
            this.SerialSettingsClearButton.Size = new System.Drawing.Size(75, 23);
            this.SerialSettingsClearButton.TabIndex = 28;
            this.SerialSettingsClearButton.Text = "Clear";
            this.SerialSettingsClearButton.UseVisualStyleBackColor = true;
            this.SerialSettingsClearButton.Click += new System.EventHandler(this.SerialSettingsClearButton_Click);
            // 
            // SerialSettingsMonitorEdit
            // 
            this.SerialSettingsMonitorEdit.Location = new System.Drawing.Point(125, 210);
            this.SerialSettingsMonitorEdit.Name = "SerialSettingsMonitorEdit";
            this.SerialSettingsMonitorEdit.ReadOnly = true;
            this.SerialSettingsMonitorEdit.Size = new System.Drawing.Size(279, 48);
            this.SerialSettingsMonitorEdit.TabIndex = 27;
            this.SerialSettingsMonitorEdit.Text = "";
            // 
            // SerialSettingsMonitorLabel
            // 
            this.SerialSettingsMonitorLabel.AutoSize = true;
            this.SerialSettingsMonitorLabel.Location = new System.Drawing.Point(122, 180);
            this.SerialSettingsMonitorLabel.Name = "SerialSettingsMonitorLabel";
            this.SerialSettingsMonitorLabel.Size = new System.Drawing.Size(42, 13);
            this.SerialSettingsMonitorLabel.TabIndex = 26;
            this.SerialSettingsMonitorLabel.Text = "Monitor";
            // 
            // SerialSettingsCmdEdit
            // 
            this.SerialSettingsCmdEdit.Location = new System.Drawing.Point(225, 142);
            this.SerialSettingsCmdEdit.Name = "SerialSettingsCmdEdit";
            this.SerialSettingsCmdEdit.Size = new System.Drawing.Size(100, 20);
            this.SerialSettingsCmdEdit.TabIndex = 25;
            this.SerialSettingsCmdEdit.Enter += new System.EventHandler(this.SerialSettingsCmdEdit_Enter);
            this.SerialSettingsCmdEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SerialSettingsCmdEdit_KeyDown);
            this.SerialSettingsCmdEdit.Leave += new System.EventHandler(this.SerialSettingsCmdEdit_Leave);
            // 
            // SerialSettingsBitsCombo
            // 
            this.SerialSettingsBitsCombo.AutoCompleteCustomSource.AddRange(new string[] {
            "7",
            "8"});
            this.SerialSettingsBitsCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SerialSettingsBitsCombo.FormattingEnabled = true;
            this.SerialSettingsBitsCombo.Items.AddRange(new object[] {
            "7",
            "8"});
            this.SerialSettingsBitsCombo.Location = new System.Drawing.Point(225, 88);
            this.SerialSettingsBitsCombo.Name = "SerialSettingsBitsCombo";
            this.SerialSettingsBitsCombo.Size = new System.Drawing.Size(179, 21);
            this.SerialSettingsBitsCombo.TabIndex = 24;
            this.SerialSettingsBitsCombo.SelectedIndexChanged += new System.EventHandler(this.SerialSettingsBitsCombo_SelectedIndexChanged);
            // 
            // SerialSettingsStopBitsCombo
            // 
            this.SerialSettingsStopBitsCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SerialSettingsStopBitsCombo.FormattingEnabled = true;
            this.SerialSettingsStopBitsCombo.Items.AddRange(new object[] {
            "None",
            "One",
            "OnePointFive",
            "Two"});
            this.SerialSettingsStopBitsCombo.Location = new System.Drawing.Point(225, 115);
            this.SerialSettingsStopBitsCombo.Name = "SerialSettingsStopBitsCombo";
            this.SerialSettingsStopBitsCombo.Size = new System.Drawing.Size(179, 21);
            this.SerialSettingsStopBitsCombo.TabIndex = 23;
            this.SerialSettingsStopBitsCombo.SelectedIndexChanged += new System.EventHandler(this.SerialSettingsStopBitsCombo_SelectedIndexChanged);
            // 
            // SerialSettingsPortCombo
            // 
            this.SerialSettingsPortCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SerialSettingsPortCombo.FormattingEnabled = true;
            this.SerialSettingsPortCombo.Location = new System.Drawing.Point(225, 8);
            this.SerialSettingsPortCombo.Name = "SerialSettingsPortCombo";
            this.SerialSettingsPortCombo.Size = new System.Drawing.Size(179, 21);
            this.SerialSettingsPortCombo.TabIndex = 22;
            this.SerialSettingsPortCombo.SelectedIndexChanged += new System.EventHandler(this.SerialSettingsPortCombo_SelectedIndexChanged);
            // 
            // SerialSettingsCommandLength
            // 
            this.SerialSettingsCommandLength.AutoSize = true;
            this.SerialSettingsCommandLength.Location = new System.Drawing.Point(122, 145);
            this.SerialSettingsCommandLength.Name = "SerialSettingsCommandLength";
            this.SerialSettingsCommandLength.Size = new System.Drawing.Size(63, 13);
            this.SerialSettingsCommandLength.TabIndex = 21;
            this.SerialSettingsCommandLength.Text = "Cmd length:";
            // 
            // SerialSettingsPortLabel
            // 
            this.SerialSettingsPortLabel.AutoSize = true;
            this.SerialSettingsPortLabel.Location = new System.Drawing.Point(122, 11);
            this.SerialSettingsPortLabel.Name = "SerialSettingsPortLabel";
            this.SerialSettingsPortLabel.Size = new System.Drawing.Size(29, 13);
            this.SerialSettingsPortLabel.TabIndex = 20;
            this.SerialSettingsPortLabel.Text = "Port:";
            // 
            // SerialSettingsStopBitsLabel
            // 
            this.SerialSettingsStopBitsLabel.AutoSize = true;
            this.SerialSettingsStopBitsLabel.Location = new System.Drawing.Point(122, 118);
            this.SerialSettingsStopBitsLabel.Name = "SerialSettingsStopBitsLabel";
            this.SerialSettingsStopBitsLabel.Size = new System.Drawing.Size(48, 13);
            this.SerialSettingsStopBitsLabel.TabIndex = 19;
            this.SerialSettingsStopBitsLabel.Text = "Stopbits:";
            // 
            // SerialSettingsBitsLabel
            // 
            this.SerialSettingsBitsLabel.AutoSize = true;
            this.SerialSettingsBitsLabel.Location = new System.Drawing.Point(122, 91);
            this.SerialSettingsBitsLabel.Name = "SerialSettingsBitsLabel";
            this.SerialSettingsBitsLabel.Size = new System.Drawing.Size(27, 13);
            this.SerialSettingsBitsLabel.TabIndex = 18;
            this.SerialSettingsBitsLabel.Text = "Bits:";
            // 
            // SerialSettingsBaudrateLabel
            // 
            this.SerialSettingsBaudrateLabel.AutoSize = true;
            this.SerialSettingsBaudrateLabel.Location = new System.Drawing.Point(122, 37);
            this.SerialSettingsBaudrateLabel.Name = "SerialSettingsBaudrateLabel";
            this.SerialSettingsBaudrateLabel.Size = new System.Drawing.Size(53, 13);
            this.SerialSettingsBaudrateLabel.TabIndex = 17;
            this.SerialSettingsBaudrateLabel.Text = "Baudrate:";
            // 
            // SerialSettingsEnableCheckBox
            // 
            this.SerialSettingsEnableCheckBox.AutoSize = true;
            this.SerialSettingsEnableCheckBox.Location = new System.Drawing.Point(7, 10);
            this.SerialSettingsEnableCheckBox.Name = "SerialSettingsEnableCheckBox";
            this.SerialSettingsEnableCheckBox.Size = new System.Drawing.Size(59, 17);
            this.SerialSettingsEnableCheckBox.TabIndex = 16;
            this.SerialSettingsEnableCheckBox.Text = "Enable";
            this.SerialSettingsEnableCheckBox.UseVisualStyleBackColor = true;
            this.SerialSettingsEnableCheckBox.CheckedChanged += new System.EventHandler(this.SerialSettingsEnableCheckBox_CheckedChanged);
            // 
            // OptionMidiPage
            // 
            this.OptionMidiPage.Controls.Add(this.MidiOutListBox);
            this.OptionMidiPage.Controls.Add(this.MidiInListBox);
            this.OptionMidiPage.Controls.Add(this.MidiOutputDeviceLabel);
            this.OptionMidiPage.Controls.Add(this.MidiInputDeviceLabel);
            this.OptionMidiPage.Location = new System.Drawing.Point(4, 22);
            this.OptionMidiPage.Name = "OptionMidiPage";
            this.OptionMidiPage.Padding = new System.Windows.Forms.Padding(3);
            this.OptionMidiPage.Size = new System.Drawing.Size(429, 290);
            this.OptionMidiPage.TabIndex = 2;
            this.OptionMidiPage.Text = "Midi";
            this.OptionMidiPage.UseVisualStyleBackColor = true;
            // 
            // MidiOutListBox
            // 
            this.MidiOutListBox.FormattingEnabled = true;
            this.MidiOutListBox.Location = new System.Drawing.Point(10, 163);
            this.MidiOutListBox.Name = "MidiOutListBox";
            this.MidiOutListBox.Size = new System.Drawing.Size(405, 94);
            this.MidiOutListBox.TabIndex = 5;
            this.MidiOutListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.MidiOutListBox_ItemCheck);
            this.MidiOutListBox.SelectedIndexChanged += new System.EventHandler(this.MidiOutListBox_SelectedIndexChanged);
            // 
            // MidiInListBox
            // 
            this.MidiInListBox.FormattingEnabled = true;
            this.MidiInListBox.Location = new System.Drawing.Point(10, 29);
            this.MidiInListBox.Name = "MidiInListBox";
            this.MidiInListBox.Size = new System.Drawing.Size(405, 94);
            this.MidiInListBox.TabIndex = 4;
            this.MidiInListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.MidiInListBox_ItemCheck);
            // 
            // MidiOutputDeviceLabel
            // 
            this.MidiOutputDeviceLabel.AutoSize = true;
            this.MidiOutputDeviceLabel.Location = new System.Drawing.Point(7, 147);
            this.MidiOutputDeviceLabel.Name = "MidiOutputDeviceLabel";
            this.MidiOutputDeviceLabel.Size = new System.Drawing.Size(42, 13);
            this.MidiOutputDeviceLabel.TabIndex = 1;
            this.MidiOutputDeviceLabel.Text = "Output:";
            // 
            // MidiInputDeviceLabel
            // 
            this.MidiInputDeviceLabel.AutoSize = true;
            this.MidiInputDeviceLabel.Location = new System.Drawing.Point(7, 13);
            this.MidiInputDeviceLabel.Name = "MidiInputDeviceLabel";
            this.MidiInputDeviceLabel.Size = new System.Drawing.Size(34, 13);
            this.MidiInputDeviceLabel.TabIndex = 0;
            this.MidiInputDeviceLabel.Text = "Input:";
            // 
            // OptionOKButton
            // 
            this.OptionOKButton.Location = new System.Drawing.Point(363, 326);
            this.OptionOKButton.Name = "OptionOKButton";
            this.OptionOKButton.Size = new System.Drawing.Size(75, 23);
            this.OptionOKButton.TabIndex = 1;
            this.OptionOKButton.Text = "OK";
            this.OptionOKButton.UseVisualStyleBackColor = true;
            this.OptionOKButton.Click += new System.EventHandler(this.OptionOKButton_Click);
            // 
            // OptionTCAktTimer
            // 
            this.OptionTCAktTimer.Interval = 20;
            this.OptionTCAktTimer.Tick += new System.EventHandler(this.OptionTCAktTimer_Tick);
            // 
            // OptionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(445, 359);
            this.Controls.Add(this.OptionOKButton);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "OptionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OptionForm_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.OptionTCPage.ResumeLayout(false);
            this.OptionTCPage.PerformLayout();
            this.OptionTCAktGroupBox.ResumeLayout(false);
            this.OptionTCAktGroupBox.PerformLayout();
            this.OptionTCChannelGroupBox.ResumeLayout(false);
            this.OptionTCChannelGroupBox.PerformLayout();
            this.OptionSerialPage.ResumeLayout(false);
            this.OptionSerialPage.PerformLayout();
            this.OptionMidiPage.ResumeLayout(false);
            this.OptionMidiPage.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage OptionTCPage;
        private System.Windows.Forms.Button OptionOKButton;
        private System.Windows.Forms.GroupBox OptionTCChannelGroupBox;
        private System.Windows.Forms.RadioButton OptionTCRightRadioButton;
        private System.Windows.Forms.RadioButton OptionTCLeftRadioButton;
        private System.Windows.Forms.ComboBox OptionTCAudioInComboBox;
        private System.Windows.Forms.Label OptionTCAudioInLabel;
        private System.Windows.Forms.CheckBox OptionTCEnableCheckBox;
        private System.Windows.Forms.GroupBox OptionTCAktGroupBox;
        private System.Windows.Forms.Label OptionTCAktLabel;
        private System.Windows.Forms.Timer OptionTCAktTimer;
        private System.Windows.Forms.TabPage OptionSerialPage;
        private System.Windows.Forms.TextBox SerialSettingsBaudEdit;
        private System.Windows.Forms.ComboBox SerialSettingsParityCombo;
        private System.Windows.Forms.Label SerialSettingsParityLabel;
        private System.Windows.Forms.Button SerialSettingsClearButton;
        private System.Windows.Forms.RichTextBox SerialSettingsMonitorEdit;
        private System.Windows.Forms.Label SerialSettingsMonitorLabel;
        private System.Windows.Forms.TextBox SerialSettingsCmdEdit;
        private System.Windows.Forms.ComboBox SerialSettingsBitsCombo;
        private System.Windows.Forms.ComboBox SerialSettingsStopBitsCombo;
        private System.Windows.Forms.ComboBox SerialSettingsPortCombo;
        private System.Windows.Forms.Label SerialSettingsCommandLength;
        private System.Windows.Forms.Label SerialSettingsPortLabel;
        private System.Windows.Forms.Label SerialSettingsStopBitsLabel;
        private System.Windows.Forms.Label SerialSettingsBitsLabel;
        private System.Windows.Forms.Label SerialSettingsBaudrateLabel;
        private System.Windows.Forms.CheckBox SerialSettingsEnableCheckBox;
        private System.Windows.Forms.TabPage OptionMidiPage;
        private System.Windows.Forms.Label MidiOutputDeviceLabel;
        private System.Windows.Forms.Label MidiInputDeviceLabel;
        private System.Windows.Forms.CheckedListBox MidiInListBox;
        private System.Windows.Forms.CheckedListBox MidiOutListBox;
    }
}
