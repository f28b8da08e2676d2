using System.Drawing;
using System.Windows.Forms;

namespace BelmeNix
{
  partial class PlayerButton
  {
    private System.ComponentModel.IContainer components = null;
    private Timer DisplayRefreshTimer, stopbuttontimer;
    private Button PlaySignButton, StopButton, BreakButton, LoopPlayButton, SinglePlayButton, NextPlayButton, VoxButton, PlayTimeButton, RemainTimeButton, SettingsMenuButton,
      OutPageButton, Volume_Pan_Button, MenuButton, EditButton, LoadButton, ChangeButton, DeleteButton, OutputButton,
      EditIN, EditOUT, EditExit, EditPlayLoop, EditPlayStart, EditPlayEnd, EditFastBack, EditBack, EditForward, EditFastForward, EditTime,
      StartClrAllButton, StopClrAllButton, NextClrAllButton, SerialSettingsStartClearButton, SerialSettingsBreakClearButton, SerialSettingsStopClearButton;
    private TextBox TitelTextBox, TimeTextBox, TCHourTextBox, TCMinTextBox, TCSecTextBox, TCFrameTextBox, FadeInTextBox, FadeOutTextBox, SerialStartEdit, SerialBreakEdit, SerialStopEdit;
    private PictureBox WaveformPicture, MovePictureBox;
    private FlowLayoutPanel MenuLayoutPanel;
    private Panel OutputPanel, Vol_Pan_Panel, EditPanel, MenuPanel;
    private TrackBar VolumeTrack, BalanceTrack;
    private Label VolumeText, BalanceText, PrerollLabel, MidiPlayLabel, MidiStopLabel, MidiBreakLabel, MidiInDeviceOK, MidiOutDeviceOK, MidiOutStopLabel;
    private TabControl MenuTabControl;
    private TabPage MTCtrlTimecode, MTCtrlStart, MTCtrlStop, MTCtrlNext, MTCtrlFade, MTCtrlMidiIn, MTCtrlMidiOut, MTCtrlSerial, MTCtrlVox;
    private CheckBox TCEnableCheckBox, FadeInCheckBox, FadeOutCheckBox, MidiEnableCheckBox, PlayVelocityCheck, MidiOutPlayEnableCheckBox, MidiOutStopEnableCheckBox,
      SerialEnableCheckBox, SerialReadStartCheckBox, SerialReadBreakCheckBox, SerialReadStopCheckBox, VoxEnableCheckBox;
    private RadioButton RadioButton24, RadioButton25, RadioButton30df, RadioButton30, FadeOutWithRadioButton, FadeOutNextRadioButton,
      SecondKeyPlayRadioButton, SecondKeyStopRadioButton, SecondKeyBreakRadioButton, VoxLeftRadioButton, VoxRightRadioButton, VoxPulseOnOff, VoxPulseOn, VoxVoxOnOff;
    private GroupBox FadeOutGroupBox, SecondKeyGroupBox, VoxChannelGroupBox, VoxStartGroupBox;
    private ComboBox OutputCombo, TCOutComboBox, PrerollCombo, MidiInDeviceCombo, PlayChannelCombo, PlayValueCombo, PlayDirectionCombo,
      StopChannelCombo, StopValueCombo, StopDirectionCombo, BreakChannelCombo, BreakValueCombo, BreakDirectionCombo, MidiOutDeviceCombo,
      MidiOutPlayTypeCombo, MidiOutPlayChannelCombo, MidiOutPlayValueCombo, MidiOutPlayVelocityCombo,
      MidiOutStopTypeCombo, MidiOutStopChannelCombo, MidiOutStopValueCombo, MidiOutStopVelocityCombo, VoxAudioDeviceCombo;
    private CheckedListBox StartListBox, StopCheckListBox, NextCheckListBox;

