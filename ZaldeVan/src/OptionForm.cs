/*
 * Runs an options dialog with three tabs: MIDI input and output devices, an LTC timecode audio
 * input, and serial port parameters. The constructor takes in the collaborators and subscribes to
 * serial receive events. InitForm then replaces the captions with texts read through bravevia, and
 * FillForm fills the controls from the MIDI data, the audio device list and the stored serial
 * settings. Each serial control handler updates ser_set, writes the value with WriteKey under
 * "Software\\ZaldeVan", and reopens the port through TestSerialConnection when serial is enabled.
 * MIDI check changes go straight to the Midi object, and timecode reading is started through
 * nordelix and polled by a 20 ms timer.
 */
using System;
using System.Windows.Forms;
using MiriRix;
using IxraVo;
using BRAVEVIA;
using System.IO.Ports;

namespace ZaldeVan
{
    public partial class OptionForm : Form
    {
        Config evdevan_conf;
        bravevia bravevia;
        Serial evdevan_ser;
        EVDEVAN_Midi.Midi evdevan_midi;
        /// <summary>
        /// Serial parameters the handlers edit and TestSerialConnection opens the port with; the
        /// constructor reads them and FillForm reads them again.
        /// </summary>
        Serial.serial_settings ser_set;
        NordeLix.NativeMethods nordelix;

        /// <summary>
        /// Text held on Enter, used by the Leave handlers as the fallback when the new text does
        /// not parse.
        /// </summary>
        string old_baud_value = "";
        string old_cmd_length = "";

        int xml_handle = -1;

        /// <summary>
        /// Stays -1 until an audio input is picked; StartLTCReader receives whatever value it holds
        /// when timecode is enabled.
        /// </summary>
        int TC_device = -1;
        /// <summary>
        /// Starts true to match the Left radio button, which is checked by default.
        /// </summary>
        bool TC_left = true;

        public OptionForm(bravevia c_xml, Serial ser, Config conf, EVDEVAN_Midi.Midi midi, int h_xml)
        {
            evdevan_midi = midi;
            evdevan_ser = ser;
            evdevan_conf = conf;
            // Read before InitializeComponent, so no control handler can run against an unset
            // ser_set.
            ser_set = evdevan_ser.GetSerialData("Software\\ZaldeVan");
            InitializeComponent();
            bravevia = c_xml;
            xml_handle = h_xml;

            nordelix = new NordeLix.NativeMethods();
            // Removed again in OptionForm_FormClosing, so a closed form stops receiving serial
            // data.
            evdevan_ser.ReceiveDataEvent += new Serial.Del_ReceiveDataEvent(evdevan_ser_ReceiveDataEvent);

            InitForm();
            // FillForm can reach TestSerialConnection, which reads bravevia and xml_handle, and
            // it also uses nordelix. All of these must be assigned before this call.
            FillForm();


        }

