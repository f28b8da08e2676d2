/*
 * Keeps a lasting list of MIDI input and output devices in the configuration store, opens the
 * enabled ones that are present, sends outgoing messages and passes incoming ones on as events.
 * InitMidiRegistry builds the parallel arrays in m_data from the driver's current device names and
 * the stored entries. ChangeMidiInState and ChangeMidiOutState then switch one device by name,
 * storing the flag and opening or closing it. Send_Midi_Data and the receive handler translate
 * between a device's stored number and its open handle. InitMidiRegistry has to run before the
 * other public methods, because until then the arrays are null and Array.IndexOf throws on them.
 */
using System;
using NordeLix;
using MiriRix;

namespace EVDEVAN_Midi
{
    /// <summary>
    /// MIDI devices of the program. Each device seen once is kept under registry_path\MidiIn or
    /// \MidiOut as Name0, Enabled0, Name1 ... and Count. The adr is its number in that list, so it
    /// stays the same after a restart and a button file can hold it.
    /// </summary>
    public class Midi
    {
        /// <summary>
        /// Parallel arrays for each direction, all indexed by list position: adr[i] is always i,
        /// and handle[i] is -1 while the device is closed.
        /// </summary>
        public struct midi_data
        {
            public string[] midi_in_names;
            public int[] midi_in_adr;
            public int[] midi_in_enabled;
            public bool[] midi_in_exists;
            public int[] midi_in_handle;
            public string[] midi_out_names;
            public int[] midi_out_adr;
            public int[] midi_out_enabled;
            public bool[] midi_out_exists;
            public int[] midi_out_handle;
        }

        /// <summary>
        /// One received message: the two data bytes, channel and command as the driver split them,
        /// plus the stored number of the input device.
        /// </summary>
        public class MidiReceiveEventArgs : EventArgs
        {
            public byte byte_1;
            public byte byte_2;
            public byte channel;
            public byte command;
            public int device_adr;

            public MidiReceiveEventArgs(byte byte_1, byte byte_2, byte channel, byte command, int device_adr)
            {
                this.byte_1 = byte_1;
                this.byte_2 = byte_2;
                this.channel = channel;
                this.command = command;
                this.device_adr = device_adr;
            }
        }

        public delegate void Del_MidiReceiveEventArgs(object sender, MidiReceiveEventArgs e);
        public event Del_MidiReceiveEventArgs MidiReceiveEvent;

        public midi_data m_data;
        NativeMethods nordelix = new NativeMethods();
        Config conf = new Config();

        public Midi()
        {
            // Every message from any open input device comes through this one handler.
            nordelix.OnMidiCommand += new NativeMethods.Del_MidiCommand(nordelix_OnMidiCommand);
        }

        public void InitMidiRegistry(string registry_path)
        {
            // Inputs and outputs live under separate subkeys, so their numbering is independent.
            ReadDevices(registry_path + "\\MidiIn", true, ref m_data.midi_in_names, ref m_data.midi_in_adr, ref m_data.midi_in_enabled, ref m_data.midi_in_exists, ref m_data.midi_in_handle);
            ReadDevices(registry_path + "\\MidiOut", false, ref m_data.midi_out_names, ref m_data.midi_out_adr, ref m_data.midi_out_enabled, ref m_data.midi_out_exists, ref m_data.midi_out_handle);
        }

        public bool ChangeMidiInState(string name, bool state, string registry_path)
        {
            // Returns false for a name that is not in the list, or when enabling could not open
            // the device.
            return ChangeState(registry_path + "\\MidiIn", true, name, state, m_data.midi_in_names, m_data.midi_in_enabled, m_data.midi_in_handle);
        }

        public bool ChangeMidiOutState(string name, bool state, string registry_path)
        {
            return ChangeState(registry_path + "\\MidiOut", false, name, state, m_data.midi_out_names, m_data.midi_out_enabled, m_data.midi_out_handle);
        }

        // Status of the player button's type combo: Note On, Note Off, Control Change, Program Change
        static readonly int[] midi_status = { 0x90, 0x80, 0xB0, 0xC0 };

