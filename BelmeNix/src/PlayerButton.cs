using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NAudio.Midi;
using NordeLix;
using BRAVEVIA;

namespace BelmeNix
{
  public partial class PlayerButton : UserControl
  {
    /// <summary>
    /// The language reader and handle last given to ChangeLanguage, kept so later texts can be read
    /// from the same file.
    /// </summary>
    private bravevia bravevia;
    private int xml_handle;
    /// <summary>
    /// The engine object; every call passes audio_handle, and its stopplaying and OnVoxChanged
    /// events are joined in the constructor.
    /// </summary>
    private NativeMethods nordelix;
    // -1 while no file is loaded.
    private int audio_handle = -1;
    /// <summary>
    /// Holds both what is saved (devices, fades, trim points, MIDI values) and what only lives
    /// while running (is_pause, start_position, drag flags, flash counter, mouse positions).
    /// </summary>
    private button_settings bsett;
    private string buttonname = "";
    /// <summary>
    /// The path reported by getFilename; the saved-button constructor sets it before loading.
    /// </summary>
    private string buttonfilename = "";

    /// <summary>
    /// wavegraph draws on wavebit the plain waveform from MakeWaveForm; it is the clean background
    /// copied into the shown picture on every redraw.
    /// </summary>
    private Bitmap wavebit;
    private Graphics wavegraph;
    /// <summary>
    /// picturegraph draws the shown frame: ClearWaveformPicture copies wavebit into it and adds
    /// shading and markers, and DrawProgressBar adds the progress band.
    /// </summary>
    private Bitmap picturebit;
    private Graphics picturegraph;

    // One entry per other button, in the order of StartListBox, StopCheckListBox and NextCheckListBox.
    private players[] StartDevices = new players[0];
    private players[] StopDevices = new players[0];
    /// <summary>
    /// Only entries whose selected is set count; NextPlayStart sends their numbers when this button
    /// stops in Next mode.
    /// </summary>
    private players[] NextDevices = new players[0];

    private int[] midi_in_adr = new int[0];
    private int[] midi_in_enabled = new int[0];
    private bool[] midi_in_exists = new bool[0];
    private int[] midi_out_adr = new int[0];
    private int[] midi_out_enabled = new int[0];
    private bool[] midi_out_exists = new bool[0];

    private int vox_dev_handle = -1;
    /// <summary>
    /// The name of the chosen VOX input, set by setVoxDeviceName and read back by getVoxDeviceName.
    /// </summary>
    private string vox_dev_name = "";
    private bool vox_real_value = false;
    /// <summary>
    /// Cleared by StopButton_Click and by the end-of-clip handler, so a stop of either kind ends
    /// the VOX on state.
    /// </summary>
    private bool vox_on_off = false;
    private bool old_vox_value = false;

    /// <summary>
    /// True means the next StopButton_Click starts a fade if one is set; false while a fade runs,
    /// so the next call, from the timer or a second press, stops hard. nordelix_stopplaying also
    /// reads it so the Next chain is not started twice.
    /// </summary>
    private bool stopbuttonfirst = true;
    /// <summary>
    /// Set on each refresh tick while playing and read by getPlayProgress; it keeps its last value
    /// while stopped.
    /// </summary>
    private int playback_time_percent = 0;

    /// <summary>
    /// Loaded once in the constructor; each mode button swaps between its selected and nonselected
    /// image.
    /// </summary>
    private Image loopplayselected;
    private Image loopplaynonselected;
    private Image singleplayselected;
    private Image singleplaynonselected;
    private Image nextplayselected;
    private Image nextplaynonselected;
    private Image voxselected;
    private Image voxnonselected;

    public event Del_ButtonChangeSign changesign;
    /// <summary>
    /// Carries the numbers of the buttons to start, collected by NextPlayStart.
    /// </summary>
    public event Del_ExternPlayNumbers extplaynumbers;
    public event Del_ExternStopNumbers extstopnumbers;
    public event Del_ButtonChangeName buttonchangename;
    public event Del_DeletePlayerButton deleteplayerbutton;
    public event Del_RequestMidiArgs ReqMidiEvent;
    public event Del_SendMidi sendmidi;
    public event Del_OnNewLog OnNewLog;

    /// <summary>
    /// A new button without a file, numbered nr.
    /// </summary>
    public PlayerButton(bravevia bravevia, int xml_handle, int nr)
    {
      // Must run first: every control and both timers touched below come from it.
      InitializeComponent();

      nordelix = new NativeMethods();
      nordelix.stopplaying += new NativeMethods.Del_StopPlaying(nordelix_stopplaying);
      // The engine reports the clip end and VOX changes through these events; the handlers keep
      // the control's state in step.
      nordelix.OnVoxChanged += new NativeMethods.Del_VoxChanged(nordelix_OnVoxChanged);

      // Loading a saved button raises buttonchangename and may send the MIDI stop before the owner
      // has joined the events, which are raised without a null check; so the button listens
      // itself, and its own name follows buttonchangename.
      buttonchangename += new Del_ButtonChangeName(PlayerButton_buttonchangename);
      sendmidi += new Del_SendMidi(PlayerButton_NoListener);

      // The images come from an Images folder beside the program; Image.FromFile throws when a
      // file is missing, so construction fails then.
      string path = Application.StartupPath + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar;
      loopplayselected = Image.FromFile(path + "loopplayselected.png");
      loopplaynonselected = Image.FromFile(path + "loopplaynonselected.png");
      singleplayselected = Image.FromFile(path + "singleplayselected.png");
      singleplaynonselected = Image.FromFile(path + "singleplaynonselected.png");
      nextplayselected = Image.FromFile(path + "nextplayselected.png");
      nextplaynonselected = Image.FromFile(path + "nextplaynonselected.png");
      voxselected = Image.FromFile(path + "voxselected.png");
      voxnonselected = Image.FromFile(path + "voxnonselected.png");

      // The defaults of a new button are those MainWindow.ReadButton gives to older files.
      bsett.buttonnumber = nr;
      bsett.single_play = true;
      bsett.output_device = 0;
      // -1 leaves the timecode output unset; MenuButton_Click picks the first device the first
      // time the menu opens.
      bsett.tc_output_device = -1;
      bsett.fps = 25;
      // -1 marks IN and OUT as unset; the edit code then places their markers at the picture
      // edges.
      bsett.in_position = -1;
      bsett.out_position = -1;
      // Edit play length in ms; EditTime_Click steps it through 2000, 4000, 6000 and 8000.
      bsett.edit_time = 2000;
      bsett.fade_in_time = 3000;
      bsett.fade_out_time = 10000;
      bsett.midi_play_channel = -1;
      bsett.midi_stop_channel = -1;
      bsett.midi_break_channel = -1;
      bsett.start_next_with_fadeout = true;
      bsett.vox_dev_num = -1;
      bsett.vox_start_type = 2;
      bsett.vox_left_channel = true;
      bsett.midi_in_device = -1;
      bsett.midi_out_device = -1;
      bsett.midi_in_device_index = -1;
      bsett.midi_out_device_index = -1;
      // 127 is the highest MIDI velocity.
      bsett.midi_out_play_velocity = 127;
      bsett.midi_out_stop_velocity = 127;

      // Sets every text and keeps the language reader for later use.
      ChangeLanguage(bravevia, xml_handle);

      // The VOX inputs are listed here so setVoxDeviceName can later find a saved name among them.
      VoxAudioDeviceCombo.Items.AddRange(nordelix.getAudioInputDevices());
      ClearAllPlayButtons();
      // Matches single_play set above, so a new button starts in single-play mode.
      SinglePlayButton.BackgroundImage = singleplayselected;
      VoxButton.BackgroundImage = voxnonselected;
      // The number goes into the title with an empty name; the saved-button constructor calls this
      // again with the stored name.
      ButtonChangeName(nr, "");
    }