        private void FillForm()
        {
            // Runs before the m_data arrays are read below.
            evdevan_midi.InitMidiRegistry("Software\\ZaldeVan");
            
            //Fill input devices
            MidiInListBox.Items.Clear();
            // Only devices whose exists flag is set are listed, so list positions differ from
            // m_data positions; the ItemCheck handlers therefore find devices by name. The exists,
            // enabled and handle arrays are indexed in step with names.
            int cnt_midi = evdevan_midi.m_data.midi_in_names.Length;
            for (int i = 0; i < cnt_midi; i++)
            {
                if (evdevan_midi.m_data.midi_in_exists[i])
                {
                    MidiInListBox.Items.Add(evdevan_midi.m_data.midi_in_names[i]);
                    // Enabled with an open handle shows Checked; enabled with handle -1 shows
                    // Indeterminate (wanted but not open); not enabled leaves the item unchecked.
                    if ((((evdevan_midi.m_data.midi_in_enabled[i] == 1) & (evdevan_midi.m_data.midi_in_handle[i] != -1))))
                    {
                        // SetItemChecked and SetItemCheckState raise ItemCheck, so filling the
                        // list calls MidiInListBox_ItemCheck for this item. For an Indeterminate
                        // item the handler changes nothing.
                        MidiInListBox.SetItemChecked(MidiInListBox.Items.Count - 1, true);
                    }

                    if ((((evdevan_midi.m_data.midi_in_enabled[i] == 1) & (evdevan_midi.m_data.midi_in_handle[i] == -1))))
                    {
                        MidiInListBox.SetItemCheckState(MidiInListBox.Items.Count - 1, CheckState.Indeterminate);
                    }

                }
            }

            //Fill output devices

            MidiOutListBox.Items.Clear();
            cnt_midi = evdevan_midi.m_data.midi_out_names.Length;
            for (int i = 0; i < cnt_midi; i++)
            {
                if (evdevan_midi.m_data.midi_out_exists[i])
                {
                    MidiOutListBox.Items.Add(evdevan_midi.m_data.midi_out_names[i]);
                    if ((((evdevan_midi.m_data.midi_out_enabled[i] == 1) & (evdevan_midi.m_data.midi_out_handle[i] != -1))))
                    {
                        // As with inputs, checking here runs MidiOutListBox_ItemCheck, which calls
                        // ChangeMidiOutState with true for this name.
                        MidiOutListBox.SetItemChecked(MidiOutListBox.Items.Count - 1, true);
                    }

                    if ((((evdevan_midi.m_data.midi_out_enabled[i] == 1) & (evdevan_midi.m_data.midi_out_handle[i] == -1))))
                    {
                        MidiOutListBox.SetItemCheckState(MidiOutListBox.Items.Count - 1, CheckState.Indeterminate);
                    }

                }
            }

            //TC Settings

            string[] audio_in_list = nordelix.getAudioInputDevices();

            // Nothing is selected here, so TC_device stays -1 until the user chooses an input.
            OptionTCAudioInComboBox.Items.Clear();

            for (int i = 0; i < audio_in_list.Length; i++)
            {
                OptionTCAudioInComboBox.Items.Add(audio_in_list[i]);
            }


            // Reloads the stored serial settings so the controls below show them.
            ser_set = evdevan_ser.GetSerialData("Software\\ZaldeVan");

            string[] port_names = evdevan_ser.GetSerialPortNames();

            SerialSettingsPortCombo.Items.Clear();
            int port_index = 0;

            bool port_found = false;

            for (int i = 0; i < port_names.Length; i++)
            {
                SerialSettingsPortCombo.Items.Add(port_names[i]);
                // If a name appears twice, the last match wins.
                if (ser_set.serial_port == port_names[i])
                {
                    port_index = i;
                    port_found = true;
                }
            }

            // A stored port missing from the current list is appended and selected, so it stays
            // visible. Example: ports COM1 and COM3 with stored COM5 give items COM1, COM3, COM5
            // and index 2. Setting SelectedIndex fires the port handler, which writes ComPort and
            // may open the port.
            if (port_found)
            {
                SerialSettingsPortCombo.SelectedIndex = port_index;
            }
            else
            {
                SerialSettingsPortCombo.Items.Add(ser_set.serial_port);
                SerialSettingsPortCombo.SelectedIndex = SerialSettingsPortCombo.Items.Count - 1;
            }

            // Setting Text does not raise Leave, so nothing is parsed or written here.
            SerialSettingsBaudEdit.Text = ser_set.serial_baudrate.ToString();

            for (int i = 0; i < SerialSettingsParityCombo.Items.Count; i++)
            {
                // Matches the enum name against "None", "Odd" and "Even"; any other parity leaves
                // no item selected. A match fires the parity handler.
                if (SerialSettingsParityCombo.Items[i].ToString() == ser_set.serial_parity.ToString())
                {
                    SerialSettingsParityCombo.SelectedIndex = i;
                    break;
                }
            }

            // Maps 7 data bits to index 0 and 8 to index 1; only these two values fall within the
            // items.
            SerialSettingsBitsCombo.SelectedIndex = ser_set.serial_databits - 7;

            for (int i = 0; i < SerialSettingsStopBitsCombo.Items.Count; i++)
            {
                // The four items spell the StopBits names, so each StopBits value finds its item.
                if (SerialSettingsStopBitsCombo.Items[i].ToString() == ser_set.serial_stopbits.ToString())
                {
                    SerialSettingsStopBitsCombo.SelectedIndex = i;
                    break;
                }
            }

            SerialSettingsCmdEdit.Text = ser_set.serial_cmdlength.ToString();

            // CheckedChanged fires only on a real change; the box starts unchecked, so only an
            // enabled setting runs the handler and opens the port.
            if (ser_set.serial_enable)
            {
                SerialSettingsEnableCheckBox.CheckState = CheckState.Checked;
            }
            else
            {
                SerialSettingsEnableCheckBox.CheckState = CheckState.Unchecked;
            }

        }


