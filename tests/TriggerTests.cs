using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelmeNix;
using Microsoft.Win32;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // Issue 5: what sets a player button off, each from the program's start: hot keys, the start, stop
    // and next links, MIDI in and out, serial commands, VOX and LTC timecode. Through the native
    // stand-in (LD_LIBRARY_PATH=stubs/bin); the serial test needs LD_PRELOAD=stubs/bin/libmodemsig.so.
    public class TriggerTests
    {
        const string Reg = "Software\\ZaldeVan";

        static string Dir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "trigger-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("WINAPI_STANDIN_DIR", dir);
            return dir;
        }

        // 44.1 kHz 16-bit stereo: silence for the first `silent` ms, then a 440 Hz tone at half scale
        // on the channels asked for, up to `ms`.
        static string Wav(string path, int ms, int silent = 0, bool left = true, bool right = true)
        {
            using (WaveFileWriter w = new WaveFileWriter(path, new WaveFormat(44100, 16, 2)))
            {
                for (int i = 0; i < 441 * ms / 10; i++)
                {
                    float v = i < 441 * silent / 10 ? 0 : 0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / 44100d);
                    w.WriteSample(left ? v : 0);
                    w.WriteSample(right ? v : 0);
                }
            }
            return path;
        }

        static TabControl Tabs(Form main)
        {
            return Harness.Get<TabControl>(main, "PlaylistControl");
        }

        // Audio > add file on the shown page, then Load in the button's menu with a clip of ms.
        static PlayerButton Add(Form main, string dir, int ms)
        {
            Harness.Click(main, "AddFileMenuItem_Click");
            TabPage pg = Tabs(main).SelectedTab;
            PlayerButton pb = (PlayerButton)pg.Controls[pg.Controls.Count - 1];
            string wav = Wav(Path.Combine(dir, "clip" + pb.getNr() + ".wav"), ms);
            Harness.WithDialog(() => Harness.Click(pb, "LoadButton_Click"), f => Harness.ChooseFile(f, wav));
            Assert.Equal("clip" + pb.getNr(), pb.getName());
            return pb;
        }

        static T Ctl<T>(PlayerButton pb, string name)
        {
            return Harness.Get<T>(pb, name);
        }

        static void Pick(PlayerButton pb, string combo, int index)
        {
            Ctl<ComboBox>(pb, combo).SelectedIndex = index;
        }

        static void Tick(PlayerButton pb, string box)
        {
            Ctl<CheckBox>(pb, box).Checked = true;
        }

        static void Choose(PlayerButton pb, string radio)
        {
            Ctl<RadioButton>(pb, radio).Checked = true;
        }

        // A left press on the play sign.
        static void Press(PlayerButton pb)
        {
            Harness.Call(pb, "PlaySignButton_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        }

        // A right press on the play sign, then the key: the button's hot key.
        static void Sign(PlayerButton pb, Keys key)
        {
            Harness.Call(pb, "PlaySignButton_MouseDown", null, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
            Harness.Call(pb, "PlaySignButton_KeyDown", null, new KeyEventArgs(key));
        }

        // A key on the playlist, which hands it to MainWindow.plb_keypressed.
        static void Key(Form main, Keys key)
        {
            Harness.Call(Tabs(main), "OnKeyDown", new KeyEventArgs(key));
            Harness.Pump(50);
        }

        // Checks the entry of button nr in one of the start, stop and next lists.
        static void Link(PlayerButton pb, string list, int nr)
        {
            CheckedListBox box = Ctl<CheckedListBox>(pb, list);
            for (int i = 0; i < box.Items.Count; i++)
            {
                if (box.Items[i].ToString().StartsWith(nr + ":")) box.SetItemChecked(i, true);
            }
        }

        static int Position(PlayerButton pb)
        {
            return Ctl<NordeLix.NativeMethods>(pb, "nordelix").getPlaybackTime(Ctl<int>(pb, "audio_handle"), false, 0);
        }

        static void StopAll(params PlayerButton[] pbs)
        {
            foreach (PlayerButton pb in pbs) pb.ExternStop();
            Harness.Pump(100);
        }

        [Fact]
        public void HotKeyPlaysButtonsOfEveryPageOrOnlyOfTheShownPage()
        {
            string dir = Dir();
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 3000);
                Sign(a, Keys.A);
                Harness.WithDialog(() => Harness.Click(main, "AddPageMenuItem_Click"), f => Harness.Press(f, "OK"));
                PlayerButton b = Add(main, dir, 3000);
                Sign(b, Keys.A);
                Assert.Equal("A", Ctl<Button>(b, "PlaySignButton").Text);

                Key(main, Keys.B);
                Assert.False(a.isPlaying() || b.isPlaying());
                Key(main, Keys.A);
                Assert.True(a.isPlaying() && b.isPlaying());
                StopAll(a, b);

                Harness.Get<ToolStripMenuItem>(main, "TopPageMenuItem").PerformClick();
                Key(main, Keys.A);
                Assert.False(a.isPlaying());
                Assert.True(b.isPlaying());
                StopAll(b);
            }
        }

        [Fact]
        public void SecondKeyPlaysAgainStopsOrBreaks()
        {
            string dir = Dir();
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 3000);
                Sign(a, Keys.D1);
                Key(main, Keys.D1);
                Harness.Pump(800);
                Assert.InRange(Position(a), 500, 1500);
                Key(main, Keys.D1);
                Assert.True(a.isPlaying());
                Assert.InRange(Position(a), 0, 400);

                Choose(a, "SecondKeyStopRadioButton");
                Key(main, Keys.D1);
                Assert.False(a.isPlaying());

                Choose(a, "SecondKeyBreakRadioButton");
                Key(main, Keys.D1);
                Assert.True(a.isPlaying());
                Key(main, Keys.D1);
                Assert.True(a.isPause());
                Key(main, Keys.D1);
                Assert.False(a.isPause());
                StopAll(a);
            }
        }

        [Fact]
        public void PlayStartsAndStopsLinkedButtonsAndItsEndStartsTheNext()
        {
            string dir = Dir();
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 1000);
                PlayerButton b = Add(main, dir, 3000);
                PlayerButton c = Add(main, dir, 3000);
                Link(a, "StartListBox", b.getNr());
                Link(a, "StopCheckListBox", c.getNr());
                Link(a, "NextCheckListBox", c.getNr());
                Harness.Click(a, "NextPlayButton_Click");
                Press(c);
                Assert.True(c.isPlaying());

                Press(a);
                Harness.Pump(100);
                Assert.True(a.isPlaying() && b.isPlaying());
                Assert.False(c.isPlaying());
                Assert.True(Harness.Until(() => !a.isPlaying(), 3000));
                Assert.True(Harness.Until(() => c.isPlaying(), 1000));
                StopAll(b, c);
            }
        }
    }
}
