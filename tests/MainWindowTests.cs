/*
 * Drives the main window through its menu handlers as a user would, and checks pages, dialogs,
 * registry settings and files. Each test starts windows with Start, which records them so Dispose
 * can close their MIDI inputs and dispose them. Dialogs that a handler opens are answered through
 * Harness.WithDialog or Harness.Answer while the handler runs. The constructor records every
 * registry value below the program's key, and Dispose deletes values added since and writes the
 * recorded ones back. A loopback HTTP proxy installed as the default web proxy answers the update
 * check, and WAV and reference files go to a per-instance folder that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // The main window's jobs, each from the program's start: languages, log, updates, reference
    // files, MIDI devices, pages and help. The settings under Software\ZaldeVan are put back after
    // each test.
    public class MainWindowTests : IDisposable
    {
        const string Key = "Software\\ZaldeVan";
        /// <summary>
        /// The language test writes Text_Tst*.xml files into this folder next to the test binaries,
        /// and Dispose deletes every file matching that pattern.
        /// </summary>
        readonly string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
        /// <summary>
        /// A new folder for each instance, and xUnit creates a new instance for each test; Dispose
        /// deletes it with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mwtest" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Recorded registry values, keyed as subkey path, '|' and value name, for example
        /// Software\ZaldeVan\MidiIn|Count.
        /// </summary>
        readonly Dictionary<string, object> settings = new Dictionary<string, object>();
        readonly List<Form> windows = new List<Form>();
        /// <summary>
        /// Captured at construction so Dispose can undo the process-wide proxy that Proxy installs.
        /// </summary>
        readonly IWebProxy proxy = WebRequest.DefaultWebProxy;

        public MainWindowTests()
        {
            Directory.CreateDirectory(dir);
            // Recording happens before any window starts, so values the program writes on start
            // count as added and are removed again.
            Keep(Key);
        }

        /// <summary>
        /// Copies every value of path into settings and recurses into each subkey; CreateSubKey
        /// makes the key if it is missing, so the walk never opens a null key.
        /// </summary>
        void Keep(string path)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(path))
            {
                foreach (string n in k.GetValueNames()) settings[path + "|" + n] = k.GetValue(n);
                foreach (string s in k.GetSubKeyNames()) Keep(path + "\\" + s);
            }
        }

        /// <summary>
        /// Deletes only values that were not recorded, in path and every subkey below it; subkeys
        /// added during a test stay, emptied of values, and values a test changed are left for
        /// Dispose to overwrite.
        /// </summary>
        void Restore(string path)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(path))
            {
                foreach (string n in k.GetValueNames())
                {
                    if (!settings.ContainsKey(path + "|" + n)) k.DeleteValue(n);
                }
                foreach (string s in k.GetSubKeyNames()) Restore(path + "\\" + s);
            }
        }

        public void Dispose()
        {
            // Each window's MIDI input handles are closed before the window is disposed.
            foreach (Form main in windows)
            {
                FreeMidiIn(main);
                main.Dispose();
            }
            WebRequest.DefaultWebProxy = proxy;
            if (listener != null) listener.Stop();
            Directory.Delete(dir, true);
            // Removes the language files written by the language test, so later windows list only
            // the program's own.
            foreach (string f in Directory.GetFiles(config, "Text_Tst*.xml")) File.Delete(f);
            // Restore first removes added values, then the loop writes every recorded value back,
            // which also undoes values a test changed.
            Restore(Key);
            foreach (KeyValuePair<string, object> s in settings)
            {
                // Splits the key at '|' into subkey path and value name.
                string[] p = s.Key.Split('|');
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(p[0])) k.SetValue(p[1], s.Value);
            }
        }

        /// <summary>
        /// Used instead of Harness.StartMain so that Dispose finds the window.
        /// </summary>
        Form Start()
        {
            Form main = Harness.StartMain();
            windows.Add(main);
            return main;
        }

        // The stand-in opens a MIDI input once per process; the end of the program frees it.
        static void FreeMidiIn(Form main)
        {
            EVDEVAN_Midi.Midi midi = Harness.Get<EVDEVAN_Midi.Midi>(main, "evdevan_midi");
            // When midi_in_handle is null the loop runs over an empty array and nothing is closed.
            foreach (int h in midi.m_data.midi_in_handle ?? new int[0])
            {
                Harness.Get<NordeLix.NativeMethods>(midi, "nordelix").CloseMidiDevice(h);
            }
        }

        static TabControl Tabs(Form main)
        {
            return Harness.Get<TabControl>(main, "PlaylistControl");
        }

        /// <summary>
        /// Runs the page menu handler and answers the modal name dialog it opens: the name goes
        /// into NamePageTextBox and button, OK or Cancel, is pressed.
        /// </summary>
        static void NamePage(Form main, string handler, string name, string button)
        {
            Harness.WithDialog(() => Harness.Click(main, handler), d =>
            {
                Harness.Get<TextBox>(d, "NamePageTextBox").Text = name;
                Harness.Press(d, button);
            });
        }

        /// <summary>
        /// Writes a silent WAV into dir: 44100 frames per second × 4 bytes per 16-bit stereo frame
        /// × 2 gives 352800 bytes, two seconds of sound.
        /// </summary>
        string Wav(string name)
        {
            string path = Path.Combine(dir, name + ".wav");
            using (WaveFileWriter w = new WaveFileWriter(path, new WaveFormat(44100, 16, 2)))
            {
                w.Write(new byte[44100 * 4 * 2], 0, 44100 * 4 * 2);
            }
            return path;
        }

        // Audio > add file on the selected page, and the button's Load with wav (none if null).
        static BelmeNix.PlayerButton AddButton(Form main, string wav)
        {
            Harness.Click(main, "AddFileMenuItem_Click");
            // The new button is taken to be the last control of the selected page.
            Control.ControlCollection c = Tabs(main).SelectedTab.Controls;
            BelmeNix.PlayerButton pb = (BelmeNix.PlayerButton)c[c.Count - 1];
            // Answer gives the wav path to the file dialog that LoadButton_Click opens.
            if (wav != null) Harness.Answer(() => Harness.Click(pb, "LoadButton_Click"), wav);
            return pb;
        }

        static void Pick(Control pb, string combo, string item)
        {
            ComboBox cb = Harness.Get<ComboBox>(pb, combo);
            cb.SelectedIndex = cb.FindStringExact(item);
        }

        /// <summary>
        /// Lists each page as its text and control count, e.g. an empty first page and a page Cues
        /// with one button give Playlist 1[0]|Cues[1]|.
        /// </summary>
        static string Texts(TabControl tc)
        {
            string s = "";
            foreach (TabPage p in tc.TabPages) s += p.Text + "[" + p.Controls.Count + "]|";
            return s;
        }

        [Fact]
        public void StartShowsEnglishTextsMenuPanelAndFirstPage()
        {
            // Started without Start, so this window is disposed here and not in Dispose.
            using (Form main = Harness.StartMain())
            {
                Assert.StartsWith("ZaldeVan", main.Text);
                Assert.Equal("File", Harness.Get<ToolStripMenuItem>(main, "FileTopMenuItem").Text);
                Assert.Equal(3, Harness.Get<FlowLayoutPanel>(main, "MainMenuPanel").Controls.Count);
                Assert.Equal("Playlist 1", Harness.Get<TabControl>(main, "PlaylistControl").TabPages[0].Text);
            }
        }

        // A text file without an LNG text is not listed, and the menu's items still pick their
        // own files.
        [Fact]
        public void LanguageMenuListsFilesWithLngAndSwitchesTexts()
        {
            // Text_Tst0 has an empty LNG text; Text_Tst1 names its language Testish and gives the
            // File menu the text Datei.
            File.WriteAllText(Path.Combine(config, "Text_Tst0.xml"), "<texts><LNG text=\"\" /></texts>");
            File.WriteAllText(Path.Combine(config, "Text_Tst1.xml"), "<texts><LNG text=\"Testish\" /><filetopmenuitem text=\"Datei\" /></texts>");
            Form main = Start();
            ToolStripMenuItem lang = Harness.Get<ToolStripMenuItem>(main, "LanguageMenuItem");
            ToolStripMenuItem file = Harness.Get<ToolStripMenuItem>(main, "FileTopMenuItem");
            string seen = "";
            // Each listed language item is clicked in turn, and after each click the File menu
            // text and the Language registry value are noted.
            foreach (ToolStripItem mi in lang.DropDownItems)
            {
                Harness.Call(main, "mi_Click", mi, EventArgs.Empty);
                seen += mi.Text + ":" + file.Text + ":" + Registry.CurrentUser.OpenSubKey(Key).GetValue("Language") + "|";
            }
            // Two items, Testish and English; Text_Tst0 is left out.
            Assert.Equal(2, lang.DropDownItems.Count);
            Assert.Contains("Testish:Datei:Testish|", seen);
            Assert.Contains("English:File:English|", seen);
        }

        [Fact]
        public void ShowLogWindowShowsTheLogAndClosingOnlyHidesIt()
        {
            Form main = Start();
            PrideRel.log log = Harness.Get<PrideRel.log>(main, "priderel");
            Form window = Harness.Get<Form>(log, "LogWindow");
            Harness.Click(main, "showLogToolStripMenuItem_Click");
            Assert.True(window.Visible);
            Assert.Contains("Log started ...", Harness.Get<RichTextBox>(log, "LogText").Text);
            // Closing the log window only hides it, so the same LogWindow object is shown again by
            // the next click.
            window.Close();
            Assert.False(window.Visible);
            Harness.Click(main, "showLogToolStripMenuItem_Click");
            Assert.True(window.Visible);
        }

        // A proxy on loopback answers the version file with version and any other page with "ok".
        string version = "6.0";
        /// <summary>
        /// Kept so Dispose and the tests can stop it; stopping makes AcceptTcpClient throw, which
        /// ends the thread's loop through the empty catch.
        /// </summary>
        TcpListener listener;

        void Proxy()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint below.
            TcpListener l = listener = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Thread t = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient c = l.AcceptTcpClient())
                        {
                            byte[] req = new byte[4096];
                            // One read of up to 4096 bytes is taken as the whole request; a
                            // request sent through a proxy carries the full URL in its request
                            // line, which is how the version file is told apart.
                            int n = c.GetStream().Read(req, 0, req.Length);
                            // The version field is read on each request, so a test can change the
                            // answer after the window has started.
                            string body = Encoding.ASCII.GetString(req, 0, n).Contains("http://updates.example/downloads/player/version.txt") ? version : "ok";
                            byte[] a = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            c.GetStream().Write(a, 0, a.Length);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            // A background thread does not keep the process alive after the tests end.
            t.IsBackground = true;
            t.Start();
            // Every WebRequest without a proxy of its own now goes to the listener; Dispose puts
            // the old proxy back.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port);
        }

        [Fact]
        public void CheckForUpdatesTellsOfANewVersion()
        {
            Proxy();
            Form main = Start();
            // With the default version 6.0 the program reports a new version; Answer returns the
            // message box text followed by '|'.
            Assert.Equal("A new version is available.|", Harness.Answer(() => Harness.Click(main, "updatesToolStripMenuItem_Click"), "OK"));
        }

        [Fact]
        public void CheckForUpdatesWithSameVersionOrNoServerSaysSo()
        {
            Proxy();
            Form main = Start();
            // Set after the window starts; the proxy thread picks it up on the next request.
            version = "5.0";
            Assert.Equal("There is no new version.|", Harness.Answer(() => Harness.Click(main, "updatesToolStripMenuItem_Click"), "OK"));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, whose decimal separator is a comma, 5.0 must still compare the same
            // way.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string shown = Harness.Answer(() => Harness.Click(main, "updatesToolStripMenuItem_Click"), "OK");
            // The culture is restored before the assert, so a failure does not leave the thread in
            // de-DE.
            Thread.CurrentThread.CurrentCulture = culture;
            Assert.Equal("There is no new version.|", shown);
            // With the listener stopped, connections to the proxy are refused and the program
            // reports no connection.
            listener.Stop();
            Assert.Equal("No connection to the update server.|", Harness.Answer(() => Harness.Click(main, "updatesToolStripMenuItem_Click"), "OK"));
        }

        [Fact]
        public void NewRemovesAllPagesAndButtons()
        {
            Form main = Start();
            NamePage(main, "AddPageMenuItem_Click", "Cues", "OK");
            AddButton(main, null);
            Harness.Click(main, "NewMenuItem_Click");
            // After New a single page is left, with no text and no buttons.
            Assert.Equal("[0]|", Texts(Tabs(main)));
        }

        [Fact]
        public void SaveAsSaveAndLoadBringBackPagesAndButtons()
        {
            string wav = Wav("clip");
            string file = Path.Combine(dir, "show.evdevan");
            Form main = Start();
            NamePage(main, "AddPageMenuItem_Click", "Cues", "OK");
            AddButton(main, wav);
            // Save as answers the file dialog with file; the title then shows the file name
            // without its extension.
            Harness.Answer(() => Harness.Click(main, "SaveasMenuItem_Click"), file);
            Assert.Equal("ZaldeVan - show", main.Text);
            NamePage(main, "AddPageMenuItem_Click", "Encore", "OK");
            // Save writes to the same file without a dialog, so the Encore page added after Save
            // as is in the file too.
            Harness.Click(main, "SaveMenuItem_Click");
            Harness.Click(main, "NewMenuItem_Click");
            // Loading after New brings back all three pages, and the Cues page's button keeps the
            // wav path.
            Harness.Answer(() => Harness.Click(main, "LoadMenuItem_Click"), file);
            Assert.Equal("Playlist 1[0]|Cues[1]|Encore[0]|", Texts(Tabs(main)));
            Assert.Equal(wav, ((BelmeNix.PlayerButton)Tabs(main).TabPages[1].Controls[0]).getFilename());
        }

        // A button without a file is saved as a reference, so the file still loads.
        [Fact]
        public void SaveCompleteEmbedsAudioAndLoadWritesItToTheChosenFolder()
        {
            string wav = Wav("clip");
            string file = Path.Combine(dir, "complete.evdevan");
            string folder = Directory.CreateDirectory(Path.Combine(dir, "audio")).FullName;
            Form main = Start();
            AddButton(main, wav);
            AddButton(main, null);
            Harness.Answer(() => Harness.Click(main, "SaveCompleteMenuItem_Click"), file);
            // The wav is read and then deleted, so the loaded file can only come from the audio
            // embedded in the save.
            byte[] audio = File.ReadAllBytes(wav);
            File.Delete(wav);
            Harness.Click(main, "NewMenuItem_Click");
            // The folder dialog starts on folder, so answering it with OK picks that folder.
            Harness.Get<FolderBrowserDialog>(main, "FolderDialog").SelectedPath = folder;
            // Answers the open dialog with file, then the folder dialog with OK.
            Harness.Answer(() => Harness.Click(main, "LoadMenuItem_Click"), file, "OK");
            // Both buttons come back, the one without a file included.
            Assert.Equal("Playlist 1[2]|", Texts(Tabs(main)));
            string loaded = Path.Combine(folder, "clip.wav");
            Assert.Equal(loaded, ((BelmeNix.PlayerButton)Tabs(main).TabPages[0].Controls[0]).getFilename());
            Assert.Equal(audio, File.ReadAllBytes(loaded));
        }

        [Fact]
        public void LoadRefusesOtherFilesAndNewerVersionsAndKeepsThePages()
        {
            string text = Path.Combine(dir, "notes.evdevan");
            File.WriteAllText(text, "no");
            string newer = Path.Combine(dir, "newer.evdevan");
            // The int 29 is the length of the 29-letter marker written after it; the refusal
            // message below names 6 as the file version.
            using (BinaryWriter w = new BinaryWriter(File.Create(newer)))
            {
                w.Write(29);
                w.Write(Encoding.ASCII.GetBytes("EVDEVAN_Player_Reference_File"));
                w.Write(4);
                w.Write(6);
            }
            Form main = Start();
            // A file without that header is refused with its own message.
            Assert.Equal("This is no reference file.|", Harness.Answer(() => Harness.Click(main, "LoadMenuItem_Click"), text, "OK"));
            Assert.Equal("The file was made by a newer version of the program. File version: 6|", Harness.Answer(() => Harness.Click(main, "LoadMenuItem_Click"), newer, "OK"));
            // Neither refused load changes the pages.
            Assert.Equal("Playlist 1[0]|", Texts(Tabs(main)));
        }

        // Options > MIDI as MainWindow.OptionsToolStripMenuItem_Click shows it: the states of the
        // first input and output, then the action on both lists.
        static string Options(Form main, Action<CheckedListBox, CheckedListBox> action)
        {
            // Filled inside the dialog answer from the first input and output items, before action
            // changes their ticks.
            string states = "";
            Harness.WithDialog(() => Harness.Click(main, "OptionsToolStripMenuItem_Click"), d =>
            {
                CheckedListBox i = Harness.Get<CheckedListBox>(d, "MidiInListBox");
                CheckedListBox o = Harness.Get<CheckedListBox>(d, "MidiOutListBox");
                states = i.Items[0] + ":" + i.GetItemCheckState(0) + "|" + o.Items[0] + ":" + o.GetItemCheckState(0);
                action(i, o);
                Harness.Press(d, "OK");
            });
            return states;
        }

        [Fact]
        public void OptionsListMidiDevicesAndEnablingHoldsAfterRestart()
        {
            Form main = Start();
            // The first window's states depend on earlier runs, so only the form of the text is
            // matched before both devices are ticked.
            Assert.Matches("^Stand-in MIDI in 1:\\w+\\|Stand-in MIDI out 1:\\w+$", Options(main, (i, o) =>
            {
                i.SetItemChecked(0, true);
                o.SetItemChecked(0, true);
            }));
            // A second window finds the input taken: shown Indeterminate, it stays enabled.
            Assert.StartsWith("Stand-in MIDI in 1:Indeterminate", Options(Start(), (i, o) => { }));
            // Closing the first window's input lets the next window open it, so it shows Checked.
            FreeMidiIn(main);
            Assert.Equal("Stand-in MIDI in 1:Checked|Stand-in MIDI out 1:Checked", Options(Start(), (i, o) =>
            {
                i.SetItemChecked(0, false);
                o.SetItemChecked(0, false);
            }));
            // The unticking done in the third window is remembered, as the fourth window shows.
            Assert.Equal("Stand-in MIDI in 1:Unchecked|Stand-in MIDI out 1:Unchecked", Options(Start(), (i, o) => { }));
        }

        [Fact]
        public void RememberedMidiInputNotPresentStaysListedAsMissing()
        {
            // Adds a remembered input after the existing ones: with Count n it goes into Name n
            // and Enabled n, and Count becomes n + 1; Dispose removes the new values and puts
            // Count back.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Key + "\\MidiIn"))
            {
                int n = (int)k.GetValue("Count", 0);
                k.SetValue("Name" + n, "Gone MIDI in");
                k.SetValue("Enabled" + n, 1);
                k.SetValue("Count", n + 1);
            }
            Form main = Start();
            EVDEVAN_Midi.Midi midi = Harness.Get<EVDEVAN_Midi.Midi>(main, "evdevan_midi");
            // The device is not present, so its entry has exists false and handle -1.
            int i = Array.IndexOf(midi.m_data.midi_in_names, "Gone MIDI in");
            Assert.False(midi.m_data.midi_in_exists[i]);
            Assert.Equal(-1, midi.m_data.midi_in_handle[i]);
            // A new button's MIDI input list still offers the missing device.
            Assert.Contains("Gone MIDI in", Harness.Get<ComboBox>(AddButton(main, null), "MidiInDeviceCombo").Items.Cast<object>().Select(o => o.ToString()));
        }

        [Fact]
        public void AddPageAsksForItsName()
        {
            Form main = Start();
            NamePage(main, "AddPageMenuItem_Click", "Cues", "OK");
            // The new page comes after the first one and is selected.
            Assert.Equal("Playlist 1[0]|Cues[0]|", Texts(Tabs(main)));
            Assert.Equal(1, Tabs(main).SelectedIndex);
        }

        [Fact]
        public void RenamePageTakesTheNewNameAndCancelKeepsIt()
        {
            Form main = Start();
            NamePage(main, "RenamePageMenuItem_Click", "Intro", "OK");
            // Cancel keeps the name from the first rename.
            NamePage(main, "RenamePageMenuItem_Click", "Other", "Cancel");
            Assert.Equal("Intro[0]|", Texts(Tabs(main)));
        }

        [Fact]
        public void HelpWindowOpensAndCloses()
        {
            Form main = Start();
            Harness.Click(main, "toolStripMenuItem8_Click");
            Form help = Application.OpenForms.Cast<Form>().Single(f => f is ZaldeVan.ZaldeVanHelp);
            Assert.True(help.Visible);
            // Unlike the log window, the help window is disposed when closed.
            help.Close();
            Assert.True(help.IsDisposed);
        }
    }
}