        /// <summary>
        /// Each caption comes from the node of the given name and its "text" field; bravevia and
        /// xml_handle must be set before this runs.
        /// </summary>
        private void InitForm()
        {
            //Options Form

            this.Text = bravevia.XML_ReadNode(xml_handle, "OptionCaption", "text");
            this.OptionTCPage.Text = bravevia.XML_ReadNode(xml_handle, "OptionTCPage", "text");
            this.OptionTCAudioInLabel.Text = bravevia.XML_ReadNode(xml_handle, "OptionAudioInputLabel", "text");
            this.OptionTCChannelGroupBox.Text = bravevia.XML_ReadNode(xml_handle, "OptionTCChannel", "text");
            this.OptionTCLeftRadioButton.Text = bravevia.XML_ReadNode(xml_handle, "OptionTCLeft", "text");
            this.OptionTCRightRadioButton.Text = bravevia.XML_ReadNode(xml_handle, "OptionTCRight", "text");
            this.OptionOKButton.Text = bravevia.XML_ReadNode(xml_handle, "OptionOKButton", "text"); 
            this.OptionTCEnableCheckBox.Text = bravevia.XML_ReadNode(xml_handle, "OptionTCEnable", "text");
             this.OptionSerialPage.Text = bravevia.XML_ReadNode(xml_handle, "OptionSerialPage", "text");
             this.SerialSettingsEnableCheckBox.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsEnableCheckBox", "text");

             this.SerialSettingsPortLabel.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsPortLabel", "text");
             this.SerialSettingsBaudrateLabel.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsBaudrateLabel", "text");
             this.SerialSettingsBitsLabel.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsBitsLabel", "text");
             this.SerialSettingsStopBitsLabel.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsStopBitsLabel", "text");
             this.SerialSettingsCommandLength.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsCmdLengthLabel", "text");
             this.SerialSettingsMonitorLabel.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsMonitorLabel", "text");

             this.SerialSettingsClearButton.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsClearButtonLabel", "text");
             this.SerialSettingsParityLabel.Text = bravevia.XML_ReadNode(xml_handle, "SerialSettingsParityLabel", "text");

             //Midi Settings

             this.OptionMidiPage.Text = bravevia.XML_ReadNode(xml_handle, "OptionMidiPage", "text");
             this.MidiInputDeviceLabel.Text = bravevia.XML_ReadNode(xml_handle, "MidiInputDeviceLabel", "text");
             this.MidiOutputDeviceLabel.Text = bravevia.XML_ReadNode(xml_handle, "MidiOutputDeviceLabel", "text");
            
        }

        private void tabPage1_Click(object sender, EventArgs e)
        {

        }

        private void OptionOKButton_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosing, which removes the serial subscription.
            Close();
        }

        /// <summary>
        /// Appends "&gt;" and then each received byte as ByteToHex output plus a space, ending with
        /// one more space to separate packets in the monitor.
        /// </summary>
        private void evdevan_ser_ReceiveDataEvent(object sender, Serial.ReceiveSerialDataArgs e)
        {


            SerialSettingsMonitorEdit.Text += ">";
            for (int i = 0; i < e.data.Length; i++)
            {
                SerialSettingsMonitorEdit.Text += evdevan_ser.ByteToHex(e.data[i]) + " ";
            }
            SerialSettingsMonitorEdit.Text += " ";

        }

        private void SerialSettingsClearButton_Click(object sender, EventArgs e)
        {
            SerialSettingsMonitorEdit.Text = "";
        }