    private void InitializeComponent()
    {
      void Place(Control c, Control p, int x, int y, int w, int h, string t = null)
      {
        c.SetBounds(x, y, w, h);
        c.Margin = Padding.Empty;
        if (t != null) c.Text = t;
        if (c is ComboBox b) b.DropDownStyle = ComboBoxStyle.DropDownList;
        p.Controls.Add(c);
      }
      object[] Numbers(int from, int count)
      {
        object[] n = new object[count];
        for (int i = 0; i < count; i++) n[i] = (from + i).ToString();
        return n;
      }

      components = new System.ComponentModel.Container();
      DisplayRefreshTimer = new Timer(components) { Interval = 100 };
      stopbuttontimer = new Timer(components);
      Size = new Size(312, 202);
      BorderStyle = BorderStyle.FixedSingle;
      BackColor = Color.WhiteSmoke;

      Place(MenuLayoutPanel = new FlowLayoutPanel { Font = new Font(FontFamily.GenericSansSerif, 7) }, this, 0, 0, 288, 22);
      Place(OutPageButton = new Button(), MenuLayoutPanel, 0, 0, 41, 22);
      Place(Volume_Pan_Button = new Button(), MenuLayoutPanel, 0, 0, 41, 22);
      Place(MenuButton = new Button(), MenuLayoutPanel, 0, 0, 41, 22);
      Place(EditButton = new Button(), MenuLayoutPanel, 0, 0, 41, 22);
      Place(LoadButton = new Button(), MenuLayoutPanel, 0, 0, 41, 22);
      Place(ChangeButton = new Button(), MenuLayoutPanel, 0, 0, 41, 22);
      Place(DeleteButton = new Button(), MenuLayoutPanel, 0, 0, 41, 22);

      Place(OutputPanel = new Panel(), this, 0, 24, 250, 70);
      Place(OutputCombo = new ComboBox(), OutputPanel, 4, 8, 242, 21);
      Place(OutputButton = new Button(), OutputPanel, 4, 38, 80, 24, "OK");

      Place(EditPanel = new Panel(), this, 0, 24, 250, 70);
      Place(EditIN = new Button(), EditPanel, 2, 2, 40, 32, "IN");
      Place(EditOUT = new Button(), EditPanel, 43, 2, 40, 32, "OUT");
      Place(EditPlayStart = new Button(), EditPanel, 84, 2, 40, 32, "[>");
      Place(EditPlayLoop = new Button(), EditPanel, 125, 2, 40, 32);
      Place(EditPlayEnd = new Button(), EditPanel, 166, 2, 40, 32, ">]");
      Place(EditTime = new Button(), EditPanel, 207, 2, 41, 32, "2s");
      Place(EditFastBack = new Button(), EditPanel, 2, 36, 48, 32, "<<");
      Place(EditBack = new Button(), EditPanel, 51, 36, 48, 32, "<");
      Place(EditForward = new Button(), EditPanel, 100, 36, 48, 32, ">");
      Place(EditFastForward = new Button(), EditPanel, 149, 36, 48, 32, ">>");
      Place(EditExit = new Button(), EditPanel, 198, 36, 50, 32);

      Place(Vol_Pan_Panel = new Panel(), this, 0, 24, 236, 94);
      Place(VolumeTrack = new TrackBar { Minimum = -60, Maximum = 10, TickFrequency = 10 }, Vol_Pan_Panel, 0, 0, 190, 45);
      Place(VolumeText = new Label(), Vol_Pan_Panel, 192, 12, 44, 20);
      Place(BalanceTrack = new TrackBar { Minimum = -60, Maximum = 60, TickFrequency = 10 }, Vol_Pan_Panel, 0, 47, 190, 45);
      Place(BalanceText = new Label(), Vol_Pan_Panel, 192, 59, 44, 20);

      Place(MenuPanel = new Panel(), this, 0, 24, 310, 176);
      Place(MenuTabControl = new TabControl(), MenuPanel, 0, 0, 310, 176);
      MenuTabControl.TabPages.AddRange(new[] { MTCtrlTimecode = new TabPage("TC"), MTCtrlStart = new TabPage(), MTCtrlStop = new TabPage(),
        MTCtrlNext = new TabPage(), MTCtrlFade = new TabPage(), MTCtrlMidiIn = new TabPage(), MTCtrlMidiOut = new TabPage(),
        MTCtrlSerial = new TabPage(), MTCtrlVox = new TabPage() });

      Place(TCEnableCheckBox = new CheckBox(), MTCtrlTimecode, 4, 4, 120, 20);
      Place(TCHourTextBox = new TextBox(), MTCtrlTimecode, 4, 28, 24, 20);
      Place(TCMinTextBox = new TextBox(), MTCtrlTimecode, 30, 28, 24, 20);
      Place(TCSecTextBox = new TextBox(), MTCtrlTimecode, 56, 28, 24, 20);
      Place(TCFrameTextBox = new TextBox(), MTCtrlTimecode, 82, 28, 24, 20);
      Place(RadioButton24 = new RadioButton(), MTCtrlTimecode, 4, 52, 44, 20, "24");
      Place(RadioButton25 = new RadioButton(), MTCtrlTimecode, 50, 52, 44, 20, "25");
      Place(RadioButton30df = new RadioButton(), MTCtrlTimecode, 96, 52, 56, 20, "30df");
      Place(RadioButton30 = new RadioButton(), MTCtrlTimecode, 154, 52, 44, 20, "30");
      Place(PrerollLabel = new Label(), MTCtrlTimecode, 210, 56, 88, 18);
      Place(TCOutComboBox = new ComboBox(), MTCtrlTimecode, 4, 76, 200, 21);
      Place(PrerollCombo = new ComboBox(), MTCtrlTimecode, 210, 76, 50, 21);

      Place(StartListBox = new CheckedListBox(), MTCtrlStart, 4, 4, 220, 124);
      Place(StartClrAllButton = new Button(), MTCtrlStart, 228, 4, 66, 24);
      Place(StopCheckListBox = new CheckedListBox(), MTCtrlStop, 4, 4, 220, 124);
      Place(StopClrAllButton = new Button(), MTCtrlStop, 228, 4, 66, 24);
      Place(NextCheckListBox = new CheckedListBox(), MTCtrlNext, 4, 4, 220, 124);
      Place(NextClrAllButton = new Button(), MTCtrlNext, 228, 4, 66, 24);

      Place(FadeInCheckBox = new CheckBox(), MTCtrlFade, 4, 4, 88, 20);
      Place(FadeInTextBox = new TextBox(), MTCtrlFade, 94, 4, 60, 20);
      Place(FadeOutCheckBox = new CheckBox(), MTCtrlFade, 4, 28, 88, 20);
      Place(FadeOutTextBox = new TextBox(), MTCtrlFade, 94, 28, 60, 20);
      Place(FadeOutGroupBox = new GroupBox(), MTCtrlFade, 4, 52, 290, 42);
      Place(FadeOutWithRadioButton = new RadioButton(), FadeOutGroupBox, 6, 16, 130, 20);
      Place(FadeOutNextRadioButton = new RadioButton(), FadeOutGroupBox, 140, 16, 140, 20);
      Place(SecondKeyGroupBox = new GroupBox(), MTCtrlFade, 4, 96, 290, 42);
      Place(SecondKeyPlayRadioButton = new RadioButton(), SecondKeyGroupBox, 6, 16, 90, 20);
      Place(SecondKeyStopRadioButton = new RadioButton(), SecondKeyGroupBox, 100, 16, 90, 20);
      Place(SecondKeyBreakRadioButton = new RadioButton(), SecondKeyGroupBox, 194, 16, 90, 20);

      Place(MidiEnableCheckBox = new CheckBox(), MTCtrlMidiIn, 4, 4, 80, 20);
      Place(MidiInDeviceCombo = new ComboBox(), MTCtrlMidiIn, 88, 4, 180, 21);
      Place(MidiInDeviceOK = new Label(), MTCtrlMidiIn, 272, 4, 22, 21);
      Place(MidiPlayLabel = new Label(), MTCtrlMidiIn, 4, 33, 44, 18);
      Place(PlayChannelCombo = new ComboBox(), MTCtrlMidiIn, 50, 30, 56, 21);
      Place(PlayValueCombo = new ComboBox(), MTCtrlMidiIn, 110, 30, 52, 21);
      Place(PlayDirectionCombo = new ComboBox(), MTCtrlMidiIn, 166, 30, 76, 21);
      Place(PlayVelocityCheck = new CheckBox(), MTCtrlMidiIn, 246, 30, 50, 20);
      Place(MidiStopLabel = new Label(), MTCtrlMidiIn, 4, 59, 44, 18);
      Place(StopChannelCombo = new ComboBox(), MTCtrlMidiIn, 50, 56, 56, 21);
      Place(StopValueCombo = new ComboBox(), MTCtrlMidiIn, 110, 56, 52, 21);
      Place(StopDirectionCombo = new ComboBox(), MTCtrlMidiIn, 166, 56, 76, 21);
      Place(MidiBreakLabel = new Label(), MTCtrlMidiIn, 4, 85, 44, 18);
      Place(BreakChannelCombo = new ComboBox(), MTCtrlMidiIn, 50, 82, 56, 21);
      Place(BreakValueCombo = new ComboBox(), MTCtrlMidiIn, 110, 82, 52, 21);
      Place(BreakDirectionCombo = new ComboBox(), MTCtrlMidiIn, 166, 82, 76, 21);

      Place(MidiOutDeviceCombo = new ComboBox(), MTCtrlMidiOut, 4, 4, 262, 21);
      Place(MidiOutDeviceOK = new Label(), MTCtrlMidiOut, 272, 4, 22, 21);
      Place(MidiOutPlayEnableCheckBox = new CheckBox(), MTCtrlMidiOut, 4, 30, 56, 20);
      Place(MidiOutPlayTypeCombo = new ComboBox(), MTCtrlMidiOut, 62, 30, 92, 21);
      Place(MidiOutPlayChannelCombo = new ComboBox(), MTCtrlMidiOut, 158, 30, 42, 21);
      Place(MidiOutPlayValueCombo = new ComboBox(), MTCtrlMidiOut, 204, 30, 44, 21);
      Place(MidiOutPlayVelocityCombo = new ComboBox(), MTCtrlMidiOut, 252, 30, 44, 21);
      Place(MidiOutStopEnableCheckBox = new CheckBox(), MTCtrlMidiOut, 4, 56, 16, 20);
      Place(MidiOutStopLabel = new Label(), MTCtrlMidiOut, 20, 59, 40, 18);
      Place(MidiOutStopTypeCombo = new ComboBox(), MTCtrlMidiOut, 62, 56, 92, 21);
      Place(MidiOutStopChannelCombo = new ComboBox(), MTCtrlMidiOut, 158, 56, 42, 21);
      Place(MidiOutStopValueCombo = new ComboBox(), MTCtrlMidiOut, 204, 56, 44, 21);
      Place(MidiOutStopVelocityCombo = new ComboBox(), MTCtrlMidiOut, 252, 56, 44, 21);

      Place(SerialEnableCheckBox = new CheckBox(), MTCtrlSerial, 4, 4, 100, 20);
      Place(SerialReadStartCheckBox = new CheckBox(), MTCtrlSerial, 4, 30, 70, 20);
      Place(SerialStartEdit = new TextBox(), MTCtrlSerial, 78, 30, 150, 20);
      Place(SerialSettingsStartClearButton = new Button(), MTCtrlSerial, 232, 29, 62, 22);
      Place(SerialReadBreakCheckBox = new CheckBox(), MTCtrlSerial, 4, 56, 70, 20);
      Place(SerialBreakEdit = new TextBox(), MTCtrlSerial, 78, 56, 150, 20);
      Place(SerialSettingsBreakClearButton = new Button(), MTCtrlSerial, 232, 55, 62, 22);
      Place(SerialReadStopCheckBox = new CheckBox(), MTCtrlSerial, 4, 82, 70, 20);
      Place(SerialStopEdit = new TextBox(), MTCtrlSerial, 78, 82, 150, 20);
      Place(SerialSettingsStopClearButton = new Button(), MTCtrlSerial, 232, 81, 62, 22);

      Place(VoxEnableCheckBox = new CheckBox(), MTCtrlVox, 4, 4, 60, 20);
      Place(VoxAudioDeviceCombo = new ComboBox(), MTCtrlVox, 68, 4, 226, 21);
      Place(VoxChannelGroupBox = new GroupBox(), MTCtrlVox, 4, 30, 110, 44);
      Place(VoxLeftRadioButton = new RadioButton(), VoxChannelGroupBox, 6, 16, 48, 20);
      Place(VoxRightRadioButton = new RadioButton(), VoxChannelGroupBox, 56, 16, 50, 20);
      Place(VoxStartGroupBox = new GroupBox(), MTCtrlVox, 120, 30, 174, 84);
      Place(VoxPulseOnOff = new RadioButton(), VoxStartGroupBox, 6, 16, 160, 20);
      Place(VoxPulseOn = new RadioButton(), VoxStartGroupBox, 6, 38, 160, 20);
      Place(VoxVoxOnOff = new RadioButton(), VoxStartGroupBox, 6, 60, 160, 20);

      Place(MovePictureBox = new PictureBox { BackColor = Color.DarkGray, Cursor = Cursors.SizeAll }, this, 0, 0, 20, 22);
      Place(TitelTextBox = new TextBox { ReadOnly = true, Cursor = Cursors.Hand }, this, 22, 0, 264, 22);
      Place(SettingsMenuButton = new Button(), this, 288, 0, 22, 22, "...");
      Place(PlaySignButton = new Button { Font = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold) }, this, 0, 24, 250, 70);
      Place(StopButton = new Button(), this, 252, 24, 58, 34);
      Place(BreakButton = new Button(), this, 252, 60, 58, 34);
      Place(TimeTextBox = new TextBox { ReadOnly = true }, this, 0, 96, 86, 22);
      Place(PlayTimeButton = new Button(), this, 87, 96, 36, 22);
      Place(RemainTimeButton = new Button(), this, 124, 96, 36, 22);
      Place(SinglePlayButton = new Button(), this, 161, 96, 37, 22, "1x");
      Place(LoopPlayButton = new Button(), this, 199, 96, 37, 22);
      Place(NextPlayButton = new Button(), this, 237, 96, 37, 22);
      Place(VoxButton = new Button(), this, 275, 96, 35, 22);
      Place(WaveformPicture = new PictureBox(), this, 0, 120, 310, 80);

