/*
 * Turns the settings controls of a player button into values in bsett and routes outside triggers
 * (keys, MIDI, serial bytes and VOX voice changes) to ExternPlay, ExternStop and ExternPause. VOX
 * input is started and stopped through nordelix, and vox_dev_handle holds the open input, with -1
 * meaning none. The other buttons are kept in three arrays (StartDevices, StopDevices,
 * NextDevices), each mirrored item for item by a list box, so index i in an array and index i in
 * its box name the same button. The MIDI out handlers index the arrays that SetMidiData stores
 * along with the combo items.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NAudio.Midi;
using NordeLix;
using BRAVEVIA;
using PrideRel;

namespace BelmeNix
{
  public partial class PlayerButton : UserControl
  {
    /// <summary>
    /// Values 0, 1 and 2 are what ExternKey reads: 0 plays again, 1 stops and 2 breaks when the key
    /// comes while the button is playing.
    /// </summary>
    private void SecondKeyPlayRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      bsett.second_keypress_action = 0;
    }

    private void SecondKeyStopRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      bsett.second_keypress_action = 1;
    }

    private void SecondKeyBreakRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      bsett.second_keypress_action = 2;
    }

    private void PlaySignButton_KeyDown(object sender, KeyEventArgs e)
    {
      // Only acts while the button waits for a new sign, so normal typing on the button does not
      // change it.
      if (this.bsett.sel_sign == false) { return; }

      int keyvalue = e.KeyValue; 
      // Accepts A–Z (codes 65..90), space (32) and digits 0–9 (48..57); for example 'Q' gives 81
      // and the button shows "Q". Any other key keeps the old sign and only ends the selection.
      if ((keyvalue > 64 & keyvalue < 91) |
          keyvalue == 32 |
          (keyvalue > 47 & keyvalue < 58))
      {
        if (keyvalue == 32) { this.bsett.sign = 32; }
        else { this.bsett.sign = keyvalue; }
        this.PlaySignButton.Text = Convert.ToChar(this.bsett.sign).ToString();
        this.bsett.sel_sign = false;
      }
      else 
      {
        this.PlaySignButton.Text = Convert.ToChar(this.bsett.sign).ToString();
        this.bsett.sel_sign = false;
      }

      // Raised on both branches, so listeners learn that selection mode ended even when the key
      // was refused.
      this.changesign(this, new ChangeSignEventArgs(false));

    }

    private void VoxEnableCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.bsett.vox_enabled = this.VoxEnableCheckBox.Checked;
      // CheckBox to enable or disable VOX
      if (this.VoxEnableCheckBox.Checked == true)
      {
        // Clears the edge and toggle state so start type 0 begins from "stopped" and the next
        // voice start plays.
        this.old_vox_value = false;
        this.vox_on_off = false;
        // Without a device the box is unticked again; that raises this handler once more, which
        // takes the else branch with handle -1 and stops nothing.
        if (VoxAudioDeviceCombo.SelectedIndex == -1)
        {
          this.vox_dev_handle = -1;
          this.VoxEnableCheckBox.Checked = false;
          this.bsett.vox_enabled = false;
          this.VoxButton.BackgroundImage = this.voxnonselected;
          return;
        }
        // StartVox returns -1 on failure, and the box is then unticked the same way, so the box,
        // bsett.vox_enabled and the handle stay in step.
        this.vox_dev_handle = nordelix.StartVox(this.bsett.vox_dev_num, this.bsett.vox_left_channel);
        if (this.vox_dev_handle == -1)
        {
          this.VoxEnableCheckBox.Checked = false;
          this.bsett.vox_enabled = false;
        }
      }
      else
      {
        // Stop VOX indexing
        if (this.vox_dev_handle != -1)
        {
          nordelix.StopVox(this.vox_dev_handle);
          this.vox_dev_handle = -1;
        }
      }
      // The image follows bsett.vox_enabled, not the box, so a failed start shows the "not
      // selected" image.
      if (this.bsett.vox_enabled) this.VoxButton.BackgroundImage = this.voxselected;
      else this.VoxButton.BackgroundImage = this.voxnonselected;
      InvokeRepaint();
    }

    private void VoxAudioDeviceCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.VoxAudioDeviceCombo.SelectedIndex == -1)
        return;
      this.bsett.vox_dev_num = this.VoxAudioDeviceCombo.SelectedIndex;
      this.vox_dev_name = this.VoxAudioDeviceCombo.Items[this.VoxAudioDeviceCombo.SelectedIndex].ToString();
      // A one-channel input has no left/right choice, so the channel group is disabled.
      if (nordelix.WaveInGetChannelCount(this.bsett.vox_dev_num) == 1)
      {
        this.VoxChannelGroupBox.Enabled = false;
      }
      else
      {
        this.VoxChannelGroupBox.Enabled = true;
      }
      // If VOX was enabled, than write the changes
      if (VoxEnableCheckBox.Checked == true)
      {
        // The old input is closed before the enable handler is called directly, because that
        // handler overwrites vox_dev_handle without closing the previous one.
        if (this.vox_dev_handle != -1)
        {
          nordelix.StopVox(this.vox_dev_handle);
          this.vox_dev_handle = -1;
        }
        // Null arguments are fine because the handler does not read sender or e; the box is still
        // ticked, so it opens the new device.
        VoxEnableCheckBox_CheckedChanged(null, null);
      }
    }

    private void VoxRightRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      // The left flag is the inverse of the right radio button, so only this radio needs a
      // handler.
      this.bsett.vox_left_channel = !this.VoxRightRadioButton.Checked;
      // If VOX was enabled, than write the changes
      if (VoxEnableCheckBox.Checked == true)
      {
        if (this.vox_dev_handle != -1)
        {
          nordelix.StopVox(this.vox_dev_handle);
          this.vox_dev_handle = -1;
        }
        VoxEnableCheckBox_CheckedChanged(null, null);
      }
    }

    private void VoxPulseOnOff_CheckedChanged(object sender, EventArgs e)
    {
      // Type 0 toggles on each voice start, so switching to it resets the toggle to "stopped".
      this.old_vox_value = false;
      this.vox_on_off = false;
      this.bsett.vox_start_type = 0;
    }

    private void VoxPulseOn_CheckedChanged(object sender, EventArgs e)
    {
      this.bsett.vox_start_type = 1;
    }

    private void VoxVoxOnOff_CheckedChanged(object sender, EventArgs e)
    {
      this.bsett.vox_start_type = 2;
    }

    private void VoxButton_Click(object sender, EventArgs e)
    {
      // Changing Checked raises VoxEnableCheckBox_CheckedChanged, which does the real start or
      // stop.
      this.VoxEnableCheckBox.Checked = !this.VoxEnableCheckBox.Checked;
    }

    private void SettingsMenuButton_Click(object sender, EventArgs e)
    {
      // The title box and the menu panel are shown in turn; one click swaps them.
      TitelTextBox.Visible = !TitelTextBox.Visible;
      TitelTextBox.ReadOnly = true;
      MenuLayoutPanel.Visible = !TitelTextBox.Visible;

      if (MenuLayoutPanel.Visible == true)
      {
        RequestMidiEventArgs reqMidiEvent = new RequestMidiEventArgs();
        // The request is raised each time the menu opens, so the MIDI lists are asked for afresh.
        ReqMidiEvent(this, reqMidiEvent);
      }
      else
      {
        CloseAllPanels();        
      }
    }

    private void ShowTitleBox()
    {
      TitelTextBox.Visible = true;
      TitelTextBox.ReadOnly = true;
      MenuLayoutPanel.Visible = false;
    }

    private void MidiOutDeviceCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutDeviceCombo.SelectedIndex == -1)
        return;
      // Save single MIDI-OUT-index
      this.bsett.midi_out_device = this.midi_out_adr[MidiOutDeviceCombo.SelectedIndex];
      this.bsett.midi_out_device_index = MidiOutDeviceCombo.SelectedIndex;

      // Red when the device is switched off (enabled 0) or no longer exists, green otherwise.
      if ((this.midi_out_enabled[this.bsett.midi_out_device_index] == 0) | (this.midi_out_exists[this.bsett.midi_out_device_index] == false))
      {
        this.MidiOutDeviceOK.BackColor = Color.OrangeRed;        
      }
      else
      {
        this.MidiOutDeviceOK.BackColor = Color.LightGreen;        
      }
    }

    private void MidiOutStopLabel_Click(object sender, EventArgs e)
    {

    }

    private void MidiOutPlayChannelCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutPlayChannelCombo.SelectedIndex == -1)
        return;
      // The item text is parsed as a number, so the list items must be numeric text or
      // Convert.ToInt32 throws.
      this.bsett.midi_out_play_channel = Convert.ToInt32(
                          MidiOutPlayChannelCombo.Items[MidiOutPlayChannelCombo.SelectedIndex].ToString());
    }

    private void MidiOutPlayValueCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutPlayValueCombo.SelectedIndex == -1)
        return;
      this.bsett.midi_out_play_value = Convert.ToInt32(
                          MidiOutPlayValueCombo.Items[MidiOutPlayValueCombo.SelectedIndex].ToString());
    }

    private void MidiOutPlayEnableCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.bsett.midi_out_play_enabled = MidiOutPlayEnableCheckBox.Checked;
    }

    private void MidiOutStopChannelCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutStopChannelCombo.SelectedIndex == -1)
        return;
      this.bsett.midi_out_stop_channel = Convert.ToInt32(
                          MidiOutStopChannelCombo.Items[MidiOutStopChannelCombo.SelectedIndex].ToString());
    }

    private void MidiOutStopValueCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutStopValueCombo.SelectedIndex == -1)
        return;
      this.bsett.midi_out_stop_value = Convert.ToInt32(
                          MidiOutStopValueCombo.Items[MidiOutStopValueCombo.SelectedIndex].ToString());
    }

    private void MidiOutStopEnableCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.bsett.midi_out_stop_enabled = MidiOutStopEnableCheckBox.Checked;
    }

    private void MidiOutPlayTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutPlayTypeCombo.SelectedIndex == -1)
        return;
      // The status is stored as the list index, not as parsed item text as in the channel and
      // value combos.
      this.bsett.midi_out_play_status = MidiOutPlayTypeCombo.SelectedIndex;
    }

    private void MidiOutStopTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutStopTypeCombo.SelectedIndex == -1)
        return;
      this.bsett.midi_out_stop_status = MidiOutStopTypeCombo.SelectedIndex;
    }

    private void MidiOutPlayVelocityCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutPlayVelocityCombo.SelectedIndex == -1)
        return;
      this.bsett.midi_out_play_velocity = Convert.ToInt32(
                          MidiOutPlayVelocityCombo.Items[MidiOutPlayVelocityCombo.SelectedIndex].ToString());
    }

    private void MidiOutStopVelocityCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (MidiOutStopVelocityCombo.SelectedIndex == -1)
        return;
      this.bsett.midi_out_stop_velocity = Convert.ToInt32(
                          MidiOutStopVelocityCombo.Items[MidiOutStopVelocityCombo.SelectedIndex].ToString());
    }

    /// <summary>
    /// A key from the main window or the network: the button's sign plays it; while it plays,
    /// second_keypress_action decides: 0 play again, 1 stop, 2 break.
    /// </summary>
    public void ExternKey(int key, bool alt, bool control, bool shift)
    {
      // Modifier flags are not used; only the key code has to match the sign, for example 65 for
      // 'A'. With action 1 a match stops a playing button, and a button that is not playing is
      // started.
      if (key != this.bsett.sign) return;
      if (nordelix.isPlaying(this.audio_handle) && this.bsett.second_keypress_action == 1)
      {
        ExternStop();
        return;
      }
      if (nordelix.isPlaying(this.audio_handle) && this.bsett.second_keypress_action == 2)
      {
        ExternPause();
        return;
      }
      // Action 0, or any action while nothing plays, starts playback.
      ExternPlay();
    }

    /// <summary>
    /// Another button was made: it gets an entry at the end of the start, stop and next lists.
    /// The button's own number is left out.
    /// </summary>
    public void AddPlayerButton(string name, int nr)
    {
      // A button does not list itself as a target.
      if (nr == this.bsett.buttonnumber) return;
      players newplayer = new players();
      newplayer.name = name;
      newplayer.number = nr;
      newplayer.selected = false;
      // Each array grows by one and the box gets an item at the same time, so index i stays
      // aligned; DeletePlayer and ChangePlayerName rely on that.
      Array.Resize(ref this.StartDevices, this.StartDevices.Length + 1);
      this.StartDevices[this.StartDevices.Length - 1] = newplayer;
      Array.Resize(ref this.StopDevices, this.StopDevices.Length + 1);
      this.StopDevices[this.StopDevices.Length - 1] = newplayer;
      Array.Resize(ref this.NextDevices, this.NextDevices.Length + 1);
      this.NextDevices[this.NextDevices.Length - 1] = newplayer;
      this.StartListBox.Items.Add(nr.ToString() + ": " + name);
      this.StopCheckListBox.Items.Add(nr.ToString() + ": " + name);
      this.NextCheckListBox.Items.Add(nr.ToString() + ": " + name);
    }

    public void DeletePlayerButton(int nr)
    {
      // The same number is removed from all three lists, each with its own box.
      DeletePlayer(ref this.StartDevices, this.StartListBox, nr);
      DeletePlayer(ref this.StopDevices, this.StopCheckListBox, nr);
      DeletePlayer(ref this.NextDevices, this.NextCheckListBox, nr);
    }

    private void DeletePlayer(ref players[] devices, CheckedListBox box, int nr)
    {
      // Walks backwards so a removal does not move an unvisited entry into the current slot; every
      // entry with the number goes, duplicates included.
      for (int i = devices.Length - 1; i >= 0; i--)
      {
        if (devices[i].number == nr)
        {
          // Shifts the tail left by one and drops the last slot; for example numbers [3,5,7] with
          // nr 5 become [3,7,7], then [3,7], and box item 1 is removed.
          Array.Copy(devices, i + 1, devices, i, devices.Length - i - 1);
          Array.Resize(ref devices, devices.Length - 1);
          box.Items.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// A button got a new name: this button's own title, or that button's entry in the lists.
    /// </summary>
    public void ButtonChangeName(int nr, string name)
    {
      // A name for this button's own number changes only its title, shown as "nr: name".
      if (nr == this.bsett.buttonnumber)
      {
        this.buttonname = name;
        this.TitelTextBox.Text = nr.ToString() + ": " + name;
        return;
      }
      ChangePlayerName(this.StartDevices, this.StartListBox, nr, name);
      ChangePlayerName(this.StopDevices, this.StopCheckListBox, nr, name);
      ChangePlayerName(this.NextDevices, this.NextCheckListBox, nr, name);
    }

    /// <summary>
    /// The array is not passed by ref because only its elements change and its length stays the
    /// same.
    /// </summary>
    private void ChangePlayerName(players[] devices, CheckedListBox box, int nr, string name)
    {
      for (int i = 0; i < devices.Length; i++)
      {
        if (devices[i].number == nr)
        {
          devices[i].name = name;
          box.Items[i] = nr.ToString() + ": " + name;
          // After the item text is replaced, the check mark is set again from devices[i].selected,
          // so the box keeps the stored choice.
          box.SetItemChecked(i, devices[i].selected);
        }
      }
    }

    /// <summary>
    /// The MIDI devices of the program; a device is kept in the settings by its address.
    /// </summary>
    public void SetMidiData(string[] in_names, int[] in_adr, int[] in_enabled, bool[] in_exists,
                            string[] out_names, int[] out_adr, int[] out_enabled, bool[] out_exists)
    {
      // The arrays are kept as given; their indexes must match the order of the names added to the
      // combos.
      this.midi_in_adr = in_adr;
      this.midi_in_enabled = in_enabled;
      this.midi_in_exists = in_exists;
      this.midi_out_adr = out_adr;
      this.midi_out_enabled = out_enabled;
      this.midi_out_exists = out_exists;

      // The index handlers return on -1, so an empty combo during the refill changes no setting.
      this.MidiInDeviceCombo.Items.Clear();
      this.MidiInDeviceCombo.Items.AddRange(in_names);
      this.MidiOutDeviceCombo.Items.Clear();
      this.MidiOutDeviceCombo.Items.AddRange(out_names);
      // Called after the items are in place so the stored devices can be selected in the new
      // lists.
      SetMidiComboBoxes();
    }

    /// <summary>
    /// One MIDI message, on the device's thread. Direction 0 is a key press (Note On), 1 a key
    /// release (Note Off, or Note On with velocity 0); channel -1 takes any channel.
    /// </summary>
    public void SetMidiCommand(byte byte_1, byte byte_2, byte channel, byte command, int device_adr)
    {
      // Messages from any device but the chosen input, or while MIDI is off, are ignored.
      if (!this.bsett.midi_enabled || device_adr != this.bsett.midi_in_device) return;

      int direction = -1;
      if (command == 9 && byte_2 != 0) direction = 0;
      // && binds tighter than ||; Note On with velocity 0 counts as a release. Any other command
      // keeps direction -1.
      if (command == 8 || command == 9 && byte_2 == 0) direction = 1;

      // The three checks are independent, so one message can play, stop and break in that order if
      // the settings overlap.
      if (MidiMatches(this.bsett.midi_play_channel, this.bsett.midi_play_value, this.bsett.midi_play_direction, channel, byte_1, direction))
      {
        if (this.bsett.midi_play_velocity)
        {
          // The velocity is converted by db_from_dbFs against 127, and the cast drops the
          // fraction.
          this.bsett.volume = (int)new math_audio().db_from_dbFs(byte_2, 127);
          InvokeVolume();
        }
        ExternPlay();
      }
      if (MidiMatches(this.bsett.midi_stop_channel, this.bsett.midi_stop_value, this.bsett.midi_stop_direction, channel, byte_1, direction))
        ExternStop();
      if (MidiMatches(this.bsett.midi_break_channel, this.bsett.midi_break_value, this.bsett.midi_break_direction, channel, byte_1, direction))
        ExternPause();
    }

    private bool MidiMatches(int set_channel, int set_value, int set_direction, byte channel, byte value, int direction)
    {
      // A stored channel of -1 matches any channel; note value and direction must always match.
      return (set_channel == -1 || set_channel == channel) && set_value == value && set_direction == direction;
    }

    /// <summary>
    /// Sets the volume that a MIDI velocity gave; velocity 0 (minus infinity dB) gives the lowest.
    /// </summary>
    private void InvokeVolume()
    {
      // SetMidiCommand runs on the device thread, so the call is queued to the UI thread without
      // waiting; the queued call reads bsett.volume when it runs.
      if (InvokeRequired)
      {
        BeginInvoke(new InvokeVolumeCallback(InvokeVolume));
        return;
      }
      // Values below the track minimum, such as the result for velocity 0, are raised to the
      // minimum.
      this.VolumeTrack.Value = Math.Max(this.VolumeTrack.Minimum, this.bsett.volume);
      // Called directly so the volume is applied even when the track value did not change.
      VolumeTrack_ValueChanged(null, null);
    }

    /// <summary>
    /// One serial command. While a read box is ticked the bytes become that command; otherwise
    /// a command equal to start, stop or break plays, stops or breaks the button. A command is
    /// kept as a uint, so its first four bytes count.
    /// </summary>
    public void ExternSerialData(byte[] keystrokes)
    {
      byte[] tmpbytes = new byte[4];
      // The zeroed four-byte buffer pads shorter input; an empty array gives 0, and bytes beyond
      // four are ignored.
      Array.Copy(keystrokes, tmpbytes, Math.Min(4, keystrokes.Length));
      // The byte order is the machine's; for example {0x41,0x42} gives 0x00004241 on a
      // little-endian machine.
      uint cmd = BitConverter.ToUInt32(tmpbytes, 0);

      // The read boxes are checked in the order start, stop, break; the first ticked one takes the
      // command and unticks itself, and nothing plays while learning.
      if (this.SerialReadStartCheckBox.Checked)
      {
        this.bsett.serialstart_cmd = cmd;
        this.SerialReadStartCheckBox.Checked = false;
        FillSerialTextFields();
        return;
      }
      if (this.SerialReadStopCheckBox.Checked)
      {
        this.bsett.serialstop_cmd = cmd;
        this.SerialReadStopCheckBox.Checked = false;
        FillSerialTextFields();
        return;
      }
      if (this.SerialReadBreakCheckBox.Checked)
      {
        this.bsett.serialbreak_cmd = cmd;
        this.SerialReadBreakCheckBox.Checked = false;
        FillSerialTextFields();
        return;
      }

      // A command of zero is no command.
      if (!this.SerialEnableCheckBox.Checked || cmd == 0) return;
      // If two settings hold the same command, both actions run in the order play, stop, break.
      if (cmd == this.bsett.serialstart_cmd) ExternPlay();
      if (cmd == this.bsett.serialstop_cmd) ExternStop();
      if (cmd == this.bsett.serialbreak_cmd) ExternPause();
    }

    /// <summary>
    /// Raised by the VOX timer thread when voice starts or ends on a VOX input. Start type 2
    /// plays while there is voice, 1 plays at each start of voice, 0 toggles play and stop at
    /// each start of voice.
    /// </summary>
    private void nordelix_OnVoxChanged(object sender, NativeMethods.VoxChangedArgs e)
    {
      // Changes for any other VOX handle are ignored; only the input this button opened counts.
      if (e.handle != this.vox_dev_handle) return;
      // Stored for the display, which InvokeRepaint refreshes.
      this.vox_real_value = e.isvox;
      InvokeRepaint();

      if (this.bsett.vox_start_type == 2)
      {
        if (e.isvox) ExternPlay();
        else ExternStop();
      }
      if (this.bsett.vox_start_type == 1 && e.isvox)
      {
        ExternPlay();
      }
      // Type 0 reacts only to a rising edge; for example voice, silence, voice plays at the first
      // start, does nothing on silence and stops at the second start.
      if (this.bsett.vox_start_type == 0 && e.isvox && !this.old_vox_value)
      {
        this.vox_on_off = !this.vox_on_off;
        if (this.vox_on_off) ExternPlay();
        else ExternStop();
      }
      // Updated for every start type, so a later switch to type 0 sees the right edge.
      this.old_vox_value = e.isvox;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {

      // The bitmaps and the audio object are freed whatever the value of disposing; components
      // only when disposing is true, before the base class runs.
      if (this.wavebit != null)
      {
        this.wavebit.Dispose();
      }
      if (this.picturebit != null)
      {
        this.picturebit.Dispose();
      }
      // Free last EVDEVAN-Audio-Object
      if (this.nordelix != null)
      {
        this.nordelix.Dispose();
      }
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