        /// <summary>
        /// message indexes midi_status, so it must be 0 to 3. The short message is packed low byte
        /// first: status plus channel, then value, then velocity. For example message 0, channel 2,
        /// value 60, velocity 100 gives 0x92 + 0x3C00 + 0x640000 = 0x643C92.
        /// </summary>
        public void Send_Midi_Data(byte message, byte channel, byte value, byte velocity, int midi_adr)
        {
            int i = Array.IndexOf(m_data.midi_out_adr, midi_adr);
            // Unknown numbers and devices that are not open are ignored without error.
            if (i == -1 || m_data.midi_out_handle[i] == -1) return;
            nordelix.SendMidiData(m_data.midi_out_handle[i], (midi_status[message] + channel) + (value << 8) + (velocity << 16));
        }

        private void ReadDevices(string key, bool input, ref string[] names, ref int[] adr, ref int[] enabled, ref bool[] exists, ref int[] handle)
        {
            string[] present = input ? nordelix.getMidiInputDevices() : nordelix.getMidiOutputDevices();
            int count = Convert.ToInt32(conf.GetKey(key, "Count", "0", "num", true));
            foreach (string name in present)
            {
                bool known = false;
                // A name counts as known if any stored entry matches it, so a device already
                // listed keeps its old number.
                for (int i = 0; i < count; i++)
                {
                    if (conf.GetRegistryString(key, "Name" + i) == name) known = true;
                }
                if (!known)
                {
                    // A device seen for the first time is appended at the end with Enabled 0, so
                    // it starts closed.
                    conf.WriteKey(key, "Name" + count, name, 0, "text");
                    conf.WriteKey(key, "Enabled" + count, "", 0, "num");
                    count++;
                    conf.WriteKey(key, "Count", "", count, "num");
                }
            }

            // A second call (the options dialog) keeps the devices already open.
            string[] old_names = names ?? new string[0];
            int[] old_handle = handle;
            names = new string[count];
            adr = new int[count];
            enabled = new int[count];
            exists = new bool[count];
            handle = new int[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = conf.GetRegistryString(key, "Name" + i);
                // The number is the stored position, not the driver's index; Open looks that index
                // up by name.
                adr[i] = i;
                enabled[i] = Convert.ToInt32(conf.GetKey(key, "Enabled" + i, "0", "num", true));
                // Stored devices that are absent now stay in the list with exists false and handle
                // -1, so their numbers are kept.
                exists[i] = Array.IndexOf(present, names[i]) != -1;
                int old = Array.IndexOf(old_names, names[i]);
                // Handles are carried over by name, so a device that was already open stays open
                // and is not opened twice.
                handle[i] = (old == -1) ? -1 : old_handle[old];
                if (handle[i] == -1 && enabled[i] == 1 && exists[i]) handle[i] = Open(input, names[i]);
            }
        }

        private bool ChangeState(string key, bool input, string name, bool state, string[] names, int[] enabled, int[] handle)
        {
            int i = Array.IndexOf(names, name);
            if (i == -1) return false;
            enabled[i] = state ? 1 : 0;
            conf.WriteKey(key, "Enabled" + i, "", enabled[i], "num");
            // Enabling stores the flag even when opening fails; the return value then reports
            // false.
            if (state && handle[i] == -1) handle[i] = Open(input, name);
            if (!state && handle[i] != -1)
            {
                if (input) nordelix.CloseMidiDevice(handle[i]);
                else nordelix.CloseMidiOutDevice(handle[i]);
                handle[i] = -1;
            }
            return !state || handle[i] != -1;
        }

        private int Open(bool input, string name)
        {
            // The driver index is found by name at call time, since it need not match the stored
            // number; a device not present now gives -1.
            int nr = Array.IndexOf(input ? nordelix.getMidiInputDevices() : nordelix.getMidiOutputDevices(), name);
            if (nr == -1) return -1;
            return input ? nordelix.openMidiInDevice(nr) : nordelix.openMidiOutDevice(nr);
        }

        // Raised on the driver's callback thread.
        private void nordelix_OnMidiCommand(object sender, NativeMethods.MidiEventArgs e)
        {
            // The driver reports its handle; its position in midi_in_handle gives the stored
            // number handed to listeners. Messages from no known input, or with no subscriber, are
            // dropped.
            int i = Array.IndexOf(m_data.midi_in_handle, e.devicenr);
            if (i == -1 || MidiReceiveEvent == null) return;
            MidiReceiveEvent(this, new MidiReceiveEventArgs(e.byte1, e.byte2, e.channel, e.command, m_data.midi_in_adr[i]));
        }
    }
}