      MenuLayoutPanel.Visible = OutputPanel.Visible = EditPanel.Visible = Vol_Pan_Panel.Visible = MenuPanel.Visible = false;
      foreach (CheckedListBox l in new[] { StartListBox, StopCheckListBox, NextCheckListBox }) l.CheckOnClick = true;
      foreach (ComboBox c in new[] { PlayValueCombo, StopValueCombo, BreakValueCombo, MidiOutPlayValueCombo, MidiOutPlayVelocityCombo, MidiOutStopValueCombo, MidiOutStopVelocityCombo })
        c.Items.AddRange(Numbers(0, 128));
      foreach (ComboBox c in new[] { PlayChannelCombo, StopChannelCombo, BreakChannelCombo })
      {
        c.Items.Add("any");
        c.Items.AddRange(Numbers(1, 16));
      }
      foreach (ComboBox c in new[] { PlayDirectionCombo, StopDirectionCombo, BreakDirectionCombo }) c.Items.AddRange(new object[] { "Note On", "Note Off" });
      foreach (ComboBox c in new[] { MidiOutPlayTypeCombo, MidiOutStopTypeCombo }) c.Items.AddRange(new object[] { "Note On", "Note Off", "Control Change", "Program Change" });
      MidiOutPlayChannelCombo.Items.AddRange(Numbers(1, 16));
      MidiOutStopChannelCombo.Items.AddRange(Numbers(1, 16));
      PrerollCombo.Items.AddRange(Numbers(0, 11));