        private void SerialSettingsEnableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // When opening fails, TestSerialConnection unchecks the box; that re-enters this
            // handler with Checked false, which writes SerialEnabled False and closes the port.
            ser_set.serial_enable = SerialSettingsEnableCheckBox.Checked;
            if ((SerialSettingsEnableCheckBox.Checked))
            {
                TestSerialConnection();
            }
            else
            {
                evdevan_conf.WriteKey("Software\\ZaldeVan", "SerialEnabled", "False", 0, "text");
                evdevan_ser.Close();
            }
        }

        private void SerialSettingsBaudEdit_Enter(object sender, EventArgs e)
        {
            old_baud_value = SerialSettingsBaudEdit.Text;
        }

        /// <summary>
        /// Example: Enter saw "9600" and the user typed "abc"; parsing fails, 9600 is restored,
        /// written and shown again. If the saved text does not parse either, the exception leaves
        /// the handler.
        /// </summary>
        private void SerialSettingsBaudEdit_Leave(object sender, EventArgs e)
        {
            try
            {
                ser_set.serial_baudrate = Convert.ToInt32(SerialSettingsBaudEdit.Text.Trim());
            }
            catch (Exception)
            {
                ser_set.serial_baudrate = Convert.ToInt32(old_baud_value);
            }

            evdevan_conf.WriteKey("Software\\ZaldeVan", "Baudrate", "", ser_set.serial_baudrate, "num");

            SerialSettingsBaudEdit.Text = ser_set.serial_baudrate.ToString();

            if ((ser_set.serial_enable))
            {

                TestSerialConnection();
            }
        }

        /// <summary>
        /// Opens the port with the current ser_set values. On failure it shows the localized error
        /// and unchecks the enable box, which through its handler records SerialEnabled False; on
        /// success it records True.
        /// </summary>
        private bool TestSerialConnection()
        {
         
            bool port_opened = evdevan_ser.OpenPort(ser_set.serial_port, ser_set.serial_baudrate, ser_set.serial_databits, ser_set.serial_stopbits, ser_set.serial_parity);
            if (port_opened == false)
            {
                MessageBox.Show(bravevia.XML_ReadNode(xml_handle, "OpenSerialPortError", "text"));
                SerialSettingsEnableCheckBox.Checked = false;
                return port_opened;
            }
            evdevan_conf.WriteKey("Software\\ZaldeVan", "SerialEnabled", "True", 0, "text");
            
            return port_opened;
        }

        private void SerialSettingsParityCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            string parity_name = SerialSettingsParityCombo.Items[SerialSettingsParityCombo.SelectedIndex].ToString();
            // Stores the item text as shown, then maps it: any text other than Odd or Even becomes
            // Parity.None.
            evdevan_conf.WriteKey("Software\\ZaldeVan", "Parity", parity_name, 0, "text");

            ser_set.serial_parity = Parity.None;
            if (parity_name == "Odd")
            {
                ser_set.serial_parity = Parity.Odd;
            }
            if (parity_name == "Even")
            {
                ser_set.serial_parity = Parity.Even;
            }

            if ((ser_set.serial_enable))
            {
                TestSerialConnection();
            }

        }

        private void SerialSettingsBitsCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Inverse of FillForm: index 0 gives 7 bits, index 1 gives 8.
            ser_set.serial_databits = SerialSettingsBitsCombo.SelectedIndex + 7;
            evdevan_conf.WriteKey("Software\\ZaldeVan", "DataBits", "", ser_set.serial_databits, "num");

            if ((ser_set.serial_enable))
            {

                TestSerialConnection();
            }
        }

        private void SerialSettingsStopBitsCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            string stopbits_name = SerialSettingsStopBitsCombo.Items[SerialSettingsStopBitsCombo.SelectedIndex].ToString();
            evdevan_conf.WriteKey("Software\\ZaldeVan", "StopBits", stopbits_name, 0, "text");

            // The "None" item, and any unmatched text, leave StopBits.None.
            ser_set.serial_stopbits = StopBits.None;
            if (stopbits_name == "One")
            {
                ser_set.serial_stopbits = StopBits.One;
            }
            if (stopbits_name == "OnePointFive")
            {
                ser_set.serial_stopbits = StopBits.OnePointFive;
            }
            if (stopbits_name == "Two")
            {
                ser_set.serial_stopbits = StopBits.Two;
            }

            if ((ser_set.serial_enable))
            {
                TestSerialConnection();
            }
        }

        private void SerialSettingsCmdEdit_Enter(object sender, EventArgs e)
        {
            old_cmd_length = SerialSettingsCmdEdit.Text;

        }

        /// <summary>
        /// Same parse and fallback as the baud rate, but the port is not reopened, since command
        /// length is not passed to OpenPort.
        /// </summary>
        private void SerialSettingsCmdEdit_Leave(object sender, EventArgs e)
        {
            try
            {
                ser_set.serial_cmdlength = Convert.ToInt32(SerialSettingsCmdEdit.Text.Trim());
            }
            catch (Exception)
            {
                ser_set.serial_cmdlength = Convert.ToInt32(old_cmd_length);
            }

            evdevan_conf.WriteKey("Software\\ZaldeVan", "CmdLength", "", ser_set.serial_cmdlength, "num");

            SerialSettingsCmdEdit.Text = ser_set.serial_cmdlength.ToString();
        }

        private void SerialSettingsCmdEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits at once without leaving the box; Leave then runs again when focus
            // moves, writing the same value a second time.
            if (e.KeyCode == Keys.Return)
            {
                SerialSettingsCmdEdit_Leave(null, null);
            }
        }

        private void SerialSettingsBaudEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SerialSettingsBaudEdit_Leave(null, null);
            }
        }

        private void SerialSettingsPortCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Takes the port name from the item text, which can be a stored name no longer present
            // on the system.
            ser_set.serial_port = SerialSettingsPortCombo.Items[SerialSettingsPortCombo.SelectedIndex].ToString();

            evdevan_conf.WriteKey("Software\\ZaldeVan", "ComPort", ser_set.serial_port, 0, "text");

            if ((ser_set.serial_enable))
            {
                TestSerialConnection();
            }

        }

        private void OptionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A new delegate on the same method and target compares equal to the one added in the
            // constructor, so this removes that subscription.
            evdevan_ser.ReceiveDataEvent -= new Serial.Del_ReceiveDataEvent(evdevan_ser_ReceiveDataEvent);

        }

        private void OptionTCAudioInComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = OptionTCAudioInComboBox.SelectedIndex;

            // Index is -1 when the list has no selection, for example after Items.Clear; the
            // handler then keeps the previous device.
            if (index == -1)
                return;

            int num_channels = nordelix.WaveInGetChannelCount(index);

            // A mono input has no channel to choose, so the Left/Right group is disabled; any
            // other count enables it.
            if (num_channels == 1)
            {
                OptionTCChannelGroupBox.Enabled = false;
            }
            else
            {
                OptionTCChannelGroupBox.Enabled=true;
            }

            // A running reader is not restarted; the new device takes effect the next time
            // timecode is enabled.
            TC_device = index;

        }

        private void OptionTCEnableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (OptionTCEnableCheckBox.Checked)
            {
                
                // Starts reading with the current device and channel; the timer then polls the
                // decoded timecode.
                nordelix.StartLTCReader(TC_device, TC_left);
                OptionTCAktTimer.Enabled = true;
            }
            else
            {
                nordelix.StopLTCReader();
                OptionTCAktTimer.Enabled = false;
            }
        }

        private void OptionTCLeftRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Only Left has a handler; picking Right unchecks Left, which fires this and sets
            // TC_left to false.
            TC_left = OptionTCLeftRadioButton.Checked;
        }

        private void OptionTCAktTimer_Tick(object sender, EventArgs e)
        {
            string Timecode = "";
            nordelix.getTCString(ref Timecode);
            OptionTCAktLabel.Text = Timecode;
            // Refresh repaints at once instead of waiting for the next paint message.
            OptionTCAktLabel.Refresh();
        }

        private void MidiOutListBox_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void MidiOutListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            String out_name = MidiOutListBox.Items[e.Index].ToString();

            // Indeterminate changes come from FillForm or from the failure path below and must not
            // touch the device.
            if (e.NewValue == CheckState.Indeterminate)
                return;

            bool m_state = false;

            if (e.NewValue == CheckState.Checked)
            {
                m_state = true;
            }


            // Unchecking calls the same method with false to disable the device by name.
            bool success = evdevan_midi.ChangeMidiOutState(out_name, m_state, "Software\\ZaldeVan");
                
            if(m_state & !success)
            {
                // When enabling fails, the item becomes Indeterminate, the same state FillForm
                // uses for an enabled device without an open handle.
                e.NewValue = CheckState.Indeterminate;
            }
        }

        private void MidiInListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            String in_name = MidiInListBox.Items[e.Index].ToString();

            if (e.NewValue == CheckState.Indeterminate)
                return;

            bool m_state = false;

            if (e.NewValue == CheckState.Checked)
            {
                m_state = true;
            }


            // Same flow as the output list: the device is found by name and enabled or disabled to
            // match the new check state.
            bool success = evdevan_midi.ChangeMidiInState(in_name, m_state, "Software\\ZaldeVan");

            if (m_state & !success)
            {
                // A failed enable leaves the input Indeterminate rather than Checked.
                e.NewValue = CheckState.Indeterminate;
            }
        }

    }
}
