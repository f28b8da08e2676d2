using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BelmeNix;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // The player button's jobs, each from the program's start (Audio > add file, then the
    // button as MainWindow makes it). What a button played is read back from the stand-in's
    // waveout<N>.raw; the clips are 8 kHz 16-bit stereo whose samples count their frames, so a
    // played sample / 8 is its time in the clip in ms.
    public class PlayerButtonTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "pbtest" + Guid.NewGuid().ToString("N"));
        readonly List<Form> windows = new List<Form>();

        public PlayerButtonTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("WINAPI_STANDIN_DIR", dir);
            // Mono's file dialog refuses any name while the folder it shows (the desktop) is missing.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir);
        }

        public void Dispose()
        {
            foreach (Form f in windows) f.Dispose();
        }

        string Wav(string name, int ms)
        {
            string path = Path.Combine(dir, name + ".wav");
            using (WaveFileWriter w = new WaveFileWriter(path, new WaveFormat(8000, 16, 2)))
            {
                for (int i = 0; i < ms * 8; i++)
                {
                    byte[] b = BitConverter.GetBytes((short)i);
                    w.Write(b, 0, 2);
                    w.Write(b, 0, 2);
                }
            }
            return path;
        }

        // The samples device N played so far, left and right in turn; Fresh starts them anew.
        short[] Played(int device = 0)
        {
            string f = Path.Combine(dir, "waveout" + device + ".raw");
            byte[] b = File.Exists(f) ? File.ReadAllBytes(f) : new byte[0];
            short[] s = new short[b.Length / 2];
            Buffer.BlockCopy(b, 0, s, 0, b.Length);
            return s;
        }

        void Fresh()
        {
            Harness.Pump(100);
            foreach (string f in Directory.GetFiles(dir, "*.raw")) File.Delete(f);
        }

        Form Start()
        {
            Form main = Harness.StartMain();
            windows.Add(main);
            return main;
        }

        static PlayerButton Add(Form main, string wav)
        {
            Harness.Click(main, "AddFileMenuItem_Click");
            Control.ControlCollection c = Harness.Get<TabControl>(main, "PlaylistControl").SelectedTab.Controls;
            PlayerButton pb = (PlayerButton)c[c.Count - 1];
            if (wav != null) Harness.Answer(() => Harness.Click(pb, "LoadButton_Click"), wav);
            Harness.Pump(100);
            return pb;
        }

        static T Get<T>(PlayerButton pb, string name)
        {
            return Harness.Get<T>(pb, name);
        }

        static string Txt(PlayerButton pb, string name)
        {
            return Get<Control>(pb, name).Text;
        }

        static void Play(PlayerButton pb)
        {
            Harness.Call(pb, "PlaySignButton_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
        }

        // A user's action on the button, then the time the program takes for it.
        static void Do(PlayerButton pb, string handler)
        {
            Harness.Click(pb, handler);
            Harness.Pump(100);
        }

        static void Mouse(PlayerButton pb, string handler, int x)
        {
            Harness.Call(pb, "WaveformPicture_Mouse" + handler, null, new MouseEventArgs(MouseButtons.Left, 1, x, 40, 0));
        }

        static void ClickWave(PlayerButton pb, int x)
        {
            Mouse(pb, "Down", x);
            Mouse(pb, "Up", x);
            Harness.Pump(100);
        }

        // The x of the first in/out marker drawn (red or blue caps on top of the waveform).
        static int Marker(PlayerButton pb)
        {
            Bitmap img = (Bitmap)Get<PictureBox>(pb, "WaveformPicture").Image;
            for (int x = 0; x < img.Width; x++)
            {
                Color c = img.GetPixel(x, 1);
                if (c.ToArgb() == Color.Red.ToArgb() || c.ToArgb() == Color.Blue.ToArgb()) return x + 3;
            }
            return -1;
        }

        [Fact]
        public void LoadWavShowsNameLengthAndWaveform()
        {
            PlayerButton pb = Add(Start(), Wav("clip", 1500));
            Assert.Equal("1: clip", Txt(pb, "TitelTextBox"));
            Assert.Equal("1", Txt(pb, "TimeTextBox"));
            Bitmap img = (Bitmap)Get<PictureBox>(pb, "WaveformPicture").Image;
            Assert.Equal(Color.SteelBlue.ToArgb(), img.GetPixel(300, 35).ToArgb());
            Assert.Equal(Color.Beige.ToArgb(), img.GetPixel(300, 10).ToArgb());
            // The engine keeps the clip open for play; drawing the waveform leaves no handle open.
            Process ls = Process.Start(new ProcessStartInfo("sh", "-c 'ls -l /proc/" + Process.GetCurrentProcess().Id + "/fd | grep -c " + dir + "/clip.wav'") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Equal("1", ls.StandardOutput.ReadToEnd().Trim());
        }

        // No keeps the button empty; Yes writes song.wav beside the MP3 and loads that, also over
        // a song.wav that failed to load as it was no wave.
        [Fact]
        public void Mp3IsConvertedToWavAfterTheQuestion()
        {
            string wav = Wav("song", 600);
            string mp3 = Path.ChangeExtension(wav, "mp3");
            Process.Start("lame", "--quiet -b 32 " + wav + " " + mp3).WaitForExit();
            File.Delete(wav);
            PlayerButton pb = Add(Start(), null);
            Assert.Equal("This is an MP3 file. Convert it to a WAV file?|", Harness.Answer(() => Harness.Click(pb, "LoadButton_Click"), mp3, "No"));
            Assert.Equal("1: ", Txt(pb, "TitelTextBox"));
            Assert.False(File.Exists(wav));
            File.WriteAllText(wav, "no wave");
            Harness.Answer(() => Harness.Click(pb, "LoadButton_Click"), wav, "OK");
            Harness.Answer(() => Harness.Click(pb, "LoadButton_Click"), mp3, "Yes");
            Assert.Equal("1: song", Txt(pb, "TitelTextBox"));
            Assert.Equal(wav, pb.getFilename());
            Play(pb);
            Assert.True(Harness.Until(() => !pb.isPlaying(), 3000));
            Assert.InRange(Played().Length / 2, 4800, 7500);
        }

        // Play, pause, resume up to the clip's end (remaining time shown); then play and stop.
        [Fact]
        public void PlayPauseStopShowTimesAndEndAtClipEnd()
        {
            PlayerButton pb = Add(Start(), Wav("clip", 2500));
            Play(pb);
            Assert.True(Harness.Until(() => Txt(pb, "TimeTextBox") == "1", 2000));
            Harness.Click(pb, "RemainTimeButton_Click");
            Assert.True(Harness.Until(() => Txt(pb, "TimeTextBox").StartsWith("- "), 500));
            Assert.Equal("- 1", Txt(pb, "TimeTextBox"));
            Harness.Click(pb, "BreakButton_Click");
            int n = Played().Length;
            Harness.Pump(300);
            Assert.True(pb.isPause());
            Assert.Equal(n, Played().Length);
            Harness.Click(pb, "BreakButton_Click");
            Assert.True(Harness.Until(() => !pb.isPlaying(), 3000));
            Harness.Pump(100);
            short[] s = Played();
            Assert.Equal(20000, s.Length / 2);
            Assert.Equal(19999, s[s.Length - 1]);
            Assert.Equal("- 2", Txt(pb, "TimeTextBox"));
            Assert.Equal(Color.WhiteSmoke, Get<Button>(pb, "PlaySignButton").BackColor);
            Play(pb);
            Harness.Pump(200);
            Do(pb, "StopButton_Click");
            Assert.False(pb.isPlaying());
            Assert.Equal("- 2", Txt(pb, "TimeTextBox"));
        }

        // Next needs a checked button to follow; with one, that button plays at this one's end, and
        // not at a stop run while nothing plays (as after a fade time is entered).
        [Fact]
        public void LoopAndNextModesAndSingleAgain()
        {
            Form main = Start();
            PlayerButton a = Add(main, Wav("a", 400));
            PlayerButton b = Add(main, Wav("b", 400));
            Do(a, "LoopPlayButton_Click");
            Play(a);
            Harness.Pump(1000);
            Assert.True(a.isPlaying());
            Do(a, "StopButton_Click");
            Assert.InRange(Played().Length / 2, 6400, 12000);
            Do(a, "NextPlayButton_Click");
            Assert.True(a.getButtonSettings().loop_play);
            Get<CheckedListBox>(a, "NextCheckListBox").SetItemChecked(0, true);
            Do(a, "NextPlayButton_Click");
            Do(a, "FadeInTextBox_Leave");
            Assert.False(b.isPlaying());
            Play(a);
            Assert.True(Harness.Until(() => b.isPlaying(), 2000));
            Assert.False(a.isPlaying());
            Assert.True(Harness.Until(() => !b.isPlaying(), 2000));
            Do(a, "SinglePlayButton_Click");
            Play(a);
            Assert.True(Harness.Until(() => !a.isPlaying(), 2000));
            Harness.Pump(300);
            Assert.False(b.isPlaying());
        }

        // Fades in and out over 400 ms; then a stop fades out over 400 ms and the next button (on
        // output 2) starts as the fade starts, or after it with the other choice.
        [Fact]
        public void FadesAndStopWithFadeStartNextAtFadeOrAfter()
        {
            Form main = Start();
            PlayerButton a = Add(main, Wav("a", 1000));
            PlayerButton b = Add(main, Wav("b", 1000));
            Get<TextBox>(a, "FadeInTextBox").Text = "400";
            Get<CheckBox>(a, "FadeInCheckBox").Checked = true;
            Harness.Pump(100);
            Get<TextBox>(a, "FadeOutTextBox").Text = "400";
            Get<CheckBox>(a, "FadeOutCheckBox").Checked = true;
            Fresh();
            Play(a);
            Assert.True(Harness.Until(() => !a.isPlaying(), 2000));
            short[] s = Played();
            Assert.InRange(s[2 * 800], 190, 210);
            Assert.Equal(4000, s[2 * 4000]);
            Assert.InRange(s[2 * 7200], 1, 3600);
            Do(b, "OutPageButton_Click");
            Get<ComboBox>(b, "OutputCombo").SelectedIndex = 1;
            Do(b, "OutputButton_Click");
            Get<CheckedListBox>(a, "NextCheckListBox").SetItemChecked(0, true);
            Do(a, "NextPlayButton_Click");
            Get<CheckBox>(a, "FadeInCheckBox").Checked = false;
            foreach (bool withFade in new[] { true, false })
            {
                Get<RadioButton>(a, withFade ? "FadeOutWithRadioButton" : "FadeOutNextRadioButton").Checked = true;
                Fresh();
                Play(a);
                Harness.Pump(200);
                Get<TrackBar>(a, "VolumeTrack").Value = withFade ? -1 : 0; // recalculates while the stop comes
                Harness.Click(a, "StopButton_Click");
                Harness.Pump(100);
                Assert.True(a.isPlaying());
                Assert.Equal(withFade, b.isPlaying());
                Assert.True(Harness.Until(() => !a.isPlaying(), 1000));
                Assert.True(Harness.Until(() => b.isPlaying(), 500));
                Do(b, "StopButton_Click");
                s = Played();
                Assert.Equal(0, s[s.Length - 2]);
                Assert.InRange(s.Length / 2, 4000, 6000);
            }
        }

        // Balance L 20 takes 20 dB more from the right channel.
        [Fact]
        public void VolumeAndBalanceSetTheChannelLevels()
        {
            PlayerButton pb = Add(Start(), Wav("clip", 800));
            Get<TrackBar>(pb, "VolumeTrack").Value = -6;
            Harness.Pump(100);
            Get<TrackBar>(pb, "BalanceTrack").Value = -20;
            Fresh();
            Assert.Equal("-6", Txt(pb, "VolumeText"));
            Assert.Equal("L 20", Txt(pb, "BalanceText"));
            Play(pb);
            Assert.True(Harness.Until(() => !pb.isPlaying(), 2000));
            short[] s = Played();
            Assert.Equal(2004, s[2 * 4000]);
            Assert.Equal(200, s[2 * 4000 + 1]);
        }

        [Fact]
        public void OutputDeviceTakesThePlay()
        {
            PlayerButton pb = Add(Start(), Wav("clip", 400));
            Do(pb, "OutPageButton_Click");
            ComboBox c = Get<ComboBox>(pb, "OutputCombo");
            Assert.Equal(new object[] { "Stand-in output 1", "Stand-in output 2" }, c.Items.Cast<object>());
            c.SelectedIndex = 1;
            Assert.True(Get<Button>(pb, "OutputButton").Enabled);
            Do(pb, "OutputButton_Click");
            Play(pb);
            Assert.True(Harness.Until(() => !pb.isPlaying(), 2000));
            Assert.Equal(6400, Played(1).Length);
            Assert.Empty(Played(0));
        }

        // 2 s on 310 px: 6.45 ms a pixel. In and out by the buttons at clicked positions, the in
        // marker dragged where it is drawn, then moved by the fine steps; play keeps to them.
        [Fact]
        public void InAndOutPointsByButtonDragAndFineSteps()
        {
            PlayerButton pb = Add(Start(), Wav("clip", 2000));
            Do(pb, "EditButton_Click");
            ClickWave(pb, 155);
            Do(pb, "EditIN_Click");
            ClickWave(pb, 232);
            Do(pb, "EditOUT_Click");
            PlayerButton.button_settings st = pb.getButtonSettings();
            Assert.Equal(999, st.in_position);
            Assert.Equal(504, st.out_position);
            Assert.Equal("0", Txt(pb, "TimeTextBox"));
            int x = Marker(pb);
            Assert.Equal(154, x);
            Mouse(pb, "Down", x);
            Mouse(pb, "Move", x - 31);
            Mouse(pb, "Up", x - 31);
            Assert.Equal(793, pb.getButtonSettings().in_position);
            Do(pb, "EditForward_Click");
            Do(pb, "EditFastBack_Click");
            Assert.Equal(703, pb.getButtonSettings().in_position);
            Fresh();
            Play(pb);
            Assert.True(Harness.Until(() => !pb.isPlaying(), 2000));
            short[] s = Played();
            Assert.InRange(s[0] / 8, 702, 704);
            Assert.InRange(s[s.Length - 1] / 8, 1494, 1496);
        }

        // 4 s with in at 503 and out at 3496 ms: the previews play 2 s from in, 2 s up to out, and
        // 1 s before out then from in. A click sets where play starts.
        [Fact]
        public void EditPreviewsAndStartPositionByClick()
        {
            PlayerButton pb = Add(Start(), Wav("clip", 4000));
            Do(pb, "EditButton_Click");
            ClickWave(pb, 39);
            Do(pb, "EditIN_Click");
            ClickWave(pb, 271);
            Do(pb, "EditOUT_Click");
            foreach (string[] p in new[] { new[] { "EditPlayStart_Click", "503" }, new[] { "EditPlayEnd_Click", "1496" }, new[] { "EditPlayLoop_Click", "2496" } })
            {
                Fresh();
                Harness.Click(pb, p[0]);
                Harness.Pump(300);
                Do(pb, "StopButton_Click");
                Assert.InRange(Played()[0] / 8, int.Parse(p[1]) - 2, int.Parse(p[1]) + 2);
            }
            ClickWave(pb, 155);
            Assert.Equal("1", Txt(pb, "TimeTextBox"));
            Fresh();
            Play(pb);
            Harness.Pump(300);
            Do(pb, "StopButton_Click");
            Assert.InRange(Played()[0] / 8, 1998, 2002);
        }

        // A double-click on the title offers the name alone to edit; key 13 is Enter, 27 Escape.
        static void Rename(PlayerButton pb, string name, char key)
        {
            TextBox t = Get<TextBox>(pb, "TitelTextBox");
            Harness.Call(pb, "TitelTextBox_MouseDoubleClick", t, new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            Assert.Equal(pb.getName(), t.SelectedText);
            t.Text = name;
            Harness.Call(pb, "TitelTextBox_KeyPress", t, new KeyPressEventArgs(key));
            Assert.True(t.ReadOnly);
        }

        // The new name reaches the other buttons' lists.
        [Fact]
        public void RenameByDoubleClickEnterKeepsEscapeDrops()
        {
            Form main = Start();
            PlayerButton a = Add(main, Wav("a", 400));
            PlayerButton b = Add(main, null);
            Rename(a, "Intro", (char)13);
            Assert.Equal("1: Intro", Txt(a, "TitelTextBox"));
            Assert.Equal("1: Intro", Get<CheckedListBox>(b, "NextCheckListBox").Items[0]);
            Rename(a, "Other", (char)27);
            Assert.Equal("1: Intro", Txt(a, "TitelTextBox"));
            Assert.Equal("Intro", a.getName());
        }

        [Fact]
        public void DeleteStopsAndRemovesTheButton()
        {
            Form main = Start();
            PlayerButton a = Add(main, Wav("a", 1000));
            PlayerButton b = Add(main, null);
            Play(a);
            Harness.Pump(100);
            Do(a, "DeleteButton_Click");
            Assert.False(a.isPlaying());
            Assert.Equal(new Control[] { b }, Harness.Get<TabControl>(main, "PlaylistControl").SelectedTab.Controls.Cast<Control>());
            Assert.Empty(Get<CheckedListBox>(b, "StartListBox").Items);
        }

        // A button with a name, loop mode, volume and an in point (dragged from the start) and an
        // out point (by button) is saved as reference, saved complete and loaded again each time.
        [Fact]
        public void SaveAndLoadBringBackTheButtonsPlay()
        {
            string wav = Wav("clip", 2000);
            string file = Path.Combine(dir, "show.evdevan");
            string folder = Directory.CreateDirectory(Path.Combine(dir, "audio")).FullName;
            Form main = Start();
            PlayerButton pb = Add(main, wav);
            Rename(pb, "Intro", (char)13);
            Do(pb, "LoopPlayButton_Click");
            Get<TrackBar>(pb, "VolumeTrack").Value = -6;
            Do(pb, "EditButton_Click");
            Mouse(pb, "Down", 1);
            Mouse(pb, "Move", 62);
            Mouse(pb, "Up", 62);
            ClickWave(pb, 232);
            Do(pb, "EditOUT_Click");
            Harness.Answer(() => Harness.Click(main, "SaveasMenuItem_Click"), file);
            foreach (string how in new[] { "SaveMenuItem_Click", "SaveCompleteMenuItem_Click" })
            {
                Harness.Answer(() => Harness.Click(main, how), file, "Yes");
                Harness.Answer(() => Harness.Click(main, "LoadMenuItem_Click"), file, "OK");
                Assert.Equal("ZaldeVan - show", main.Text);
                pb = (PlayerButton)Harness.Get<TabControl>(main, "PlaylistControl").TabPages[0].Controls[0];
                Assert.Equal("1: Intro", Txt(pb, "TitelTextBox"));
                Assert.True(pb.getButtonSettings().loop_play);
                Fresh();
                Play(pb);
                Harness.Pump(1500);
                Do(pb, "StopButton_Click");
                short[] s = Played();
                Assert.Equal(1603, s[0]);
                Assert.InRange(s.Max(), 5990, 6000);
                Harness.Get<FolderBrowserDialog>(main, "FolderDialog").SelectedPath = folder;
            }
            Assert.Equal(Path.Combine(folder, "clip.wav"), pb.getFilename());
        }

        static void Put(BinaryWriter w, object o)
        {
            byte[] b = o is string ? System.Text.Encoding.ASCII.GetBytes((string)o) : BitConverter.GetBytes((int)o);
            w.Write(b.Length);
            w.Write(b);
        }

        // Version 1 had no settings from in_activated on: the file holds the settings up to there,
        // and the later ones get the defaults of a new button.
        [Fact]
        public void OlderVersionFileLoadsWithDefaultsForLaterSettings()
        {
            string file = Path.Combine(dir, "old.evdevan");
            Form main = Start();
            PlayerButton.button_settings st = Add(main, null).getButtonSettings();
            st.loop_play = true;
            st.volume = -6;
            int len = (int)Marshal.OffsetOf(typeof(PlayerButton.button_settings), "in_activated");
            byte[] b = new byte[len];
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(st));
            Marshal.StructureToPtr(st, p, false);
            Marshal.Copy(p, b, 0, len);
            Marshal.FreeHGlobal(p);
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                foreach (object o in new object[] { "EVDEVAN_Player_Reference_File", 1, "<.-.-.TabPage.-.-.>", 0, "Old", "<.-.-.Button.-.-.>", "Referencebutton", 0 }) Put(w, o);
                w.Write(len);
                w.Write(b);
                foreach (object o in new object[] { "Cue", Wav("clip", 400), 10, 10, 0, 0, 0 }) Put(w, o);
            }
            Harness.Answer(() => Harness.Click(main, "LoadMenuItem_Click"), file);
            PlayerButton pb = (PlayerButton)Harness.Get<TabControl>(main, "PlaylistControl").TabPages[0].Controls[0];
            st = pb.getButtonSettings();
            Assert.Equal("1: Cue", Txt(pb, "TitelTextBox"));
            Assert.Equal(new object[] { true, -6, false, true, 2, -1, 127 }, new object[] { st.loop_play, st.volume, st.in_activated, st.start_next_with_fadeout, st.vox_start_type, st.midi_out_device, st.midi_out_play_velocity });
            Assert.True(Get<RadioButton>(pb, "FadeOutWithRadioButton").Checked);
        }

        // Below 310 ms the waveform has less than a millisecond a pixel.
        [Fact]
        public void ClipShorterThanTheWaveformLoadsAndPlays()
        {
            PlayerButton pb = Add(Start(), Wav("clip", 200));
            Assert.Equal("1: clip", Txt(pb, "TitelTextBox"));
            Play(pb);
            Assert.True(Harness.Until(() => !pb.isPlaying(), 2000));
            Assert.Equal(3200, Played().Length);
        }

        // Loop mode keeps a clicked start position; single and next mode have to as well.
        [Fact]
        public void ClickedStartHoldsWhenSwitchingToSingleOrNext()
        {
            Form main = Start();
            PlayerButton pb = Add(main, Wav("clip", 2000));
            Add(main, null);
            Get<CheckedListBox>(pb, "NextCheckListBox").SetItemChecked(0, true);
            foreach (string mode in new[] { "SinglePlayButton_Click", "NextPlayButton_Click" })
            {
                Do(pb, "LoopPlayButton_Click");
                ClickWave(pb, 155);
                Do(pb, mode);
                Fresh();
                Play(pb);
                Harness.Pump(200);
                Do(pb, "StopButton_Click");
                Assert.InRange(Played()[0] / 8, 998, 1000);
            }
        }

        // Before any play, with no out point stored, OUT has nothing to set (as IN at 0), nor has a
        // step of the out marker (at the clip end) past the clip end.
        [Fact]
        public void OutAtTheStartWithoutOutPointSetsNone()
        {
            PlayerButton pb = Add(Start(), Wav("clip", 400));
            Do(pb, "EditButton_Click");
            Do(pb, "EditOUT_Click");
            ClickWave(pb, 309);
            Do(pb, "EditForward_Click");
            Assert.Equal(-1, pb.getButtonSettings().out_position);
            Play(pb);
            Assert.True(Harness.Until(() => !pb.isPlaying(), 2000));
            Assert.Equal(6400, Played().Length);
        }
    }
}