      DisplayRefreshTimer.Tick += DisplayRefreshTimer_Tick;
      stopbuttontimer.Tick += stopbuttontimer_Tick;
      OutPageButton.Click += OutPageButton_Click;
      Volume_Pan_Button.Click += Volume_Pan_Button_Click;
      MenuButton.Click += MenuButton_Click;
      EditButton.Click += EditButton_Click;
      LoadButton.Click += LoadButton_Click;
      ChangeButton.Click += ChangeButton_Click;
      DeleteButton.Click += DeleteButton_Click;
      OutputCombo.SelectedIndexChanged += OutputCombo_SelectedIndexChanged;
      OutputButton.Click += OutputButton_Click;
      EditIN.Click += EditIN_Click;
      EditOUT.Click += EditOUT_Click;
      EditPlayStart.Click += EditPlayStart_Click;
      EditPlayLoop.Click += EditPlayLoop_Click;
      EditPlayEnd.Click += EditPlayEnd_Click;
      EditTime.Click += EditTime_Click;
      EditFastBack.Click += EditFastBack_Click;
      EditBack.Click += EditBack_Click;
      EditForward.Click += EditForward_Click;
      EditFastForward.Click += EditFastForward_Click;
      EditExit.Click += EditExit_Click;
      Vol_Pan_Panel.Paint += Vol_Pan_Panel_Paint;
      VolumeTrack.ValueChanged += VolumeTrack_ValueChanged;
      BalanceTrack.ValueChanged += BalanceTrack_ValueChanged;
      MenuPanel.Paint += MenuPanel_Paint;
      MenuTabControl.SelectedIndexChanged += MenuTabControl_SelectedIndexChanged;
      MTCtrlTimecode.Leave += MTCtrlTimecode_Leave;
      MTCtrlNext.Leave += MTCtrlNext_Leave;
      TCEnableCheckBox.CheckedChanged += TCEnableCheckBox_CheckedChanged;
      TCHourTextBox.KeyDown += TCHourTextBox_KeyDown;
      RadioButton24.CheckedChanged += RadioButton24_CheckedChanged;
      RadioButton25.CheckedChanged += RadioButton25_CheckedChanged;
      RadioButton30df.CheckedChanged += RadioButton30df_CheckedChanged;
      RadioButton30.CheckedChanged += RadioButton30_CheckedChanged;
      TCOutComboBox.SelectedIndexChanged += TCOutComboBox_SelectedIndexChanged;
      PrerollCombo.SelectedIndexChanged += PrerollCombo_SelectedIndexChanged;
      StartListBox.ItemCheck += StartListBox_ItemCheck;
      StopCheckListBox.ItemCheck += StopCheckListBox_ItemCheck;
      NextCheckListBox.ItemCheck += NextCheckListBox_ItemCheck;
      StartClrAllButton.Click += StartClrAllButton_Click;
      StopClrAllButton.Click += StopClrAllButton_Click;
      NextClrAllButton.Click += NextClrAllButton_Click;
      FadeInCheckBox.CheckedChanged += FadeInCheckBox_CheckedChanged;
      FadeInTextBox.KeyPress += FadeInTextBox_KeyPress;
      FadeInTextBox.Leave += FadeInTextBox_Leave;
      FadeOutCheckBox.CheckedChanged += FadeOutCheckBox_CheckedChanged;
      FadeOutTextBox.KeyPress += FadeOutTextBox_KeyPress;
      FadeOutTextBox.Leave += FadeOutTextBox_Leave;
      FadeOutWithRadioButton.CheckedChanged += FadeOutWithRadioButton_CheckedChanged;
      FadeOutNextRadioButton.CheckedChanged += FadeOutNextRadioButton_CheckedChanged;
      SecondKeyPlayRadioButton.CheckedChanged += SecondKeyPlayRadioButton_CheckedChanged;
      SecondKeyStopRadioButton.CheckedChanged += SecondKeyStopRadioButton_CheckedChanged;
      SecondKeyBreakRadioButton.CheckedChanged += SecondKeyBreakRadioButton_CheckedChanged;
      MidiEnableCheckBox.CheckedChanged += MidiEnableCheckBox_CheckedChanged;
      MidiInDeviceCombo.SelectedIndexChanged += MidiInDeviceCombo_SelectedIndexChanged;
      PlayChannelCombo.SelectedIndexChanged += PlayChannelCombo_SelectedIndexChanged;
      PlayValueCombo.SelectedIndexChanged += PlayValueCombo_SelectedIndexChanged;
      PlayDirectionCombo.SelectedIndexChanged += PlayDirectionCombo_SelectedIndexChanged;
      PlayVelocityCheck.CheckedChanged += PlayVelocityCheck_CheckedChanged;
      StopChannelCombo.SelectedIndexChanged += StopChannelCombo_SelectedIndexChanged;
      StopValueCombo.SelectedIndexChanged += StopValueCombo_SelectedIndexChanged;
      StopDirectionCombo.SelectedIndexChanged += StopDirectionCombo_SelectedIndexChanged;
      BreakChannelCombo.SelectedIndexChanged += BreakChannelCombo_SelectedIndexChanged;
      BreakValueCombo.SelectedIndexChanged += BreakValueCombo_SelectedIndexChanged;
      BreakDirectionCombo.SelectedIndexChanged += BreakDirectionCombo_SelectedIndexChanged;
      MidiOutDeviceCombo.SelectedIndexChanged += MidiOutDeviceCombo_SelectedIndexChanged;
      MidiOutPlayEnableCheckBox.CheckedChanged += MidiOutPlayEnableCheckBox_CheckedChanged;
      MidiOutPlayTypeCombo.SelectedIndexChanged += MidiOutPlayTypeCombo_SelectedIndexChanged;
      MidiOutPlayChannelCombo.SelectedIndexChanged += MidiOutPlayChannelCombo_SelectedIndexChanged;
      MidiOutPlayValueCombo.SelectedIndexChanged += MidiOutPlayValueCombo_SelectedIndexChanged;
      MidiOutPlayVelocityCombo.SelectedIndexChanged += MidiOutPlayVelocityCombo_SelectedIndexChanged;
      MidiOutStopEnableCheckBox.CheckedChanged += MidiOutStopEnableCheckBox_CheckedChanged;
      MidiOutStopLabel.Click += MidiOutStopLabel_Click;
      MidiOutStopTypeCombo.SelectedIndexChanged += MidiOutStopTypeCombo_SelectedIndexChanged;
      MidiOutStopChannelCombo.SelectedIndexChanged += MidiOutStopChannelCombo_SelectedIndexChanged;
      MidiOutStopValueCombo.SelectedIndexChanged += MidiOutStopValueCombo_SelectedIndexChanged;
      MidiOutStopVelocityCombo.SelectedIndexChanged += MidiOutStopVelocityCombo_SelectedIndexChanged;
      SerialEnableCheckBox.CheckedChanged += SerialEnableCheckBox_CheckedChanged;
      SerialReadStartCheckBox.CheckedChanged += SerialReadStartCheckBox_CheckedChanged;
      SerialReadBreakCheckBox.CheckedChanged += SerialReadBreakCheckBox_CheckedChanged;
      SerialReadStopCheckBox.CheckedChanged += SerialReadStopCheckBox_CheckedChanged;
      SerialSettingsStartClearButton.Click += SerialSettingsStartClearButton_Click;
      SerialSettingsBreakClearButton.Click += SerialSettingsBreakClearButton_Click;
      SerialSettingsStopClearButton.Click += SerialSettingsStopClearButton_Click;
      VoxEnableCheckBox.CheckedChanged += VoxEnableCheckBox_CheckedChanged;
      VoxAudioDeviceCombo.SelectedIndexChanged += VoxAudioDeviceCombo_SelectedIndexChanged;
      VoxRightRadioButton.CheckedChanged += VoxRightRadioButton_CheckedChanged;
      VoxPulseOnOff.CheckedChanged += VoxPulseOnOff_CheckedChanged;
      VoxPulseOn.CheckedChanged += VoxPulseOn_CheckedChanged;
      VoxVoxOnOff.CheckedChanged += VoxVoxOnOff_CheckedChanged;
      MovePictureBox.MouseDown += MovePictureBox_MouseDown;
      MovePictureBox.MouseUp += MovePictureBox_MouseUp;
      MovePictureBox.MouseLeave += MovePictureBox_MouseLeave;
      MovePictureBox.MouseMove += MovePictureBox_MouseMove;
      TitelTextBox.KeyPress += TitelTextBox_KeyPress;
      TitelTextBox.Leave += TitelTextBox_Leave;
      TitelTextBox.MouseDoubleClick += TitelTextBox_MouseDoubleClick;
      TitelTextBox.TextChanged += TitelTextBox_TextChanged;
      SettingsMenuButton.Click += SettingsMenuButton_Click;
      PlaySignButton.MouseDown += PlaySignButton_MouseDown;
      PlaySignButton.KeyDown += PlaySignButton_KeyDown;
      PlaySignButton.Leave += PlaySignButton_Leave;
      PlaySignButton.Paint += PlaySignButton_Paint;
      StopButton.Click += StopButton_Click;
      BreakButton.Click += BreakButton_Click;
      PlayTimeButton.Click += PlayTimeButton_Click;
      RemainTimeButton.Click += RemainTimeButton_Click;
      SinglePlayButton.Click += SinglePlayButton_Click;
      LoopPlayButton.Click += LoopPlayButton_Click;
      NextPlayButton.Click += NextPlayButton_Click;
      VoxButton.Click += VoxButton_Click;
      WaveformPicture.MouseDown += WaveformPicture_MouseDown;
      WaveformPicture.MouseMove += WaveformPicture_MouseMove;
      WaveformPicture.MouseUp += WaveformPicture_MouseUp;
    }
  }
}
