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
      // Key presses are ignored unless the sign button was put into selection mode first.
      if (this.bsett.sel_sign == false) { return; }

      int keyvalue = e.KeyValue; 
      // Accepts only A-Z (65-90), space (32) and digits 0-9 (48-57) as trigger keys; these key
      // codes equal their ASCII characters, so Convert.ToChar shows the key itself.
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
        // Any other key leaves the stored sign unchanged and only redraws its current character,
        // but still ends the key selection mode.
        this.PlaySignButton.Text = Convert.ToChar(this.bsett.sign).ToString();
        this.bsett.sel_sign = false;
      }

      // The event is raised on both paths so listeners always learn that key selection has ended.
      this.changesign(this, new ChangeSignEventArgs(false));

    }

    private void VoxEnableCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      this.bsett.vox_enabled = this.VoxEnableCheckBox.Checked;
      // CheckBox to enable or disable VOX
      if (this.VoxEnableCheckBox.Checked == true)
      {
        // Resetting the previous level state makes a fresh start not react to a level edge left
        // over from an earlier session.
        this.old_vox_value = false;
        this.vox_on_off = false;
        // Enabling without a selected input device is undone here: the checkbox is reset and the
        // handler returns early, skipping the image update below.
        if (VoxAudioDeviceCheckBox.SelectedIndex == -1)
        {
          this.vox_dev_handle = -1;
          // Setting Checked to false re-enters this handler through the else branch;
          // vox_dev_handle is already -1 there, so no StopVox call is made.
          this.VoxEnableCheckBox.Checked = false;
          this.bsett.vox_enabled = false;
          this.VoxButton.BackgroundImage = this.voxnonselected;
          return;
        }
        this.vox_dev_handle = nordelix.StartVox(this.bsett.vox_dev_num, this.bsett.vox_left_channel);
        // A handle of -1 means StartVox failed; the checkbox is cleared so the UI does not show
        // VOX as running.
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
      if (this.bsett.vox_enabled) this.VoxButton.BackgroundImage = this.voxselected;
      else this.VoxButton.BackgroundImage = this.voxnonselected;
      InvokeRepaint();
    }

    private void VoxAudioDeviceCheckBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.VoxAudioDeviceCheckBox.SelectedIndex == -1)
        return;
      this.bsett.vox_dev_num = this.VoxAudioDeviceCheckBox.SelectedIndex;
      this.vox_dev_name = this.VoxAudioDeviceCheckBox.Items[this.VoxAudioDeviceCheckBox.SelectedIndex].ToString();
      // Mono inputs have no channel choice, so the left/right selection is disabled for them.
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
        if (this.vox_dev_handle != -1)
        {
          nordelix.StopVox(this.vox_dev_handle);
          this.vox_dev_handle = -1;
        }
        // The handle is closed first and the enable handler is called directly, because the
        // checkbox stays checked and would not raise CheckedChanged by itself; the restart then
        // uses the new device number.
        VoxEnableCheckBox_CheckedChanged(null, null);
      }
    }

    private void VoxRightRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      // If VOX was enabled, than write the changes
      if (VoxEnableCheckBox.Checked == true)
      {
        if (this.vox_dev_handle != -1)
        {
          nordelix.StopVox(this.vox_dev_handle);
          this.vox_dev_handle = -1;
        }
        // A channel change needs the same restart, since StartVox takes the channel only when it
        // opens the device.
        VoxEnableCheckBox_CheckedChanged(null, null);
      }
    }

    private void VoxPulseOnOff_CheckedChanged(object sender, EventArgs e)
    {
      // Switching to start type 0 clears the level state so a pending on/off toggle is not carried
      // over.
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
      this.VoxEnableCheckBox.Checked = !this.VoxEnableCheckBox.Checked;
    }

    private void SettingsMenuButton_Click(object sender, EventArgs e)
    {
      TitelTextBox.Visible = !TitelTextBox.Visible;
      TitelTextBox.ReadOnly = true;
      // The menu panel and the title box are shown alternately; the panel is visible exactly when
      // the title box is hidden.
      MenuLayoutPanel.Visible = !TitelTextBox.Visible;

      if (MenuLayoutPanel.Visible == true)
      {
        RequestMidiEventArgs reqMidiEvent = new RequestMidiEventArgs();
        // Opening the menu asks the owner for the current MIDI device data before the user picks
        // from it.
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

      // The indicator turns red when the chosen output is disabled or no longer present, green
      // otherwise.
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
      // Channel, value and velocity combos hold numeric text; the item text, not the position, is
      // parsed and stored.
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
      // The combo position is stored directly as the message type, so the item order in this combo
      // must match the type numbering.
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
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {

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
        // The audio object is disposed on every call, regardless of disposing, so its VOX
        // resources are released even on finalization.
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
