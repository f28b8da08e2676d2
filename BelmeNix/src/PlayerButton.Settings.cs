/*
 * Loads an audio file into the player button and keeps the button's stored settings (bsett), its
 * controls and the audio handle in step. LoadNewFile can first convert an MP3 to WAV after asking
 * the user. It then opens the file through nordelix, draws the waveform bitmaps and copies every
 * value from bsett into the matching controls and into nordelix setters. The event handlers below
 * carry user changes back into bsett, and where a setting affects playback they also apply it to
 * audio_handle. An audio_handle of -1 means no file is loaded, so the tab control stays on its
 * first page and the play button does not play.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NAudio.Wave;
using NordeLix;
using PrideRel;

namespace BelmeNix
{
    public partial class PlayerButton : UserControl
    {
        #region Arbeiten
        /// <summary>
        /// Loads filename into this button and applies all stored settings to it. When showerror is
        /// false, failures return without a message. Every early return happens before audio_handle
        /// is assigned, so a refused or failed load leaves the previously loaded file in place.
        /// </summary>
        private void LoadNewFile(string filename, bool showerror)
        {
            // A missing file returns silently, even when showerror is true.
            if (File.Exists(filename) == false)
            {
                return;
            }

            // The comparison is exact, so only a lower-case ".mp3" extension leads to conversion;
            // any other name is passed straight to OpenAudioFile.
            if (Path.GetExtension(filename) == ".mp3")
            {
                using (Mp3FileReader mp3 = new Mp3FileReader(filename))
                {
                    using (WaveStream pcm = WaveFormatConversionStream.CreatePcmStream(mp3))
                    {
                        // The MP3 is decoded to PCM before the user is asked. Answering No
                        // abandons the load.
                        if (MessageBox.Show(bravevia.XML_ReadNode(xml_handle, "Mp3_Convertion_Info_Text", "text") ,bravevia.XML_ReadNode(xml_handle, "question_caption", "text"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            try
                            {
                                // Replacing the last three characters turns "song.mp3" into
                                // "song.wav", so the WAV is written next to the MP3 under the same
                                // base name.
                                string mp3new = filename.Substring(0, (filename.Length - 3)) + "wav";
                                WaveFileWriter.CreateWaveFile(mp3new, pcm);
                                // From here on the load continues with the new WAV file instead of
                                // the MP3.
                                filename = filename.Substring(0, (filename.Length - 3)) + "wav";
                            }
                            catch (Exception ex)
                            {
                               // If the WAV cannot be written, loading is abandoned, told when
                               // errors are shown, and the previous file stays loaded.
                               if (showerror == true)
                               {
                                   MessageBox.Show(ex.Message);
                               }
                               return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }

            // OpenAudioFile signals failure with -1; only a valid handle is copied into
            // audio_handle.
            int tmpaudiohandle = nordelix.OpenAudioFile(filename);

            if (tmpaudiohandle == -1)
            {
                if (showerror == true)
                {
                    MessageBox.Show("Fehler beim öffnen der Datei!");
                }
                return;
            }

            audio_handle = tmpaudiohandle;

            buttonfilename = filename;

            // The length from getAudioLength is shown in TimeTextBox through msInTime, honouring
            // bsett.show_ms, and is kept in bsett.audio_length.
            int tmplength = nordelix.getAudioLength(tmpaudiohandle);

            TimeTextBox.Text = nordelix.msInTime(tmplength, bsett.show_ms);

            bsett.audio_length = tmplength;

            // The pictures of an earlier file are released before new ones replace them.
            if (wavebit != null)
            {
                wavegraph.Dispose();
                wavebit.Dispose();
                picturegraph.Dispose();
                picturebit.Dispose();
            }

            // wavebit gets a beige background for MakeWaveForm to draw on. It is created to the
            // PictureBox's current size, so its size is fixed when the file is loaded.
            wavebit = new Bitmap(WaveformPicture.Width, WaveformPicture.Height);
            wavegraph = Graphics.FromImage(wavebit);
            wavegraph.FillRectangle(new SolidBrush(Color.Beige), new Rectangle(0, 0, wavebit.Width, wavebit.Height));

            // MakeWaveForm runs after wavebit and wavegraph exist and before the copy into
            // picturebit, so whatever it draws there is included in that copy.
            MakeWaveForm();

            // picturebit is a separate bitmap holding a copy of wavebit, and it is the one the
            // PictureBox displays.
            picturebit = new Bitmap(WaveformPicture.Width, WaveformPicture.Height);
            picturegraph = Graphics.FromImage(picturebit);

            picturegraph.DrawImage(wavebit, 0, 0);
            WaveformPicture.Image = picturebit;

            PlaySignButton.BackColor = Color.WhiteSmoke;
            SinglePlayButton.BackgroundImage = singleplayselected;
            PlayTimeButton.BackColor = Color.LightGreen;

            // The name announced through buttonchangename comes from the handle's file name
            // without extension. After an MP3 conversion this is the WAV's base name.
            string tmpfilename = Path.GetFileNameWithoutExtension(nordelix.getFilename(audio_handle));
            buttonchangename(this,new ButtonChangeNameEventArgs(bsett.buttonnumber, tmpfilename));

            // A stored device index is kept only if it is within the current device list. With two
            // devices, index 1 is applied and index 2 is reset to -1. A stored -1 always passes
            // this check and is passed on to the setter.
            string[] tmpdevicenames = nordelix.getAudioOutputDevices();
            if (tmpdevicenames.Length - 1 >= bsett.output_device)
            {
                nordelix.setAudioOutputDevice(audio_handle, bsett.output_device);
            }
            else
            {
                bsett.output_device = -1;
            }

            if (tmpdevicenames.Length - 1 >= bsett.tc_output_device)
            {
                nordelix.setTCOutputDevice(audio_handle, bsett.tc_output_device);
            }
            else
            {
                bsett.tc_output_device = -1;
            }
            // The remaining-time click handler is called directly with null arguments so the
            // display switches to remaining time.
            if (bsett.time_remain)
            {
                RemainTimeButton_Click(null, null);
            }

            // SetMidiComboBoxes runs before the MIDI controls are filled, so the device combos and
            // bsett's device indexes are set first.
            SetMidiComboBoxes();

            MidiEnableCheckBox.Checked = bsett.midi_enabled;

            // Input channel combos are offset by one, so a stored channel of -1 selects item 0.
            // The channel handlers below subtract 1 to reverse this.
            PlayChannelCombo.SelectedIndex = bsett.midi_play_channel + 1;
            PlayValueCombo.SelectedIndex = bsett.midi_play_value;
            PlayDirectionCombo.SelectedIndex = bsett.midi_play_direction;
            PlayVelocityCheck.Checked = bsett.midi_play_velocity;

            StopChannelCombo.SelectedIndex = bsett.midi_stop_channel + 1;
            StopValueCombo.SelectedIndex = bsett.midi_stop_value;
            StopDirectionCombo.SelectedIndex = bsett.midi_stop_direction;

            BreakChannelCombo.SelectedIndex = bsett.midi_break_channel + 1;
            BreakValueCombo.SelectedIndex = bsett.midi_break_value;
            BreakDirectionCombo.SelectedIndex = bsett.midi_break_direction;

            MidiOutStopEnableCheckBox.Checked = bsett.midi_out_stop_enabled;
            // Output channels are stored one-based and shown zero-based. A stored 1 selects item
            // 0, and playback sends the same value minus 1.
            MidiOutStopChannelCombo.SelectedIndex = bsett.midi_out_stop_channel - 1;
            MidiOutStopValueCombo.SelectedIndex = bsett.midi_out_stop_value;
            MidiOutStopVelocityCombo.SelectedIndex = bsett.midi_out_stop_velocity;

            MidiOutPlayEnableCheckBox.Checked = bsett.midi_out_play_enabled;
            MidiOutPlayChannelCombo.SelectedIndex = bsett.midi_out_play_channel - 1;
            MidiOutPlayValueCombo.SelectedIndex = bsett.midi_out_play_value;
            MidiOutPlayVelocityCombo.SelectedIndex = bsett.midi_out_play_velocity;

            MidiOutPlayTypeCombo.SelectedIndex = bsett.midi_out_play_status;
            MidiOutStopTypeCombo.SelectedIndex = bsett.midi_out_stop_status;

            BalanceTrack.Value = bsett.balance;
            VolumeTrack.Value = bsett.volume;
            // BalanceTrack_ValueChanged is called directly so its logic runs for the loaded
            // values. Assigning a TrackBar the Value it already has raises no ValueChanged event.
            BalanceTrack_ValueChanged(null, null);

            TCEnableCheckBox.Checked = bsett.tc_enabled;

            // Preroll is stored in milliseconds and the combo index counts whole seconds. For
            // example, 3000 ms selects index 3; PrerollCombo_SelectedIndexChanged multiplies back
            // by 1000.
            PrerollCombo.SelectedIndex = (int)(bsett.tc_preroll / 1000.0);

            // Only 24, 25 and 30 fps have radio buttons. At 30 fps the drop-frame flag decides
            // between the two 30 buttons, and any other rate leaves the radio buttons as they
            // were.
            if (bsett.fps == 24)
            {
                RadioButton24.Checked = true;
            }

            if (bsett.fps == 25)
            {
                RadioButton25.Checked = true;
            }

            if (bsett.fps == 30)
            {
                if (bsett.fps_dropframe)
                {
                    RadioButton30df.Checked = true;
                }
                else
                {
                    RadioButton30.Checked = true;
                }
            }

            // Each one-digit timecode part is padded with a leading zero for display. For example,
            // 7 becomes "07", while 12 is shown unchanged.
            string text = bsett.tc_hour_value.ToString();

            if (text.Length == 1)
            {
                text = "0" + text;
            }

            TCHourTextBox.Text = text;

            text = bsett.tc_min_value.ToString();
            if (text.Length == 1)
            {
                text = "0" + text;
            }

            TCMinTextBox.Text = text;

            text = bsett.tc_sec_value.ToString();
            if (text.Length == 1)
            {
                text = "0" + text;
            }

            TCSecTextBox.Text = text;

            text = bsett.tc_frame_value.ToString();
            if (text.Length == 1)
            {
                text = "0" + text;
            }

            TCFrameTextBox.Text = text;

            nordelix.setPrerollTime(audio_handle, bsett.tc_preroll);
            nordelix.setTCFrameRate(audio_handle, bsett.fps, bsett.fps_dropframe);
            nordelix.setTCEnable(audio_handle, bsett.tc_enabled);
            // setStartTC takes its parts from frame up to hour, the reverse of how they appear on
            // screen.
            nordelix.setStartTC(audio_handle, bsett.tc_frame_value, bsett.tc_sec_value, bsett.tc_min_value, bsett.tc_hour_value);

            FadeInTextBox.Text = bsett.fade_in_time.ToString();
            FadeInCheckBox.Checked = bsett.fade_in;

            FadeOutTextBox.Text = bsett.fade_out_time.ToString();
            FadeOutCheckBox.Checked = bsett.fade_out;

            nordelix.setFadeIn(audio_handle, bsett.fade_in_time, bsett.fade_in);
            nordelix.setFadeOut(audio_handle, bsett.fade_out_time, bsett.fade_out);

            // The two radio buttons are always given opposite states from the single
            // start_next_with_fadeout flag.
            FadeOutWithRadioButton.Checked = bsett.start_next_with_fadeout;
            FadeOutNextRadioButton.Checked = !bsett.start_next_with_fadeout;

            SerialEnableCheckBox.Checked = bsett.serial_enabled;
            FillSerialTextFields();

            // Play is the default second-keypress action. Value 1 selects Stop and 2 selects
            // Break, and any other value keeps Play.
            SecondKeyPlayRadioButton.Checked = true;

            if (bsett.second_keypress_action == 1)
            {
                SecondKeyStopRadioButton.Checked = true;
            }

            if (bsett.second_keypress_action == 2)
            {
                SecondKeyBreakRadioButton.Checked = true;
            }

            // After ClearAllPlayButtons, the single, loop and next play images are set again from
            // their flags. The loop flag is also passed to the audio handle.
            ClearAllPlayButtons();

            if (bsett.single_play)
            {
                SinglePlayButton.BackgroundImage = singleplayselected;
            }

            nordelix.doLoop(audio_handle, bsett.loop_play);

            if (bsett.loop_play)
            {
                LoopPlayButton.BackgroundImage = loopplayselected;
            }

            if (bsett.next_play)
            {
                NextPlayButton.BackgroundImage = nextplayselected;
            }

            // StopButton_Click is invoked directly, as if the stop button had been pressed, once
            // the new file and its settings are in place.
            StopButton_Click(null, null);

            PlaySignButton.Text = Convert.ToChar(bsett.sign).ToString();

            // Each activated flag is cleared before its edit handler is invoked, so the handler
            // always starts with the flag false.
            if (bsett.in_activated == true)
            {
                bsett.in_activated = false;
                EditIN_Click(null, null);
            }

            if (bsett.out_activated == true)
            {
                bsett.out_activated = false;
                EditOUT_Click(null, null);
            }

            // VoxVoxOnOff is the default. vox_start_type 1 selects VoxPulseOn and 0 selects
            // VoxPulseOnOff, and any other value keeps the default.
            VoxVoxOnOff.Checked = true;

            if (bsett.vox_start_type == 1)
            {
                VoxPulseOn.Checked = true;
            }

            if (bsett.vox_start_type == 0)
            {
                VoxPulseOnOff.Checked = true;
            }

            VoxRightRadioButton.Checked = !bsett.vox_left_channel;

            if (bsett.vox_left_channel == true)
            {
                VoxLeftRadioButton.Checked = true;
            }

            // The VOX input device is looked up by its saved name first. A match updates
            // bsett.vox_dev_num to the device's current position in the list.
            VoxAudioDeviceCombo.SelectedIndex = -1;
            for (int i = 0; i < VoxAudioDeviceCombo.Items.Count; i++)
            {
                string tmpstring = VoxAudioDeviceCombo.Items[i].ToString();
                if (tmpstring == vox_dev_name)
                {
                    bsett.vox_dev_num = i;
                    VoxAudioDeviceCombo.SelectedIndex = i;
                    break;
                }
            }

            // Without a name match, the stored number is used if the list is long enough. With
            // three items, number 2 is selected, while number 3 leaves nothing selected.
            if ((VoxAudioDeviceCombo.SelectedIndex == -1) & (bsett.vox_dev_num != -1) && (VoxAudioDeviceCombo.Items.Count > bsett.vox_dev_num))
            {
                VoxAudioDeviceCombo.SelectedIndex = bsett.vox_dev_num;
            }

            if (bsett.vox_dev_num != -1)
            {
                // A device reporting one input channel disables the left/right choice; any other
                // count enables it.
                if (nordelix.WaveInGetChannelCount(bsett.vox_dev_num) == 1)
                {
                    VoxChannelGroupBox.Enabled = false;
                }
                else
                {
                    VoxChannelGroupBox.Enabled = true;
                }
            }

            VoxEnableCheckBox.Checked = bsett.vox_enabled;

            CloseAllPanels();
            ShowTitleBox();
        }

        /// <summary>
        /// Maps the stored MIDI device addresses to positions in midi_in_adr and midi_out_adr,
        /// selects those positions in the combos and stores them as the device indexes. The enabled
        /// arrays are read at the same position, and a value of 0 colours the combo OrangeRed. The
        /// loop does not stop at a match, so if an address appears twice, the last match wins. An
        /// address that is not found leaves the combo and the stored index unchanged.
        /// </summary>
        private void SetMidiComboBoxes()
        {
            if (bsett.midi_in_device != -1)
            {
                for (int i = 0; i < midi_in_adr.Length; i++)
                {
                    if (midi_in_adr[i] == bsett.midi_in_device)
                    {
                        MidiInDeviceCombo.SelectedIndex = i;
                        bsett.midi_in_device_index = i;
                        if (midi_in_enabled[i] == 0)
                        {
                            MidiInDeviceCombo.BackColor = Color.OrangeRed;
                        }
                        else
                        {
                            MidiInDeviceCombo.BackColor = Color.LightGreen;
                        }
                    }
                }
            }
            else
            {
                bsett.midi_in_device = -1;
            }

            if (bsett.midi_out_device != -1)
            {
                for (int i = 0; i < midi_out_adr.Length; i++)
                {
                    if (midi_out_adr[i] == bsett.midi_out_device)
                    {
                        MidiOutDeviceCombo.SelectedIndex = i;
                        bsett.midi_out_device_index = i;
                        if (midi_out_enabled[i] == 0)
                        {
                            MidiOutDeviceCombo.BackColor = Color.OrangeRed;
                        }
                        else
                        {
                            MidiOutDeviceCombo.BackColor = Color.LightGreen;
                        }
                    }
                }
            }
            else
            {
                bsett.midi_out_device = -1;
            }
        }


        #region usercontrolevent

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region PlaySignButton

        /// <summary>
        /// Leaving the button ends sign-select mode: the stored sign character is shown again and
        /// changesign reports false.
        /// </summary>
        private void PlaySignButton_Leave(object sender, EventArgs e)
        {
            if (bsett.sel_sign == true)
            {
                PlaySignButton.Text = Convert.ToChar(bsett.sign).ToString();
                bsett.sel_sign = false;
                changesign(this, new ChangeSignEventArgs(false));
            }
        }

        private void PlaySignButton_MouseDown(object sender, MouseEventArgs e)
        {
            // A right click while offline enters sign-select mode and shows "SEL". Taking focus
            // here ensures the Leave handler runs when focus moves away.
            if (e.Button == MouseButtons.Right & bsett.isonline == false)
            {
                PlaySignButton.Text = "SEL";
                PlaySignButton.Focus();
                bsett.sel_sign = true;
                changesign(this, new ChangeSignEventArgs(true));
            }
            else if (e.Button == MouseButtons.Left | bsett.isonline == true)
            {
                // The numbers of the selected start devices are gathered into an array that grows
                // by one element per match. The event is raised only when at least one device is
                // selected; the stop devices are gathered the same way below.
                int[] devnumbers = new int[0];

                for (int i = 0; i < StartDevices.Length; i++)
                {
                    if (StartDevices[i].selected == true)
                    {
                        Array.Resize(ref devnumbers, (devnumbers.Length + 1));
                        devnumbers[devnumbers.Length - 1] = StartDevices[i].number;
                    }
                }

                if (devnumbers.Length != 0)
                {
                    extplaynumbers(this, new ExternPlayEventArgs(devnumbers));
                }

                devnumbers = new int[0];

                for (int i = 0; i < StopDevices.Length; i++)
                {
                    if (StopDevices[i].selected == true)
                    {
                        Array.Resize(ref devnumbers, (devnumbers.Length + 1));
                        devnumbers[devnumbers.Length - 1] = StopDevices[i].number;
                    }
                }

                if(devnumbers.Length != 0)
                {
                    extstopnumbers(this, new ExternStopEventArgs(devnumbers, bsett.output_device));
                }

                // Nothing is played while no file is loaded; the external start and stop events
                // above are still sent.
                if (audio_handle != -1)
                {
                    bsett.is_pause = false;
                    BreakButton.BackColor = Color.WhiteSmoke;

                    // A retrigger during playback stops the file first and resets start_position
                    // to 0 and changed_start_position to false before playing again.
                    if (nordelix.isPlaying(audio_handle) == true)
                    {
                        nordelix.Stop(audio_handle);

                        bsett.start_position = 0;
                        bsett.changed_start_position = false;
                    }

                    // The output device is applied again before every start, so a change in
                    // bsett.output_device takes effect on the next play.
                    nordelix.setAudioOutputDevice(audio_handle, bsett.output_device);

                    if (nordelix.Play(audio_handle) == true)
                    {
                        bsett.is_editplay = false;
                        DisplayRefreshTimer.Enabled = true;
                        PlaySignButton.BackColor = Color.Red;
                        DisableEnableAllPlayButtons(false);
                        // A MIDI message goes out only when MIDI output on play is enabled and
                        // both the channel and value combos have a selection. The stored one-based
                        // channel is reduced by 1, so channel 1 is sent as byte 0.
                        if (bsett.midi_out_play_enabled == true && MidiOutPlayChannelCombo.SelectedIndex != -1 & MidiOutPlayValueCombo.SelectedIndex != -1)
                        {
                            SendMidiEventArgs midiargs = new SendMidiEventArgs((byte)bsett.midi_out_play_status, (byte)(bsett.midi_out_play_channel - 1), (byte)bsett.midi_out_play_value, (byte)bsett.midi_out_play_velocity, bsett.midi_out_device);
                            sendmidi(this, midiargs);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Fehler beim starten des Playbacks", "Fehler", MessageBoxButtons.OK);
                    }
                }
            }
        }
        #endregion PlaySignButton

        #region EditTextbox

        /// <summary>
        /// Enter (13) commits the edited title, makes the box read-only again and reports the new
        /// name through buttonchangename. Escape (27) runs the Leave logic, which restores the
        /// shown title without reporting a change.
        /// </summary>
        private void TitelTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 13)
            {
                bsett.changetitel = false;
                TitelTextBox.Cursor = Cursors.Hand;
                TitelTextBox.Select(0, 0);
                TitelTextBox.ReadOnly = true;
                SafeNativeMethods.HideCaret(TitelTextBox.Handle);
                buttonchangename(this, new ButtonChangeNameEventArgs(bsett.buttonnumber, TitelTextBox.Text));
            }

            if (e.KeyChar == 27)
            {
                TitelTextBox_Leave(null, null);
            }
        }

        /// <summary>
        /// Leaving always rebuilds the displayed text from the button number and buttonname. For
        /// example, button 3 named Intro shows "3: Intro", so any typed text that was not committed
        /// is discarded.
        /// </summary>
        private void TitelTextBox_Leave(object sender, EventArgs e)
        {
            TitelTextBox.ReadOnly = true;
            TitelTextBox.Select(0, 0);
            TitelTextBox.Cursor = Cursors.Hand;
            SafeNativeMethods.HideCaret(TitelTextBox.Handle);
            bsett.changetitel = false;
            TitelTextBox.Text = bsett.buttonnumber.ToString() + ": " + buttonname;
        }

        /// <summary>
        /// Editing is allowed only offline. The box shows the bare name without the number prefix,
        /// with all of it selected for replacement.
        /// </summary>
        private void TitelTextBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (bsett.isonline == false)
            {
                TitelTextBox.Text = buttonname;
                TitelTextBox.ReadOnly = false;
                TitelTextBox.Cursor = Cursors.IBeam;
                SafeNativeMethods.ShowCaret(TitelTextBox.Handle);
                TitelTextBox.SelectAll();
                bsett.changetitel = true;
            }
        }

        private void FadeInTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void FadeOutTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        #endregion EditTextbox

        #region Sonstiges

        private void ChangeTextboxesState(bool enable)
        {
            TitelTextBox.Enabled = enable;
            FadeInTextBox.Enabled = enable;
            FadeOutTextBox.Enabled = enable;
        }

        private void ChangeMenubuttonsState(bool enable)
        {
            OutPageButton.Enabled = enable;
            Volume_Pan_Button.Enabled = enable;
            MenuButton.Enabled = enable;
            EditButton.Enabled = enable;
        }

        #endregion Sonstiges

        #region Tabcontrolevents

        /// <summary>
        /// With no file loaded, any other tab is immediately switched back to the first one.
        /// </summary>
        private void MenuTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (audio_handle == -1)
            {
                MenuTabControl.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// ItemCheck fires before the list's checked state changes, so NewValue is read instead of
        /// the item's current state. List positions map one to one onto StopDevices, and an
        /// Indeterminate value changes nothing.
        /// </summary>
        private void StopCheckListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                StopDevices[e.Index].selected = true;
            }

            if (e.NewValue == CheckState.Unchecked)
            {
                StopDevices[e.Index].selected = false;
            }
        }

        private void StartListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                StartDevices[e.Index].selected = true;
            }

            if (e.NewValue == CheckState.Unchecked)
            {
                StartDevices[e.Index].selected = false;
            }
        }

        private void NextCheckListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                NextDevices[e.Index].selected = true;
            }

            if (e.NewValue == CheckState.Unchecked)
            {
                NextDevices[e.Index].selected = false;
            }
        }

        private void TCEnableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            nordelix.setTCEnable(audio_handle, TCEnableCheckBox.Checked);
            bsett.tc_enabled = TCEnableCheckBox.Checked;
        }

        /// <summary>
        /// Keys whose KeyValue is outside 48 to 57, the '0' to '9' keys of the main keyboard, are
        /// marked handled. Numeric keypad digits have other key values and are marked handled too.
        /// </summary>
        private void TCHourTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue < 48 | e.KeyValue > 57)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// CheckedChanged fires both on the button that loses the check and on the one that gains
        /// it. The early return lets only the newly checked button write the rate.
        /// </summary>
        private void RadioButton24_CheckedChanged(object sender, EventArgs e)
        {
            if (!RadioButton24.Checked)
            {
                return;
            }
            bsett.fps = 24;
            bsett.fps_dropframe = false;
            nordelix.setTCFrameRate(audio_handle, 24, false);
        }

        private void RadioButton25_CheckedChanged(object sender, EventArgs e)
        {
            if (!RadioButton25.Checked)
            {
                return;
            }
            bsett.fps = 25;
            bsett.fps_dropframe = false;
            nordelix.setTCFrameRate(audio_handle, 25, false);
        }

        private void RadioButton30df_CheckedChanged(object sender, EventArgs e)
        {
            if (!RadioButton30df.Checked)
            {
                return;
            }
            bsett.fps = 30;
            bsett.fps_dropframe = true;
            nordelix.setTCFrameRate(audio_handle, 30, true);
        }

        private void RadioButton30_CheckedChanged(object sender, EventArgs e)
        {
            if (!RadioButton30.Checked)
            {
                return;
            }
            bsett.fps = 30;
            bsett.fps_dropframe = false;
            nordelix.setTCFrameRate(audio_handle, 30, false);
        }

        /// <summary>
        /// The combo's position is used directly as the timecode output device number, the same
        /// number LoadNewFile checks against the device list.
        /// </summary>
        private void TCOutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.tc_output_device = TCOutComboBox.SelectedIndex;
            nordelix.setTCOutputDevice(audio_handle, bsett.tc_output_device);
        }

        /// <summary>
        /// Each combo position is one second of preroll, so index 3 stores and applies 3000 ms.
        /// </summary>
        private void PrerollCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            int preroll = PrerollCombo.SelectedIndex;
            nordelix.setPrerollTime(audio_handle, (preroll * 1000));
            bsett.tc_preroll = (preroll * 1000);
        }

        /// <summary>
        /// The device flags are cleared directly, and every list item is unchecked so the list
        /// shows the same state.
        /// </summary>
        private void StopClrAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < StopDevices.Length; i++)
            {
                StopDevices[i].selected = false;
            }

            for (int i = 0; i < StopCheckListBox.Items.Count; i++)
            {
                StopCheckListBox.SetItemChecked(i, false);
            }
        }

        private void StartClrAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < StartDevices.Length; i++)
            {
                StartDevices[i].selected = false;
            }

            for (int i = 0; i < StartListBox.Items.Count; i++)
            {
                StartListBox.SetItemChecked(i, false);
            }
        }

        private void NextClrAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < NextDevices.Length; i++)
            {
                NextDevices[i].selected = false;
            }

            for (int i = 0; i < NextCheckListBox.Items.Count; i++)
            {
                NextCheckListBox.SetItemChecked(i, false);
            }
        }

        /// <summary>
        /// The current handle is closed and the IN and OUT positions are zeroed before
        /// LoadButton_Click lets a new file be chosen.
        /// </summary>
        private void ChangeButton_Click(object sender, EventArgs e)
        {
            nordelix.CloseAudioFile(audio_handle);
            bsett.out_position = 0;
            bsett.in_position = 0;
            LoadButton_Click(null, null);
        }

        /// <summary>
        /// Each timecode field is clamped and zero-padded when the timecode area loses focus. For
        /// example, "75" minutes becomes "59" and "x" hours becomes "00".
        /// </summary>
        private void MTCtrlTimecode_Leave(object sender, EventArgs e)
        {
            TCHourTextBox.Text = TestNumberString(TCHourTextBox.Text, 0, 23, 2);
            TCMinTextBox.Text = TestNumberString(TCMinTextBox.Text, 0, 59, 2);
            TCSecTextBox.Text = TestNumberString(TCSecTextBox.Text, 0, 59, 2);
            // Frames count from 0 to one below the frame rate, so at 25 fps the last is 24.
            TCFrameTextBox.Text = TestNumberString(TCFrameTextBox.Text, 0, bsett.fps - 1, 2);
            // In drop-frame mode, frames 0 and 1 are raised to 2 at second 0 of a minute that is
            // not a multiple of ten. For example, 00:01:00:00 becomes 00:01:00:02.
            if (bsett.fps_dropframe && Convert.ToInt32(TCMinTextBox.Text) % 10 != 0 && Convert.ToInt32(TCSecTextBox.Text) == 0)
            {
                TCFrameTextBox.Text = TestNumberString(TCFrameTextBox.Text, 2, bsett.fps - 1, 2);
            }

            // These conversions always get a formatted non-negative integer, because
            // TestNumberString has already normalised the text.
            bsett.tc_hour_value = Convert.ToInt32(TCHourTextBox.Text);
            bsett.tc_min_value = Convert.ToInt32(TCMinTextBox.Text);
            bsett.tc_sec_value = Convert.ToInt32(TCSecTextBox.Text);
            bsett.tc_frame_value = Convert.ToInt32(TCFrameTextBox.Text);

            nordelix.setStartTC(audio_handle, bsett.tc_frame_value, bsett.tc_sec_value, bsett.tc_min_value, bsett.tc_hour_value);
        }

        /// <summary>
        /// Parses text as an integer, replaces unparsable input with min, clamps the result to the
        /// range min to max and left-pads it with zeros to digits characters. For example, (" 99 ",
        /// 0, 23, 2) gives "23" and ("", 0, 59, 2) gives "00". Longer results are never shortened.
        /// </summary>
        private string TestNumberString(string text, int min, int max, int digits)
        {
            int number = 0;
            try
            {
                number = Convert.ToInt32(text.Trim());
            }
            catch
            {
                number = min;
            }
            if (number > max)
            {
                number = max;
            }
            if (number < min)
            {
                number = min;
            }

            string tmpstring = number.ToString();

            int zeros = digits - tmpstring.Length;

            for (int i = 0; i < zeros; i++)
            {
                tmpstring = "0" + tmpstring;
            }

            return tmpstring;
        }

        private void PlayDirectionCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.midi_play_direction = PlayDirectionCombo.SelectedIndex;
        }

        private void PlayValueCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.midi_play_value = PlayValueCombo.SelectedIndex;
        }

        private void PlayChannelCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This subtracts 1, reversing the +1 applied when the combo is filled, so item 0
            // stores -1. The stop and break channels below use the same offset.
            bsett.midi_play_channel = PlayChannelCombo.SelectedIndex - 1;
        }

        private void MidiEnableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            bsett.midi_enabled = MidiEnableCheckBox.Checked;
        }

        private void StopChannelCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.midi_stop_channel = StopChannelCombo.SelectedIndex - 1;
        }

        private void StopValueCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.midi_stop_value = StopValueCombo.SelectedIndex;
        }

        private void StopDirectionCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.midi_stop_direction = StopDirectionCombo.SelectedIndex;
        }

        private void BreakChannelCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.midi_break_channel = BreakChannelCombo.SelectedIndex - 1;
        }

        private void BreakValueCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.midi_break_value = BreakValueCombo.SelectedIndex;
        }

        private void BreakDirectionCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            bsett.midi_break_direction = BreakDirectionCombo.SelectedIndex;
        }

        private void PlayVelocityCheck_CheckedChanged(object sender, EventArgs e)
        {
            bsett.midi_play_velocity = PlayVelocityCheck.Checked;
        }

        /// <summary>
        /// Draws status labels along the bottom of the play button: green when a feature is enabled
        /// and light grey when it is off. SER, VOX, TC and MIDI are placed relative to the right
        /// edge, and STOP and START sit at fixed positions from the left.
        /// </summary>
        private void PlaySignButton_Paint(object sender, PaintEventArgs e)
        {
            Color enablecolor = Color.FromArgb(60, 226, 150);
            //SchriftColor
            Color valuecolor = Color.FromArgb(226, 150, 60);

            Font tmpfont = new Font(FontFamily.GenericMonospace, 8, FontStyle.Regular);

            SolidBrush tmpbrush;

            if (bsett.serial_enabled == true)
            {
                tmpbrush = new SolidBrush(enablecolor);
            }
            else
            {
                tmpbrush = new SolidBrush(Color.LightGray);
            }

            e.Graphics.DrawString("SER", tmpfont, tmpbrush, PlaySignButton.Width - 145, PlaySignButton.Height - 14);

            if (bsett.vox_enabled == true)
            {
                tmpbrush = new SolidBrush(enablecolor);
                // While vox_real_value is true, VOX is drawn in orange bold. The font is set back
                // to regular right after, so only VOX is ever bold.
                if (vox_real_value == true)
                {
                    tmpbrush = new SolidBrush(valuecolor);
                    tmpfont = new Font(FontFamily.GenericMonospace, 8, FontStyle.Bold);
                }
            }
            else
            {
                tmpbrush = new SolidBrush(Color.LightGray);
            }

            e.Graphics.DrawString("VOX", tmpfont, tmpbrush, PlaySignButton.Width - 110, PlaySignButton.Height - 14);
            tmpfont = new Font(FontFamily.GenericMonospace, 8, FontStyle.Regular);

            if (bsett.tc_enabled == true)
            {
                tmpbrush = new SolidBrush(enablecolor);
            }
            else
            {
                tmpbrush = new SolidBrush(Color.LightGray);
            }

            e.Graphics.DrawString("TC", tmpfont, tmpbrush, PlaySignButton.Width - 75, PlaySignButton.Height - 14);

            if (bsett.midi_enabled == true)
            {
                tmpbrush = new SolidBrush(enablecolor);
            }
            else
            {
                tmpbrush = new SolidBrush(Color.LightGray);
            }

            e.Graphics.DrawString("MIDI", tmpfont, tmpbrush, PlaySignButton.Width - 45, PlaySignButton.Height - 14);

            // STOP and START are drawn in orange when their device lists have at least one checked
            // item.
            if (StopCheckListBox.CheckedItems.Count != 0)
            {
                tmpbrush = new SolidBrush(valuecolor);
            }
            else
            {
                tmpbrush = new SolidBrush(Color.LightGray);
            }

            e.Graphics.DrawString("STOP", tmpfont, tmpbrush, 13, PlaySignButton.Height - 14);

            if (StartListBox.CheckedItems.Count != 0)
            {
                tmpbrush = new SolidBrush(valuecolor);
            }
            else
            {
                tmpbrush = new SolidBrush(Color.LightGray);
            }

            e.Graphics.DrawString("START", tmpfont, tmpbrush, 58, PlaySignButton.Height - 14);
        }

        /// <summary>
        /// Leaving the Next settings with no device checked switches the button back to single
        /// play.
        /// </summary>
        private void MTCtrlNext_Leave(object sender, EventArgs e)
        {
            if (NextCheckListBox.CheckedIndices.Count == 0)
            {
                SinglePlayButton_Click(null, null);
            }
        }

        private void MidiInDeviceCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo position selects the device address from midi_in_adr. The OK indicator
            // turns OrangeRed if that device is disabled or missing, and LightGreen otherwise.
            bsett.midi_in_device = midi_in_adr[MidiInDeviceCombo.SelectedIndex];
            bsett.midi_in_device_index = MidiInDeviceCombo.SelectedIndex;

            if ((midi_in_enabled[bsett.midi_in_device_index] == 0) | (midi_in_exists[bsett.midi_in_device_index] == false))
            {
                MidiInDeviceOK.BackColor = Color.OrangeRed;
            }
            else
            {
                MidiInDeviceOK.BackColor = Color.LightGreen;
            }
        }

        #endregion Tabcontrolevents

        #region SerialCheckbox

        /// <summary>
        /// Checking any of the three serial read boxes unchecks the other two, so at most one stays
        /// checked. Unchecking a box leaves the others as they are.
        /// </summary>
        private void SerialReadStartCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (SerialReadStartCheckBox.Checked)
            {
                SerialReadStopCheckBox.Checked = false;
                SerialReadBreakCheckBox.Checked = false;
            }
        }

        private void SerialReadBreakCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (SerialReadBreakCheckBox.Checked)
            {
                SerialReadStartCheckBox.Checked = false;
                SerialReadStopCheckBox.Checked = false;
            }
        }

        private void SerialReadStopCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (SerialReadStopCheckBox.Checked)
            {
                SerialReadStartCheckBox.Checked = false;
                SerialReadBreakCheckBox.Checked = false;
            }
        }

        /// <summary>
        /// A command value of 0 means no command is set, and FillSerialTextFields then shows an
        /// empty field.
        /// </summary>
        private void SerialSettingsStartClearButton_Click(object sender, EventArgs e)
        {
            bsett.serialstart_cmd = 0;
            FillSerialTextFields();
        }

        private void SerialSettingsBreakClearButton_Click(object sender, EventArgs e)
        {
            bsett.serialbreak_cmd = 0;
            FillSerialTextFields();
        }

        private void SerialSettingsStopClearButton_Click(object sender, EventArgs e)
        {
            bsett.serialstop_cmd = 0;
            FillSerialTextFields();
        }

        /// <summary>
        /// Each non-zero command is shown as the hex of its BitConverter bytes. Those bytes follow
        /// the machine's byte order and the field's type, so a four-byte 0x0000AB12 on a
        /// little-endian machine appears as "12AB0000".
        /// </summary>
        private void FillSerialTextFields()
        {
            if (bsett.serialstart_cmd != 0)
            {
                byte[] tmpbytes = BitConverter.GetBytes(bsett.serialstart_cmd);
                SerialStartEdit.Text = ByteToHex(tmpbytes);
            }
            else
            {
                SerialStartEdit.Text = "";
            }

            if (bsett.serialbreak_cmd != 0)
            {
                byte[] tmpbytes = BitConverter.GetBytes(bsett.serialbreak_cmd);
                SerialBreakEdit.Text = ByteToHex(tmpbytes);
            }
            else
            {
                SerialBreakEdit.Text = "";
            }

            if (bsett.serialstop_cmd != 0)
            {
                byte[] tmpbytes = BitConverter.GetBytes(bsett.serialstop_cmd);
                SerialStopEdit.Text = ByteToHex(tmpbytes);
            }
            else
            {
                SerialStopEdit.Text = "";
            }
        }

        /// <summary>
        /// Writes two upper-case hex digits per byte, high nibble first. For example, 0x3C gives
        /// "3C", and an empty array gives an empty string.
        /// </summary>
        public string ByteToHex(byte[] b)
        {
            char[] HexChars = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
            string erg = "";

            for (int i = 0; i < b.Length; i++)
            {
                int low = b[i] & 0x0F;
                int high = (b[i] & 0xF0) >> 4;
                erg = erg + Convert.ToString(HexChars[high]) + Convert.ToString(HexChars[low]);
            }
            return erg;
        }

        #endregion SerialCheckbox       

        private void SerialEnableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            bsett.serial_enabled = SerialEnableCheckBox.Checked;
        }

        /// <summary>
        /// This stores the button's own state on every change, checked or not, so
        /// start_next_with_fadeout always follows this button.
        /// </summary>
        private void FadeOutWithRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            bsett.start_next_with_fadeout = FadeOutWithRadioButton.Checked;
        }

        private void FadeOutNextRadioButton_CheckedChanged(object sender, EventArgs e)
        {
        }

        #endregion Arbeiten
    }
}
