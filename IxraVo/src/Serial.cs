/*
 * Reads serial port settings from a registry path, writes a default for each missing value, and
 * opens a port with given parameters. Received bytes are gathered into one buffer, either by the
 * port's DataReceived handler or by a 50 ms Windows Forms timer that polls the port. The timer
 * tick then raises ReceiveDataEvent with that buffer. The new_serial_data flag passes each batch
 * from reader to tick: the reader fills the buffer only while the flag is clear, and the tick
 * clears it after raising the event. OpenPort starts the timer and Close stops it.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace IxraVo
{
    public class Serial
    {
        public class ReceiveSerialDataArgs : EventArgs
        {
            public byte[] data;

            public ReceiveSerialDataArgs(byte[] data)
            {
                this.data = data;
            }
        }

        public delegate void Del_ReceiveDataEvent(object sender, ReceiveSerialDataArgs e);

        /// <summary>
        /// Holds the values GetSerialData reads; OpenPort takes port, baud rate, data bits, stop
        /// bits and parity as separate arguments instead of this struct.
        /// </summary>
        public struct serial_settings
        {
            public bool serial_enable;
            public String serial_port;
            public int serial_baudrate;
            public int serial_databits;
            public StopBits serial_stopbits;
            public int serial_cmdlength;
            public Parity serial_parity;
        }


        private MiriRix.Config evdevan_conf;
        private System.IO.Ports.SerialPort s_port;
        private System.Windows.Forms.Timer infotimer;
        /// <summary>
        /// Set by s_port_DataReceived once serial_data holds a full batch, and cleared by
        /// infotimer_Tick after the event is raised.
        /// </summary>
        private bool new_serial_data;
        private byte[] serial_data;

        // events
        public event Del_ReceiveDataEvent ReceiveDataEvent;

        public Serial()
        {
            evdevan_conf = new MiriRix.Config();

            this.infotimer = new System.Windows.Forms.Timer();
            // Every 50 ms the tick both polls the port and delivers any pending batch, so data
            // still arrives if DataReceived is not raised.
            this.infotimer.Interval = 50;
            this.infotimer.Tick += new EventHandler(infotimer_Tick);

            // With this empty handler attached, ReceiveDataEvent is never null, so the Invoke in
            // infotimer_Tick works even when no outside code subscribes.
            this.ReceiveDataEvent += new Del_ReceiveDataEvent(Serial_ReceiveDataEvent);
        }

        /// <summary>
        /// Each key is read as text, and a null result means the key is missing, so a default is
        /// written back and used. For example, a missing Baudrate writes 9600 as a "num" value and
        /// returns 9600. Numeric keys go through Convert.ToInt32, which throws on non-numeric text.
        /// </summary>
        public serial_settings GetSerialData(String registry_path)
        {
            serial_settings settings = new serial_settings();

            String s;

            s = evdevan_conf.GetRegistryString(registry_path, "ComPort");
            if(s==null)
            {
                evdevan_conf.WriteKey(registry_path, "ComPort", "COM1", 0, "text");
                settings.serial_port = "COM1";
            }
            else
            {
                settings.serial_port = s;
            }
          

            s = evdevan_conf.GetRegistryString(registry_path, "Baudrate");
            if (s == null)
            {
                evdevan_conf.WriteKey(registry_path, "Baudrate", "", 9600, "num");
                settings.serial_baudrate = 9600;
            }
            else
            {             
                settings.serial_baudrate = Convert.ToInt32(s);
            }

            s = evdevan_conf.GetRegistryString(registry_path, "DataBits");
            if (s == null)
            {
                evdevan_conf.WriteKey(registry_path, "DataBits", "", 8, "num");
                settings.serial_databits = 8;
            }
            else
            {               
                settings.serial_databits = Convert.ToInt32(s);
            }

            s = evdevan_conf.GetRegistryString(registry_path, "CmdLength");
            if (s == null)
            {
                evdevan_conf.WriteKey(registry_path, "CmdLength", "", 1, "num");
                settings.serial_cmdlength = 1;
            }
            else
            {
                settings.serial_cmdlength = Convert.ToInt32(s);
            }

            s = evdevan_conf.GetRegistryString(registry_path, "Parity");
            if (s == null)
            {
                evdevan_conf.WriteKey(registry_path, "Parity", "None", 0, "text");
                settings.serial_parity = Parity.None;
            }
            else
            {
                // Any text other than "Odd" or "Even" gives Parity.None; for example, "Mark"
                // yields None.
                settings.serial_parity = Parity.None;
                if (s == "Odd") settings.serial_parity = Parity.Odd;
                if (s == "Even") settings.serial_parity = Parity.Even;
            }

            s = evdevan_conf.GetRegistryString(registry_path, "StopBits");
            if (s == null)
            {
                evdevan_conf.WriteKey(registry_path, "StopBits", "One", 0, "text");
                settings.serial_stopbits = StopBits.One;
            }
            else
            {
                // Unknown text gives StopBits.None. The default written when the value is missing
                // is "One", since a port does not open with no stop bits.
                settings.serial_stopbits = StopBits.None;
                if (s == "One") settings.serial_stopbits = StopBits.One;
                if (s == "Two") settings.serial_stopbits = StopBits.Two;
                if (s == "OnePointFive") settings.serial_stopbits = StopBits.OnePointFive;
            }

            s = evdevan_conf.GetRegistryString(registry_path, "SerialEnabled");
            if (s == null)
            {
                evdevan_conf.WriteKey(registry_path, "SerialEnabled", "False", 0, "text");
                settings.serial_enable = false;
            }
            else
            {
                // Only the exact text "False" disables the port; "false" or "0" both enable it.
                if (s == "False") settings.serial_enable = false;
                else settings.serial_enable = true;
            }

            return settings;
        }

        private void infotimer_Tick(object sender, EventArgs e)
        {
            // Drains waiting bytes itself, calling the handler with null event args, which the
            // handler does not read.
            if ((s_port != null) && s_port.IsOpen && (s_port.BytesToRead != 0)) s_port_DataReceived(s_port, null);
            if (!new_serial_data) return;
            
            ReceiveSerialDataArgs args = new ReceiveSerialDataArgs(serial_data);
            // Raised on the thread that runs the Forms timer, not on the port's receive thread.
            this.ReceiveDataEvent.Invoke(this, args);

            // Cleared only after the handlers return; bytes that arrive meanwhile stay in the
            // driver buffer until the next read.
            new_serial_data = false;
        }

        private void Serial_ReceiveDataEvent(object sender, ReceiveSerialDataArgs e)
        {

        }

        public String[] GetSerialPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public bool OpenPort(String name, int baudrate, int databits, StopBits stopbits, Parity parity)
        {

            // Closes any earlier port first; an exception while closing is swallowed, and s_port
            // is then replaced below.
            if (s_port != null)
            {
                try
                {
                    s_port.Close();
                    s_port = null;
                }
                catch (Exception)
                {


                }
            }

            try
            {
                // SerialPort's constructor takes parity before data bits, unlike this method's
                // parameter order.
                s_port = new SerialPort(name, baudrate, parity, databits, stopbits);
                s_port.DataReceived += new SerialDataReceivedEventHandler(s_port_DataReceived);
                s_port.Open();
            }
            catch (Exception)
            {

                // On failure the timer is left as it was and the caller gets false.
                return false;
            }

            // Polling starts only after Open succeeds.
            this.infotimer.Enabled = true;

            return true;
        }

        private void s_port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on a thread-pool thread, or from the timer tick. While the last batch is still
            // waiting for the timer, new data is left in the driver buffer and read on a later
            // DataReceived or tick.
            if (new_serial_data) return;

            // Empties the buffer before a new batch is gathered.
            Array.Resize<byte>(ref serial_data, 0);

            // Reads until the driver reports nothing left. For example, if 5 bytes are waiting and
            // 3 more arrive during the read, the buffer grows to 5 and then to 8.
            do
            {
                int old_length = serial_data.Length;
                int readcnt = s_port.BytesToRead;
                Array.Resize<byte>(ref serial_data, serial_data.Length + readcnt);
                s_port.Read(serial_data, old_length, readcnt);
            } while (s_port.BytesToRead != 0);

            new_serial_data = true;
        }

        public void Close()
        {
            // Stops delivery; a batch still flagged stays pending and would be raised after a
            // later OpenPort restarts the timer.
            this.infotimer.Enabled = false;

            if (s_port != null)
            {
                s_port.Close();
                s_port = null;
            }
        }

        public String ByteToHex(byte b)
        {
            // Indexing this table with a value from 0 to 15 gives its uppercase hex digit.
            char[] chars = { '0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F'};

            int low_nibble = b & 15;
            // The high nibble is the first digit. For example, 0x3C gives high_nibble=3 and
            // low_nibble=12, so the result is "3C".
            int high_nibble = (b & 240) >> 4;
            return Convert.ToString(chars[high_nibble]) + Convert.ToString(chars[low_nibble]);


        }
    }
}
