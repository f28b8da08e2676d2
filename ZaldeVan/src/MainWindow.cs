/*
 * Runs the main window of an audio player. Each audio button is a BelmeNix.PlayerButton control
 * named "BelmeNix" placed on a tab page, and nearly every handler finds the buttons by scanning
 * all pages for that control name. Input from the keyboard, a serial port, MIDI and one network
 * listener per local address is passed out to those buttons. Button events (play, stop, rename,
 * delete) are passed back to the other buttons and to every entry in mnet. All visible text comes
 * through one shared language-file handle, which SetLanguage reopens. Layouts are saved by
 * SaveRefFile and loaded by LoadMenuItem_Click in a length-prefixed binary format.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelmeNix;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;



namespace ZaldeVan


{




    public partial class MainWindow : Form
    {

        /// <summary>
        /// File-format version written by SaveRefFile after the header. LoadMenuItem_Click refuses
        /// files with a higher number, and ReadButton fills in defaults for fields newer than a
        /// file's version. The update check also compares it with the whole-number part of the
        /// published version.
        /// </summary>
        const int version = 5;
        /// <summary>
        /// Minor part used in the update check. A published 5.1 has minor part 1, which beats 0
        /// when the major parts are equal.
        /// </summary>
        const int version_part = 0;
        /// <summary>
        /// Registry access and a source of log messages, which Form1_Load routes to the log window.
        /// </summary>
        MiriRix.Config evdevan_conf = new MiriRix.Config();
        /// <summary>
        /// XML reader for language files; xml_file_handle is the handle it hands out.
        /// </summary>
        BRAVEVIA.bravevia bravevia = new BRAVEVIA.bravevia();
        /// <summary>
        /// Used for the internet check before an update query and disposed in Dispose. The
        /// per-address listeners live in mnet instead.
        /// </summary>
        SolmeNex.kmsplynet evdevan_net = new SolmeNex.kmsplynet();
        /// <summary>
        /// Log window that receives messages from the config, the listeners, the buttons and the
        /// play-command handler.
        /// </summary>
        PrideRel.log priderel = new PrideRel.log();
        /// <summary>
        /// Serial port whose incoming bytes arrive in evdevan_ser_ReceiveDataEvent.
        /// </summary>
        IxraVo.Serial evdevan_ser = new IxraVo.Serial();
        EVDEVAN_Midi.Midi evdevan_midi = new EVDEVAN_Midi.Midi();
        /// <summary>
        /// Handle of the open language file, or -1 when none is open. Form1_Load borrows it while
        /// probing each language file and resets it to -1, so SetLanguage has no probe handle to
        /// close. Afterwards the same handle is passed to every dialog and button for text lookups.
        /// </summary>
        Int32 xml_file_handle = -1;
        /// <summary>
        /// Set through plb_changesign. While it is true, keyboard and network keys are not
        /// forwarded to any button.
        /// </summary>
        bool buttonchangesign;
        /// <summary>
        /// Serial bytes received so far that do not yet make a full command of
        /// ser_set.serial_cmdlength bytes.
        /// </summary>
        Byte[] serialdata = new Byte[0];
        /// <summary>
        /// Arrival time of the previous serial chunk, used to discard a stale partial command.
        /// </summary>
        DateTime serialreceivetime;

        /// <summary>
        /// Window-wide settings. keystrokes_global decides whether keys reach buttons on all pages
        /// (true) or only on the selected page.
        /// </summary>
        struct maindata
        {
            public bool keystrokes_global;
        }

        /// <summary>
        /// One entry per usable language file: name is the file's LNG text shown in the menu and
        /// stored in the registry, and file is its path.
        /// </summary>
        struct languages
        {
            public string name;
            public string file;
        }

        /// <summary>
        /// One network listener per local IPv4 address, plus a placeholder at index 0. enabled
        /// follows the check state of the matching IP-address menu item.
        /// </summary>
        struct netzwerk
        {
            public SolmeNex.kmsplynet net;
            public string ip;
            public bool enabled;
            public bool found_by_search;
        }

        maindata mdata;
        /// <summary>
        /// Indexed by the Tag of each language menu item.
        /// </summary>
        languages[] mlang = new languages[0];
        netzwerk[] mnet = new netzwerk[0];
        /// <summary>
        /// Serial settings read from the registry. serial_cmdlength sets how many bytes make one
        /// command.
        /// </summary>
        IxraVo.Serial.serial_settings ser_set;
        /// <summary>
        /// Path of the last loaded or saved file. It is empty until then, and in that case Save
        /// does nothing.
        /// </summary>
        string mfilename = "";
        /// <summary>
        /// Non-null only while the playlist configuration window is open.
        /// playlistConfigWindow_FormClosed resets it, and every push of playlists or buttons checks
        /// it first.
        /// </summary>
        PlaylistConfig playlistConfigWindow;
        /// <summary>
        /// Index into mlang of the language applied at startup. It stays 0, the first file found,
        /// when no file matches the stored name.
        /// </summary>
        int maktlanguage;
        /// <summary>
        /// Which row of image buttons MakeMainMenu builds: 0 is the top level, 1 the file actions,
        /// 2 the audio actions, 3 the page actions.
        /// </summary>
        int menu_index = 0;




        /// <summary>
        /// Only the designer layout and the keystroke mode are set here; all other setup waits for
        /// Form1_Load.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Matches GlobalMenuItem, which the designer creates already checked.
            mdata.keystrokes_global = true;

        }

        /// <summary>
        /// Startup order: log and event hooks first, so early messages are captured. Then come the
        /// language, network listeners, serial port, MIDI and the image menu.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Starts the serial gap timer, so the first chunk is measured against load time.
            serialreceivetime = System.DateTime.Now;
            priderel.Create();
            evdevan_conf.OnNewLog += new MiriRix.Config.Del_OnNewLog(evdevan_conf_OnNewLog);
            evdevan_ser.ReceiveDataEvent += new IxraVo.Serial.Del_ReceiveDataEvent(evdevan_ser_ReceiveDataEvent);

            // Reads the stored language name. When it is missing, English is written to the
            // registry and used.
            string language = evdevan_conf.GetRegistryString("Software\\ZaldeVan", "Language");
            if (language == null)
            {
                evdevan_conf.WriteKey("Software\\ZaldeVan", "Language", "English", 0, "text");
                language = "English";
            }

            // Without the config folder next to the executable no language file can be found, so
            // the window is disposed and loading stops here.
            if (!System.IO.Directory.Exists(System.Windows.Forms.Application.StartupPath + System.IO.Path.DirectorySeparatorChar + "config"))
            {
                System.Windows.Forms.MessageBox.Show("Could not found the config path. Program terminated.");
                this.Dispose();
                return;

            }
            // Every file matching Text_*.xml in the config folder is a candidate language.
            string[] lang_files = System.IO.Directory.GetFiles(System.Windows.Forms.Application.StartupPath + System.IO.Path.DirectorySeparatorChar + "config", "Text_*.xml");

            for (int file_index = 0; file_index < lang_files.Length; file_index++)
            {
                // Opens the file only to read its LNG node. A file that cannot be opened, or whose
                // LNG value is empty, gets no menu entry.
                xml_file_handle = bravevia.XML_OpenFile(lang_files[file_index], "");
                if (xml_file_handle != -1)
                {
                    string lng = bravevia.XML_ReadNode(xml_file_handle, "LNG", "text");
                    if (lng != "")
                    {
                        // Grows mlang by one, so the new index equals the menu item's Tag, which
                        // mi_Click uses to find the file again.
                        Array.Resize(ref mlang, mlang.Length + 1);
                        Int32 ind = mlang.Length - 1;
                        mlang[ind].file = lang_files[file_index];
                        mlang[ind].name = lng;
                        ToolStripMenuItem mi = new ToolStripMenuItem(lng);
                        mi.Tag = ind;
                        mi.Click += new EventHandler(mi_Click);
                        // An exact match with the stored name checks the item and selects it for
                        // SetLanguage below.
                        if (lng == language)
                        {
                            mi.Checked = true;
                            maktlanguage = ind;
                        }
                        LanguageMenuItem.DropDownItems.Add(mi);

                    }
                }
                // Closed whether or not the open succeeded, then reset to -1 so SetLanguage starts
                // with no handle to close.
                bravevia.XML_CloseFile(xml_file_handle);
                xml_file_handle = -1;

            }
            // With no language files found, the menu texts keep their designer values.
            if (mlang.Length != 0)
            {
                SetLanguage(mlang[maktlanguage].file);
            }





            // Resizing to 0 and then 1 leaves exactly one fresh placeholder, whose fields are then
            // set explicitly.
            Array.Resize(ref mnet, 0);
            Array.Resize(ref mnet, 1);
            mnet[0].net = new SolmeNex.kmsplynet();
            mnet[0].ip = "0.0.0.0";
            mnet[0].enabled = false;
            // An empty device array rather than null, so the login and logout handlers can read
            // Length directly.
            mnet[0].net.devices = new SolmeNex.kmsplynet.external_devices[0];
            mnet[0].found_by_search = false;

            // Only IPv4 addresses of this host get a listener. Each one stays closed until its
            // menu item is clicked in tm_Click.
            System.Net.IPAddress[] hostlist = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList;
            for (int z = 0; z < hostlist.Length; z++)
            {
                if (hostlist[z].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    // The new index is both the mnet slot and the menu item's Tag.
                    Array.Resize(ref mnet, mnet.Length + 1);
                    Int32 ind = mnet.Length - 1;
                    ToolStripMenuItem mi = new ToolStripMenuItem(hostlist[z].ToString());
                    mi.Tag = ind;
                    mi.Click += new EventHandler(tm_Click);
                    IpAddressMenuItem.DropDownItems.Add(mi);
                    mnet[ind].net = new SolmeNex.kmsplynet();
                    // All real listeners report to the same handlers, which use the event's
                    // host_ip to find the right mnet entry again.
                    mnet[ind].net.OnReceiveNetworkKey += new SolmeNex.kmsplynet.Del_ReceiveKey(net_OnReceiveNetworkKey);
                    mnet[ind].net.OnLoginReceived += new SolmeNex.kmsplynet.Del_LoginReceived(net_OnLoginReceived);
                    mnet[ind].net.OnLogoutReceived += new SolmeNex.kmsplynet.Del_LogoutReceived(net_OnLogoutReceived);
                    mnet[ind].net.OnPlayCmdReceived += new SolmeNex.kmsplynet.Del_PlayCmdReceived(net_OnPlayCmdReceived);
                    mnet[ind].net.OnPlaylistChange += new SolmeNex.kmsplynet.Del_PlaylistChange(net_OnPlaylistChange);
                    mnet[ind].net.OnNewPlaylist += new SolmeNex.kmsplynet.Del_NewPlaylist(net_OnNewPlaylist);
                    mnet[ind].net.OnNewLog += new SolmeNex.kmsplynet.Del_OnNewLog(net_OnNewLog);
                    mnet[ind].ip = hostlist[z].ToString();
                    mnet[ind].enabled = false;
                    mnet[ind].net.devices = new SolmeNex.kmsplynet.external_devices[0];
                    mnet[ind].found_by_search = false;

                }

            }
            // Creates the starting network playlist named <noname> on every listener by calling
            // the handler directly. The event's button count is 12 and its buttons per page is 6.
            SolmeNex.kmsplynet.NewPlaylistEventArgs npl = new SolmeNex.kmsplynet.NewPlaylistEventArgs("<noname>", 12, 6);
            net_OnNewPlaylist(this, npl);

            // Runs after SetLanguage, so a port error can be shown in the chosen language.
            SetupSerial();

            // MIDI settings come from the same registry path; received messages are handed to
            // every button.
            evdevan_midi.InitMidiRegistry("Software\\ZaldeVan");
            evdevan_midi.MidiReceiveEvent += new EVDEVAN_Midi.Midi.Del_MidiReceiveEventArgs(Evdevan_midi_MidiReceiveEvent);

            // Builds the top row of image buttons.
            MakeMainMenu();

        }


        /// <summary>
        /// Rebuilds MainMenuPanel for the current menu_index, recreating every image button on each
        /// switch. The images are loaded from an Images folder beside the executable.
        /// </summary>
        void MakeMainMenu()
        {



            string path = Application.ExecutablePath;
            path = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar;

            // Removes the previous row; buttons are never reused.
            MainMenuPanel.Controls.Clear();

            // Top row: tags 1 to 3 are the menu_index values that FileMenu_Click switches to.
            if (menu_index == 0)
            {
                AddMainMenuButton(path + "filemenu.png", 1, 5, new EventHandler(FileMenu_Click));
                AddMainMenuButton(path + "audiomenu.png", 2, 5, new EventHandler(FileMenu_Click));
                AddMainMenuButton(path + "mainsettingsmenu.png", 3, 5, new EventHandler(FileMenu_Click));
            }

            if (menu_index == 1)
            {
                // In each sub-row the first button has tag 0 and leads back to the top row. The
                // action buttons also have tag 0, so after their action the extra handler added by
                // AddMainMenuButton returns to the top row too.
                AddMainMenuButton(path + "mainbackmenu.png", 0, 5, new EventHandler(FileMenu_Click));
                // The pad argument becomes the button's left margin: 20 pixels here, 5 for the
                // back button and some others.
                AddMainMenuButton(path + "mainsubaddfile.png", 0, 20, new EventHandler(NewMenuItem_Click));
                AddMainMenuButton(path + "mainsubloadfile.png", 0, 20, new EventHandler(LoadMenuItem_Click));
                AddMainMenuButton(path + "mainsubsavefile.png", 0, 20, new EventHandler(SaveMenuItem_Click));
                AddMainMenuButton(path + "mainsubsaveasfile.png", 0, 5, new EventHandler(SaveasMenuItem_Click));
                AddMainMenuButton(path + "mainsubsaveaudiofile.png", 0, 5, new EventHandler(SaveCompleteMenuItem_Click));
                AddMainMenuButton(path + "mainsubexitmenu.png", 0, 20, new EventHandler(CloseMenuItem_Click));

            }

            if (menu_index == 2)
            {
                AddMainMenuButton(path + "mainbackmenu.png", 0, 5, new EventHandler(FileMenu_Click));
                AddMainMenuButton(path + "mainsubaddaudio.png", 0, 20, new EventHandler(AddFileMenuItem_Click));
        
            }

            if (menu_index == 3)
            {
                AddMainMenuButton(path + "mainbackmenu.png", 0, 5, new EventHandler(FileMenu_Click));
                AddMainMenuButton(path + "mainsubaddlist.png", 0, 20, new EventHandler(AddPageMenuItem_Click));
                AddMainMenuButton(path + "mainsubeditlist.png", 0, 20, new EventHandler(RenamePageMenuItem_Click));
                AddMainMenuButton(path + "mainsubdeletelist.png", 0, 20, new EventHandler(deletePageToolStripMenuItem_Click));
                
            }

        }

        /// <summary>
        /// Creates one 50 by 50 image button in MainMenuPanel. tag is the menu_index to show after
        /// a click, and pad is the left margin.
        /// </summary>
        private void AddMainMenuButton(string filename, int tag, int pad, System.EventHandler evh)
        {
            Button btn = new Button();
            // Image.FromFile throws when the image file is missing, and that exception leaves
            // MakeMainMenu before the rest of the row is built.
            btn.Image = System.Drawing.Image.FromFile(filename);
            btn.Size = new System.Drawing.Size(50, 50);
            btn.Margin = new Padding(pad, 0, 0, 0);
            btn.Click += evh;
            btn.Tag = tag;
            btn.Show();
            MainMenuPanel.Controls.Add(btn);
            // Delegate equality compares target and method, so this is false only when evh is
            // FileMenu_Click itself. Every action button therefore also gets FileMenu_Click, which
            // runs after the action and switches to the row its tag names.
            if (evh != new System.EventHandler(FileMenu_Click))
            {
                btn.Click += new EventHandler(FileMenu_Click);
            }

        }

        /// <summary>
        /// Reads the target row from the clicked button's Tag, which AddMainMenuButton stored as an
        /// int, and rebuilds the panel.
        /// </summary>
        private void FileMenu_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            menu_index = (int)btn.Tag;
            // The clicked button is removed and replaced during this call.
            MakeMainMenu();




        }

        /// <summary>
        /// Passes each received MIDI message to every button on every page, whatever the keystroke
        /// mode. Each button receives both data bytes, the channel, the command and the device
        /// address.
        /// </summary>
        private void Evdevan_midi_MidiReceiveEvent(object sender, EVDEVAN_Midi.Midi.MidiReceiveEventArgs e)
        {
            for (int index_page = 0; index_page < PlaylistControl.TabPages.Count; index_page++)
            {
                for (int index_ctrl = 0; index_ctrl < PlaylistControl.TabPages[index_page].Controls.Count; index_ctrl++)
                {
                    if (PlaylistControl.TabPages[index_page].Controls[index_ctrl].Name == "BelmeNix")
                    {
                        BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[index_page].Controls[index_ctrl];
                        pb.SetMidiCommand(e.byte_1, e.byte_2, e.channel, e.command, e.device_adr);
                    }
                }
            }
        }

        /// <summary>
        /// Loads serial settings from the registry and opens the port only when serial_enable is
        /// set.
        /// </summary>
        void SetupSerial()
        {
            ser_set = evdevan_ser.GetSerialData("Software\\ZaldeVan");
            if (ser_set.serial_enable)
            {
                if (!evdevan_ser.OpenPort(ser_set.serial_port, ser_set.serial_baudrate, ser_set.serial_databits, ser_set.serial_stopbits, ser_set.serial_parity))
                {
                    // On failure the localized error text is shown and serial_enable is cleared in
                    // ser_set.
                    MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "OpenSerialPortError", "text"));
                    ser_set.serial_enable = false;
                }

            }
        }

        /// <summary>
        /// Collects serial bytes into fixed-length commands and hands each complete command to the
        /// buttons.
        /// </summary>
        private void evdevan_ser_ReceiveDataEvent(object sender, IxraVo.Serial.ReceiveSerialDataArgs e)
        {
            if (e.data == null)
            {
                return;
            }
            // Page used when keystrokes are limited to the selected page.
            TabPage pg = PlaylistControl.TabPages[PlaylistControl.SelectedIndex];

            DateTime systemtime = System.DateTime.Now;
            // The tick difference becomes a DateTime only so its parts can be read. A gap of a
            // second or more, or of more than 500 ms, drops the buffered partial command, so old
            // bytes are not joined to new ones.
            DateTime dif = new DateTime(systemtime.Ticks - serialreceivetime.Ticks);
            if ((dif.Hour != 0) | (dif.Minute != 0) | (dif.Second != 0) | (dif.Millisecond > 500))
            {
                Array.Resize<Byte>(ref serialdata, 0);
            }
            serialreceivetime = systemtime;

            // Appends the new chunk after the bytes already buffered.
            int oldsize = serialdata.Length;
            Array.Resize<Byte>(ref serialdata, serialdata.Length + e.data.Length);
            Array.Copy(e.data, 0, serialdata, oldsize, e.data.Length);
            // Example with serial_cmdlength 3: 2 bytes are buffered and 5 arrive within 500 ms,
            // giving 7. The loop cuts two 3-byte commands and keeps 1 byte for the next chunk.
            // After a longer gap the 2 old bytes are dropped, and the 5 new ones give one command
            // with 2 left over.
            while (serialdata.Length >= ser_set.serial_cmdlength)
            {

                Byte[] keystrokes = new Byte[ser_set.serial_cmdlength];
                Array.Copy(serialdata, 0, keystrokes, 0, ser_set.serial_cmdlength);
                // Shifts the remaining bytes to the front, then shortens the array by one command
                // length.
                Array.Copy(serialdata, ser_set.serial_cmdlength, serialdata, 0, serialdata.Length - ser_set.serial_cmdlength);
                Array.Resize<Byte>(ref serialdata, serialdata.Length - ser_set.serial_cmdlength);

                for (int index_page = 0; index_page < PlaylistControl.TabPages.Count; index_page++)
                {
                    for (int index_ctrl = 0; index_ctrl < PlaylistControl.TabPages[index_page].Controls.Count; index_ctrl++)
                    {
                        // Same page filter as plb_keypressed: all pages in global mode, otherwise
                        // only the selected one.
                        if (mdata.keystrokes_global | (pg == PlaylistControl.TabPages[index_page]))
                        {
                            if (PlaylistControl.TabPages[index_page].Controls[index_ctrl].Name == "BelmeNix")
                            {
                                BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[index_page].Controls[index_ctrl];



                                pb.ExternSerialData(keystrokes);



                            }
                        }


                    }
                }
            }

        }





        /// <summary>
        /// Config messages go to the shared log window.
        /// </summary>
        void evdevan_conf_OnNewLog(object sender, PrideRel.log.LogEventArgs e)
        {

            priderel.AddText(e.text, e.type);

        }

        /// <summary>
        /// Listener messages go to the shared log window.
        /// </summary>
        void net_OnNewLog(object sender, PrideRel.log.LogEventArgs e)
        {

            priderel.AddText(e.text, e.type);

        }
        /// <summary>
        /// Adds the playlist to every listener, placeholder included, so all mnet entries hold the
        /// same list. If the config window is open, it is refreshed from mnet[0]. Also wired to the
        /// config window's OnNewPlaylist and called from Form1_Load.
        /// </summary>
        void net_OnNewPlaylist(object sender, SolmeNex.kmsplynet.NewPlaylistEventArgs e)
        {


            for (int x = 0; x < mnet.Length; x++)
            {
                mnet[x].net.NewPlaylist(e.name, e.button_count, e.button_per_page);
            }

            if (playlistConfigWindow != null)
            {
                playlistConfigWindow.setNewPlaylist(mnet[0].net.playlists);


            }
        }

        /// <summary>
        /// Applies a change to one playlist slot on every listener, then refreshes both the
        /// playlist list and the button list in the open config window. Also wired to the config
        /// window's OnPlaylistChanged.
        /// </summary>
        void net_OnPlaylistChange(object sender, SolmeNex.kmsplynet.PlaylistChangeEventArgs e)
        {
            for (int x = 0; x < mnet.Length; x++)
            {
                mnet[x].net.PlaylistChanged(e.name, e.button, e.plnr);
            }

            if (playlistConfigWindow != null)
            {
                playlistConfigWindow.setNewPlaylist(mnet[0].net.playlists);
                playlistConfigWindow.SetButtonList(mnet[0].net.net_buttons);
            }

        }

        /// <summary>
        /// Accepts a play, pause or stop command only from a device that is logged in on the
        /// receiving listener and has been enabled through its External Devices menu item.
        /// </summary>
        void net_OnPlayCmdReceived(object sender, SolmeNex.kmsplynet.PlayCommandEventArgs e)
        {
            bool found = false;
            bool enabled = false;
            // Finds the listener by host_ip, then the device by its IP. The outer loop stops at
            // the first match.
            for (int index = 0; index < mnet.Length; index++)
            {
                if (mnet[index].ip == e.host_ip)
                {
                    if (mnet[index].net.devices != null)
                    {
                        for (int c = 0; c < mnet[index].net.devices.Length; c++)
                        {

                            if (mnet[index].net.devices[c].ip == e.ip)
                            {
                                found = true;
                                enabled = mnet[index].net.devices[c].enable;
                                break;

                            }
                        }
                    }

                }
                if (found | enabled)
                {
                    break;
                }
            }

            // Commands from unknown or disabled devices are logged as an error and ignored.
            if ((!found) | (!enabled))
            {
                priderel.AddText("Command from IP:" + e.ip + " refused. Not enabled.", PrideRel.log.logType.ERROR);
                return;
            }
            priderel.AddText("Command OK", PrideRel.log.logType.INFO);
            // Applies the command to every button whose number equals e.nr: 0 plays, 1 pauses, 2
            // stops, and any other value does nothing.
            for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
            {
                for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                {
                    if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                    {
                        BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                        if (pb.getNr() == e.nr)
                        {
                            if (e.cmd == 0)
                            {
                                pb.ExternPlay();
                            }
                            if (e.cmd == 1)
                            {
                                pb.ExternPause();
                            }
                            if (e.cmd == 2)
                            {
                                pb.ExternStop();
                            }
                        }

                    }
                }

            }


        }

        /// <summary>
        /// Removes a device from the listener that owns host_ip and from the External Devices menu,
        /// then renumbers the remaining menu Tags.
        /// </summary>
        void net_OnLogoutReceived(object sender, SolmeNex.kmsplynet.LogoutEventArgs e)
        {
            for (int index = 0; index < mnet.Length; index++)
            {
                if (mnet[index].ip == e.host_ip)
                {
                    // If the same IP appears more than once, the last match is the one removed.
                    int ipnr = -1;
                    for (int c = 0; c < mnet[index].net.devices.Length; c++)
                    {

                        if (mnet[index].net.devices[c].ip == e.ip)
                        {
                            ipnr = c;
                        }
                    }
                    if (ipnr != -1)
                    {
                        // Shifts later devices down one place unless the removed one is already
                        // last, then drops the final slot. Example: [A,B,C] with B at index 1
                        // removed: C is copied to 1, and the array is resized to [A,C].
                        if (ipnr != mnet[index].net.devices.Length - 1)
                        {
                            Array.Copy(mnet[index].net.devices, ipnr + 1, mnet[index].net.devices, ipnr, mnet[index].net.devices.Length - ipnr - 1);
                        }
                        Array.Resize(ref mnet[index].net.devices, mnet[index].net.devices.Length - 1);

                        if (ExtDevicesMenuItem.HasDropDownItems == true)
                        {
                            int cnt = ExtDevicesMenuItem.DropDownItems.Count;
                            int tag;
                            int ind;
                            int ipadr;
                            for (int c = 0; c < cnt; c++)
                            {

                                // Menu Tags pack the mnet index in the upper 16 bits and the
                                // device index in the lower 16, so listener 2, device 3 gives
                                // 0x00020003.
                                tag = (int)ExtDevicesMenuItem.DropDownItems[c].Tag;
                                ind = (int)((tag & 0xFFFF0000) >> 16);
                                ipadr = tag & 0xFFFF;
                                if ((ind == index) & (ipadr == ipnr))
                                {
                                    // Disposes the matching item and stops, so at most one item is
                                    // removed.
                                    ExtDevicesMenuItem.DropDownItems[c].Dispose();
                                    break;
                                }
                            }
                            // Later devices on this listener moved down one index, so their Tags
                            // drop by one to keep pointing at the same device. For example,
                            // 0x00020004 becomes 0x00020003.
                            foreach (ToolStripItem mi in ExtDevicesMenuItem.DropDownItems)
                            {
                                tag = (int)mi.Tag;
                                if ((((tag & 0xFFFF0000) >> 16) == index) & ((tag & 0xFFFF) > ipnr))
                                {
                                    mi.Tag = tag - 1;
                                }
                            }
                        }
                        priderel.AddText("External device disconnected IP:" + e.ip, PrideRel.log.logType.SUCCESS);

                    }


                }
            }
        }

        /// <summary>
        /// Registers a device on the listener that owns host_ip. A known IP only gets its name
        /// updated. A new IP is appended to devices and gets an unchecked menu item, so it stays
        /// disabled until clicked.
        /// </summary>
        void net_OnLoginReceived(object sender, SolmeNex.kmsplynet.LoginEventArgs e)
        {
            for (int index = 0; index < mnet.Length; index++)
            {
                if (mnet[index].ip == e.host_ip)
                {
                    bool found = false;
                    for (int c = 0; c < mnet[index].net.devices.Length; c++)
                    {

                        if (mnet[index].net.devices[c].ip == e.ip)
                        {
                            found = true;
                            mnet[index].net.devices[c].name = e.name;
                            for (int cnt = 0; cnt < ExtDevicesMenuItem.DropDownItems.Count; cnt++)
                            {
                                ToolStripMenuItem mi = (ToolStripMenuItem)ExtDevicesMenuItem.DropDownItems[cnt];
                                Int32 tg = ((Int32)mi.Tag);

                                // Rebuilds the packed Tag from device index c and listener index
                                // to find this device's menu item.
                                if (tg == (c | (index << 16)))
                                {
                                    // SetExtDevMenuItem returns the IP alone, so the visible text
                                    // stays the same when the name changes.
                                    mi.Text = SetExtDevMenuItem(e.ip, e.name);
                                }
                            }

                            break;

                        }
                    }
                    if (!found)
                    {
                        Array.Resize(ref mnet[index].net.devices, mnet[index].net.devices.Length + 1);
                        int new_ind = mnet[index].net.devices.Length - 1;
                        // A new device starts with no playlist, marked by -1.
                        mnet[index].net.devices[new_ind].playlistnr = -1;
                        mnet[index].net.devices[new_ind].host_ip = e.host_ip;
                        mnet[index].net.devices[new_ind].ip = e.ip;
                        mnet[index].net.devices[new_ind].name = e.name;
                        mnet[index].net.devices[new_ind].nsocket = e.nsocket;
                        ToolStripMenuItem mi = new ToolStripMenuItem(SetExtDevMenuItem(e.ip, e.name));
                        // Packs the device and listener indexes the same way net_OnLogoutReceived
                        // and ip_device_Click unpack them.
                        Int32 tg = new_ind | ((index) << 16);
                        mi.Tag = tg;
                        mi.Click += new EventHandler(ip_device_Click);
                        ExtDevicesMenuItem.DropDownItems.Add(mi);
                    }
                }
            }
        }
        /// <summary>
        /// Toggles a device's enable flag. net_OnPlayCmdReceived refuses commands from devices
        /// whose flag is false.
        /// </summary>
        void ip_device_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            mi.Checked = !mi.Checked;
            int tg = (int)mi.Tag;
            // The lower 16 bits are the device index and the upper 16 bits the listener index.
            int netdevnr = tg & 0xffff;
            int netnr = (int)((tg & 0xffff0000) >> 16);
            mnet[netnr].net.devices[netdevnr].enable = mi.Checked;


        }

        /// <summary>
        /// The menu text for an external device is its IP address.
        /// </summary>
        string SetExtDevMenuItem(string ip, string name)
        {
            return ip;

        }

        /// <summary>
        /// Passes a key received over the network to every button on every page, with Alt, Control
        /// and Shift all false, unless the change sign is set. Unlike local keys, it ignores the
        /// selected-page mode.
        /// </summary>
        void net_OnReceiveNetworkKey(Object sender, SolmeNex.kmsplynet.KeyEventArgs e)
        {
            if (!buttonchangesign)
            {
                for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
                {
                    for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                    {
                        if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                        {
                            BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                            pb.ExternKey(e.key, false, false, false);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Switches one listener on or off; the item's Tag is its mnet index. A checked item has
        /// its network buttons cleared and its listener closed. An unchecked one is opened on its
        /// own IP.
        /// </summary>
        void tm_Click(Object sender, EventArgs e)
        {
            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            int tag = (int)mi.Tag;
            if (mi.Checked)
            {
                mnet[tag].net.DeleteAllButtons(true, false);
                mnet[tag].net.CloseEventNetwork();
                mnet[tag].enabled = false;
            }
            else
            {
                mnet[tag].net.OpenEventNetwork(mnet[tag].ip);
                mnet[tag].enabled = true;
            }

            // The check state is flipped by hand after the work, because these items are not set
            // to check on click.
            mi.Checked = !mi.Checked;


        }
        /// <summary>
        /// Makes the clicked language the only checked item, applies it, and stores its name in the
        /// registry for the next start.
        /// </summary>
        void mi_Click(Object sender, EventArgs e)
        {
            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            ToolStripMenuItem owner = (ToolStripMenuItem)mi.OwnerItem;


            // Unchecks every item in the Language submenu, including the clicked one, before
            // checking it.
            for (int c = 0; c < owner.DropDownItems.Count; c++)
            {
                ((ToolStripMenuItem)owner.DropDownItems[c]).Checked = false;
            }
            mi.Checked = true;

            int tag = (int)mi.Tag;
            SetLanguage(mlang[tag].file);
            evdevan_conf.WriteKey("Software\\ZaldeVan", "Language", mlang[tag].name, 0, "text");

        }

        /// <summary>
        /// Replaces the open language file and reloads every menu text, the caption, the dialog
        /// filters and each button's texts from it. From then on the new handle is the one passed
        /// to dialogs and buttons.
        /// </summary>
        void SetLanguage(string xmlfile)
        {
            // Closes the previous handle first, so only one language file is open at a time.
            if (xml_file_handle != -1)
            {
                bravevia.XML_CloseFile(xml_file_handle);
            }
            xml_file_handle = bravevia.XML_OpenFile(xmlfile, "");
            // A file that cannot be opened shows an error and asks the form to close.
            if (xml_file_handle == -1)
            {
                System.Windows.Forms.MessageBox.Show("Can´t find language file !", "Error", MessageBoxButtons.OK);
                Close();
            }
            // The caption is formcaption plus the noname text, since no file is loaded yet.
            // SaveRefFile and LoadMenuItem_Click later replace it with the file name.
            this.Text = bravevia.XML_ReadNode(xml_file_handle, "formcaption", "text") + " - " + bravevia.XML_ReadNode(xml_file_handle, "noname", "text");
            FileTopMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "filetopmenuitem", "text");
            NewMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "newmenuitem", "text");

            LoadMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "loadmenuitem", "text");
            SaveMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "savemenuitem", "text");
            SaveasMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "saveasmenuitem", "text");
            CloseMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "closemenuitem", "text");
            AudioTopMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "audiotopmenuitem", "text");
            AddFileMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "addfilemenuitem", "text");

            ViewTopMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "viewtopmenuitem", "text");
            AddPageMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "addpagemenuitem", "text");

            SettingsTopMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "settingstopmenuitem", "text");
            KeystrokesMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "keystrokesmenuitem", "text");
            GlobalMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "globalmenuitem", "text");
            TopPageMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "toppagemenuitem", "text");
            SaveCompleteMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "savecompletemenuitem", "text");
            LanguageMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "languagemenuitem", "text");
            DeletePageMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "deletepagemenuitem", "text");
            RenamePageMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "renamepagemenuitem", "text");
            NetzwerkMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "networkmenuitem", "text");
            IpAddressMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "ipaddressmenuitem", "text");
            ExtDevicesMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "extdevicesmenuitem", "text");
            ConfigPlaylistMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "ConfigPlaylistMenuItem", "text");
            showLogToolStripMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "showlogwindowmenuitem", "text");

            UpdatesToolStripMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "updatesmenuitem", "text");
            OptionsToolStripMenuItem.Text = bravevia.XML_ReadNode(xml_file_handle, "optionsmenuitem", "text");

            // Only the designer's first page is renamed, and it is titled with the playlist text
            // plus " 1".
            Playlist1.Text = bravevia.XML_ReadNode(xml_file_handle, "playlist", "text") + " 1";
            // The save and open filters come from the language file and replace the designer
            // values.
            SaveFileDialog.Filter = bravevia.XML_ReadNode(xml_file_handle, "SaveFilter", "text");
            OpenFileDialog.Filter = bravevia.XML_ReadNode(xml_file_handle, "OpenFilter", "text");
            // Existing buttons get the new handle, so their texts switch language as well.
            for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
            {
                for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                {
                    if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                    {
                        BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                        pb.ChangeLanguage(bravevia, xml_file_handle);
                    }
                }
            }
        }


        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        /// <summary>
        /// Clears the buttons registered on every listener. It runs before the buttons themselves
        /// are closed.
        /// </summary>
        void CloseAllNetDevices()
        {
            for (int index = 0; index < mnet.Length; index++)
            {
                mnet[index].net.DeleteAllButtons(false, false);
            }
        }

        /// <summary>
        /// Empties the window: the network button lists first, then every button, then every page,
        /// leaving PlaylistControl with no pages.
        /// </summary>
        void CloseAll()
        {
            CloseAllNetDevices();
            bool found = false;
            // Each pass closes and disposes the first button found and restarts the scan, because
            // disposing removes the control from the collection being walked. The loop ends when a
            // full scan finds none.
            do
            {
                found = false;
                for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
                {
                    for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                    {
                        if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                        {
                            BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                            pb.Close();
                            pb.Dispose();
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            } while (found);
            // Disposes page 0 until none is left. Each Dispose removes the page, so index 0 always
            // holds the next one.
            do
            {
                if (PlaylistControl.TabPages.Count == 0)
                {
                    break;
                }
                PlaylistControl.TabPages[0].Dispose();


            } while (PlaylistControl.TabPages.Count > 0);
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void toolStripContainer1_ContentPanel_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adds a new empty player button to the selected page. It gets the lowest free number
        /// across all pages, is placed below the last button, is linked with every other button,
        /// and is registered with every listener.
        /// </summary>
        private void AddFileMenuItem_Click(object sender, EventArgs e)
        {
            // With no page selected nothing is added.
            if (PlaylistControl.SelectedIndex == -1)
            {
                return;
            }


            // Search free number for button
            int min = -1;
            int x;
            int y;
            // Tries 1, 2, 3 and so on up to 99999, and takes the first number no button on any
            // page has. Example: existing numbers 1, 2 and 4 give 3. If every number is taken, min
            // stays -1.
            for (Int32 index = 1; index < 100000; index++)
            {
                bool found = false;
                for (int p = 0; p < PlaylistControl.TabPages.Count; p++)
                {
                    for (int c = 0; c < PlaylistControl.TabPages[p].Controls.Count; c++)
                    {
                        if (PlaylistControl.TabPages[p].Controls[c].Name == "BelmeNix")
                        {
                            if (((BelmeNix.PlayerButton)(PlaylistControl.TabPages[p].Controls[c])).getNr() == index)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (found)
                    {
                        break;
                    }

                }
                if (!found)
                {
                    min = index;
                    break;
                }
            }

            x = 10;
            y = 10;

            TabPage pg = PlaylistControl.TabPages[PlaylistControl.SelectedIndex];

            // x and y are reset on each pass, so only the last button in the page's control order
            // decides the spot: same column as it, 10 pixels below it.
            for (int c = 0; c < pg.Controls.Count; c++)
            {
                if (pg.Controls[c].Name == "BelmeNix")
                {
                    BelmeNix.PlayerButton pbut = (BelmeNix.PlayerButton)pg.Controls[c];
                    x = 10;
                    y = 10;
                    if (x < (pbut.Left + pbut.Width))
                    {
                        x = pbut.Left;
                    }
                    if (y < pbut.Top + pbut.Height)
                    {
                        y = pbut.Top + pbut.Height + 10;
                    }
                }
            }




            // Built with the current language handle and the free number.
            BelmeNix.PlayerButton pb = new PlayerButton(bravevia, xml_file_handle, min);
            pb.AutoScaleMode = AutoScaleMode.None;
            // Setting Parent adds the button to the page's Controls, so the scans below already
            // include it.
            pb.Parent = pg;
            pb.Left = 10;
            pb.Top = 10;
            pb.Name = "BelmeNix";

            // Hands the current MIDI input and output device tables to the new button.
            pb.SetMidiData(evdevan_midi.m_data.midi_in_names,
                            evdevan_midi.m_data.midi_in_adr,
                            evdevan_midi.m_data.midi_in_enabled,
                            evdevan_midi.m_data.midi_in_exists,
                            evdevan_midi.m_data.midi_out_names,
                            evdevan_midi.m_data.midi_out_adr,
                            evdevan_midi.m_data.midi_out_enabled,
                            evdevan_midi.m_data.midi_out_exists);
            // Same event wiring as in ReadButton. Both places need the same set, so that new and
            // loaded buttons behave alike.
            pb.changesign += new BelmeNix.PlayerButton.Del_ButtonChangeSign(plb_changesign);
            pb.extplaynumbers += new BelmeNix.PlayerButton.Del_ExternPlayNumbers(plb_extplaynumbers);
            pb.extstopnumbers += new BelmeNix.PlayerButton.Del_ExternStopNumbers(plb_extstopnumbers);
            pb.buttonchangename += new BelmeNix.PlayerButton.Del_ButtonChangeName(plb_buttonchangename);
            pb.deleteplayerbutton += new BelmeNix.PlayerButton.Del_DeletePlayerButton(plb_deleteplayerbutton);
            pb.ReqMidiEvent += new BelmeNix.PlayerButton.Del_RequestMidiArgs(Pb_ReqMidiEvent);
            pb.sendmidi += new PlayerButton.Del_SendMidi(Plb_sendmidi);
            pb.OnNewLog += new PlayerButton.Del_OnNewLog(Pb_OnNewLog);

            // A button that would end within 20 pixels of the first page's bottom starts a new
            // column at the top. Example: Playlist1 height 446, button height 100 and y 340 give
            // 440, which is more than 426. So y becomes 10, and x moves right by the width plus
            // 10.
            if (y + pb.Height > Playlist1.Height - 20)
            {
                y = 10;
                x = x + 10 + pb.Width;
            }

            pb.Left = x;
            pb.Top = y;
            pb.Show();

            // Every button, the new one included, learns the new number with an empty name. The
            // new button learns every button's name and number, its own included.
            for (int p = 0; p < PlaylistControl.TabPages.Count; p++)
            {
                for (int c = 0; c < PlaylistControl.TabPages[p].Controls.Count; c++)
                {
                    if (PlaylistControl.TabPages[p].Controls[c].Name == "BelmeNix")
                    {
                        BelmeNix.PlayerButton pbut = (BelmeNix.PlayerButton)PlaylistControl.TabPages[p].Controls[c];

                        pbut.AddPlayerButton("", min);
                        pb.AddPlayerButton(pbut.getName(), pbut.getNr());
                    }
                }
            }

            // Registers the new number with an empty name on every listener, then refreshes the
            // button list in the open config window.
            for (int index = 0; index < mnet.Length; index++)
            {
                mnet[index].net.AddButton(min, "", pb);
            }
            if (playlistConfigWindow != null)
            {
                playlistConfigWindow.SetButtonList(mnet[0].net.net_buttons);
            }


        }

        /// <summary>
        /// Sends a button's MIDI message through the shared MIDI object.
        /// </summary>
        private void Plb_sendmidi(object sender, PlayerButton.SendMidiEventArgs e)
        {
            evdevan_midi.Send_Midi_Data(e.message, e.channel, e.value, e.velocity, e.midi_adr);
        }

        /// <summary>
        /// Stops other buttons at the sender's request; the sender itself is skipped.
        /// </summary>
        void plb_extstopnumbers(Object sender, BelmeNix.PlayerButton.ExternStopEventArgs e)
        {

            for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
            {
                for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                {
                    if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                    {
                        BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                        if (pb != sender)
                        {
                            int nr = pb.getNr();
                            // Each entry is either a button number, -1 for every button on the
                            // same output device as e.output, or -2 for every button. An exact
                            // number match ends the scan of this button's list.
                            for (int c = 0; c < e.numbers.Length; c++)
                            {
                                if (e.numbers[c] == nr)
                                {
                                    pb.ExternStop();
                                    break;
                                }

                                if ((e.numbers[c] == -1) && (pb.getOutputDevice() == e.output))
                                {
                                    pb.ExternStop();
                                }

                                if (e.numbers[c] == -2)
                                {
                                    pb.ExternStop();
                                }
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Starts every button whose number appears in e.numbers. Unlike the stop handler, it does
        /// not skip the sender and has no special values.
        /// </summary>
        void plb_extplaynumbers(object sender, BelmeNix.PlayerButton.ExternPlayEventArgs e)
        {

            for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
            {
                for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                {
                    if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                    {
                        BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                        int nr = pb.getNr();
                        for (int c = 0; c < e.numbers.Length; c++)
                        {
                            if (e.numbers[c] == nr)
                            {
                                pb.ExternPlay();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tells every button that a number has a new name, then passes the number and name to
        /// every listener and refreshes the open config window.
        /// </summary>
        void plb_buttonchangename(object sender, BelmeNix.PlayerButton.ButtonChangeNameEventArgs e)
        {
            for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
            {
                for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                {
                    if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                    {
                        BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                        pb.ButtonChangeName(e.number, e.name);

                    }
                }
            }
            for (int index = 0; index < mnet.Length; index++)
            {
                // Calls AddButton with the number, the new name and the renaming button, the same
                // call used when a button is created.
                mnet[index].net.AddButton(e.number, e.name, sender);
            }
            if (playlistConfigWindow != null)
            {
                playlistConfigWindow.SetButtonList(mnet[0].net.net_buttons);
            }
        }



        /// <summary>
        /// Removes a button: every button drops the number from its lists, the sender is taken off
        /// the page that holds it, and every listener removes the number.
        /// </summary>
        void plb_deleteplayerbutton(object sender, BelmeNix.PlayerButton.DeleteButtonEventArgs e)
        {
            for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
            {
                for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                {
                    if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                    {
                        BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                        pb.DeletePlayerButton(e.number);
                    }
                }

                // Runs for each page; pages that do not hold the sender are left as they were.
                PlaylistControl.TabPages[x].Controls.Remove((BelmeNix.PlayerButton)sender);
            }
            for (int index = 0; index < mnet.Length; index++)
            {
                mnet[index].net.RemoveButton(e.number);
            }
            if (playlistConfigWindow != null)
            {
                playlistConfigWindow.SetButtonList(mnet[0].net.net_buttons);
            }
        }

        /// <summary>
        /// Stores the sender's sign. While it is true, plb_keypressed and net_OnReceiveNetworkKey
        /// do not forward keys.
        /// </summary>
        void plb_changesign(object sender, BelmeNix.PlayerButton.ChangeSignEventArgs e)
        {
            buttonchangesign = e.enable;

        }

        /// <summary>
        /// Forwards a key, with its Alt, Control and Shift state, to buttons on all pages in global
        /// mode or only on the selected page otherwise. Wired to the form, the main menu strip and
        /// the tab control.
        /// </summary>
        void plb_keypressed(object sender, KeyEventArgs e)
        {
            // With no page selected nothing is forwarded.
            if (PlaylistControl.SelectedIndex == -1)
            {
                return;
            }
            TabPage pg = PlaylistControl.TabPages[PlaylistControl.SelectedIndex];

            if (!buttonchangesign)
            {
                for (int x = 0; x < PlaylistControl.TabPages.Count; x++)
                {
                    for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                    {
                        if (mdata.keystrokes_global | (pg == PlaylistControl.TabPages[x]))
                        {
                            if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                            {
                                BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[x].Controls[y];
                                pb.ExternKey(e.KeyValue, e.Alt, e.Control, e.Shift);
                            }
                        }


                    }
                }
            }
        }

        private void PlaylistControl_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Asks for a target file and writes a reference save there, without audio data.
        /// </summary>
        private void SaveasMenuItem_Click(object sender, EventArgs e)
        {

            if (SaveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SaveRefFile(SaveFileDialog.FileName, false);
            }

        }

        /// <summary>
        /// Writes the layout to filename. Every value is a 4-byte length followed by that many
        /// bytes. The order is: header text, version, one record per page, one record per button,
        /// then an optional network section. LoadMenuItem_Click reads the same markers back. With
        /// complete true, each button whose audio file exists also carries that file's bytes.
        /// </summary>
        void SaveRefFile(string filename, bool complete)
        {

            // File.Create replaces any existing file at this path.
            FileStream file = File.Create(filename);
            StatusLabel.Text = bravevia.XML_ReadNode(xml_file_handle, "savingfile", "text");
            StatusLabel.Visible = true;
            StatusProgressBar.Value = 0;
            StatusProgressBar.Minimum = 0;
            // Progress counts buttons, one step per saved button.
            StatusProgressBar.Maximum = getButtonCount();
            StatusProgressBar.Visible = true;
            StatusStrip.Refresh();

            int saved_count = 0;

            WriteString(file, "EVDEVAN_Player_Reference_File");
            WriteInt(file, version);

            // All page records come first, so every page exists before a button record refers to
            // its index on load.
            for (int index = 0; index < PlaylistControl.TabPages.Count; index++)
            {
                WriteString(file, "<.-.-.TabPage.-.-.>");
                WriteInt(file, index);
                WriteString(file, PlaylistControl.TabPages[index].Text);

            }

            for (int index = 0; index < PlaylistControl.TabPages.Count; index++)
            {
                for (int index_ctrl = 0; index_ctrl < PlaylistControl.TabPages[index].Controls.Count; index_ctrl++)
                {
                    if (PlaylistControl.TabPages[index].Controls[index_ctrl].Name == "BelmeNix")
                    {
                        WriteString(file, "<.-.-.Button.-.-.>");
                        // The Completebutton marker is written only when the audio is embedded
                        // below. Both checks use complete and File.Exists and must agree, because
                        // ReadButton expects a file name, size and bytes after this marker.
                        if (complete && System.IO.File.Exists(((BelmeNix.PlayerButton)PlaylistControl.TabPages[index].Controls[index_ctrl]).getFilename()))
                        {
                            WriteString(file, "Completebutton");
                        }
                        else
                        {
                            WriteString(file, "Referencebutton");
                        }
                        BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[index].Controls[index_ctrl];
                        if (complete)
                        {
                            string et_file = pb.getFilename();
                            if (System.IO.File.Exists(et_file))
                            {
                                WriteString(file, Path.GetFileName(et_file));
                                // After the file name and byte count, the audio is copied in
                                // blocks of up to 10000 bytes until the whole file is written.
                                Byte[] audiofile = new Byte[10000];
                                FileStream playfile;
                                playfile = File.OpenRead(et_file);
                                long size = playfile.Length;
                                WriteLong(file, size);
                                do
                                {
                                    int read_len = playfile.Read(audiofile, 0, 10000);
                                    file.Write(audiofile, 0, read_len);
                                }
                                while (playfile.Position < size);
                                playfile.Close();

                            }
                        }
                        // The page index, so ReadButton can put the button back on the same page.
                        WriteInt(file, index);
                        BelmeNix.PlayerButton.button_settings bt_info = pb.getButtonSettings();
                        // The settings structure as raw marshalled bytes, prefixed with its size.
                        WriteStruct(file, bt_info, Marshal.SizeOf(bt_info));
                        WriteString(file, pb.getName());
                        WriteString(file, pb.getFilename());
                        WriteInt(file, pb.Top);
                        WriteInt(file, pb.Left);

                        // Three lists follow in the fixed order stop, start, next. Each is a
                        // count, then name, number and selected (1 or 0) per entry.
                        BelmeNix.PlayerButton.players[] pls = pb.getStopPlaylist();
                        WriteInt(file, pls.Length);
                        for (int c = 0; c < pls.Length; c++)
                        {
                            WriteString(file, pls[c].name);
                            WriteInt(file, pls[c].number);
                            if (pls[c].selected)
                            {
                                WriteInt(file, 1);
                            }
                            else
                            {
                                WriteInt(file, 0);
                            }
                        }
                        pls = pb.getStartPlaylist();
                        WriteInt(file, pls.Length);
                        for (int c = 0; c < pls.Length; c++)
                        {
                            WriteString(file, pls[c].name);
                            WriteInt(file, pls[c].number);
                            if (pls[c].selected)
                            {
                                WriteInt(file, 1);
                            }
                            else
                            {
                                WriteInt(file, 0);
                            }
                        }

                        pls = pb.getNextPlaylist();
                        WriteInt(file, pls.Length);
                        for (int c = 0; c < pls.Length; c++)
                        {
                            WriteString(file, pls[c].name);
                            WriteInt(file, pls[c].number);
                            if (pls[c].selected)
                            {
                                WriteInt(file, 1);
                            }
                            else
                            {
                                WriteInt(file, 0);
                            }
                        }
                        // The vox device name ends the record. ReadButton reads it only for
                        // version 4 and later.
                        WriteString(file, pb.getVoxDeviceName());
                        saved_count++;
                        StatusProgressBar.Value = saved_count;
                        StatusStrip.Refresh();
                        this.Refresh();



                    }

                }

            }

            // Network playlists are taken from mnet[0], since every listener holds the same list.
            // The section is written only when at least one playlist exists.
            if (mnet.Length != 0)
            {
                if (mnet[0].net.playlists.Length != 0)
                {
                    WriteString(file, "<.-.-.Netzwork.-.-.>");
                    WriteInt(file, mnet[0].net.playlists.Length);
                    for (int c = 0; c < mnet[0].net.playlists.Length; c++)
                    {
                        WriteString(file, mnet[0].net.playlists[c].name);
                        WriteInt(file, mnet[0].net.playlists[c].devicebuttoncount);
                        WriteInt(file, mnet[0].net.playlists[c].devicebuttonperpage);
                        // One play number per device button, devicebuttoncount of them.
                        for (int x = 0; x < mnet[0].net.playlists[c].devicebuttoncount; x++)
                        {
                            WriteInt(file, mnet[0].net.playlists[c].playnrs[x]);
                        }


                    }
                }
            }


            file.Close();
            StatusLabel.Visible = false;
            StatusProgressBar.Visible = false;
            // The caption and mfilename switch to the saved file, so a later Save writes here
            // again.
            string newfilename = Path.GetFileNameWithoutExtension(filename);
            this.Text = bravevia.XML_ReadNode(xml_file_handle, "formcaption", "text") + " - " + newfilename;
            mfilename = filename;
        }

        /// <summary>
        /// Marshals item into unmanaged memory, copies those bytes out, frees the memory, and
        /// writes a 4-byte size followed by the bytes.
        /// </summary>
        void WriteStruct(FileStream fs, object item, int sizeof_item)
        {
            byte[] len = BitConverter.GetBytes(sizeof_item);
            Byte[] buffer = new Byte[sizeof_item];
            IntPtr ptr = Marshal.AllocHGlobal(sizeof_item);

            Marshal.StructureToPtr(item, ptr, true);
            Marshal.Copy(ptr, buffer, 0, sizeof_item);
            Marshal.FreeHGlobal(ptr);

            fs.Write(len, 0, len.Length);
            fs.Write(buffer, 0, buffer.Length);

        }

        /// <summary>
        /// Writes the ASCII byte count as 4 bytes, then the bytes. ASCII encoding turns characters
        /// outside its range into question marks.
        /// </summary>
        void WriteString(FileStream fs, string text)
        {
            byte[] temp = System.Text.Encoding.ASCII.GetBytes(text);
            byte[] len = BitConverter.GetBytes(temp.Length);
            fs.Write(len, 0, 4);
            fs.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// Writes a length of 4, then the four bytes of value, both in the machine's byte order. On
        /// a little-endian machine, 5 becomes 04 00 00 00 05 00 00 00.
        /// </summary>
        void WriteInt(FileStream fs, Int32 value)
        {
            byte[] temp = BitConverter.GetBytes(value);
            byte[] len = BitConverter.GetBytes(temp.Length);
            fs.Write(len, 0, 4);
            fs.Write(temp, 0, temp.Length);

        }

        /// <summary>
        /// Same layout as WriteInt, with a length of 8 and eight value bytes.
        /// </summary>
        void WriteLong(FileStream fs, long value)
        {
            byte[] temp = BitConverter.GetBytes(value);
            byte[] len = BitConverter.GetBytes(temp.Length);
            fs.Write(len, 0, 4);
            fs.Write(temp, 0, temp.Length);
        }
        /// <summary>
        /// Loads a saved layout and replaces everything currently shown.
        /// </summary>
        void LoadMenuItem_Click(object sender, EventArgs e)
        {
            if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileStream file = File.OpenRead(OpenFileDialog.FileName);

                // The header text is checked first, and any other file is rejected before anything
                // is cleared.
                if (ReadString(file) != "EVDEVAN_Player_Reference_File")
                {
                    System.Windows.Forms.MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "NoEVDEVANReferenceFile", "text"), bravevia.XML_ReadNode(xml_file_handle, "ErrorCaption", "text"));
                    file.Close();
                    return;
                }
                Int32 read_version = ReadInt(file);
                // Older versions load with defaults; newer ones are refused.
                if (read_version > version)
                {
                    System.Windows.Forms.MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "WrongFileVersion", "text") + read_version, bravevia.XML_ReadNode(xml_file_handle, "ErrorCaption", "text"));
                    file.Close();
                    return;
                }

                StatusLabel.Text = bravevia.XML_ReadNode(xml_file_handle, "loadingfile", "text");
                StatusLabel.Visible = true;
                StatusProgressBar.Value = 0;
                StatusProgressBar.Minimum = 0;
                // Progress counts in units of 10 bytes of file position, so a 5,000,000-byte file
                // gives a maximum of 500,000.
                StatusProgressBar.Maximum = (Int32)(file.Length / 10);
                StatusProgressBar.Visible = true;
                StatusStrip.Refresh();
                this.Refresh();



                // Clearing happens only after the checks pass, so a rejected file leaves the
                // current layout as it was.
                CloseAll();
                long filelen = file.Length;
                bool setdirectory = false;
                string directory = "";
                // Reads one marker string per pass and hands off to the matching reader. Each
                // reader consumes exactly its own record, so the next read lands on the next
                // marker.
                do
                {
                    string cmp = ReadString(file);
                    if (cmp == "<.-.-.TabPage.-.-.>")
                    {
                        ReadTabPage(file, read_version);
                    }

                    if (cmp == "<.-.-.Button.-.-.>")
                    {
                        ReadButton(file, read_version, ref directory, ref setdirectory);
                    }
                    if (cmp == "<.-.-.Netzwork.-.-.>")
                    {
                        ReadNetwork(file, read_version);
                    }
                    StatusProgressBar.Value = (Int32)(file.Position / 10);
                    StatusStrip.Refresh();
                } while (file.Position < filelen);


                file.Close();
                StatusLabel.Visible = false;
                StatusProgressBar.Visible = false;
                string newfilename = Path.GetFileNameWithoutExtension(OpenFileDialog.FileName);
                this.Text = bravevia.XML_ReadNode(xml_file_handle, "formcaption", "text") + " - " + newfilename;
                mfilename = OpenFileDialog.FileName;

                // Listeners refresh their devices, and the open config window gets the loaded
                // playlists and buttons.
                for (int index = 0; index < mnet.Length; index++)
                {
                    mnet[index].net.RefreshDevices();
                }
                if (playlistConfigWindow != null)
                {
                    playlistConfigWindow.setNewPlaylist(mnet[0].net.playlists);
                    playlistConfigWindow.SetButtonList(mnet[0].net.net_buttons);
                }
            }

        }

        /// <summary>
        /// Reads the playlist section into every listener alike. It holds a count, then for each
        /// playlist its name, button count, buttons per page and that many play numbers.
        /// </summary>
        void ReadNetwork(FileStream fs, int version)
        {
            int plc = ReadInt(fs);
            for (int x = 0; x < mnet.Length; x++)
            {
                Array.Resize(ref mnet[x].net.playlists, plc);
            }

            for (int x = 0; x < plc; x++)
            {
                string name = ReadString(fs);
                int count = ReadInt(fs);
                int perpage = ReadInt(fs);
                for (int index = 0; index < mnet.Length; index++)
                {
                    Array.Resize(ref mnet[index].net.playlists[x].playnrs, count);
                    mnet[index].net.playlists[x].devicebuttoncount = count;
                    mnet[index].net.playlists[x].devicebuttonperpage = perpage;
                    mnet[index].net.playlists[x].name = name;

                }
                for (int c = 0; c < count; c++)
                {
                    int playnr = ReadInt(fs);
                    for (int index = 0; index < mnet.Length; index++)
                    {
                        mnet[index].net.playlists[x].playnrs[c] = playnr;
                    }
                }

            }

        }

        /// <summary>
        /// Reads one button record as SaveRefFile wrote it, recreates the button on its page and
        /// wires it the way AddFileMenuItem_Click does. directory and setdirectory are shared
        /// across one load, so the folder for embedded audio is asked for only once.
        /// </summary>
        void ReadButton(FileStream fs, int version, ref string directory, ref bool setdirectory)
        {
            bool complete = false;
            string directory_filename = "";
            if (ReadString(fs) == "Completebutton")
            {
                complete = true;
                // If the folder dialog is cancelled, setdirectory stays false and the next
                // complete button asks again.
                if (!setdirectory)
                {
                    FolderDialog.Description = bravevia.XML_ReadNode(xml_file_handle, "audiosavefolderdialog", "text");
                    if (FolderDialog.ShowDialog() == DialogResult.OK)
                    {
                        directory = FolderDialog.SelectedPath + System.IO.Path.DirectorySeparatorChar;
                        setdirectory = true;
                    }
                }


                // Only the file-name part is kept, and the audio is written into the chosen folder
                // under that name.
                directory_filename = Path.GetFileName(ReadString(fs));
                FileStream et_file = File.Create(directory + directory_filename);
                Byte[] audiofile = new Byte[10000];
                long size = ReadLong(fs);
                // Copies in 10000-byte blocks until size runs out; 25000 bytes go as 10000, 10000
                // and 5000.
                do
                {
                    if (size > 10000)
                    {
                        fs.Read(audiofile, 0, 10000);
                    }
                    else
                    {
                        fs.Read(audiofile, 0, (int)size);
                    }
                    if (size > 10000)
                    {
                        et_file.Write(audiofile, 0, 10000);
                    }
                    else
                    {
                        et_file.Write(audiofile, 0, (int)size);
                    }

                    size = size - 10000;
                } while (size > 0);
                et_file.Close();


            }

            int num = ReadInt(fs);

            // The stored structure may be shorter than the current button_settings. The buffer
            // takes the larger of the two sizes, so missing trailing fields read as zero.
            Byte[] len = new Byte[4];
            fs.Read(len, 0, 4);
            Int32 lenint = BitConverter.ToInt32(len, 0);
            Byte[] newstruct = new Byte[Math.Max(lenint, Marshal.SizeOf(typeof(BelmeNix.PlayerButton.button_settings)))];
            fs.Read(newstruct, 0, lenint);
            IntPtr ptr;
            if (version == 1)
            {

                ptr = Marshal.AllocHGlobal(newstruct.Length);

            }
            else
            {
                ptr = Marshal.AllocHGlobal(newstruct.Length);
            }
            Marshal.Copy(newstruct, 0, ptr, newstruct.Length);
            // Fields added after the file's version then get defaults, one step per version. Files
            // before 2 get the in and out activation flags, before 3 the serial fields, before 4
            // the vox fields, and before 5 the MIDI device fields. A version-3 file therefore gets
            // both the vox and the MIDI defaults.
            BelmeNix.PlayerButton.button_settings bt_info = (BelmeNix.PlayerButton.button_settings)Marshal.PtrToStructure(ptr, typeof(BelmeNix.PlayerButton.button_settings));
            if (version < 2)
            {
                bt_info.in_activated = false;
                bt_info.out_activated = false;
            }
            if (version < 3)
            {
                bt_info.serial_enabled = false;
                bt_info.serialbreak_cmd = 0;
                bt_info.serialstart_cmd = 0;
                bt_info.serialstop_cmd = 0;
                bt_info.start_next_with_fadeout = true;
                bt_info.second_keypress_action = 0;
            }
            if (version < 4)
            {
                bt_info.vox_dev_num = -1;
                bt_info.vox_enabled = false;
                bt_info.vox_start_type = 2;
                bt_info.vox_left_channel = true;
            }
            if (version < 5)
            {
                bt_info.midi_in_device = -1;
                bt_info.midi_out_device = -1;
                bt_info.midi_in_device_index = -1;
                bt_info.midi_out_device_index = -1;
                bt_info.midi_out_play_enabled = false;
                bt_info.midi_out_stop_enabled = false;
                bt_info.midi_out_play_channel = 0;
                bt_info.midi_out_play_value = 0;
                bt_info.midi_out_stop_channel = 0;
                bt_info.midi_out_stop_value = 0;
                bt_info.midi_out_play_status = 0;
                bt_info.midi_out_stop_status = 0;
                bt_info.midi_out_play_velocity = 127;
                bt_info.midi_out_stop_velocity = 127;
            }
            Marshal.FreeHGlobal(ptr);


            string name = ReadString(fs);
            string filename = ReadString(fs);
            int top = ReadInt(fs);
            int left = ReadInt(fs);

            // Embedded audio is opened from the chosen folder; otherwise the stored path is used
            // as it is.
            BelmeNix.PlayerButton pb = null;
            if (complete)
            {
                pb = new PlayerButton(bravevia, xml_file_handle, bt_info, name, directory + directory_filename);
            }
            else
            {
                pb = new BelmeNix.PlayerButton(bravevia, xml_file_handle, bt_info, name, filename);
            }

            pb.AutoScaleMode = AutoScaleMode.None;
            // Uses the page index written in the record. ReadTabPage has already inserted every
            // page.
            pb.Parent = PlaylistControl.TabPages[num];
            pb.Left = left;
            pb.Top = top;
            pb.Name = "BelmeNix";
            pb.changesign += new BelmeNix.PlayerButton.Del_ButtonChangeSign(plb_changesign);
            pb.extplaynumbers += new BelmeNix.PlayerButton.Del_ExternPlayNumbers(plb_extplaynumbers);
            pb.extstopnumbers += new BelmeNix.PlayerButton.Del_ExternStopNumbers(plb_extstopnumbers);
            pb.buttonchangename += new BelmeNix.PlayerButton.Del_ButtonChangeName(plb_buttonchangename);
            pb.deleteplayerbutton += new BelmeNix.PlayerButton.Del_DeletePlayerButton(plb_deleteplayerbutton);
            pb.ReqMidiEvent += new BelmeNix.PlayerButton.Del_RequestMidiArgs(Pb_ReqMidiEvent);
            pb.sendmidi += new PlayerButton.Del_SendMidi(Plb_sendmidi);
            pb.OnNewLog += new PlayerButton.Del_OnNewLog(Pb_OnNewLog);

            pb.Show();
            this.Refresh();
            // Registers the button with every listener under its number and name.
            for (int index = 0; index < mnet.Length; index++)
            {
                mnet[index].net.AddButton(pb.getNr(), pb.getName(), pb);
            }

            // The three lists come in the order SaveRefFile wrote them: stop, start, next.
            int cnt = ReadInt(fs);
            BelmeNix.PlayerButton.players[] buf = new BelmeNix.PlayerButton.players[cnt];
            for (int m = 0; m < cnt; m++)
            {
                buf[m].name = ReadString(fs);
                buf[m].number = ReadInt(fs);
                if (ReadInt(fs) == 1)
                {
                    buf[m].selected = true;
                }
                else
                {
                    buf[m].selected = false;
                }
            }
            pb.setStopPlaylist(buf);

            cnt = ReadInt(fs);
            Array.Resize(ref buf, cnt);
            for (int m = 0; m < cnt; m++)
            {
                buf[m].name = ReadString(fs);
                buf[m].number = ReadInt(fs);
                if (ReadInt(fs) == 1)
                {
                    buf[m].selected = true;
                }
                else
                {
                    buf[m].selected = false;
                }
            }
            pb.setStartPlaylist(buf);

            cnt = ReadInt(fs);
            Array.Resize(ref buf, cnt);
            for (int m = 0; m < cnt; m++)
            {
                buf[m].name = ReadString(fs);
                buf[m].number = ReadInt(fs);
                if (ReadInt(fs) == 1)
                {
                    buf[m].selected = true;
                }
                else
                {
                    buf[m].selected = false;
                }
            }
            pb.setNextPlaylist(buf);
            // Only files of version 4 or later contain the vox device name.
            if (version >= 4)
            {
                pb.setVoxDeviceName(ReadString(fs));
            }


        }

        /// <summary>
        /// Answers a button's request by pushing the current MIDI device tables to it.
        /// </summary>
        private void Pb_ReqMidiEvent(object sender, BelmeNix.PlayerButton.RequestMidiEventArgs e)
        {
            BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)sender;
            pb.SetMidiData(evdevan_midi.m_data.midi_in_names,
                            evdevan_midi.m_data.midi_in_adr,
                            evdevan_midi.m_data.midi_in_enabled,
                            evdevan_midi.m_data.midi_in_exists,
                            evdevan_midi.m_data.midi_out_names,
                            evdevan_midi.m_data.midi_out_adr,
                            evdevan_midi.m_data.midi_out_enabled,
                            evdevan_midi.m_data.midi_out_exists);
        }

        /// <summary>
        /// Button messages go to the shared log window.
        /// </summary>
        void Pb_OnNewLog(object sender, PrideRel.log.LogEventArgs e)
        {
            priderel.AddText(e.text, e.type);

        }

        /// <summary>
        /// Inserts a page at its saved index with its saved title. Pages are written in index order
        /// 0, 1, 2, so each insert lands at the end.
        /// </summary>
        void ReadTabPage(FileStream fs, int version)
        {
            int num = ReadInt(fs);
            TabPage pg = new TabPage(ReadString(fs));
            pg.BackColor = System.Drawing.Color.Gray;
            PlaylistControl.TabPages.Insert(num, pg);
        }

        /// <summary>
        /// Reads a 4-byte length, then that many bytes decoded as ASCII.
        /// </summary>
        string ReadString(FileStream fs)
        {
            Byte[] len = new Byte[4];
            fs.Read(len, 0, 4);
            Int32 size = BitConverter.ToInt32(len, 0);
            Byte[] txt = new Byte[size];
            fs.Read(txt, 0, size);
            return System.Text.Encoding.ASCII.GetString(txt, 0, size);

        }
        /// <summary>
        /// Reads the length prefix and payload, then converts the first 8 payload bytes.
        /// </summary>
        long ReadLong(FileStream fs)
        {
            Byte[] len = new Byte[4];
            fs.Read(len, 0, 4);
            Int32 size = BitConverter.ToInt32(len, 0);
            Byte[] txt = new Byte[size];
            fs.Read(txt, 0, size);

            return BitConverter.ToInt64(txt, 0);


        }

        /// <summary>
        /// Reads the length prefix and payload, then converts the first 4 payload bytes.
        /// </summary>
        Int32 ReadInt(FileStream fs)
        {
            Byte[] len = new Byte[4];
            fs.Read(len, 0, 4);
            Int32 size = BitConverter.ToInt32(len, 0);
            Byte[] num = new Byte[size];
            fs.Read(num, 0, size);
            return BitConverter.ToInt32(num, 0);
        }

        /// <summary>
        /// Adds a grey scrolling page, selects it and opens NamePage on it, where the title is set.
        /// </summary>
        private void AddPageMenuItem_Click(object sender, EventArgs e)
        {
            TabPage pg = new TabPage();
            pg.BackColor = System.Drawing.Color.Gray;
            pg.AutoScroll = true;
            PlaylistControl.TabPages.Add(pg);

            PlaylistControl.SelectedIndex = PlaylistControl.TabPages.Count - 1;
            NamePage dlg = new NamePage(bravevia, xml_file_handle, "", pg);
            dlg.ShowDialog();
        }

        /// <summary>
        /// Keystrokes go to buttons on all pages. The other item is unchecked, so only one mode
        /// shows as active.
        /// </summary>
        private void GlobalMenuItem_Click(object sender, EventArgs e)
        {
            TopPageMenuItem.Checked = false;
            mdata.keystrokes_global = true;

        }

        /// <summary>
        /// Keystrokes go only to buttons on the selected page; the Global item is unchecked.
        /// </summary>
        private void TopPageMenuItem_Click(object sender, EventArgs e)
        {
            GlobalMenuItem.Checked = false;
            mdata.keystrokes_global = false;
        }

        /// <summary>
        /// Writes a reference save to the current file. Before the first load or Save as there is
        /// no file, and nothing happens.
        /// </summary>
        private void SaveMenuItem_Click(object sender, EventArgs e)
        {
            if (mfilename != "")
            {
                SaveRefFile(mfilename, false);
            }
        }

        /// <summary>
        /// Counts the buttons on all pages; SaveRefFile uses it as the progress maximum.
        /// </summary>
        int getButtonCount()
        {
            int cnt = 0;
            int x;
            for (x = 0; x < PlaylistControl.TabPages.Count; x++)
            {
                for (int y = 0; y < PlaylistControl.TabPages[x].Controls.Count; y++)
                {
                    if (PlaylistControl.TabPages[x].Controls[y].Name == "BelmeNix")
                    {
                        cnt++;
                    }
                }
            }
            return cnt;
        }

        private void StatusStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        /// <summary>
        /// Asks for a target file and writes a complete save, embedding every audio file that
        /// exists.
        /// </summary>
        private void SaveCompleteMenuItem_Click(object sender, EventArgs e)
        {
            if (SaveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SaveRefFile(SaveFileDialog.FileName, true);
            }
        }

        /// <summary>
        /// Clears everything and leaves one empty, untitled page. The network playlists are kept.
        /// </summary>
        private void NewMenuItem_Click(object sender, EventArgs e)
        {
            CloseAll();
            TabPage pg = new TabPage();
            pg.BackColor = System.Drawing.Color.Gray;
            PlaylistControl.TabPages.Add(pg);
            for (int index = 0; index < mnet.Length; index++)
            {
                mnet[index].net.RefreshDevices();
            }
        }

        private void CloseMenuItem_Click(object sender, EventArgs e)
        {
            Close();

        }

        /// <summary>
        /// Opens NamePage on the selected page with its current title; nothing happens without a
        /// selection.
        /// </summary>
        private void RenamePageMenuItem_Click(object sender, EventArgs e)
        {
            int index = PlaylistControl.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            NamePage dlg = new NamePage(bravevia, xml_file_handle, PlaylistControl.TabPages[index].Text, PlaylistControl.TabPages[index]);
            dlg.ShowDialog();
        }

        /// <summary>
        /// After a Yes answer, closes each button on the selected page and then disposes the page.
        /// The loop restarts after each Close and ends only when a scan finds no button named
        /// BelmeNix, so it relies on Close taking the button off the page.
        /// </summary>
        void deletePageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int index = PlaylistControl.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            if (System.Windows.Forms.MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "deletepagequestion", "text"), "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                bool found = false;
                do
                {
                    found = false;
                    for (int x = 0; x < PlaylistControl.TabPages[index].Controls.Count; x++)
                    {
                        if (PlaylistControl.TabPages[index].Controls[x].Name == "BelmeNix")
                        {
                            BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)PlaylistControl.TabPages[index].Controls[x];
                            pb.Close();
                            found = true;
                            break;
                        }
                    }
                } while (found);

                PlaylistControl.TabPages[index].Dispose();
            }
        }

        /// <summary>
        /// Shows the playlist configuration window, creating and wiring it only if it is not
        /// already open.
        /// </summary>
        private void ConfigPlaylistMenuItem_Click(object sender, EventArgs e)
        {
            bool found = false;
            // An open window is found by the Name set below and shown again instead of creating a
            // second one.
            foreach (Form f in Application.OpenForms)
            {
                if (f.Name == "PlaylistConfigWindow")
                {
                    f.Show();
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                // Starts from mnet[0]'s playlists, the list every listener shares.
                playlistConfigWindow = new PlaylistConfig(bravevia, xml_file_handle, mnet[0].net.playlists);
                playlistConfigWindow.Name = "PlaylistConfigWindow";
                playlistConfigWindow.OnNewPlaylist += new PlaylistConfig.Del_OnNewPlaylist(net_OnNewPlaylist);
                playlistConfigWindow.OnRequestPlaylist += new PlaylistConfig.Del_OnRequestPlaylist(playlistConfigWindow_OnRequestPlaylist);
                playlistConfigWindow.OnPlaylistChangeName += new PlaylistConfig.Del_OnPlaylistChangeName(playlistConfigWindow_OnPlaylistChangeName);
                playlistConfigWindow.OnPlaylistChangeSize += new PlaylistConfig.Del_OnPlaylistChangeSize(playlistConfigWindow_OnPlaylistChangeSize);
                playlistConfigWindow.OnRequestButtonList += new PlaylistConfig.Del_OnRequestButtonList(playlistConfigWindow_OnRequestButtonList);
                playlistConfigWindow.FormClosed += new FormClosedEventHandler(playlistConfigWindow_FormClosed);
                playlistConfigWindow.OnPlaylistChanged += new PlaylistConfig.Del_OnPlaylistChanged(net_OnPlaylistChange);
                playlistConfigWindow.OnPlaylistDelete += new PlaylistConfig.Del_OnPlaylistDelete(playlistConfigWindow_OnPlaylistDelete);
                playlistConfigWindow.Show();

            }
        }

        /// <summary>
        /// Renames playlist e.nr on every listener.
        /// </summary>
        void playlistConfigWindow_OnPlaylistChangeName(object sender, PlaylistConfig.PlaylistChangeNameEventArgs e)
        {
            for (int c = 0; c < mnet.Length; c++)
            {
                mnet[c].net.setNewPlaylistName(e.nr, e.name);
            }

        }

        /// <summary>
        /// Refuses to delete a playlist that still has device IPs on any listener. Otherwise it
        /// deletes the playlist on every listener and refreshes the window.
        /// </summary>
        void playlistConfigWindow_OnPlaylistDelete(object sender, PlaylistConfig.PlaylistDeleteEventArgs e)
        {
            bool found = false;
            for (int c = 0; c < mnet.Length; c++)
            {
                if (mnet[c].net.playlists[e.nr].ips != null)
                {
                    if (mnet[c].net.playlists[e.nr].ips.Length != 0)
                    {
                        found = true;
                    }
                }
            }
            if (found)
            {
                MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "PlaylistNotEmptyError", "text"));
                return;
            }
            for (int c = 0; c < mnet.Length; c++)
            {
                mnet[c].net.DeletePlaylist(e.nr);
            }
            playlistConfigWindow.setNewPlaylist(mnet[0].net.playlists);
        }

        /// <summary>
        /// Clearing the field stops the other handlers from pushing updates to a closed window.
        /// </summary>
        void playlistConfigWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            playlistConfigWindow = null;
        }

        /// <summary>
        /// The window asks for buttons and gets mnet[0]'s list.
        /// </summary>
        void playlistConfigWindow_OnRequestButtonList(object sender, EventArgs e)
        {
            playlistConfigWindow.SetButtonList(mnet[0].net.net_buttons);

        }

        /// <summary>
        /// Resizes playlist e.nr on every listener to the new button count and buttons per page.
        /// </summary>
        void playlistConfigWindow_OnPlaylistChangeSize(object sender, PlaylistConfig.PlaylistChangeSizeEventArgs e)
        {
            for (int index = 0; index < mnet.Length; index++)
            {
                mnet[index].net.setNewPlaylistSize(e.nr, e.button_count, e.button_per_page);
            }
        }

        /// <summary>
        /// The window asks for playlists and gets mnet[0]'s list.
        /// </summary>
        void playlistConfigWindow_OnRequestPlaylist(object sender, EventArgs e)
        {
            playlistConfigWindow.setNewPlaylist(mnet[0].net.playlists);

        }

        /// <summary>
        /// Opens the help window without blocking the main window.
        /// </summary>
        private void toolStripMenuItem8_Click(object sender, EventArgs e)
        {
            ZaldeVanHelp dlg = new ZaldeVanHelp();
            dlg.Show();
        }

        private void showLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            priderel.Show(500, 300);
        }

        private void IpAddressMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the serial port, the language file and every listener, then clears all buttons
        /// and pages.
        /// </summary>
        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            evdevan_ser.Close();
            bravevia.XML_CloseFile(xml_file_handle);
            for (int index = 0; index < mnet.Length; index++)
            {
                if (mnet[index].net != null)
                {
                    mnet[index].net.Dispose();
                }
            }
            CloseAll();
        }

        /// <summary>
        /// Compares the published version number with version and version_part and reports whether
        /// a newer one exists.
        /// </summary>
        private void updatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without an internet connection an error is shown and nothing is requested.
            if (!evdevan_net.CheckForInternetConnection())
            {
                MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "no_server_connection", "text"), bravevia.XML_ReadNode(xml_file_handle, "error_caption", "text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            System.Net.WebRequest myRequest = null;
            try
            {
                myRequest = System.Net.WebRequest.Create("http://updates.example/downloads/player/version.txt");

            }
            catch (Exception)
            {
                MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "no_new_version", "text"), bravevia.XML_ReadNode(xml_file_handle, "info_caption", "text"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Any failure while fetching or parsing falls through to the "no new version" message
            // at the end.
            try
            {
                using (System.Net.WebResponse response = myRequest.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        Byte[] vers_bytes = new Byte[16];
                        // Reads up to 16 bytes of the response as UTF-8 text and parses it with
                        // the invariant culture, so the decimal separator is a dot.
                        stream.Read(vers_bytes, 0, 16);
                        double vers = Convert.ToDouble(System.Text.Encoding.UTF8.GetString(vers_bytes), System.Globalization.CultureInfo.InvariantCulture);
                        // Example: 5.1 gives intpart 5 and subpart round(0.1 × 10) = 1. 5 equals
                        // version and 1 is above version_part 0, so a new version is reported. 5.0
                        // gives subpart 0 and falls through.
                        Int32 intpart = (Int32)Math.Truncate(vers);
                        Int32 subpart = (Int32)Math.Round((vers - Convert.ToDouble(intpart)) * 10);
                        if ((intpart > version) | ((intpart == version) & (subpart > version_part)))
                        {
                            MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "new_version", "text"), bravevia.XML_ReadNode(xml_file_handle, "info_caption", "text"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }

                    }
                }
            }
            catch (Exception)
            {

            }

            MessageBox.Show(bravevia.XML_ReadNode(xml_file_handle, "no_new_version", "text"), bravevia.XML_ReadNode(xml_file_handle, "info_caption", "text"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Opens the options dialog modally and rereads the serial settings afterwards, so a
        /// changed command length applies to the next serial data.
        /// </summary>
        private void OptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {

            OptionForm dlg = new OptionForm(bravevia, evdevan_ser, evdevan_conf, evdevan_midi, xml_file_handle);
            dlg.ShowDialog();
            ser_set = evdevan_ser.GetSerialData("Software\\ZaldeVan");
        }

        private void Playlist1_Click(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Disposes the update helper and the log window, then the designer components, before the
        /// base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            evdevan_net.Dispose();

            priderel.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }





    }
}
