/*
 * Runs a TCP server that lets external devices log in, show pages of the host's player buttons,
 * and send keys and play, break and stop requests back. A BackgroundWorker accepts connections,
 * polls every socket, splits the byte stream into frames that start with an 8-character ASCII tag
 * followed by length-prefixed strings and small binary fields, and queues decoded requests.
 * ProgressChanged drains that queue and raises the public events through BackgroundWorker progress
 * reporting, which in a Windows Forms app lands on the UI thread. Playlists map device button
 * slots to player button numbers and record which device addresses use them, and the public
 * playlist and button methods update that state and push matching frames to connected devices. A
 * 200 ms Windows Forms timer sends each device the time, state and progress of its playlist's
 * buttons, with every such write taken under send_lock so frames do not interleave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;


using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

using PrideRel;


using BelmeNix;
using SolmeNex;

namespace SolmeNex
{
    /// <summary>
    /// playlists, devices and net_buttons are read and changed both by callers and by the worker
    /// thread (CHNGLAY, GETLIST and LOGIN handling); send_lock is the only lock, and it is taken
    /// around socket writes.
    /// </summary>
    public class kmsplynet : IDisposable
    {
      
        #region IDisposable Support
        public void Dispose()
        {
            // Passing true lets the protected overload release the worker and timer;
            // GC.SuppressFinalize then skips finalization for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Um korrekt von dieser Klasse zu erben, müssen Sie Folgendes implementieren:
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes a second Dispose call do nothing.
            if (!disposed)
            {
                // Managed objects are released only on the explicit Dispose path, not when
                // disposing is false.
                if (disposing)
                {
                    if (worker != null)
                        worker.Dispose();

                    if (sendbuttoninfotimer != null)
                        sendbuttoninfotimer.Dispose();


                    // A null worker also ends the worker_DoWork loop, whose condition is worker !=
                    // null.
                    worker = null;
                    sendbuttoninfotimer = null;
                }
                disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Set once Dispose(bool) has run, so its body executes at most once.
        /// </summary>
        private bool disposed;

        //Network
        public object send_lock = new object();
        /// <summary>
        /// Created in OpenEventNetwork on the given address and port; polled with Pending by the
        /// worker and stopped in CloseEventNetwork.
        /// </summary>
        private TcpListener listener;
        /// <summary>
        /// The listening address; LOGIN and LOGOUT handling copy its text into host_ip of the
        /// queued records.
        /// </summary>
        private IPAddress ipadresse;
        /// <summary>
        /// Accepted sockets, at most one per remote IP address: a second connection from the same
        /// address replaces the first. The worker grows, shrinks and reads this array, and
        /// CloseEventNetwork closes its entries.
        /// </summary>
        private Socket[] netsocket = new Socket[0];
        /// <summary>
        /// Hands decoded requests from the worker thread to worker_ProgressChanged; a concurrent
        /// queue because the two sides run on different threads.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<def_rec_vars> received = new System.Collections.Concurrent.ConcurrentQueue<def_rec_vars>();
        /// <summary>
        /// Runs worker_DoWork; setting it to null ends that method's loop.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the thread that owns the message loop, not on
        /// the worker thread.
        /// </summary>
        private System.Windows.Forms.Timer sendbuttoninfotimer;

        //externe buttons
        public ArrayList net_buttons = new ArrayList();
        public button_infos[] new_infos = new button_infos[0];

        //externe playlists
        public external_playlists[] playlists = new external_playlists[0];
        
        //externe devices
        public external_devices[] devices = new external_devices[0];

        /// <summary>
        /// Set to 5379 in OpenEventNetwork before the listener is created.
        /// </summary>
        private int port;

        /// <summary>
        /// Returns true when a read stream to a fixed web address can be opened, false on any
        /// exception such as a DNS, connection or HTTP error.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                // Both using blocks dispose the stream and the client as soon as the open
                // succeeds; nothing is read.
                using (WebClient client = new WebClient())
                using (client.OpenRead("http://www.vendor.example"))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        #region Structs

        public struct button_infos
        {
            public int nr;
        }

        /// <summary>
        /// One device layout: a named set of button slots shared by every device address in ips.
        /// </summary>
        public struct external_playlists
        {
            public string name;
            /// <summary>
            /// Addresses of the devices assigned to this playlist; ChangeDevicePlaylist keeps at
            /// most one entry per address within a playlist.
            /// </summary>
            public string[] ips;
            /// <summary>
            /// Number of device button slots; NewPlaylist and setNewPlaylistSize keep playnrs at
            /// this length.
            /// </summary>
            public int devicebuttoncount;
            public int devicebuttonperpage;
            /// <summary>
            /// For each device slot, the number of the player button shown there, or -1 when the
            /// slot is empty.
            /// </summary>
            public int[] playnrs;
        };

        /// <summary>
        /// One connected device as seen by the send paths, which look up its socket by ip.
        /// </summary>
        public struct external_devices
        {
            public string host_ip;
            public string ip;
            public string name;
            public bool enable;
            /// <summary>
            /// Index into playlists; SendButtonInfos sends nothing while it is -1, and
            /// DeletePlaylist shifts it down when an earlier playlist is removed.
            /// </summary>
            public int playlistnr;
            /// <summary>
            /// The socket frames for this device are written to; worker_DoWork replaces it when the
            /// same address reconnects.
            /// </summary>
            public Socket nsocket;
        }

        /// <summary>
        /// Entry stored boxed in net_buttons; nr is the key AddButton and RemoveButton match on.
        /// </summary>
        public struct buttons
        {
            public string name;
            public int nr;
            /// <summary>
            /// SendButtonInfos casts this to PlayerButton, so an object of another type makes that
            /// method log an error.
            /// </summary>
            public object button;
        }

        /// <summary>
        /// Record passed through the received queue. command selects the meaning: 0 key, -1 login,
        /// -2 logout, -3, -4 and -5 play, break and stop, -6 device button assignment.
        /// </summary>
        public struct def_rec_vars
        {
            public int command;

            public int playernr;
            public int devicenr;

            public string ip;
            public string name;

            public int nr;

            public string host_ip;
            /// <summary>
            /// Filled only for login records so the login handler gets the device's socket.
            /// </summary>
            public Socket netsock;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Raised for a LOGIN frame that carries a non-empty name and address.
        /// </summary>
        public class LoginEventArgs : EventArgs
        {
            public string host_ip;
            public string ip;
            public string name;
            public Socket nsocket;

            public LoginEventArgs(string host_ip,string ip,string name,Socket nsocket)
            {
                this.host_ip = host_ip;
                this.ip = ip;
                this.name = name;
                this.nsocket = nsocket;
            }
        }

        /// <summary>
        /// Raised for a LOGOUT frame, a lost socket, or a failed BT INFOS send.
        /// </summary>
        public class LogoutEventArgs : EventArgs
        {
            public string host_ip;
            public string ip;
           
            public LogoutEventArgs(string host_ip, string ip)
            {
                this.host_ip = host_ip;
                this.ip = ip;
            }
        }

        /// <summary>
        /// cmd is 0 for play, 1 for break and 2 for stop, derived from the queued command code in
        /// worker_ProgressChanged.
        /// </summary>
        public class PlayCommandEventArgs : EventArgs
        {
            public string host_ip;
            public string ip;
            public int nr;
            public int cmd;

            public PlayCommandEventArgs(string host_ip,string ip, int nr,int cmd)
            {
                this.host_ip = host_ip;
                this.ip = ip;
                this.nr = nr;
                this.cmd = cmd;
            }
        }

        /// <summary>
        /// key holds the single key byte of an EVDEVAN_KEY frame, a value from 0 to 255.
        /// </summary>
        public class KeyEventArgs : EventArgs
        {
            public Int32 key;

            public KeyEventArgs(Int32 key)
            {
                this.key = key;
            }
        }

        /// <summary>
        /// button is the device slot and plnr the player button number a device asked to place in
        /// it.
        /// </summary>
        public class PlaylistChangeEventArgs : EventArgs
        {
            public string name;
            public int button;
            public int plnr;

            public PlaylistChangeEventArgs(string name, int button, int plnr)
            {
                this.name = name;
                this.button = button;
                this.plnr = plnr;
            }
        }

        public class NewPlaylistEventArgs : EventArgs
        {
            public string name;
            public int button_count;
            public int button_per_page;
            public NewPlaylistEventArgs(string name, int button_count, int button_per_page)
            {
                this.name = name;
                this.button_count = button_count;
                this.button_per_page = button_per_page;
            }
        }

        
        /// <summary>
        /// Each event below is raised with Invoke, which throws when no handler is attached;
        /// OpenEventNetwork adds an empty default handler to any event that has none.
        /// </summary>
        public delegate void Del_ReceiveKey(object sender, KeyEventArgs e);
        public event Del_ReceiveKey OnReceiveNetworkKey;

        public delegate void Del_LoginReceived(object sender, LoginEventArgs e);
        public event Del_LoginReceived OnLoginReceived;

        public delegate void Del_LogoutReceived(object sender, LogoutEventArgs e);
        public event Del_LogoutReceived OnLogoutReceived;

        public delegate void Del_PlayCmdReceived(object sender, PlayCommandEventArgs e);
        public event Del_PlayCmdReceived OnPlayCmdReceived;


        public delegate void Del_PlaylistChange(object sender, PlaylistChangeEventArgs e);
        public event Del_PlaylistChange OnPlaylistChange;


        public delegate void Del_NewPlaylist(object sender, NewPlaylistEventArgs e);
        public event Del_NewPlaylist OnNewPlaylist;


        public delegate void Del_OnNewLog(object sender, log.LogEventArgs e);
        public event Del_OnNewLog OnNewLog;

        #endregion


        //NETWORKCONTROL
        //INITIATE SOCKET-SERVER IF NOT RUNNING
        public void OpenEventNetwork(string ip)
        {
           
            //start a Window-Timer for send button-timecodes
            sendbuttoninfotimer = new System.Windows.Forms.Timer();
            // 200 ms gives five button-info updates per second for every device.
            sendbuttoninfotimer.Interval = 200;
            sendbuttoninfotimer.Tick += new EventHandler(sendbuttoninfotimer_Tick);
            sendbuttoninfotimer.Enabled = true;

            //open tcp network things
            port = 5379;
            // IPAddress.Parse throws FormatException for text that is not an IP address.
            ipadresse = System.Net.IPAddress.Parse(ip);
            listener = new TcpListener(ipadresse, port);
            // Accepts up to 100 queued connection requests before the worker picks them up.
            listener.Start(100);
            // start the receiving thread

            //Worker declaration
            worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            // The address string becomes host_ip inside worker_DoWork and is copied into logout
            // records for lost sockets.
            worker.RunWorkerAsync(ip);


            // A default handler is attached only when nobody subscribed before this call, so the
            // Invoke calls elsewhere in the class always find a target.
            if (OnReceiveNetworkKey == null)
                OnReceiveNetworkKey += new Del_ReceiveKey(kmsplynet_OnReceiveNetworkKey);

            if (OnLoginReceived == null)
                OnLoginReceived += new Del_LoginReceived(kmsplynet_OnLoginReceived);

            if (OnLogoutReceived == null)
                OnLogoutReceived += new Del_LogoutReceived(kmsplynet_OnLogoutReceived);

            if (OnPlayCmdReceived == null)
                OnPlayCmdReceived += new Del_PlayCmdReceived(kmsplynet_OnPlayCmdReceived);

            if (OnNewPlaylist == null)
                OnNewPlaylist += new Del_NewPlaylist(kmsplynet_OnNewPlaylist);

            if (OnPlaylistChange == null)
                OnPlaylistChange += new Del_PlaylistChange(kmsplynet_OnPlaylistChange);

            if (OnNewLog == null)
                OnNewLog += new Del_OnNewLog(kmsplynet_OnNewLog);

        }


        /// <summary>
        /// Runs on the UI thread every 200 ms and pushes button info to every device entry, one
        /// SendButtonInfos call each.
        /// </summary>
        private void sendbuttoninfotimer_Tick(object sender, EventArgs e)
        {
            if (this.devices.Length == 0)
                return;

            for (int a = 0; a < this.devices.Length; a++)
            {
                SendButtonInfos(this.devices[a].host_ip,this.devices[a].ip, this.devices[a].playlistnr, this.devices[a].nsocket);
            }
        }


        /// <summary>
        /// Empty default target for OnNewLog so its Invoke calls do not throw.
        /// </summary>
        private void kmsplynet_OnNewLog(object sender, log.LogEventArgs e)
        {
            
        }

        
        /// <summary>
        /// Removes playlist nr locally and tells every device to drop it by name. nr must be a
        /// valid index; otherwise the array access throws.
        /// </summary>
        public void DeletePlaylist(int nr)
        {
            if (playlists == null)
                return;

            if (playlists.Length == 0)
                return;

            if (this.devices != null)
            {
                string[] names = new string[1];
                // The name is taken before the array is compacted, because devices identify the
                // playlist by name in the DELPLY frame.
                names[0] = playlists[nr].name;

                for (int a = 0; a < this.devices.Length; a++)
                {
                    SendCommand("DELPLY  ", names ,null,this.devices[a].ip,this.devices[a].nsocket);
                    // Keeps device indexes aligned with the compaction below. Example: deleting
                    // index 1 from three playlists moves a device at 2 to 1, while a device at 0
                    // is unchanged.
                    if (this.devices[a].playlistnr > nr)
                        this.devices[a].playlistnr--;
                }
            }


            // Moves later entries one place left; the last entry needs no move because the resize
            // drops it.
            if (nr != this.playlists.Length - 1)
                Array.Copy(playlists, nr + 1, playlists, nr, playlists.Length - nr - 1);

            Array.Resize<external_playlists>(ref this.playlists, this.playlists.Length - 1);




        }


        /// <summary>
        /// Resizes playlist nr's slot array and sends the new size to devices assigned to it. When
        /// devices is null the method returns before changing anything.
        /// </summary>
        public void setNewPlaylistSize(int nr, int button_count, int button_per_page)
        {
            if (this.devices == null)
                return;


            // playnrs must already exist; NewPlaylist always creates it.
            int old_count = this.playlists[nr].playnrs.Length;
            Array.Resize<int>(ref this.playlists[nr].playnrs, button_count);
            // Only newly added slots are set to -1. Example: growing from 4 to 6 slots sets slots
            // 4 and 5 to empty, while shrinking drops the tail assignments.
            for (int a = old_count; a < button_count; a++)
                this.playlists[nr].playnrs[a] = -1;
            this.playlists[nr].devicebuttoncount = button_count;
            this.playlists[nr].devicebuttonperpage = button_per_page;

            if (this.playlists[nr].ips == null)
                playlists[nr].ips = new string[0];

            // No device uses this playlist, so nothing needs to be sent.
            if (this.playlists[nr].ips.Length == 0)
                return;

            int[] sizes = new int[2];
            sizes[0] = button_count;
            sizes[1] = button_per_page;

            // LAYSIZE goes only to devices whose address is in the playlist's ips. Each size
            // travels as one byte, so 300 would arrive as 44.
            for (int a = 0; a < this.devices.Length; a++)
            {
                for (int b = 0; b < this.playlists[nr].ips.Length; b++)
                {
                    if (this.devices[a].ip == this.playlists[nr].ips[b])
                    {
                        SendCommand("LAYSIZE ", null, sizes, this.devices[a].ip, this.devices[a].nsocket);
                    }
                }
            }
        }

        /// <summary>
        /// Renames playlist nr locally even when devices is null, then sends RENPLST with the old
        /// and new names to every device.
        /// </summary>
        public void setNewPlaylistName(int nr, string name)
        {
            string old_name = playlists[nr].name;
            this.playlists[nr].name = name;

            if (this.devices == null)
                return;

            string[] names = new string[2];

            names[0] = old_name;
            names[1] = name;

            for (int a = 0; a < this.devices.Length; a++)
            {
                SendCommand("RENPLST ", names, null, this.devices[a].ip, this.devices[a].nsocket);
            }




        }

        /// <summary>
        /// Sends NEWLOGIN with no payload to every device entry.
        /// </summary>
        public void RefreshDevices()
        {
            if (this.devices == null)
                return;

            for (int a = 0; a < this.devices.Length; a++)
            {
                SendCommand("NEWLOGIN", null, null, this.devices[a].ip, this.devices[a].nsocket);
            }
        }

        /// <summary>
        /// Sends DELALL to every device. When only_devices is false it also empties playlists and
        /// net_buttons, and refresh then sends NEWLOGIN.
        /// </summary>
        public void DeleteAllButtons(bool only_devices, bool refresh)
        {
            if (this.devices == null)
                return;

            for (int a = 0; a < this.devices.Length; a++)
                SendCommand("DELALL  ", null, null, this.devices[a].ip, this.devices[a].nsocket);

            if (only_devices)
                return;

            Array.Resize<external_playlists>(ref this.playlists, 0);

            net_buttons.Clear();

            if (refresh)
                RefreshDevices();

        }

        /// <summary>
        /// Drops button nr from net_buttons, clears every playlist slot that pointed at it, and
        /// sends DELBTN to each device.
        /// </summary>
        public void RemoveButton(int nr)
        {
            for (int a = 0; a < net_buttons.Count; a++)
            {
                if (((buttons)net_buttons[a]).nr == nr)
                {
                    net_buttons.Remove(net_buttons[a]);
                    // Only the first entry with this number is removed; AddButton keeps numbers
                    // unique.
                    break;
                }
            }

            // Every playlist must have a non-null playnrs array here.
            for (int a = 0; a < this.playlists.Length; a++)
            {
                for (int b = 0; b < this.playlists[a].playnrs.Length; b++)
                    if (this.playlists[a].playnrs[b] == nr)
                        this.playlists[a].playnrs[b] = -1;
            }


            // The 12-byte DELBTN frame is the 8-byte tag plus the 4-byte button number, written as
            // two sends inside one lock so no other frame lands between them.
            lock (send_lock)
            {
                for (int a = 0; a < this.devices.Length; a++)
                {
                    try
                    {
                        byte[] b = System.Text.Encoding.ASCII.GetBytes("DELBTN  ");
                        this.devices[a].nsocket.Send(b);

                        b = BitConverter.GetBytes(nr);
                        this.devices[a].nsocket.Send(b);

                    }
                    catch (Exception e)
                    {
                        // A failing device is logged and the loop moves on to the next one.
                        OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (RemoveButton): \r" + e.Message, log.logType.ERROR));
                    }
                }
            }

           


        }

        /// <summary>
        /// Adds or updates button nr in net_buttons and announces its name to every device.
        /// </summary>
        public void AddButton(int nr, string name, object button)
        {
            bool found = false;

            for (int a = 0; a < net_buttons.Count; a++)
            {
                buttons entry = (buttons)net_buttons[a];

                if (entry.nr == nr)
                {

                    buttons new_entry = new buttons();
                    // Copying the existing entry keeps its nr; only button and name change.
                    new_entry = entry;
                    new_entry.button = button;
                    new_entry.name = name;

                    // net_buttons holds boxed structs, so the edited copy must be stored back to
                    // take effect.
                    net_buttons[a] = new_entry;

                    found = true;

                    break;
                }
            }

            if (!found)
            {
                buttons new_entry = new buttons();
                new_entry.button = button;
                new_entry.name = name;
                new_entry.nr = nr;

                net_buttons.Add(new_entry);
            }

            if (this.devices != null)
            {
                for (int a = 0; a < this.devices.Length; a++)
                {
                    SendButtonChange(this.devices[a].ip, nr, name, this.devices[a].nsocket);
                }
            }
        }

        //SEND NETWORK-DATA
        private void SendButtonInfos(string host_ip,string ip, int playlistnr, Socket nsock)
        {
            

            // Holding send_lock for the whole playlist keeps this device's BT INFOS frames
            // contiguous against sends from the worker thread.
            lock (send_lock)
            {
                try
                {

                    // A device without a playlist gets no frames.
                    if (playlistnr != -1)
                    {
                        for (int a = 0; a < this.playlists[playlistnr].playnrs.Length; a++)
                        {
                            if (this.playlists[playlistnr].playnrs[a] != -1)
                            {
                                // Frame layout: 8-byte tag, 4-byte button number, 1-byte time
                                // length, ASCII time text, 1-byte state, 1-byte progress. Example:
                                // a time text of 5 characters gives 8 + 4 + 1 + 5 + 1 + 1 = 20
                                // bytes.
                                int n = 0;
                                byte[] bq = System.Text.Encoding.ASCII.GetBytes("BT INFOS");
                                n = 8;

                                int playnr = this.playlists[playlistnr].playnrs[a];
                                byte[] by = System.BitConverter.GetBytes(playnr);
                                Array.Resize<byte>(ref bq, bq.Length + 4);
                                Array.Copy(by, 0, bq, n, 4);
                                n += 4;

                                PlayerButton nb = null;
                                // No break, so if several entries share a number the last one
                                // wins.
                                for (int b = 0; b < net_buttons.Count; b++)
                                {
                                    buttons entry = (buttons)net_buttons[b];
                                    if (entry.nr == playnr)
                                    {
                                        nb = (PlayerButton)entry.button;
                                    }
                                }

                                // Slots whose button is not in net_buttons are skipped without a
                                // frame.
                                if (nb == null)
                                    continue;

                                string s = nb.getTime();

                                // ASCII encoding yields one byte per character, so s.Length
                                // matches the byte count; a text longer than 255 characters would
                                // wrap the length byte.
                                Array.Resize<byte>(ref bq, bq.Length + 1);
                                bq[n] = (byte)s.Length;
                                n++;

                                Array.Resize<byte>(ref bq, bq.Length + s.Length);
                                Array.Copy(System.Text.Encoding.ASCII.GetBytes(s), 0, bq, n, s.Length);
                                n += s.Length;

                                // State 0 means neither playing nor paused.
                                byte state = 0;
                                if (nb.isPlaying())
                                {
                                    state = 1;
                                }

                                // Checked after isPlaying, so a button reporting both gets state
                                // 2.
                                if (nb.isPause())
                                {
                                    state = 2;
                                }

                                Array.Resize<byte>(ref bq, bq.Length + 1);
                                bq[n] = state;
                                n++;

                                Array.Resize<byte>(ref bq, bq.Length + 1);
                                // The progress value is cut to one byte; n is not advanced because
                                // this is the last field.
                                byte progress = (byte)nb.getPlayProgress();
                                bq[n] = progress;

                                // A failed send is reported as a logout of this device instead of
                                // a log entry; the loop still continues with the remaining slots.
                                try
                                {
                                    nsock.Send(bq);
                                }
                                catch (Exception)
                                {
                                    LogoutEventArgs lea = new LogoutEventArgs(host_ip, ip);
                                    OnLogoutReceived.Invoke(this, lea);

                                }


                            }
                        }
                    }




                }
                catch (Exception e)
                {
                    // Reached for errors outside the send, such as an invalid playlistnr or a
                    // button object that is not a PlayerButton.
                    OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (SendButtonInfos/2): \r" + e.Message, log.logType.ERROR));
                }
            }
        }




        /// <summary>
        /// Frame: 8-byte BUTTON tag, 4-byte number, 1-byte name length, then the ASCII name.
        /// Example: number 3 with a 5-character name gives 8 + 5 + 5 = 18 bytes.
        /// </summary>
        private void SendButtonChange(string ip, int nr, string name, Socket nsock)
        {

            lock (send_lock)
            {
                try
                {
                    byte[] b = System.Text.Encoding.ASCII.GetBytes("BUTTON  ");

                    nsock.Send(b);

                    b = BitConverter.GetBytes(nr);

                    Array.Resize<byte>(ref b, b.Length + 1);
                    // Index 4 is the byte appended after the four bytes from BitConverter.
                    b[4] = (byte)name.Length;

                    nsock.Send(b);

                    b = System.Text.Encoding.ASCII.GetBytes(name);

                    nsock.Send(b);
                }
                catch (Exception e)
                {
                    OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (SendButtonChange): \r" + e.Message, log.logType.ERROR));
                }
            }

           


        }

        /// <summary>
        /// Collects the address ip and the addresses of the playlist named devicenamespace, then
        /// writes one SETLAY frame to nsock for each collected address; the addresses themselves
        /// are not part of the frame.
        /// </summary>
        public void SendDeviceLayout(string ip,string devicenamespace, int buttoncount, int buttonperpage, Socket nsock)
        {
            string[] ips = new string[0];

            // An empty ip adds no address, so only the playlist's devices count.
            if (ip != "")
            {
                Array.Resize<string>(ref ips, ips.Length + 1);
                ips[0] = ip;
            }


            if (devicenamespace != "")
            {
                for (int a = 0; a < this.playlists.Length; a++)
                {
                    if (this.playlists[a].name == devicenamespace)
                    {
                        int n = ips.Length;
                        // Grows the list by the playlist's address count and appends after the
                        // existing entries.
                        Array.Resize<string>(ref ips, this.playlists[a].ips.Length + ips.Length);
                        for (int b = 0; b < this.playlists[a].ips.Length; b++)
                        {
                            ips[n] = this.playlists[a].ips[b];
                            n++;
                        }
                        break;
                    }
                }
            }
            

            lock (send_lock)
            {
                try
                {
                    for (int a = 0; a < ips.Length; a++)
                    {

                        // 10-byte frame: tag, button count byte, buttons-per-page byte; each value
                        // keeps only its low 8 bits.
                        byte[] sa = System.Text.Encoding.ASCII.GetBytes("SETLAY  ");
                        Array.Resize<byte>(ref sa, sa.Length + 2);
                        sa[8] = (byte)buttoncount;
                        sa[9] = (byte)buttonperpage;


                        nsock.Send(sa);
                    }

                }
                catch (Exception e)
                {
                    OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (SendDeviceLayout): \r" + e.Message, log.logType.ERROR));
                }
            }
        }

        /// <summary>
        /// Sends a SETBTN frame to each collected address that has a device entry. Addresses come
        /// from ip and from the playlist named devicenamespace.
        /// </summary>
        public void SendDeviceButton(string ip, string devicenamespace, int devicebutton, int playerbuttonnr)
        {
            string[] ips = new string[0];
            if (ip != "")
            {
                Array.Resize<string>(ref ips, ips.Length + 1);
                ips[0] = ip;
            }



            if (devicenamespace != "")
            {

                for (int a = 0; a < this.playlists.Length; a++)
                {
                    // The null check lets playlists with no address list be skipped instead of
                    // throwing on Length.
                    if (this.playlists[a].name == devicenamespace && this.playlists[a].ips != null)
                    {
                        int n = ips.Length;
                        Array.Resize<string>(ref ips, this.playlists[a].ips.Length + ips.Length);
                        for (int b = 0; b < this.playlists[a].ips.Length; b++)
                        {
                            ips[n] = this.playlists[a].ips[b];
                            n++;
                        }
                        break;

                    }
                }
            }


           

            lock (send_lock)
            {
                try
                {
                    for (int a = 0; a < ips.Length; a++)
                    {

                        Socket nsock = null;
                        // Finds the socket for this address; with duplicate entries the last match
                        // wins, and an address with no device entry is skipped.
                        for (int b = 0; b < devices.Length; b++)
                        {
                            if (this.devices[b].ip == ips[a])
                                nsock = this.devices[b].nsocket;
                        }


                        if (nsock != null)
                        {

                            // 13-byte frame: tag, device slot as one byte, then the player button
                            // number as a 4-byte integer at offset 9.
                            byte[] sa = System.Text.Encoding.ASCII.GetBytes("SETBTN  ");
                            Array.Resize<byte>(ref sa, sa.Length + 5);
                            sa[8] = (byte)devicebutton;
                            Array.Copy(BitConverter.GetBytes(playerbuttonnr), 0, sa, 9, 4);

                            nsock.Send(sa);
                        }
                    }
                }
                catch (Exception e)
                {
                    OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (SendDeviceButton): \r" + e.Message, log.logType.ERROR));
                }
            }
        }




        #region Module_Events

        /// <summary>
        /// Empty default handlers attached by OpenEventNetwork so the Invoke calls have a target
        /// when no subscriber exists.
        /// </summary>
        void kmsplynet_OnPlaylistChange(object sender, PlaylistChangeEventArgs e)
        {
          
        }

        void kmsplynet_OnNewPlaylist(object sender, NewPlaylistEventArgs e)
        {
          
        }

        void kmsplynet_OnPlayCmdReceived(object sender, PlayCommandEventArgs e)
        {
           
        }

        void kmsplynet_OnLogoutReceived(object sender, LogoutEventArgs e)
        {
          
        }

        void kmsplynet_OnLoginReceived(object sender, LoginEventArgs e)
        {
           
        }

        #endregion


        /// <summary>
        /// Stores player button plnr in slot devicebutton of the playlist called name and sends
        /// that assignment to the playlist's devices.
        /// </summary>
        public void PlaylistChanged(string name, int devicebutton, int plnr)
        {
            for (int a = 0; a < playlists.Length; a++)
            {
                if (playlists[a].name == name)
                {
                    // An out-of-range slot or missing slot array ends the method without sending
                    // anything.
                    if (playlists[a].playnrs == null || devicebutton < 0 || devicebutton >= playlists[a].playnrs.Length)
                        return;

                    playlists[a].playnrs[devicebutton] = plnr;
                    break;
                }
            }

            // When no playlist has this name, SendDeviceButton finds no addresses and sends
            // nothing.
            SendDeviceButton("", name, devicebutton, plnr);

           
        }



        /// <summary>
        /// Moves the device at ip into the playlist called name, or into playlist 0 when no
        /// playlist has that name. It then sends that playlist's layout and records the index in
        /// the device entry. setchanges also resends the slot assignments.
        /// </summary>
        public void ChangeDevicePlaylist(string name, string ip, bool setchanges, Socket nsock)
        {
            //delete device from playlists
            for (int a = 0; a < playlists.Length; a++)
            {
                // Missing address lists become empty arrays so the searches below can read Length.
                if (playlists[a].ips == null)
                    playlists[a].ips = new string[0];

                bool found = false;
                for (int b = 0; b < playlists[a].ips.Length; b++)
                {
                    if (playlists[a].ips[b] == ip)
                    {

                        // Removes the address by shifting the later entries left and shrinking the
                        // array by one.
                        if (b != playlists[a].ips.Length - 1)
                            Array.Copy(playlists[a].ips, b + 1, playlists[a].ips, b, playlists[a].ips.Length - b - 1);

                        Array.Resize<string>(ref playlists[a].ips, playlists[a].ips.Length - 1);

                        found = true;
                        break;
                    }
                }

                // Only the first playlist that contains the address is cleaned, and the search
                // stops there.
                if (found)
                    break;


            }

            //add device to playlist
            bool success = false;
            int playlistnr = -1;
            for (int a = 0; a < playlists.Length; a++)
            {
                
            
                if (playlists[a].name == name)
                {


                    bool found = false;
                    for (int b = 0; b < playlists[a].ips.Length; b++)
                    {
                        if (playlists[a].ips[b] == ip)
                        {
                            found = true;
                            break;
                        }
                    }

                    // Does not add an address already present, so a repeated call leaves one
                    // entry.
                    if (!found)
                    {

                        Array.Resize<string>(ref playlists[a].ips, playlists[a].ips.Length + 1);
                        playlists[a].ips[playlists[a].ips.Length - 1] = ip;
                    }

                    success = true;
                    playlistnr = a;
                    break;
                }
            }

            // No playlist matched the requested name.
            if (!success)
            {
                // With no playlists at all the device is not assigned and receives nothing.
                if (playlists.Length == 0)
                    return;

                

                name = playlists[0].name;
                playlistnr = 0;

                if (playlists[0].ips == null)
                    playlists[0].ips = new string[0];

                Array.Resize<string>(ref playlists[0].ips, playlists[0].ips.Length + 1);
                playlists[0].ips[playlists[0].ips.Length - 1] = ip;

                string[] names = new string[1];
                names[0] = playlists[0].name;

                
                // CHNGLAY carries the fallback playlist's name so the device switches to it.
                SendCommand("CHNGLAY ", names, null, ip, nsock);

                if (setchanges)
                    SendCommand("NEWLOGIN", null, null, ip, nsock);

            }

            // The layout is sent only to this device because only its ip is given and the playlist
            // name is empty.
            SendDeviceLayout(ip, "", playlists[playlistnr].devicebuttoncount, playlists[playlistnr].devicebuttonperpage, nsock);
            

            if (setchanges)
            {
                // Walks devicebuttoncount slots, which relies on playnrs having that length; empty
                // slots (-1) are not sent.
                for (int a = 0; a < playlists[playlistnr].devicebuttoncount; a++)
                {
                    if (playlists[playlistnr].playnrs[a] != -1)
                        SendDeviceButton(ip, "", a, playlists[playlistnr].playnrs[a]);
                }
            }

            // If no device entry has this address yet, the playlist index is not recorded
            // anywhere.
            for (int a = 0; a < this.devices.Length; a++)
            {
                if (devices[a].ip == ip)
                {
                    devices[a].playlistnr = playlistnr;
                    break;
                }
            }
        }

       

        /// <summary>
        /// Appends a playlist with button_count empty slots and announces its name to every device;
        /// a name that already exists is ignored.
        /// </summary>
        public void NewPlaylist(string name, int button_count, int buttons_per_page)
        {
            if (playlists == null)
                playlists = new external_playlists[0];

            for (int a = 0; a < playlists.Length; a++)
            {
                if (playlists[a].name == name)
                    return;
            }

            //new PL defined
            Array.Resize<external_playlists>(ref playlists, playlists.Length + 1);
            int number = playlists.Length - 1;

            playlists[number].ips = new string[0];
            playlists[number].name = name;
            playlists[number].devicebuttoncount = button_count;
            playlists[number].devicebuttonperpage = buttons_per_page;

            // Array.Resize on a null array creates a new one of the requested length; a negative
            // button_count throws.
            Array.Resize<int>(ref playlists[number].playnrs, playlists[number].devicebuttoncount);

            for (int a = 0; a < playlists[number].devicebuttoncount; a++)
                playlists[number].playnrs[a] = -1;


            //send to all devices
            if (this.devices == null)
                return;

            string[] names = new string[1];
            names[0] = name;

            for (int a = 0; a < this.devices.Length; a++)
            {
                // PLLINFOS carries only the playlist name as one length-prefixed string.
                SendCommand("PLLINFOS", names, null, this.devices[a].ip, this.devices[a].nsocket);
            }
        }


        /// <summary>
        /// Writes an 8-byte ASCII tag, then each string as a length byte plus its ASCII bytes, then
        /// each integer as a single byte. Example: RENPLST with names of 3 and 5 characters is 8 +
        /// 4 + 6 = 18 bytes.
        /// </summary>
        private void SendCommand(string command, string[] string_addon, int[] byte_addon, string ip, Socket nsock)
        {
            lock (send_lock)
            {
                try
                {
                    byte[] b = System.Text.Encoding.ASCII.GetBytes(command);
                    // Command strings are padded with spaces to 8 characters, which the receiver's
                    // fixed-size tag match depends on.
                    nsock.Send(b);

                    //string_addon
                    if (string_addon != null)
                    {
                        for (int a = 0; a < string_addon.Length; a++)
                        {
                            // The buffer is reused as a one-byte array for each length prefix.
                            Array.Resize<byte>(ref b, 1);
                            // Strings longer than 255 characters wrap the length byte.
                            b[0] = (byte)string_addon[a].Length;
                            nsock.Send(b);

                            b = System.Text.Encoding.ASCII.GetBytes(string_addon[a]);
                            nsock.Send(b);
                        }
                    }

                    //byte_addon
                    if (byte_addon != null)
                    {
                        for (int a = 0; a < byte_addon.Length; a++)
                        {
                            Array.Resize<byte>(ref b, 1);
                            // Only the low 8 bits of each integer are sent.
                            b[0] = (byte)byte_addon[a];
                            nsock.Send(b);
                        }
                    }


                }
                catch (Exception e)
                {
                    OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (SendCommand): \r" + e.Message, log.logType.ERROR));
                }
            }

           


        }


        //RECEIVE NETWORK-DATA
        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

            // Drains every queued record and raises the matching event; runs where
            // BackgroundWorker delivers progress, not on the worker thread.
            if (received.Count > 0)
            {
                do
                {
                    try
                    {
                        def_rec_vars rv;
                        // The return value is not checked; an empty queue leaves rv with default
                        // fields.
                        received.TryDequeue(out rv);

                        // A record can match only one of the command checks below, since each
                        // compares the same command value.
                        if (rv.command == 0) //key received
                        {

                          
                            // Convert.ToChar followed by the implicit widening to Int32 keeps the
                            // byte value, so key 65 stays 65.
                            KeyEventArgs vea = new KeyEventArgs(Convert.ToChar(rv.nr));
                            OnReceiveNetworkKey.Invoke(this, vea);

                        }

                        // Login records carry the device's socket for the handler.
                        if (rv.command == -1)//external device info
                        {

                            LoginEventArgs lar = new LoginEventArgs(rv.host_ip, rv.ip, rv.name, rv.netsock);
                            OnLoginReceived.Invoke(this, lar);
                            
                        }

                        if (rv.command == -2)
                        {

                            LogoutEventArgs lar = new LogoutEventArgs(rv.host_ip, rv.ip);
                            OnLogoutReceived.Invoke(this, lar);
                        }

                        
                        // Maps -3, -4 and -5 to cmd 0, 1 and 2: for -4, -(-4 + 3) = 1.
                        if (rv.command == -3 || rv.command == -4 || rv.command == -5)
                        {

                            PlayCommandEventArgs lar = new PlayCommandEventArgs(rv.host_ip, rv.ip, rv.nr, -(rv.command + 3));
                            OnPlayCmdReceived.Invoke(this, lar);

                           
                        }


                        if (rv.command == -6)
                        {

                            // name is the playlist name, devicenr the slot and playernr the player
                            // button, as parsed from SETBTN.
                            PlaylistChangeEventArgs lar = new PlaylistChangeEventArgs(rv.name, rv.devicenr, rv.playernr);
                            OnPlaylistChange.Invoke(this, lar);


                        }
                    }
                    catch (Exception er)
                    {
                        // An exception from one record or handler is logged and draining continues
                        // with the next record.
                        OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (ProgressChanged): \r" + er.Message, log.logType.ERROR));
                    }
                } while (received.Count > 0);
            }
        }

        private void kmsplynet_OnReceiveNetworkKey(object sender, KeyEventArgs e)
        {
           
        }

        /// <summary>
        /// Worker loop: accepts new connections, reads each socket until it times out, and parses
        /// complete frames from the bytes read. Decoded requests are queued for
        /// worker_ProgressChanged, though some commands are answered directly from here.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The address string passed to RunWorkerAsync, used as host_ip in logout records for
            // lost sockets.
            string host_ip = (string)e.Argument;

            // Scratch buffer for one Receive call; bytes are then appended to bts, where frames
            // are assembled.
            byte[] bytes = new byte[256];


            // Ends when CloseEventNetwork or Dispose sets worker to null, or when cancellation is
            // requested.
            while (worker != null)
            {

                if (worker.CancellationPending)
                {

                    break;
                }


                // A short pause each pass keeps the loop from spinning when no sockets are open.
                System.Threading.Thread.Sleep(5);
                // Pending does not block, so AcceptSocket below returns at once.
                if (listener.Pending())
                {

                    Socket tmp_net = listener.AcceptSocket();
                    // With a 100 ms receive timeout, an idle socket blocks a pass for about 100
                    // ms; three idle devices make a pass take roughly 305 ms including the sleep.
                    tmp_net.ReceiveTimeout = 100;

                    bool found = false;

                    string ip_dev = ((IPEndPoint)tmp_net.RemoteEndPoint).Address.ToString();

                    for (int a = 0; a < netsocket.Length; a++)
                    {
                        string tmp_ip = ((IPEndPoint)netsocket[a].RemoteEndPoint).Address.ToString();

                        // Same remote address as an existing connection: the new socket replaces
                        // the old one in netsocket and in every matching device entry, so later
                        // sends go to the new connection.
                        if (ip_dev == tmp_ip)
                        {
                            for (int d = 0; d < this.devices.Length; d++)
                            {
                                if (this.devices[d].ip == ip_dev)
                                {
                                    this.devices[d].nsocket = tmp_net;
                                }
                            }
                            this.netsocket[a].Close();
                            this.netsocket[a] = tmp_net;
                            found = true;
                            break;
                        }

                    }


                    if (!found)
                    {
                        Array.Resize<Socket>(ref netsocket, netsocket.Length + 1);
                        try
                        {
                            this.netsocket[this.netsocket.Length - 1] = tmp_net;
                        }
                        catch (Exception E1)
                        {
                              OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (DoWork_AcceptSocket): \r" + E1.Message, log.logType.ERROR));
                              Array.Resize<Socket>(ref netsocket, netsocket.Length - 1);
                        }
                    }
                }


                // Assembly buffer: received bytes are appended at offset buffered and consumed
                // frames are shifted off the front.
                byte[] bts = new byte[256];
                for (int y = 0; y < this.netsocket.Length; y++)
                {


                    // buffered starts at zero for each socket on each pass, so earlier bytes in
                    // bts are not counted as pending data.
                    int r = 0;
                    int buffered = 0;
                    
                    try
                    {

                        // Keeps reading from this socket while data arrives; a timeout,
                        // zero-length read, error or logout moves on to the next socket.
                        while (true)
                        {
                            try
                            {

                                // Reads at most the space left in bts, so buffered can never
                                // exceed 256.
                                r = this.netsocket[y].Receive(bytes, 256 - buffered, SocketFlags.None);
                                // A zero-byte read means the peer closed its side; the loop leaves
                                // this socket for this pass.
                                if (r == 0)
                                    break;

                            }
                            catch (SocketException sex)
                            {
                                // TimedOut and WouldBlock are the normal result of the 100 ms
                                // timeout with no data, so they only end this socket's turn.
                                if (sex.SocketErrorCode != SocketError.TimedOut && sex.SocketErrorCode != SocketError.WouldBlock)
                                {

                                    OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (DoWork_Common): \r" + sex.Message, log.logType.ERROR));

                                    // The socket reference is kept so its device entry can be
                                    // found after it is removed from netsocket.
                                    Socket lost = this.netsocket[y];
                                    
                                    this.netsocket[y].Disconnect(false);
                                    this.netsocket[y].Close();
                                    this.netsocket[y].Dispose();
                                   
                                    // Removes entry y by shifting later sockets left and shrinking
                                    // the array by one.
                                    if (this.netsocket.Length > 1)
                                        Array.Copy(this.netsocket, y + 1, this.netsocket, y, this.netsocket.Length - y - 1);
                                        
                                   
                                    Array.Resize<Socket>(ref this.netsocket, this.netsocket.Length - 1);

                                    def_rec_vars rv = new def_rec_vars();

                                    // The device whose socket was lost supplies the address for
                                    // the logout record.
                                    for (int a = 0; a < this.devices.Length; a++)
                                    {
                                        if (this.devices[a].nsocket == lost)
                                        {
                                            rv.ip = this.devices[a].ip;
                                            rv.host_ip = host_ip;
                                        }
                                    }


                                    rv.command = -2;
                                    // A lost socket with no device entry produces no logout event.
                                    if (!string.IsNullOrEmpty(rv.ip))
                                    {
                                        received.Enqueue(rv);
                                        worker.ReportProgress(0);
                                    }
                                }

                                break;
                            }

                            // Appends the r new bytes after the bytes already waiting in bts.
                            Array.Copy(bytes, 0, bts, buffered, r);
                            buffered += r;

                            //>= 8 Bytes in Buffer
                            if (buffered >= 8)
                            {
                                // Set when a LOGOUT closes the socket, so neither the frame loop
                                // nor the receive loop touches it again.
                                bool closed = false;
                                do
                                {


                                    // The first 8 bytes are matched against the known tags; each
                                    // tag is padded with spaces to 8 characters.
                                    string s = System.Text.Encoding.ASCII.GetString(bts, 0, 8);

                                    bool found = false;
                                    //setbutton
                                    if (s == "SETBTN  ")
                                    {

                                        // Every handler first drops the 8-byte tag by shifting the
                                        // whole buffer left and reducing buffered by 8.
                                        Array.Copy(bts, 8, bts, 0, bts.Length - 8);
                                        buffered -= 8;



                                        // Strings are one length byte followed by that many ASCII
                                        // bytes. Example: 03 61 62 63 yields "abc" and removes 4
                                        // bytes from the front.
                                        int lg = (int)bts[0];
                                        string name = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;

                                        lg = (int)bts[0];
                                        string plname = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;

                                        // The last part is one slot byte and a 4-byte integer read
                                        // in the machine's byte order by BitConverter, 5 bytes in
                                        // total.
                                        int bt = (int)bts[0];
                                        int nplnr = BitConverter.ToInt32(bts, 1);
                                        Array.Copy(bts, 5, bts, 0, bts.Length - 5);
                                        buffered -= 5;

                                        def_rec_vars rv = new def_rec_vars();
                                       
                                        rv.name = plname;
                                        rv.devicenr = bt;
                                        rv.playernr = nplnr;


                                        // Queued as -6 so the UI side raises OnPlaylistChange with
                                        // the playlist name, slot and player button.
                                        rv.command = -6;
                                        received.Enqueue(rv);
                                        worker.ReportProgress(0);
                                       

                                        found = true;
                                    }


                                    // CHNGLAY: one length-prefixed address, optionally followed by
                                    // a colon and a port, then a length-prefixed playlist name.
                                    if (s == "CHNGLAY ")
                                    {

                                        Array.Copy(bts, 8, bts, 0, bts.Length - 8);
                                        buffered -= 8;




                                        int lg = (int)bts[0];
                                        string ip = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        string ip_port = "";
                                        // The address is cut at the first colon. Example:
                                        // "host:1234" gives address "host" and port text "1234".
                                        if (ip.IndexOf(':') != -1)
                                        {

                                            int n = ip.IndexOf(':');
                                            ip_port = ip.Substring(n + 1, ip.Length - n - 1);
                                            ip = ip.Substring(0, n);

                                            // Convert.ToInt32 throws FormatException for a
                                            // non-numeric port, which the outer catch logs,
                                            // abandoning this socket's turn.
                                            int g = Convert.ToInt32(ip_port);
                                        }
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;

                                        lg = (int)bts[0];
                                        string name = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;

                                        // Runs on the worker thread and changes playlists and
                                        // devices directly instead of going through the queue.
                                        ChangeDevicePlaylist(name, ip, true, this.netsocket[y]);

                                        found = true;
                                    }

                                    // PING carries one length-prefixed address, and the same tag
                                    // is written back on the same socket as the reply.
                                    if (s == "PING    ")
                                    {

                                        Array.Copy(bts, 8, bts, 0, bts.Length - 8);
                                        buffered -= 8;

                                        int lg = (int)bts[0];
                                        string ip = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        string ip_port = "";
                                        if (ip.IndexOf(':') != -1)
                                        {

                                            int n = ip.IndexOf(':');
                                            ip_port = ip.Substring(n + 1, ip.Length - n - 1);
                                            ip = ip.Substring(0, n);
                                        }
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;

                                        if (ip != null)
                                        { 
                                            SendCommand("PING    ", null, null, ip, this.netsocket[y]);
                                        }
                                        

                                        found = true;
                                        
                                        
                                    }

                                    // These three frames share one layout: tag, a length-prefixed
                                    // string that is skipped, then a 4-byte button number.
                                    if (s == "PLAYNR  " || s == "BREAKNR " || s == "STOPNR  ")
                                    {
                                        Array.Copy(bts, 8, bts, 0, bts.Length - 8);
                                        buffered -= 8;

                                        def_rec_vars rv = new def_rec_vars();


                                        int lg = (int)bts[0];
                                        // The address recorded for the request comes from the
                                        // socket's remote endpoint, not from the skipped string.
                                        rv.ip = ((IPEndPoint)this.netsocket[y].RemoteEndPoint).Address.ToString();
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;

                                        rv.nr = BitConverter.ToInt32(bts, 0);
                                        Array.Copy(bts, 4, bts, 0, bts.Length - 4);
                                        buffered -= 4;

                                        rv.host_ip = host_ip;

                                        if (s == "PLAYNR  ")
                                        {
                                            OnNewLog.Invoke(this, new log.LogEventArgs("External play Btn-nr:" + rv.nr.ToString() + " from IP:" + rv.ip, log.logType.INFO));
                                            rv.command = -3;
                                           
                                        }

                                        if (s == "BREAKNR ")
                                        {
                                            OnNewLog.Invoke(this, new log.LogEventArgs("External break Btn-nr:" + rv.nr.ToString() + " from IP:" + rv.ip, log.logType.INFO));
                                            rv.command = -4;
                                           
                                        }

                                        if (s == "STOPNR  ")
                                        {
                                            OnNewLog.Invoke(this, new log.LogEventArgs("External stop Btn-nr:" + rv.nr.ToString() + " from IP:" + rv.ip, log.logType.INFO));
                                            rv.command = -5;
                                            
                                        }

                                        // Queued as -3, -4 or -5, which worker_ProgressChanged
                                        // turns into cmd 0, 1 or 2.
                                        received.Enqueue(rv);

                                        worker.ReportProgress(0);

                                        found = true;

                                    }


                                    // GETLIST resends everything a device needs, in this order:
                                    // clear all, every button name, every playlist name, then the
                                    // slot assignments of the device's own playlist.
                                    if (s == "GETLIST ")
                                    {
                                        Array.Copy(bts, 8, bts, 0, bts.Length - 8);
                                        buffered -= 8;

                                        int lg = (int)bts[0];
                                        string ip = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        string ip_port = "";
                                        if (ip.IndexOf(':') != -1)
                                        {

                                            int n = ip.IndexOf(':');
                                            ip_port = ip.Substring(n + 1, ip.Length - n - 1);
                                            ip = ip.Substring(0, n);
                                        }
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;

                                        // An empty address skips the resend but still consumes the
                                        // frame.
                                        if (ip != "")
                                        {

                                            SendCommand("DELALL  ", null, null, ip, this.netsocket[y]);

                                            for (int a = 0; a < net_buttons.Count; a++)
                                            {
                                                buttons entry = (buttons)net_buttons[a];

                                                SendButtonChange(ip, entry.nr, entry.name, this.netsocket[y]);

                                               
                                            }


                                            for (int a = 0; a < this.playlists.Length; a++)
                                            {
                                                string[] names = new string[1];
                                                names[0] = this.playlists[a].name;

                                                SendCommand("PLLINFOS", names, null, ip, this.netsocket[y]);
                                            }

                                            //search device playlist
                                            int index = -1;
                                            // Finds the first playlist whose address list contains
                                            // this device.
                                            for (int a = 0; a < this.playlists.Length; a++)
                                            {

                                                if (playlists[a].ips != null)
                                                {
                                                    for (int b = 0; b < this.playlists[a].ips.Length; b++)
                                                    {
                                                        
                                                        if (playlists[a].ips[b] == ip)
                                                        {
                                                            index = a;
                                                            break;
                                                        }
                                                    }

                                                    if (index != -1)
                                                        break;
                                                }
                                            }



                                            // SendDeviceButton looks the socket up again by
                                            // address, so assignments reach the device only if it
                                            // has a device entry.
                                            if (index != -1)
                                            {
                                                for (int a = 0; a < playlists[index].devicebuttoncount; a++)
                                                {
                                                    if (playlists[index].playnrs[a] != -1)
                                                        SendDeviceButton(ip, "", a, playlists[index].playnrs[a]);
                                                }
                                            }


                                        }
                                        found = true;
                                    }

                                    // LOGOUT: one length-prefixed address; the socket is closed
                                    // whether or not the address is empty.
                                    if (s == "LOGOUT  ")
                                    {
                                        Array.Copy(bts, 8, bts, 0, bts.Length - 8);
                                        buffered -= 8;

                                        int lg = (int)bts[0];
                                        string ip = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));

  
                                        def_rec_vars rv = new def_rec_vars();
                                        rv.ip = ip;
                                        // The listening address is used as host_ip here, not the
                                        // worker argument.
                                        rv.host_ip = ipadresse.ToString();
                                        rv.command = -2;

                                        if (ip != "")
                                        {
                                            received.Enqueue(rv);
                                            worker.ReportProgress(0);
                                        }

                                 
                                        // Disconnects, closes and removes the socket at index y,
                                        // like the error path above.
                                        this.netsocket[y].Disconnect(false);
                                        this.netsocket[y].Close();
                                        this.netsocket[y].Dispose();

                                        if (this.netsocket.Length > 1)
                                            Array.Copy(this.netsocket, y + 1, this.netsocket, y, this.netsocket.Length - y - 1);

                                        Array.Resize<Socket>(ref netsocket, netsocket.Length - 1);

                                        // Leaves the frame loop; the closed check after it also
                                        // leaves the receive loop.
                                        closed = true;
                                        break;
                                    }

                                    //login
                                    if (s == "LOGIN   ")
                                    {

                                        Array.Copy(bts, 8, bts, 0, bts.Length - 8);
                                        buffered -= 8;



                                        // LOGIN: length-prefixed device name, then a
                                        // length-prefixed address with an optional :port suffix
                                        // that is cut off.
                                        int lg = (int)bts[0];
                                        string namev = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;
                                        lg = (int)bts[0];
                                        string ip = System.Text.Encoding.ASCII.GetString(bts, 1, lg);
                                        Array.Copy(bts, lg + 1, bts, 0, bts.Length - (lg + 1));
                                        buffered -= lg + 1;

                                        string ip_port = "";
                                        if (ip.IndexOf(':') != -1)
                                        {

                                            int n = ip.IndexOf(':');
                                            ip_port = ip.Substring(n + 1, ip.Length - n - 1);
                                            ip = ip.Substring(0, n);
                                        }

                                        // Both name and address must be non-empty; otherwise the
                                        // frame is consumed and ignored.
                                        if (namev != "" && ip != "")
                                        {
                                            def_rec_vars rv = new def_rec_vars();
                                            rv.command = -1;
                                            rv.ip = ip;
                                            rv.name = namev;
                                            rv.host_ip = ipadresse.ToString();
                                            rv.netsock = this.netsocket[y];

                                            // The login event is raised later on the UI side,
                                            // while the reply and playlist assignment below happen
                                            // immediately on this thread.
                                            received.Enqueue(rv);
                                            worker.ReportProgress(0);

                                            // The YES reply is written before
                                            // ChangeDevicePlaylist, so the device receives it
                                            // ahead of any CHNGLAY or SETLAY frame.
                                            SendCommand("YES     ", null, null, ip, this.netsocket[y]);

                                            // The device's login name is used as the playlist
                                            // name; with no playlist of that name it falls back to
                                            // playlist 0.
                                            ChangeDevicePlaylist(namev, ip, false, this.netsocket[y]);

                                            //externer rechner hinzugefügt
                                            OnNewLog.Invoke(this, new log.LogEventArgs("External device connected IP:" + ip, log.logType.SUCCESS));
                                        }
                                        found = true;
                                    }

                                    //key received
                                    if (System.Text.Encoding.ASCII.GetString(bts, 0, 12) == "EVDEVAN_KEY ")
                                    {
                                        def_rec_vars rv = new def_rec_vars();
                                        rv.nr = Convert.ToInt32(bts[12]);
                                        rv.command = 0;

                                        // This frame is a 12-byte tag plus one key byte, so 13
                                        // bytes are removed.
                                        Array.Copy(bts, 13, bts, 0, bts.Length - 13);
                                        buffered -= 13;

                                        received.Enqueue(rv);

                                        worker.ReportProgress(0);

                                        found = true;
                                    }




                                    // No tag matched, so one byte is dropped and matching retries
                                    // at the next offset. Example: two stray bytes before a PING
                                    // frame are dropped on two passes before PING matches.
                                    if (found == false)
                                    {
                                        Array.Copy(bts, 1, bts, 0, bts.Length - 1);
                                        buffered -= 1;
                                    }
                                } while (buffered >= 8);

                                // The socket was closed by LOGOUT, so reading from it stops.
                                if (closed)
                                    break;
                            }
                        }
                    }
                    catch (Exception E)
                    {
                        // Parse errors such as a bad port or a malformed length end this socket's
                        // turn; the bytes waiting in bts are not reprocessed because buffered
                        // restarts at zero.
                        OnNewLog.Invoke(this, new log.LogEventArgs("kmsplynet (DoWork_Common): \r" + E.Message, log.logType.ERROR));
                    }


                }
            }

            //CLOSE CONNECTIONS

            for (int a = 0; a < this.netsocket.Length; a++)
            {
                try
                {
                    // Each remaining device is sent an 8-byte CLOSE tag before its socket is
                    // closed; failures are ignored so the others are still closed.
                    byte[] b = System.Text.Encoding.ASCII.GetBytes("CLOSE   ");
                    this.netsocket[a].Send(b);
                    this.netsocket[a].Close();
                }
                catch (Exception)
                {

                }

                // Entries are cleared and the array emptied, so a later OpenEventNetwork starts
                // with no sockets.
                this.netsocket[a] = null;
            }

            Array.Resize<Socket>(ref this.netsocket, 0);
        }


       

        //close socket network
        public void CloseEventNetwork()
        {
            // Requires a prior OpenEventNetwork; with worker or the timer still null these calls
            // throw NullReferenceException.
            worker.CancelAsync();
            sendbuttoninfotimer.Dispose();

            if (netsocket != null)
            {
                for (int a = 0; a < netsocket.Length; a++)
                {
                    // Sockets are closed here on the calling thread; the worker's own shutdown
                    // loop catches the failures from sockets already closed.
                    netsocket[a].Close();
                }
            }



            listener.Stop();
            worker.Dispose();
            // Setting worker to null also ends the worker loop, independent of the cancellation
            // request above.
            worker = null;
        }

    }
}
