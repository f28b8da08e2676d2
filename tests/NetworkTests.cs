/*
 * Connects a TcpClient of its own to the listener that the main window opens on loopback, and
 * checks the program's answers to binary commands and the changes they make to buttons, devices
 * and playlists. Msg builds messages and Send writes them; everything received is appended to got,
 * which Expect and Count search while pumping the window's message loop so its socket handlers
 * run. The constructor starts a new main window for each test, and Dispose closes the client,
 * unticks the listening address and closes the window. Buttons are made by AddButton from a silent
 * WAV, and playlists are edited through the configuration window's private handlers, once with
 * real mouse events through the X server.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // The network jobs from the program's start: a client of our own on 127.0.0.1:5379 talks to
    // the listener that Network > IP address opens.
    public class NetworkTests : IDisposable
    {
        Form main;
        /// <summary>
        /// The ticked address item, kept so Dispose can untick it and stop listening.
        /// </summary>
        ToolStripMenuItem listen;
        /// <summary>
        /// The connection that Send and Expect use; tests swap it to speak as another device.
        /// </summary>
        TcpClient client;
        /// <summary>
        /// Everything received since the last reset, one char for each byte.
        /// </summary>
        string got = "";
        /// <summary>
        /// ISO-8859-1 (code page 28591) maps each byte to the char of the same value, so binary
        /// numbers survive in strings and compare byte for byte.
        /// </summary>
        static readonly Encoding raw = Encoding.GetEncoding(28591);

        public NetworkTests()
        {
            // xUnit creates a new instance for each test, so each test gets its own window.
            main = Harness.StartMain();
        }

        public void Dispose()
        {
            if (client != null)
            {
                // Closing first and pumping lets the window handle the disconnect before the
                // listener is closed.
                client.Close();
                Harness.Pump(300);
            }
            if (listen != null && listen.Checked)
            {
                // Clicking the ticked item again stops listening.
                listen.PerformClick();
            }
            main.Close();
            main.Dispose();
        }

        // Network > IP address > 127.0.0.1, then a client connects.
        void ListenAndConnect()
        {
            foreach (ToolStripItem i in Harness.Get<ToolStripMenuItem>(main, "IpAddressMenuItem").DropDownItems)
            {
                // The last match wins; the Assert below fails if there is none.
                if (i.Text == "127.0.0.1") listen = (ToolStripMenuItem)i;
            }
            Assert.NotNull(listen);
            // The click ticks the item and opens the listener, which is accepting by the time the
            // client connects.
            listen.PerformClick();
            Assert.True(listen.Checked);
            client = new TcpClient("127.0.0.1", 5379);
        }

        void Login()
        {
            // Logs in for the playlist <noname>; the program answers YES and lists the device
            // under external devices.
            Send("LOGIN   ", "<noname>", "127.0.0.1");
            Expect("YES     ");
            Assert.True(Harness.Until(() => Devices().Count == 1, 3000));
        }

        ToolStripItemCollection Devices()
        {
            return Harness.Get<ToolStripMenuItem>(main, "ExtDevicesMenuItem").DropDownItems;
        }

        // A command word followed by its parts: a string as length byte and text, an int as 4 bytes,
        // a byte as itself.
        static byte[] Msg(string word, params object[] parts)
        {
            MemoryStream m = new MemoryStream();
            m.Write(Encoding.ASCII.GetBytes(word), 0, word.Length);
            foreach (object p in parts)
            {
                if (p is string)
                {
                    // The length is one byte, so a string is taken to have at most 255 letters.
                    m.WriteByte((byte)((string)p).Length);
                    m.Write(Encoding.ASCII.GetBytes((string)p), 0, ((string)p).Length);
                }
                // BitConverter writes the int in the machine's byte order, the same order Nr uses
                // when matching answers.
                if (p is int) m.Write(BitConverter.GetBytes((int)p), 0, 4);
                if (p is byte) m.WriteByte((byte)p);
            }
            return m.ToArray();
        }

        void Send(string word, params object[] parts)
        {
            byte[] b = Msg(word, parts);
            client.GetStream().Write(b, 0, b.Length);
        }

        // Waits (pumping the window) until the client has received the bytes of text.
        void Expect(string text)
        {
            Assert.True(Harness.Until(() =>
            {
                // Drains all bytes available at each poll; got keeps growing, so text received
                // earlier still matches, and tests clear got when only new answers should count.
                while (client.Available > 0)
                {
                    byte[] b = new byte[client.Available];
                    int n = client.GetStream().Read(b, 0, b.Length);
                    got += raw.GetString(b, 0, n);
                }
                return got.Contains(text);
            }, 5000), "not received: " + text + " in " + got);
        }

        // How often the client has received text so far.
        int Count(string text)
        {
            // Expect("") succeeds at once and only drains what has arrived.
            Expect("");
            // Split gives one more part than there are matches, e.g. two PINGs give three parts.
            return got.Split(new string[] { text }, StringSplitOptions.None).Length - 1;
        }

        static string Nr(int nr)
        {
            // The 4 bytes of nr as 4 chars, to match an int inside received text.
            return raw.GetString(BitConverter.GetBytes(nr));
        }

        // Audio > add file, then its Load button with a WAV of 5 s.
        BelmeNix.PlayerButton AddButton()
        {
            string wav = Path.Combine(Path.GetTempPath(), "networktests.wav");
            using (WaveFileWriter w = new WaveFileWriter(wav, new WaveFormat(44100, 16, 2)))
            {
                // 44100 × 4 bytes per 16-bit stereo frame × 5 = 882000 bytes.
                w.Write(new byte[44100 * 4 * 5], 0, 44100 * 4 * 5);
            }
            Harness.Click(main, "AddFileMenuItem_Click");
            BelmeNix.PlayerButton pb = null;
            foreach (Control c in Harness.Get<TabControl>(main, "PlaylistControl").SelectedTab.Controls)
            {
                // The player button is found by its control name; the last match wins.
                if (c.Name == "BelmeNix") pb = (BelmeNix.PlayerButton)c;
            }
            // LoadButton_Click opens a file dialog, answered with the wav path.
            Harness.WithDialog(() => Harness.Call(pb, "LoadButton_Click", null, EventArgs.Empty), d => Harness.ChooseFile(d, wav));
            return pb;
        }

        string Log()
        {
            return Harness.Get<RichTextBox>(Harness.Get<PrideRel.log>(main, "priderel"), "LogText").Text;
        }

        [Fact]
        public void DeviceLogsInPlaysBreaksStopsOnlyWhenTickedAndLogsOut()
        {
            BelmeNix.PlayerButton pb = AddButton();
            ListenAndConnect();
            Login();
            Assert.Equal("127.0.0.1", Devices()[0].Text);

            // Until its menu item is ticked the device is refused and the button stays stopped.
            Send("PLAYNR  ", "127.0.0.1", pb.getNr());
            Assert.True(Harness.Until(() => Log().Contains("refused"), 3000));
            Assert.False(pb.isPlaying());

            Devices()[0].PerformClick();
            TcpClient device = client;
            // A second connection from another loopback address sends the ticked address in its
            // message but is refused by its own address, as the log shows.
            client = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
            client.Connect("127.0.0.1", 5379);
            Send("PLAYNR  ", "127.0.0.1", pb.getNr());
            Assert.True(Harness.Until(() => Log().Contains("IP:127.0.0.2 refused"), 3000));
            Assert.False(pb.isPlaying());
            client.Close();
            // Back on the ticked device's connection, play, break and stop each take effect.
            client = device;
            Send("PLAYNR  ", "127.0.0.1", pb.getNr());
            Assert.True(Harness.Until(() => pb.isPlaying(), 3000));
            Send("BREAKNR ", "127.0.0.1", pb.getNr());
            Assert.True(Harness.Until(() => pb.isPause(), 3000));
            Send("STOPNR  ", "127.0.0.1", pb.getNr());
            Assert.True(Harness.Until(() => !pb.isPlaying() && !pb.isPause(), 3000));

            // Logging out removes the device from the menu.
            Send("LOGOUT  ", "127.0.0.1");
            Assert.True(Harness.Until(() => Devices().Count == 0, 3000));
        }

        [Fact]
        public void KeyCommandPlaysTheButtonOfThatSign()
        {
            BelmeNix.PlayerButton pb = AddButton();
            Control sign = Harness.Get<Button>(pb, "PlaySignButton");
            // A right click on the sign button followed by the K key gives the button the key K.
            Harness.Call(pb, "PlaySignButton_MouseDown", sign, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
            Harness.Call(pb, "PlaySignButton_KeyDown", sign, new KeyEventArgs(Keys.K));
            ListenAndConnect();

            // The key command needs no login; the message is the word followed by the key's byte.
            Send("EVDEVAN_KEY ", (byte)'K');
            Assert.True(Harness.Until(() => pb.isPlaying(), 3000));
        }

        [Fact]
        public void InfosGetlistPingAndChnglayAnswer()
        {
            BelmeNix.PlayerButton pb = AddButton();
            ListenAndConnect();
            Login();
            // Slot 0 gets the button's number plus one and slot 1 the button itself; the answer
            // checked carries slot byte 1 and the button's number.
            Send("SETBTN  ", "127.0.0.1", "<noname>", (byte)0, pb.getNr() + 1);
            Send("SETBTN  ", "127.0.0.1", "<noname>", (byte)1, pb.getNr());
            Expect("SETBTN  \u0001" + Nr(pb.getNr()));

            // A layout change is answered with SETLAY and the infos of the button.
            Send("CHNGLAY ", "127.0.0.1", "<noname>");
            Expect("SETLAY  \u000c\u0006");
            Expect("BT INFOS" + Nr(pb.getNr()));

            // 8 in PLLINFOS is the length of <noname>, sent as a length-prefixed string.
            Send("GETLIST ", "127.0.0.1");
            Expect("DELALL  BUTTON  " + Nr(pb.getNr()));
            Expect("PLLINFOS\u0008<noname>");

            // One write, read in blocks of 256 bytes: a login with a name of 39 letters and 11 pings
            // fill the first, 30 pings follow, the next blocks ending inside a ping.
            byte[] login = Msg("LOGIN   ", new string('x', 39), "127.0.0.1");
            // The login is 8 + 1 + 39 + 1 + 9 = 58 bytes and each ping 8 + 1 + 9 = 18, so 58 + 11
            // × 18 = 256; a 256-byte block holds 14 pings and 4 bytes, so the next blocks end
            // inside a ping.
            byte[] ping = Msg("PING    ", "127.0.0.1");
            MemoryStream m = new MemoryStream();
            m.Write(login, 0, login.Length);
            for (int i = 0; i < 41; i++)
            {
                m.Write(ping, 0, ping.Length);
            }
            client.GetStream().Write(m.ToArray(), 0, (int)m.Length);
            // Waits for 41 answers, then pumps longer and checks for exactly 41, so no ping is
            // answered twice.
            Assert.True(Harness.Until(() => Count("PING    ") >= 41, 5000));
            Harness.Pump(300);
            Assert.Equal(41, Count("PING    "));
        }

        [Fact]
        public void PlaylistConfigurationSendsSetbtnAndEditsPlaylists()
        {
            BelmeNix.PlayerButton pb = AddButton();
            ListenAndConnect();
            Login();
            Harness.Click(main, "ConfigPlaylistMenuItem_Click");
            // Found among the open forms by its form name.
            Form cfg = Application.OpenForms["PlaylistConfigWindow"];
            ListView lv = Harness.Get<ListView>(cfg, "PlConfigListView");

            // Row 0 is the first playlist; the combo in column 1, row 0 is slot 0, and picking the
            // button sends SETBTN with slot byte 0 and its number.
            Select(lv, 0);
            ComboBox cb = (ComboBox)Harness.Get<TableLayoutPanel>(cfg, "PlConfigButtonTable").GetControlFromPosition(1, 0);
            cb.SelectedIndex = cb.FindStringExact("[" + pb.getNr() + "] " + pb.getName());
            Expect("SETBTN  \0" + Nr(pb.getNr()));

            Harness.Get<ToolStripButton>(cfg, "PlConfigAddPlaylist").PerformClick();
            // 12 is the length of New Playlist.
            Expect("PLLINFOS\u000cNew Playlist");
            Assert.Equal(2, lv.Items.Count);
            // Adding a playlist rebuilds the slot table, disposing the old combo.
            Assert.True(Harness.Until(() => cb.IsDisposed, 1000));

            // Renaming sends the old and the new name, each after its length: 12 and 5.
            Harness.Call(cfg, "PlConfigListView_AfterLabelEdit", lv, new LabelEditEventArgs(1, "Stage"));
            Expect("RENPLST \u000cNew Playlist\u0005Stage");

            Select(lv, 0);
            // The count box set to 4 and left: LAYSIZE starts with the byte 4 and the list shows
            // 4.
            Harness.Get<TextBox>(cfg, "PlConfigBCountText").Text = "4";
            Harness.Call(cfg, "PlConfigBCountText_Leave", cfg, EventArgs.Empty);
            Expect("LAYSIZE \u0004\u0006");
            Assert.Equal("4", lv.Items[0].SubItems[1].Text);

            Select(lv, 1);
            // Deleting the selected Stage row sends DELPLY with its name.
            Harness.Get<ToolStripButton>(cfg, "PlConfigSubPlaylist").PerformClick();
            Expect("DELPLY  \u0005Stage");
            Assert.Equal(1, lv.Items.Count);
            cfg.Close();
        }

        /// <summary>
        /// Xlib and XTest calls that send real pointer events through the X server.
        /// </summary>
        [DllImport("libX11")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")] static extern int XFlush(IntPtr display);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);

        // A real mouse click (through the X server) on a slot's X while a size box has the focus: the
        // press makes the box's Leave rebuild the table, and the X that is held still gives its click.
        [Fact]
        public void SlotXClickedWhileASizeBoxHasTheFocusClearsTheSlot()
        {
            AddButton();
            ListenAndConnect();
            Login();
            Harness.Click(main, "ConfigPlaylistMenuItem_Click");
            Form cfg = Application.OpenForms["PlaylistConfigWindow"];
            Select(Harness.Get<ListView>(cfg, "PlConfigListView"), 0);
            Harness.Get<TextBox>(cfg, "PlConfigBPPageText").Focus();
            // Column 2 of row 3: the X of slot 3.
            Control x = Harness.Get<TableLayoutPanel>(cfg, "PlConfigButtonTable").GetControlFromPosition(2, 3);
            Point p = x.PointToScreen(new Point(x.Width / 2, x.Height / 2));
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            // Press, pump 300 ms so Leave rebuilds the table while the button is held, then
            // release over the same X.
            XTestFakeMotionEvent(display, -1, p.X, p.Y, 0);
            XTestFakeButtonEvent(display, 1, true, 0);
            XFlush(display);
            Harness.Pump(300);
            XTestFakeButtonEvent(display, 1, false, 0);
            XFlush(display);
            // The rebuild sends LAYSIZE; the click then sends SETBTN for slot 3 with -1.
            Expect("LAYSIZE \u000c\u0006");
            Expect("SETBTN  \u0003" + Nr(-1));
            cfg.Close();
        }

        // Two devices on "Stage" (grown to 14 slots, the button in the last); the first logs out,
        // the second is ticked and plays; "<noname>" before "Stage" is deleted and BT INFOS still come.
        [Fact]
        public void LogoutDeletedPlaylistAndGrownPlaylistKeepDevicesAndSlots()
        {
            BelmeNix.PlayerButton pb = AddButton();
            ListenAndConnect();
            Harness.Click(main, "ConfigPlaylistMenuItem_Click");
            Form cfg = Application.OpenForms["PlaylistConfigWindow"];
            ListView lv = Harness.Get<ListView>(cfg, "PlConfigListView");
            Harness.Get<ToolStripButton>(cfg, "PlConfigAddPlaylist").PerformClick();
            // The new playlist is renamed Stage and grown to 14 slots, rows 0 to 13, so the combo
            // in row 13 is the last slot.
            Harness.Call(cfg, "PlConfigListView_AfterLabelEdit", lv, new LabelEditEventArgs(1, "Stage"));
            Select(lv, 1);
            Harness.Get<TextBox>(cfg, "PlConfigBCountText").Text = "14";
            Harness.Call(cfg, "PlConfigBCountText_Leave", cfg, EventArgs.Empty);
            Select(lv, 1);
            ComboBox cb = (ComboBox)Harness.Get<TableLayoutPanel>(cfg, "PlConfigButtonTable").GetControlFromPosition(1, 13);
            cb.SelectedIndex = cb.FindStringExact("[" + pb.getNr() + "] " + pb.getName());

            TcpClient first = client;
            // The first client logs in to Stage.
            Send("LOGIN   ", "Stage", "127.0.0.1");
            Expect("YES     ");
            // A second client from another loopback address; got is cleared so the checks below
            // see only its answers.
            client = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 0));
            client.Connect("127.0.0.1", 5379);
            got = "";
            Send("LOGIN   ", "Stage", "127.0.0.3");
            Expect("YES     ");
            Assert.True(Harness.Until(() => Devices().Count == 2, 3000));
            // Its layout change sends slot 13 with the button, and no SETBTN for slot 12.
            Send("CHNGLAY ", "127.0.0.3", "Stage");
            Expect("SETBTN  \u000d" + Nr(pb.getNr()));
            Assert.DoesNotContain("SETBTN  \u000c", got);

            TcpClient second = client;
            // The logout goes through the first device's own connection before the second is used
            // again.
            client = first;
            Send("LOGOUT  ", "127.0.0.1");
            client = second;
            Assert.True(Harness.Until(() => Devices().Count == 1, 3000));
            // The remaining device is ticked and plays the button.
            Devices()[0].PerformClick();
            Send("PLAYNR  ", "127.0.0.3", pb.getNr());
            Assert.True(Harness.Until(() => pb.isPlaying(), 3000));

            // Deleting <noname> (row 0, before Stage) sends DELPLY with length 8; got is then
            // cleared so BT INFOS must arrive after the deletion.
            Select(lv, 0);
            Harness.Get<ToolStripButton>(cfg, "PlConfigSubPlaylist").PerformClick();
            Expect("DELPLY  \u0008<noname>");
            got = "";
            Expect("BT INFOS" + Nr(pb.getNr()));
            // first is no longer held in client, so Dispose would not close it.
            first.Close();
            cfg.Close();
        }

        /// <summary>
        /// Selects only the item at index and pumps, so selection handlers run before the caller
        /// reads the form.
        /// </summary>
        static void Select(ListView lv, int index)
        {
            foreach (ListViewItem i in lv.Items)
            {
                i.Selected = i.Index == index;
            }
            Harness.Pump(100);
        }
    }
}