    /// <summary>
    /// A saved button: its settings, its name and its file.
    /// </summary>
    public PlayerButton(bravevia bravevia, int xml_handle, button_settings bsett, string name, string filename)
      : this(bravevia, xml_handle, bsett.buttonnumber)
    {
      // The chained constructor ran first with its defaults; this replaces all of them at once,
      // before the file is loaded.
      this.bsett = bsett;
      // Kept also when the file is missing now, so the next save still names it.
      buttonfilename = filename;
      LoadNewFile(filename, false);
      // Loading names the button after its file; the saved name comes back afterwards.
      ButtonChangeName(bsett.buttonnumber, name);
    }

    private void PlayerButton_buttonchangename(object sender, ButtonChangeNameEventArgs e)
    {
      ButtonChangeName(e.number, e.name);
    }

    private void PlayerButton_NoListener(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Raised by the engine when the clip has played to its end. The button stops as a stop press
    /// on it does, and the Next chain starts unless a stop with fade has started it already.
    /// </summary>
    private void nordelix_stopplaying(object sender, EventArgs e)
    {
      // Example: fade_out on with start_next_with_fadeout on, and the clip ends during the fade;
      // StopButton_Click already started the chain and left stopbuttonfirst false, so nothing
      // starts here. With no fade running, stopbuttonfirst is true and the chain starts.
      if (stopbuttonfirst || !bsett.start_next_with_fadeout)
        NextPlayStart();
      // Resets the flag so the next press fades again.
      stopbuttonfirst = true;
      vox_on_off = false;
      // Also stops stopbuttontimer, so a fade tick still pending cannot stop the clip a second
      // time later.
      StopButtonClickAddOns();
    }

    private void MakeWaveForm()
    {
      int channels = nordelix.getChannels(audio_handle);
      // Two ints per channel per pixel column, top peak then bottom peak; a 400-pixel picture with
      // two channels needs 1600, and column 10, channel 1 sits at indices 42 and 43.
      int[] samples = new int[WaveformPicture.Width * channels * 2];
      // Each pixel column gets the positive and negative peak of each channel from 100 frames,
      // taken in even steps over the clip.
      nordelix.getWaveFormValues(audio_handle, ref samples, WaveformPicture.Width, 100);

      // Full scale is 2^(bits-1): 32768 for 16 bits. A peak of 16384 in a 100-pixel picture
      // (center 50) gives 25 pixels above the middle.
      double fullscale = Math.Pow(2, nordelix.getBitsPerSample(audio_handle) - 1);
      int draw_h_center = WaveformPicture.Height / 2;
      Pen wavepen = new Pen(Color.SteelBlue);
      for (int x = 0; x < WaveformPicture.Width; x++)
      {
        // All channels are drawn into the same column, one over the other.
        for (int c = 0; c < channels; c++)
        {
          int top = (int)(samples[(x * channels + c) * 2] / fullscale * draw_h_center);
          int bottom = (int)(samples[(x * channels + c) * 2 + 1] / fullscale * draw_h_center);
          // Screen y grows downward, so values are subtracted from the center to put positive
          // peaks above it.
          wavegraph.DrawLine(wavepen, x, draw_h_center - top, x, draw_h_center - bottom);
        }
      }
    }

    private void RemainTimeButton_Click(object sender, EventArgs e)
    {
      bsett.time_remain = true;
      RemainTimeButton.BackColor = Color.LightGreen;
      PlayTimeButton.BackColor = Color.WhiteSmoke;

      // While stopped the refresh timer is off, so the display is refreshed once here to show the
      // new mode at once.
      if(!nordelix.isPlaying(audio_handle))
        DisplayRefreshTimer_Tick(null,null);
    }

    /// <summary>
    /// Starts play as a left press on the play sign does.
    /// </summary>
    private void PlaySignButton_Click(object sender, EventArgs e)
    {
      PlaySignButton_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
    }

    private void OutPageButton_Click(object sender, EventArgs e)
    {
      // A second press on an open panel closes it.
      if (OutputPanel.Visible)
      {
        OutputPanel.Hide();
        OutPageButton.BackColor = Color.WhiteSmoke;
        return;
      }
      CloseAllPanels();
      OutPageButton.BackColor = Color.LightGreen;
      // The device list is read fresh each time; a stored device number past its end leaves the
      // combo without a selection.
      OutputCombo.Items.Clear();
      OutputCombo.Items.AddRange(nordelix.getAudioOutputDevices());
      if (bsett.output_device < OutputCombo.Items.Count)
        OutputCombo.SelectedIndex = bsett.output_device;
      OutputPanel.Show();
    }

    /// <summary>
    /// Redraws the play sign with the VOX state; the VOX timer thread reaches the control's
    /// thread through here.
    /// </summary>
    private void InvokeRepaint()
    {
      // BeginInvoke queues the call and returns without waiting, so the calling thread is not
      // held; the queued call runs on the control's thread, where InvokeRequired is false.
      if (InvokeRequired)
      {
        BeginInvoke(new InvokeRepaintCallback(InvokeRepaint));
        return;
      }
      PlaySignButton.Invalidate();
    }

    public int getNr()
    {
      return bsett.buttonnumber;
    }

    public string getName()
    {
      return buttonname;
    }

    public string getFilename()
    {
      return buttonfilename;
    }

    public button_settings getButtonSettings()
    {
      return bsett;
    }

    public int getOutputDevice()
    {
      return bsett.output_device;
    }

    public string getVoxDeviceName()
    {
      return vox_dev_name;
    }

    /// <summary>
    /// The saved VOX input is found again by its name, as its number may differ on this system.
    /// </summary>
    public void setVoxDeviceName(string name)
    {
      vox_dev_name = name;
      // IndexOf gives -1 when the name is not listed; the selection then stays as it was.
      int index = VoxAudioDeviceCombo.Items.IndexOf(name);
      if (index != -1)
        VoxAudioDeviceCombo.SelectedIndex = index;
    }

    public players[] getStopPlaylist()
    {
      return StopDevices;
    }

    public players[] getStartPlaylist()
    {
      return StartDevices;
    }

    public players[] getNextPlaylist()
    {
      return NextDevices;
    }

    public void setStopPlaylist(players[] pls)
    {
      StopDevices = (players[])pls.Clone();
      FillPlaylist(StopDevices, StopCheckListBox);
    }

    public void setStartPlaylist(players[] pls)
    {
      StartDevices = (players[])pls.Clone();
      FillPlaylist(StartDevices, StartListBox);
    }

    public void setNextPlaylist(players[] pls)
    {
      NextDevices = (players[])pls.Clone();
      FillPlaylist(NextDevices, NextCheckListBox);
    }

    /// <summary>
    /// The caller may reuse its array for the next list, so the setters keep a copy; it is in
    /// place before the boxes are checked, since the ItemCheck handlers write into it.
    /// </summary>
    private void FillPlaylist(players[] devices, CheckedListBox box)
    {
      box.Items.Clear();
      for (int i = 0; i < devices.Length; i++)
      {
        // Item i of the box stands for entry i of the array, shown as number, colon and name, such
        // as "3: Intro".
        box.Items.Add(devices[i].number.ToString() + ": " + devices[i].name);
        box.SetItemChecked(i, devices[i].selected);
      }
    }

    public string getTime()
    {
      // The displayed text, with the "- " prefix in remaining-time mode.
      return TimeTextBox.Text;
    }

    public bool isPlaying()
    {
      return nordelix.isPlaying(audio_handle);
    }

    public bool isPause()
    {
      return bsett.is_pause;
    }

    /// <summary>
    /// A percentage of the clip length from the last refresh tick; in remaining-time mode it counts
    /// the part still to play.
    /// </summary>
    public int getPlayProgress()
    {
      return playback_time_percent;
    }

    /// <summary>
    /// Play, break and stop as the buttons do; callers on another thread reach the control's
    /// thread through here.
    /// </summary>
    public void ExternPlay()
    {
      // Same queue pattern as InvokeRepaint; the queued call runs the handler on the control's
      // thread.
      if (InvokeRequired)
      {
        BeginInvoke(new InvokePlayCallback(ExternPlay));
        return;
      }
      PlaySignButton_Click(null, null);
    }

    public void ExternPause()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new InvokeBreakCallback(ExternPause));
        return;
      }
      BreakButton_Click(null, null);
    }

    public void ExternStop()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new InvokeStopCallback(ExternStop));
        return;
      }
      StopButton_Click(null, null);
    }

    /// <summary>
    /// Stops at once, ends VOX, closes the file and asks the owner to remove the button.
    /// </summary>
    public void Close()
    {
      // The fade timer stops first so no pending tick calls StopButton_Click on a closed file.
      stopbuttontimer.Stop();
      DisplayRefreshTimer.Enabled = false;
      VoxEnableCheckBox.Checked = false;
      nordelix.Stop(audio_handle);
      nordelix.CloseAudioFile(audio_handle);
      // With the handle at -1, the refresh tick and the handlers that guard on it return at once.
      audio_handle = -1;
      // The owner is told last, after the engine no longer holds the file.
      deleteplayerbutton(this, new DeleteButtonEventArgs(bsett.buttonnumber));
    }

    /// <summary>
    /// The texts of the control from the language file; the file is kept for later questions.
    /// Texts that are signs or numbers (IN, OUT, 1x, 24, <<) stay as they are.
    /// </summary>
    public void ChangeLanguage(bravevia bravevia, int handle)
    {
      this.bravevia = bravevia;
      xml_handle = handle;

      // Texts used by several controls are read once and reused below.
      string play = bravevia.XML_ReadNode(handle, "PBPlay", "text");
      string stop = bravevia.XML_ReadNode(handle, "PBStop", "text");
      string pause = bravevia.XML_ReadNode(handle, "PBPause", "text");
      string clear = bravevia.XML_ReadNode(handle, "PBClear", "text");
      string start = bravevia.XML_ReadNode(handle, "PBStart", "text");
      string vox = bravevia.XML_ReadNode(handle, "PBVox", "text");

      OutPageButton.Text = bravevia.XML_ReadNode(handle, "PBOutPageButton", "text");
      Volume_Pan_Button.Text = bravevia.XML_ReadNode(handle, "PBVolumePanButton", "text");
      MenuButton.Text = bravevia.XML_ReadNode(handle, "PBMenuButton", "text");
      EditButton.Text = bravevia.XML_ReadNode(handle, "PBEditButton", "text");
      LoadButton.Text = bravevia.XML_ReadNode(handle, "PBLoadButton", "text");
      ChangeButton.Text = bravevia.XML_ReadNode(handle, "PBChangeButton", "text");
      DeleteButton.Text = bravevia.XML_ReadNode(handle, "PBDeleteButton", "text");
      EditExit.Text = bravevia.XML_ReadNode(handle, "PBEditExit", "text");
      EditPlayLoop.Text = bravevia.XML_ReadNode(handle, "PBLoop", "text");
      LoopPlayButton.Text = EditPlayLoop.Text;
      NextPlayButton.Text = bravevia.XML_ReadNode(handle, "PBNext", "text");
      StopButton.Text = stop;
      BreakButton.Text = pause;
      PlayTimeButton.Text = bravevia.XML_ReadNode(handle, "PBPlayTimeButton", "text");
      RemainTimeButton.Text = bravevia.XML_ReadNode(handle, "PBRemainTimeButton", "text");
      VoxButton.Text = vox;

      MTCtrlStart.Text = start;
      MTCtrlStop.Text = stop;
      MTCtrlNext.Text = NextPlayButton.Text;
      MTCtrlFade.Text = bravevia.XML_ReadNode(handle, "PBFade", "text");
      MTCtrlMidiIn.Text = bravevia.XML_ReadNode(handle, "PBMidiIn", "text");
      MTCtrlMidiOut.Text = bravevia.XML_ReadNode(handle, "PBMidiOut", "text");
      MTCtrlSerial.Text = bravevia.XML_ReadNode(handle, "PBSerial", "text");
      MTCtrlVox.Text = vox;

      TCEnableCheckBox.Text = bravevia.XML_ReadNode(handle, "PBTCEnableCheckBox", "text");
      PrerollLabel.Text = bravevia.XML_ReadNode(handle, "PBPrerollLabel", "text");
      StartClrAllButton.Text = clear;
      StopClrAllButton.Text = clear;
      NextClrAllButton.Text = clear;

      FadeInCheckBox.Text = bravevia.XML_ReadNode(handle, "PBFadeInCheckBox", "text");
      FadeOutCheckBox.Text = bravevia.XML_ReadNode(handle, "PBFadeOutCheckBox", "text");
      FadeOutGroupBox.Text = bravevia.XML_ReadNode(handle, "PBFadeOutGroupBox", "text");
      FadeOutWithRadioButton.Text = bravevia.XML_ReadNode(handle, "PBFadeOutWithRadioButton", "text");
      FadeOutNextRadioButton.Text = bravevia.XML_ReadNode(handle, "PBFadeOutNextRadioButton", "text");
      SecondKeyGroupBox.Text = bravevia.XML_ReadNode(handle, "PBSecondKeyGroupBox", "text");
      SecondKeyPlayRadioButton.Text = play;
      SecondKeyStopRadioButton.Text = stop;
      SecondKeyBreakRadioButton.Text = pause;

      MidiEnableCheckBox.Text = MTCtrlMidiIn.Text;
      MidiPlayLabel.Text = play;
      MidiStopLabel.Text = stop;
      MidiBreakLabel.Text = pause;
      PlayVelocityCheck.Text = bravevia.XML_ReadNode(handle, "PBPlayVelocityCheck", "text");
      MidiOutPlayEnableCheckBox.Text = play;
      MidiOutStopLabel.Text = stop;

      SerialEnableCheckBox.Text = MTCtrlSerial.Text;
      SerialReadStartCheckBox.Text = start;
      SerialReadStopCheckBox.Text = stop;
      SerialReadBreakCheckBox.Text = pause;
      SerialSettingsStartClearButton.Text = clear;
      SerialSettingsStopClearButton.Text = clear;
      SerialSettingsBreakClearButton.Text = clear;

      VoxEnableCheckBox.Text = vox;
      VoxChannelGroupBox.Text = bravevia.XML_ReadNode(handle, "PBVoxChannelGroupBox", "text");
      VoxLeftRadioButton.Text = bravevia.XML_ReadNode(handle, "PBVoxLeftRadioButton", "text");
      VoxRightRadioButton.Text = bravevia.XML_ReadNode(handle, "PBVoxRightRadioButton", "text");
      VoxStartGroupBox.Text = start;
      VoxPulseOnOff.Text = bravevia.XML_ReadNode(handle, "PBVoxPulseOnOff", "text");
      VoxPulseOn.Text = bravevia.XML_ReadNode(handle, "PBVoxPulseOn", "text");
      VoxVoxOnOff.Text = bravevia.XML_ReadNode(handle, "PBVoxVoxOnOff", "text");
    }

    private void DisplayRefreshTimer_Tick(object sender, EventArgs e)
    {
      // Nothing to show without a file.
      if (audio_handle == -1) return;

      if (!nordelix.isPlaying(audio_handle))
      {
        // The timer still running while nothing plays means the clip ended since the last tick:
        // the progress band is cleared and the start point reset. A direct call with the timer off
        // keeps start_position, so a chosen start point stays on display.
        if (DisplayRefreshTimer.Enabled)
        {
          ClearWaveformPicture(true);
          bsett.start_position = 0;
        }

        // At start point 0 the whole length is shown, with "- " in remaining-time mode.
        if (bsett.start_position == 0)
        {
          if (!bsett.time_remain)
            TimeTextBox.Text = nordelix.msInTime(nordelix.getAudioLength(audio_handle),bsett.show_ms).ToString();
          else
            TimeTextBox.Text = "- " + nordelix.msInTime(nordelix.getAudioLength(audio_handle),bsett.show_ms).ToString();

          bsett.start_position = 0;
        }
        else
        {
          // Example: start_position 30000 in a 180000 ms clip shows 30000 ms as elapsed time, or
          // 150000 ms as remaining.
          if(!bsett.time_remain)
            TimeTextBox.Text = nordelix.msInTime(bsett.start_position,bsett.show_ms).ToString();
          else
            TimeTextBox.Text = "- " + nordelix.msInTime(nordelix.getAudioLength(audio_handle)-bsett.start_position,bsett.show_ms).ToString();
        }

        // Re-enables what edit play turned off; the timer then turns itself off, so ticks stop
        // until it is enabled again.
        DisableEnableAllPlayButtons(true);
        EditIN.Enabled = true;
        EditOUT.Enabled = true;
        bsett.is_editplay = false;
        PlaySignButton.BackColor = Color.WhiteSmoke;
        DisplayRefreshTimer.Enabled = false;
      }
      else
      {
        // time follows the display mode, while time_wo_start_offset is always the remaining time
        // and drives the warning below in either mode.
        int time = nordelix.getPlaybackTime(audio_handle, bsett.time_remain, bsett.start_position);
        int time_wo_start_offset = nordelix.getPlaybackTime(audio_handle,true,bsett.start_position);
        
        // Example: time 45000 in a 180000 ms clip gives 45000 / 1800 = 25.
        playback_time_percent = (int)(time / (nordelix.getAudioLength(audio_handle) / 100.0));

        // Play-Button blinken lassen wenn weniger als 10 Sekunden abspielbar sind
        bsett.play_button_flash_timer++;
        // Every fifth tick may toggle the colors; on the other four the play sign is set red. In
        // the last 10 s the fifth tick turns it white for one tick, so it blinks once in five
        // ticks; while paused the break button toggles between orange and white on each fifth
        // tick.
        if (bsett.play_button_flash_timer == 5)
        {
          if (time_wo_start_offset < 10000)
          {
            if (PlaySignButton.BackColor == Color.WhiteSmoke)
              PlaySignButton.BackColor = Color.Red;
            else
              PlaySignButton.BackColor = Color.WhiteSmoke;
          }

          if (bsett.is_pause)
          {
            if (BreakButton.BackColor == Color.WhiteSmoke)
              BreakButton.BackColor = Color.Orange;
            else
              BreakButton.BackColor = Color.WhiteSmoke;
          }

          bsett.play_button_flash_timer = 0;
        }
        else
        {
          PlaySignButton.BackColor = Color.Red;
        }

        // Zeit im Display anzeigen
        if (time == -1) return;

        if(bsett.time_remain)
          TimeTextBox.Text = "- " + nordelix.msInTime(time,bsett.show_ms).ToString();
        else
          TimeTextBox.Text = nordelix.msInTime(time,bsett.show_ms).ToString();

        // Picture Progress Bar neu zeichen
        time = nordelix.getPlaybackTime(audio_handle, false,bsett.start_position);
        if (time == -1 || bsett.audio_length == 0) return;
        // Elapsed time scaled to pixels: 60000 ms of 240000 ms in a 400-pixel picture gives 100.
        // The frame is redrawn only when this pixel changes.
        int size = (int)(time / (double)bsett.audio_length * WaveformPicture.Width);

        if (size != bsett.aktplayxpos)
        {
          bsett.aktplayxpos = size;
          ClearWaveformPicture(false);
          DrawProgressBar(size);
        }
      }
    }

    private void PlayTimeButton_Click(object sender, EventArgs e)
    {
      bsett.time_remain = false;
      PlayTimeButton.BackColor = Color.LightGreen;
      RemainTimeButton.BackColor = Color.WhiteSmoke;

      if(!nordelix.isPlaying(audio_handle))
        DisplayRefreshTimer_Tick(null,null);
    }

    private void Volume_Pan_Button_Click(object sender, EventArgs e)
    {
      // Volume and balance need a loaded clip.
      if (audio_handle == -1) return;
      if (Vol_Pan_Panel.Visible)
      {
        Vol_Pan_Panel.Hide();
        Volume_Pan_Button.BackColor = Color.WhiteSmoke;
        return;
      }
      CloseAllPanels();
      Volume_Pan_Button.BackColor = Color.LightGreen;
      Vol_Pan_Panel.Show();
    }

    private void BalanceTrack_ValueChanged(object sender, EventArgs e)
    {
      int value = BalanceTrack.Value;

      bsett.balance = value;

      int volume = bsett.volume;

      int volume_left = bsett.volume;
      int volume_right = bsett.volume;

      // The side the balance points away from is lowered by its amount. Example: volume 80,
      // balance -30 gives left 50, right 80; balance +30 gives left 80, right 50.
      if (value < 0) 
        volume_left = volume + BalanceTrack.Value;
      else
        volume_right = volume - BalanceTrack.Value;

      nordelix.setVolume(audio_handle, volume_left, volume_right);


      if (BalanceTrack.Value > 0) 
        BalanceText.Text = "R " + BalanceTrack.Value.ToString();

      if (BalanceTrack.Value < 0) 
        BalanceText.Text = "L " + (BalanceTrack.Value * -1).ToString();

      if (BalanceTrack.Value == 0) 
        BalanceText.Text = "M";
    }

    private void VolumeTrack_ValueChanged(object sender, EventArgs e)
    {
      VolumeText.Text = VolumeTrack.Value.ToString();
      bsett.volume = VolumeTrack.Value;
      // Volume changes go through the balance handler, so both sides are recomputed.
      BalanceTrack_ValueChanged(null, null);
    }

    private void OutputButton_Click(object sender, EventArgs e)
    {
      // The chosen index is stored; the button stays disabled until the selection differs again.
      bsett.output_device = OutputCombo.SelectedIndex;
      OutputButton.Enabled = false;
      CloseAllPanels();
      ShowTitleBox();
    }

    private void OutputCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (bsett.output_device == OutputCombo.SelectedIndex)
      {
        OutputButton.Enabled = false;
        return;
      }
      else
      {
        OutputButton.Enabled = true;
      }
    }

    private void StopButton_Click(object sender, EventArgs e)
    {
      vox_on_off = false;

      if (nordelix.isPlaying(audio_handle))
      {
        // Example: fade_out on with fade_out_time 3000. The first press sets the timer to 3000 ms,
        // starts the fade and returns with the clip still playing; after 3 s the tick calls this
        // again, stopbuttonfirst is false, and the code below stops hard. A second press during
        // the fade does the same at once.
        if (bsett.fade_out && bsett.fade_out_time != 0 && stopbuttonfirst)
        {
          stopbuttontimer.Interval = bsett.fade_out_time;
          stopbuttonfirst = false;
          stopbuttontimer.Start();
          nordelix.SetFadeOutNow(audio_handle, bsett.start_position);
          if (bsett.start_next_with_fadeout) NextPlayStart();
          return;
        }
        else
        {
          // A hard stop: pending fade ticks are dropped and the next press may fade again.
          stopbuttontimer.Stop();
          stopbuttonfirst = true;
        }
      }
      else
      {
        // Nothing plays, so only a pending fade tick is dropped before the reset below.
        stopbuttontimer.Stop();
      }

      // Starts the chain at the hard stop of a playing clip in every case where it was not already
      // started at fade begin; the clip is stopped only in StopButtonClickAddOns below.
      if (nordelix.isPlaying(audio_handle) && (!bsett.fade_out || bsett.fade_out && !bsett.start_next_with_fadeout || bsett.fade_out && bsett.fade_out_time == 0))
        NextPlayStart();

      StopButtonClickAddOns();
    }

   private void NextPlayStart()
   {
     int[] nextdevicesselectednumbers = new int[0];
     // The chain runs only in Next mode.
     if(bsett.next_play)
       {
         for (int i = 0; i < NextDevices.Length; i++)
         {
           if (NextDevices[i].selected)
           {
             // Selected numbers are gathered in list order: numbers 2, 5 and 7 with 2 and 7
             // checked give [2, 7]. An empty result raises no event.
             Array.Resize(ref nextdevicesselectednumbers, nextdevicesselectednumbers.Length + 1);
             nextdevicesselectednumbers[nextdevicesselectednumbers.Length - 1] = NextDevices[i].number;
           }
         }
       
         if (nextdevicesselectednumbers.Length != 0)
           extplaynumbers(this, new ExternPlayEventArgs(nextdevicesselectednumbers));
       }
    }
    private void stopbuttontimer_Tick(object sender, EventArgs e)
    {
      // The second call of a fade stop; stopbuttonfirst is false by now, so StopButton_Click stops
      // hard.
      StopButton_Click(null, null);
    }

    private void StopButtonClickAddOns()
    {
      // Stopping the timer first keeps a fade tick from arriving after this reset.
      stopbuttontimer.Stop();
      nordelix.Stop(audio_handle);

      // stop midi event
      if (bsett.midi_out_stop_enabled)
      {
        // The MIDI stop goes out only when both the channel and value combos hold a selection.
        if (MidiOutStopChannelCombo.SelectedIndex != -1 && MidiOutStopValueCombo.SelectedIndex != -1)
        {
          // The channel is kept counted from 1 and sent counted from 0, as MIDI channels 1 to 16
          // are 0 to 15 on the wire.
          SendMidiEventArgs newMSE = new SendMidiEventArgs((byte)bsett.midi_out_stop_status, (byte)(bsett.midi_out_stop_channel - 1), (byte)bsett.midi_out_stop_value, (byte)bsett.midi_out_stop_velocity, bsett.midi_out_device);
          sendmidi(this, newMSE);
        }
      }

      DisableEnableAllPlayButtons(true);
      EditIN.Enabled = true;
      EditOUT.Enabled = true;
      DisplayRefreshTimer.Enabled = false;
      bsett.is_editplay = false;

      nordelix.Stop(audio_handle);
      bsett.is_pause = false;
      BreakButton.BackColor = Color.WhiteSmoke;

      // start_position is reset before the tick call, so the tick shows the full length and not an
      // old start point.
      bsett.start_position = 0;
      bsett.changed_start_position = false;
      DisplayRefreshTimer_Tick(null, null);
      // The engine's start time goes back to 0, so the next play does not begin at a point clicked
      // earlier.
      nordelix.setStartTime(audio_handle, 0);

      ClearWaveformPicture(true);
      // Sends the current volume and balance to the engine again.
      BalanceTrack_ValueChanged(null, null);
    }

    private void BreakButton_Click(object sender, EventArgs e)
    {
      // Pause works only while a clip plays.
      if (!nordelix.isPlaying(audio_handle))
        return;

      if (!bsett.is_pause)
      {
        // The break button turns orange only through the refresh tick's flashing; resuming sets it
        // back to white at once.
        nordelix.Pause_ON(audio_handle);
      }
      else
      {
        nordelix.Pause_OFF(audio_handle);
        BreakButton.BackColor = Color.WhiteSmoke;
      }

      bsett.is_pause = !bsett.is_pause;

    }

    private void ClearWaveformPicture(bool redraw)
    {
      // Nothing to draw before a waveform exists.
      if (wavebit == null) return;

      if (bsett.is_edit) picturegraph.DrawImage(wavebit, 0, 0);

      picturegraph.DrawImage(wavebit, 0, 0);

      // Milliseconds per pixel in double, as in the mouse handlers, so markers are drawn where
      // they are grabbed and clips shorter than the picture is wide draw too.
      double one_pixel_is_x_ms = bsett.audio_length / (double)WaveformPicture.Width;

      // The parts cut off by IN and OUT are shaded. Example: 200000 ms on 400 pixels is 500 ms per
      // pixel; a start offset of 10000 shades 20 pixels on the left, an end offset of 25000 shades
      // 50 on the right, from x 350.
      int start_offset_ms = nordelix.getStartOffset(audio_handle);
      int end_offset_ms = nordelix.getEndOffset(audio_handle);

      int aktendxpos = 
        WaveformPicture.Width - 
        (int)(end_offset_ms / one_pixel_is_x_ms);

      picturegraph.FillRectangle(
        new SolidBrush(Color.FromArgb(100,Color.Gray)),
        new Rectangle(
          0,
          0,
          (int)(start_offset_ms / one_pixel_is_x_ms),
          WaveformPicture.Height
          ));

      picturegraph.FillRectangle(
        new SolidBrush(Color.FromArgb(100,Color.Gray)),
        new Rectangle(
          aktendxpos,
          0,
          WaveformPicture.Width - aktendxpos,
          WaveformPicture.Height
          ));

     // Markers show only while the edit panel is open; the selected one is red. out_position
     // counts from the clip end, so its x is (length - out) / ms per pixel: 25000 gives x 350 in
     // the example above.
     if (EditPanel.Visible)
     {
       if (bsett.in_position != -1)
       {
         if (bsett.in_selected == true)
           DrawInOutLine((int)(bsett.in_position / one_pixel_is_x_ms), Color.Red);
         else
           DrawInOutLine((int)(bsett.in_position / one_pixel_is_x_ms), Color.Blue);
       }
       if (bsett.out_position != -1)
       {
         if (bsett.out_selected == true)
           DrawInOutLine((int)((bsett.audio_length-bsett.out_position) / one_pixel_is_x_ms), Color.Red);
         else
           DrawInOutLine((int)((bsett.audio_length-bsett.out_position) / one_pixel_is_x_ms), Color.Blue);
       }
     }

      // Callers that draw the progress band next pass false, since DrawProgressBar refreshes the
      // picture itself.
      if (redraw)
        WaveformPicture.Refresh();
    }

    /// <summary>
    /// A three-pixel line from x-1 to x+1 over the full height, with 7-by-3 tabs centered on x at
    /// the top and bottom.
    /// </summary>
    private void DrawInOutLine(int x, Color c)
    {
      picturegraph.FillRectangle(
        new SolidBrush(Color.FromArgb(255,c)),
        new Rectangle(
          x-3,
          0,
          7,
          3
          ));
      picturegraph.FillRectangle(
        new SolidBrush(Color.FromArgb(255,c)),
        new Rectangle(
          x-3,
          WaveformPicture.Height-3,
          7,
          3
          ));

      picturegraph.DrawLine( new Pen ( new SolidBrush(c)), x -1, 0, x-1, WaveformPicture.Height);
      picturegraph.DrawLine( new Pen ( new SolidBrush(c)), x, 0, x, WaveformPicture.Height);
      picturegraph.DrawLine( new Pen ( new SolidBrush(c)), x +1, 0, x +1, WaveformPicture.Height);
    }

    private void DrawProgressBar(int x)
    {
      if (picturegraph == null) return;

      // The band starts at the IN point's pixel and runs x pixels to the right.
      int offset = nordelix.getStartOffset(audio_handle);

      double one_pixel_is_x_ms = bsett.audio_length / (double)WaveformPicture.Width;
      int offset_x_pixel = (int)(offset / one_pixel_is_x_ms);

      // No band during edit play; otherwise three translucent bands 50, 46 and 40 pixels high,
      // centered on the middle line.
      if (!bsett.is_editplay)
      {
        int draw_h_center = WaveformPicture.Height / 2;
        picturegraph.FillRectangle(
          new SolidBrush(Color.FromArgb(70, 15, 119, 20)),
          new Rectangle(offset_x_pixel, draw_h_center - 25, x, 50));

        picturegraph.FillRectangle(
          new SolidBrush(Color.FromArgb(70, 55, 159, 60)),
          new Rectangle(offset_x_pixel, draw_h_center - 23, x, 46));

        picturegraph.FillRectangle(
          new SolidBrush(Color.FromArgb(70, 95, 199, 100)),
          new Rectangle(offset_x_pixel, draw_h_center - 20, x, 40));
      }

      WaveformPicture.Refresh();
    }

    private void EditButton_Click(object sender, EventArgs e)
    {
      // Editing needs a loaded clip.
      if (audio_handle == -1) return;

      if (EditPanel.Visible)
      {
        EditPanel.Hide();
        // is_edit follows the panel, opening or closing.
        bsett.is_edit = false;
        EditButton.BackColor = Color.WhiteSmoke;
        ClearWaveformPicture(true);
      }
      else
      {
        CloseAllPanels();
        EditButton.BackColor = Color.LightGreen;
        EditPanel.Show();
        bsett.is_edit = true;
      }
    }

    private void EditIN_Click(object sender, EventArgs e)
    {
      // A second press while stopped clears the IN point: the offset goes back to 0 and the button
      // loses its color.
      if (bsett.in_activated && !nordelix.isPlaying(audio_handle))
      {
        EditIN.BackColor = Color.WhiteSmoke;
        nordelix.setStartOffset(audio_handle, 0);
        ClearWaveformPicture(true);
        bsett.in_activated = false;
        return;
      }

      // The current position in the whole clip: elapsed time plus the clicked start point, plus
      // the current IN offset while playing. Example: playing with offset 5000 and 12000 ms
      // elapsed gives an IN point of 17000.
      int playbacktime = nordelix.getPlaybackTime(audio_handle, false, 0) + bsett.start_position;
      if (nordelix.isPlaying(audio_handle))
        playbacktime += nordelix.getStartOffset(audio_handle);

      // Stopped at the start with no stored IN point there is nothing to set.
      if (playbacktime == 0 && bsett.in_position == -1)
        return;

      EditIN.BackColor = Color.LightGreen;
      // Stopped at the start with a stored IN point, that point is applied again, undoing an
      // earlier clear.
      if (playbacktime == 0 && !(bsett.in_position == -1))
        playbacktime = bsett.in_position;
      else
        bsett.in_position = playbacktime;

      // Play stops so the new offset takes effect from a clean start.
      if (nordelix.isPlaying(audio_handle))
        nordelix.Stop(audio_handle);

      nordelix.setStartOffset(audio_handle, playbacktime);

      // The start point resets, since it was measured from the old IN point.
      bsett.start_position = 0;
      bsett.changed_start_position = false;
      DisplayRefreshTimer_Tick(null, null);

      ClearWaveformPicture(false);
      playbacktime = nordelix.getPlaybackTime(audio_handle, false, 0);
      DrawProgressBar(playbacktime);

      bsett.in_activated = true;
    }

    private void CloseAllPanels()
    {
      OutputPanel.Hide();
      EditPanel.Hide();
      Vol_Pan_Panel.Hide();
      MenuPanel.Hide();
      OutPageButton.BackColor = Color.WhiteSmoke;
      Volume_Pan_Button.BackColor = Color.WhiteSmoke;
      MenuButton.BackColor = Color.WhiteSmoke;
      EditButton.BackColor = Color.WhiteSmoke;
      this.Refresh();
    }

    private void EditExit_Click(object sender, EventArgs e)
    {
      CloseAllPanels();
      ClearWaveformPicture(true);
    }

    private void EditOUT_Click(object sender, EventArgs e)
    {
      if (bsett.out_activated && !nordelix.isPlaying(audio_handle))
      {
        EditOUT.BackColor = Color.WhiteSmoke;
        nordelix.setEndOffset(audio_handle, 0);
        ClearWaveformPicture(true);
        bsett.out_activated = false;
        return;
      }

      // The distance from the current position to the clip end. Example: length 200000, offset
      // 10000, 50000 ms elapsed, start point 0 gives 140000, so OUT sits 140000 ms before the end,
      // at 60000.
      int length =
        bsett.audio_length -
        nordelix.getPlaybackTime(audio_handle, false, 0) -
        nordelix.getStartOffset(audio_handle) -
        bsett.start_position;

      // length equals length minus offset only when elapsed time and start point are both 0, so
      // this is the stopped-at-start case, as in EditIN_Click.
      if (length == bsett.audio_length - nordelix.getStartOffset(audio_handle) && bsett.out_position == -1)
        return;

      EditOUT.BackColor = Color.LightGreen;
      if (length == bsett.audio_length - nordelix.getStartOffset(audio_handle) && !(bsett.out_position == -1))
        length = bsett.out_position;
      else
        bsett.out_position = length;

      // Play stops so the new end offset takes effect from a clean start.
      if (nordelix.isPlaying(audio_handle))
        nordelix.Stop(audio_handle);

      nordelix.setEndOffset(audio_handle, length);

      bsett.start_position = 0;
      bsett.changed_start_position = false;
      DisplayRefreshTimer_Tick(null, null);

      ClearWaveformPicture(false);
      length = nordelix.getPlaybackTime(audio_handle, false, 0);
      DrawProgressBar(length);

      bsett.out_activated = true;
    }

    private void EditPlayLoop_Click(object sender, EventArgs e)
    {
      if (nordelix.isPlaying(audio_handle))
        StopButton_Click(null, null);

      // IN and OUT buttons and the play modes stay disabled during edit play until a stop or the
      // refresh tick re-enables them.
      EditOUT.Enabled = false;
      EditIN.Enabled = false;
      bsett.is_editplay = true;
      // The edit play type is stored so marker moves can restart the same kind of edit play.
      bsett.edit_play_type = 2;
      nordelix.EditPlay(audio_handle, 0, bsett.edit_play_type, bsett.edit_time);
      DisableEnableAllPlayButtons(false);
    }

    private void EditPlayStart_Click(object sender, EventArgs e)
    {
      if (nordelix.isPlaying(audio_handle))
        StopButton_Click(null, null);

      EditOUT.Enabled = false;
      EditIN.Enabled = false;
      bsett.is_editplay = true;
      bsett.edit_play_type = 0;
      nordelix.EditPlay(audio_handle, 0, bsett.edit_play_type, bsett.edit_time);
      DisableEnableAllPlayButtons(false);
    }

    private void EditPlayEnd_Click(object sender, EventArgs e)
    {
      if (nordelix.isPlaying(audio_handle))
        StopButton_Click(null, null);

      EditOUT.Enabled = false;
      EditIN.Enabled = false;
      bsett.is_editplay = true;
      bsett.edit_play_type = 1;
      nordelix.EditPlay(audio_handle, 0, bsett.edit_play_type, bsett.edit_time);
      DisableEnableAllPlayButtons(false);
    }

    private void WaveformPicture_MouseMove(object sender, MouseEventArgs e)
    {
      // Marker pixels; an unset IN (-1) lands at pixel 0, and an unset OUT (-1) at the right edge,
      // since length + 1 ms rounds down to the width.
      double one_pixel_is_x_ms = bsett.audio_length / (double)WaveformPicture.Width;

      int sx_pixel = (int)(bsett.in_position / one_pixel_is_x_ms);
      int ex_pixel = (int)((bsett.audio_length - bsett.out_position) / one_pixel_is_x_ms);
      if (bsett.waveformpicture_m_down)
      {
        if (bsett.move_in)
        {
          // IN stays right of the left edge and left of OUT.
          if (e.X <= 0) return;
          if (e.X >= ex_pixel) return;

          // Pixel to ms: x 120 at 500 ms per pixel gives 60000.
          int new_x = (int)(e.X * one_pixel_is_x_ms);
          nordelix.setStartOffset(audio_handle, new_x);
          bsett.in_position = new_x;
          bsett.in_activated = true;
          EditIN.BackColor = Color.LightGreen;

          bsett.start_position = 0;
          bsett.changed_start_position = false;
          DisplayRefreshTimer_Tick(null, null);
          ClearWaveformPicture(false);
          new_x = nordelix.getPlaybackTime(audio_handle, false, 0);
          DrawProgressBar(new_x);
        }

        if (bsett.move_out)
        {
          if (e.X >= WaveformPicture.Width) return;
          if (e.X <= sx_pixel) return;
          // OUT is stored as a distance from the end: x 350 at 500 ms per pixel in 200000 ms gives
          // 25000.
          int new_x = bsett.audio_length - (int)(e.X * one_pixel_is_x_ms);
          if (new_x == 0 && bsett.out_position == -1) return;
          nordelix.setEndOffset(audio_handle, new_x);
          bsett.out_position = new_x;
          bsett.out_activated = true;
          EditOUT.BackColor = Color.LightGreen;

          bsett.start_position = 0;
          bsett.changed_start_position = false;
          DisplayRefreshTimer_Tick(null, null);
          ClearWaveformPicture(false);
          new_x = nordelix.getPlaybackTime(audio_handle, false, 0);
          DrawProgressBar(new_x);
        }
        // Edit play restarts so it plays with the moved marker.
        if ((bsett.move_out || bsett.move_in) && bsett.is_editplay)
        {
          nordelix.Stop(audio_handle);
          nordelix.EditPlay(audio_handle, 0, bsett.edit_play_type, bsett.edit_time);
        }
      }
      else
      {
        bool split_cursor = false;
        // The split cursor shows within 2 pixels of an IN or OUT marker that is in use; otherwise
        // the I-beam shows.
        if (e.X >= sx_pixel - 2 && e.X <= sx_pixel + 2 && nordelix.getStartOffset(audio_handle) != 0)
        {
          WaveformPicture.Cursor = Cursors.VSplit; split_cursor = true;
        }
        if (e.X >= ex_pixel - 2 && e.X <= ex_pixel + 2 && nordelix.getEndOffset(audio_handle) != 0)
        {
          WaveformPicture.Cursor = Cursors.VSplit; split_cursor = true;
        }
        if (!split_cursor)
          WaveformPicture.Cursor = Cursors.IBeam;
      }
      
    }

    private void WaveformPicture_MouseDown(object sender, MouseEventArgs e)
    {
      bsett.waveformpicture_m_down = true;

      double one_pixel_is_x_ms = bsett.audio_length / (double)WaveformPicture.Width;

      int sx_pixel = (int)(bsett.in_position / one_pixel_is_x_ms);
      int ex_pixel = (int)((bsett.audio_length - bsett.out_position) / one_pixel_is_x_ms);

      // A press within 2 pixels of a marker grabs it; when both are that close, IN wins.
      if (e.X >= sx_pixel - 2 && e.X <= sx_pixel + 2)
      {
        bsett.move_in = true;
        bsett.in_selected = true;
        bsett.out_selected = false;
      }
      if (e.X >= ex_pixel - 2 && e.X <= ex_pixel + 2 && !bsett.move_in)
      {
        bsett.move_out = true;
        bsett.out_selected = true;
        bsett.in_selected = false;
      }

      // Normal play stops when a marker is grabbed; edit play keeps running and restarts as the
      // marker moves.
      if ((bsett.move_in || bsett.move_out) && !bsett.is_editplay)
        StopButton_Click(null, null);
    }

    private void WaveformPicture_MouseUp(object sender, MouseEventArgs e)
    {
      bsett.waveformpicture_m_down = false;

      // A left click that grabbed no marker sets the start point, ignored outside the IN to OUT
      // range.
      if (e.Button == MouseButtons.Left && !(bsett.move_in || bsett.move_out))
      {
        int set_new_time = (int)(bsett.audio_length / (double)WaveformPicture.Width * e.X);
        if (set_new_time <= nordelix.getStartOffset(audio_handle)
          || set_new_time >= bsett.audio_length - nordelix.getEndOffset(audio_handle))
        {
          return;
        }

        bool isplay = nordelix.isPlaying(audio_handle);
        if (isplay)
          StopButtonClickAddOns();

        // The start time counts from the IN point. Example: 500 ms per pixel, click at x 100 is
        // 50000 ms; with offset 10000 the start is 40000, and the band runs 80 pixels from offset
        // pixel 20, ending at the click.
        int start_time = (int)(bsett.audio_length / (double)WaveformPicture.Width * e.X) - nordelix.getStartOffset(audio_handle);
        nordelix.setStartTime(audio_handle, start_time);
        ClearWaveformPicture(false);
        DrawProgressBar((int)(start_time / (bsett.audio_length / (double)WaveformPicture.Width)));

        if (!bsett.time_remain)
            TimeTextBox.Text = nordelix.msInTime(start_time,bsett.show_ms);
        else
          TimeTextBox.Text = "- " + nordelix.msInTime(nordelix.getAudioLength(audio_handle)-start_time,bsett.show_ms);

        bsett.start_position = start_time;
        // A clip that was playing stops and restarts from the clicked point.
        if (isplay)
          PlaySignButton_Click(null, null);
      }

      // Drag flags clear on any button release.
      bsett.move_in = false;
      bsett.move_out = false;
    }

    private void EditFastBack_Click(object sender, EventArgs e)
    {
      // Steps of 100 and 10 ms; negative moves toward the clip start.
      MoveInOutPoint(-100);
    }

    private void EditBack_Click(object sender, EventArgs e)
    {
      MoveInOutPoint(-10);
    }

    private void EditForward_Click(object sender, EventArgs e)
    {
      MoveInOutPoint(10);
    }

    private void EditFastForward_Click(object sender, EventArgs e)
    {
      MoveInOutPoint(100);
    }

    private void MoveInOutPoint(int ms)
    {
      // Normal play stops before a marker moves; edit play restarts at the end instead.
      if ((bsett.in_selected || bsett.out_selected) && !bsett.is_editplay)
        StopButton_Click(null, null);

      if (bsett.in_selected)
      {
        int inpoint = nordelix.getStartOffset(audio_handle);
        // The IN point must stay below OUT, taken as length minus the end offset.
        int outpoint = bsett.audio_length - nordelix.getEndOffset(audio_handle);

        inpoint += ms;

        if (inpoint >= outpoint) return;

        bsett.in_position = inpoint;

        // Example: offset 50 with a step of -100 gives -50; the offset becomes 0 and IN unset.
        if (inpoint < 0)
        {
          inpoint = 0;
          bsett.in_position = -1;
        }

        nordelix.setStartOffset(audio_handle, inpoint);

        bsett.start_position = 0;
        bsett.changed_start_position = false;
        DisplayRefreshTimer_Tick(null, null);

        ClearWaveformPicture(false);
        inpoint = nordelix.getPlaybackTime(audio_handle, false, 0);
        DrawProgressBar(inpoint);
      }

      if (bsett.out_selected)
      {
        int inpoint = nordelix.getStartOffset(audio_handle);
        // The OUT point moves through the end offset, so a forward step shrinks it: 25000 with
        // +100 gives 24900. A move that reaches the IN point is refused.
        int outpoint = nordelix.getEndOffset(audio_handle);
        outpoint -= ms;
        if (bsett.audio_length - outpoint <= inpoint) return;

        bsett.out_position = outpoint;

        // Going past the clip end clears the out point; -1 marks it as unset.
        if (outpoint < 0)
        {
          outpoint = 0;
          bsett.out_position = -1;
        }

        nordelix.setEndOffset(audio_handle, outpoint);

        bsett.start_position = 0;
        bsett.changed_start_position = false;
        DisplayRefreshTimer_Tick(null, null);

        ClearWaveformPicture(false);
        inpoint = nordelix.getPlaybackTime(audio_handle, false, 0);
        DrawProgressBar(inpoint);
      }

      // Edit play restarts with the moved marker.
      if ((bsett.out_selected || bsett.in_selected) && bsett.is_editplay)
      {
        nordelix.Stop(audio_handle);
        nordelix.EditPlay(audio_handle, 0, bsett.edit_play_type, bsett.edit_time);
      }
    }

    private void EditTime_Click(object sender, EventArgs e)
    {
      // Cycles 2000, 4000, 6000, 8000, then back to 2000, shown as "2s" to "8s".
      bsett.edit_time += 2000;
      if (bsett.edit_time > 8000) bsett.edit_time = 2000;
      EditTime.Text = (bsett.edit_time / 1000).ToString() + "s";
    }


    /* ################################################ */
    /* PlayButtons */
    /* ################################################ */
    private void LoopPlayButton_Click(object sender, EventArgs e)
    {
      // The mode buttons are exclusive; only loop mode tells the engine to loop.
      ClearAllPlayButtons();
      LoopPlayButton.BackgroundImage = loopplayselected;
      nordelix.doLoop(audio_handle, true);
      // A chosen start point is passed to the engine again after the loop change.
      if (bsett.start_position != 0)
        nordelix.setStartTime(audio_handle, bsett.start_position);
      bsett.single_play = false;
      bsett.next_play = false;
      bsett.loop_play = true;
    }

    private void DisableEnableAllPlayButtons(bool enable)
    {
      LoopPlayButton.Enabled = enable;
      SinglePlayButton.Enabled = enable;
      NextPlayButton.Enabled = enable;
      // The menu tabs are disabled along with the modes.
      MenuTabControl.Enabled = enable;
    }

    private void ClearAllPlayButtons()
    {
      LoopPlayButton.BackgroundImage = loopplaynonselected;
      SinglePlayButton.BackgroundImage = singleplaynonselected;
      NextPlayButton.BackgroundImage = nextplaynonselected;
    }

    private void NextPlayButton_Click(object sender, EventArgs e)
    {
      // Next mode can be chosen only with at least one button checked in the Next list.
      if (NextCheckListBox.CheckedIndices.Count == 0) return;
      ClearAllPlayButtons();
      NextPlayButton.BackgroundImage = nextplayselected;
      nordelix.doLoop(audio_handle, false);
      if (bsett.start_position != 0)
        nordelix.setStartTime(audio_handle, bsett.start_position);
      bsett.single_play = false;
      bsett.loop_play = false;
      bsett.next_play = true;
    }

    private void SinglePlayButton_Click(object sender, EventArgs e)
    {
      ClearAllPlayButtons();
      SinglePlayButton.BackgroundImage = singleplayselected;
      nordelix.doLoop(audio_handle, false);
      if (bsett.start_position != 0)
        nordelix.setStartTime(audio_handle, bsett.start_position);
      bsett.loop_play = false;
      bsett.next_play = false;
      bsett.single_play = true;
    }

    private void Vol_Pan_Panel_Paint(object sender, PaintEventArgs e)
    {

    }

    private void MenuPanel_Paint(object sender, PaintEventArgs e)
    {

    }

    private void FadeInCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      setFadeIn();
    }

    private void FadeOutCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      setFadeOut();
    }

    private void MenuButton_Click(object sender, EventArgs e)
    {
      if (MenuPanel.Visible)
      {
        CloseAllPanels();
        MenuButton.BackColor = Color.WhiteSmoke;
      }
      else
      {
        CloseAllPanels();
        MenuButton.BackColor = Color.LightGreen;
        string[] outputdevices = nordelix.getAudioOutputDevices();
        // The device list is read fresh each time the menu opens.
        TCOutComboBox.Items.Clear();
        for (int i = 0; i < outputdevices.Length; i++)
        {
          TCOutComboBox.Items.Add(outputdevices[i]);
        }
        // With no timecode device stored, the first device is chosen and given to the engine.
        if (bsett.tc_output_device == -1 && outputdevices.Length != 0)
        {
          bsett.tc_output_device = 0;
          nordelix.setTCOutputDevice(audio_handle, 0);
        }
        TCOutComboBox.SelectedIndex = bsett.tc_output_device;
        MenuPanel.Show();
      }
    }

    private void TitelTextBox_TextChanged(object sender, EventArgs e)
    {
    
    }

    private void MovePictureBox_MouseDown(object sender, MouseEventArgs e)
    {
      // Screen coordinates are used because the control itself moves; positions relative to it
      // would shift with each step.
      bsett.old_mouse_x = Cursor.Position.X;
      bsett.old_mouse_y = Cursor.Position.Y;
      bsett.move_mouse_down = true;
    }

    private void MovePictureBox_MouseUp(object sender, MouseEventArgs e)
    {
      bsett.move_mouse_down = false;
    }

    private void MovePictureBox_MouseLeave(object sender, EventArgs e)
    {
      // Leaving the handle ends the drag, so a fast move past its edge cannot leave it stuck.
      bsett.move_mouse_down = false;
    }

    private void MovePictureBox_MouseMove(object sender, MouseEventArgs e)
    {
      if (!bsett.move_mouse_down) return;

      // The control moves by the cursor's change since the last event: a cursor going from 500 to
      // 512 moves it 12 pixels right.
      int o_x = Cursor.Position.X - bsett.old_mouse_x;
      int o_y = Cursor.Position.Y - bsett.old_mouse_y;

      this.Left += o_x;
      this.Top += o_y;

      bsett.old_mouse_x = Cursor.Position.X;
      bsett.old_mouse_y = Cursor.Position.Y;
    }

    private void FadeInTextBox_Leave(object sender, EventArgs e)
    {
      setFadeIn();
    }

    private void setFadeIn()
    {
      int fadeintime = 0;
      // Text that is not a whole number, or out of the int range, is logged and the old time kept.
      try
      {
        fadeintime = Convert.ToInt32(FadeInTextBox.Text.Trim());
      }
      catch (FormatException fex)
      {
        OnNewLog(this, new PrideRel.log.LogEventArgs("playerbutton (FadeInTextBox_Leave/1):\n" + fex.Message, PrideRel.log.logType.ERROR));
        fadeintime = bsett.fade_in_time;
      }
      catch (OverflowException oex)
      {
        OnNewLog(this, new PrideRel.log.LogEventArgs("playerbutton (FadeInTextBox_Leave/2):\n" + oex.Message, PrideRel.log.logType.ERROR));
        fadeintime = bsett.fade_in_time;
      }

      bsett.fade_in_time = fadeintime;
      // The parsed value is written back, so " 0300 " shows as "300".
      FadeInTextBox.Text = fadeintime.ToString();

      bsett.fade_in = FadeInCheckBox.Checked;

      nordelix.setFadeIn(audio_handle, fadeintime, FadeInCheckBox.Checked);

      // While stopped, the stop path resets the display and start point; it also sends the MIDI
      // stop when that is enabled.
      if (!nordelix.isPlaying(audio_handle))
      {
        StopButton_Click(null, null);
      }
    }

    private void setFadeOut()
    {
      int fadeouttime = 0;
      try
      {
        fadeouttime = Convert.ToInt32(FadeOutTextBox.Text.Trim());
      }
      catch (FormatException fex)
      {
        OnNewLog(this, new PrideRel.log.LogEventArgs("playerbutton (setFadeOut/1):\n" + fex.Message, PrideRel.log.logType.ERROR));
        fadeouttime = bsett.fade_out_time;
      }
      catch (OverflowException oex)
      {
        OnNewLog(this, new PrideRel.log.LogEventArgs("playerbutton (setFadeOut/1):\n" + oex.Message, PrideRel.log.logType.ERROR));
        fadeouttime = bsett.fade_out_time;
      }

      // StopButton_Click uses this time as the fade timer interval; 0 makes a stop hard.
      bsett.fade_out_time = fadeouttime;
      FadeOutTextBox.Text = fadeouttime.ToString();

      bsett.fade_out = FadeOutCheckBox.Checked;

      nordelix.setFadeOut(audio_handle, fadeouttime, FadeOutCheckBox.Checked);

      // As in setFadeIn, a stopped clip goes through the full stop path.
      if (!nordelix.isPlaying(audio_handle))
      {
        StopButton_Click(null, null);
      }
    }

    private void FadeOutTextBox_Leave(object sender, EventArgs e)
    {
      setFadeOut();
    }

    private void LoadButton_Click(object sender, EventArgs e)
    {
      OpenFileDialog dialog = new OpenFileDialog();
      // wav, mp3, or any file.
      dialog.Filter = "wave|*.wav|mp3|*.mp3|Alle Dateien|*.*";
      if (dialog.ShowDialog() == DialogResult.OK)
      {
        LoadNewFile(dialog.FileName, true);
        // The full stop path resets the display, start point and buttons for the new file.
        StopButtonClickAddOns();
      }
      // The dialog is disposed whether or not a file was chosen.
      dialog.Dispose();
    }
  }
}
