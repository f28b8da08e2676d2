using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelmeNix;
using Microsoft.Win32;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // What sets a player button off, each from the program's start: hot keys, the start, stop
    // and next links, MIDI in and out, serial commands, VOX and LTC timecode. Through the native
    // stand-in (LD_LIBRARY_PATH=stubs/bin); the serial test needs LD_PRELOAD=stubs/bin/libmodemsig.so.
    public class TriggerTests : IDisposable
    {
        /// <summary>
        /// The registry key of the program's options, given to the MIDI state calls and opened for
        /// the serial settings.
        /// </summary>
        const string Reg = "Software\\ZaldeVan";
        // The stand-in's folder of this test: clips, wave in, and what the devices played.
        readonly string dir = Dir();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static string Dir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "trigger-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("WINAPI_STANDIN_DIR", dir);
            // Mono's file dialog opens on the desktop folder and stops at a message box without it.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            return dir;
        }

        // 44.1 kHz 16-bit stereo: silence for the first `silent` ms, then a 440 Hz tone at half scale
        // on the channels asked for, up to `ms`.
        static string Wav(string path, int ms, int silent = 0, bool left = true, bool right = true)
        {
            using (WaveFileWriter w = new WaveFileWriter(path, new WaveFormat(44100, 16, 2)))
            {
                // 441*ms/10 is 44.1 frames per ms, multiplied before the division so no fraction
                // is lost; 3000 ms gives 132300 frames.
                for (int i = 0; i < 441 * ms / 10; i++)
                {
                    // With silent = 400 the first 17640 frames are zero.
                    float v = i < 441 * silent / 10 ? 0 : 0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / 44100d);
                    // Left then right: one stereo frame per pass.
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
            // The new button is taken as the last control of the selected page.
            PlayerButton pb = (PlayerButton)pg.Controls[pg.Controls.Count - 1];
            // Named by the button's number, so each button in a test loads its own file.
            string wav = Wav(Path.Combine(dir, "clip" + pb.getNr() + ".wav"), ms);
            Harness.WithDialog(() => Harness.Click(pb, "LoadButton_Click"), f => Harness.ChooseFile(f, wav));
            // Loading names the button after the file without its extension.
            Assert.Equal("clip" + pb.getNr(), pb.getName());
            return pb;
        }

        static T Ctl<T>(PlayerButton pb, string name)
        {
            return Harness.Get<T>(pb, name);
        }

        // A user's choices in the button's menu, each with a moment after it.
        static void Pick(PlayerButton pb, string combo, int index)
        {
            Ctl<ComboBox>(pb, combo).SelectedIndex = index;
            // The pump lets the change's handlers run before the next step.
            Harness.Pump(20);
        }

        static void Tick(PlayerButton pb, string box)
        {
            Ctl<CheckBox>(pb, box).Checked = true;
            Harness.Pump(20);
        }

        static void Choose(PlayerButton pb, string radio)
        {
            Ctl<RadioButton>(pb, radio).Checked = true;
            Harness.Pump(20);
        }

        // A left press on the play sign.
        static void Press(PlayerButton pb)
        {
            // The private handler is called directly, with a null sender.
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
            // The TabControl's protected OnKeyDown is called directly, as a real key would reach
            // it.
            Harness.Call(Tabs(main), "OnKeyDown", new KeyEventArgs(key));
            Harness.Pump(50);
        }

        // Checks the entry of button nr in one of the start, stop and next lists.
        static void Link(PlayerButton pb, string list, int nr)
        {
            CheckedListBox box = Ctl<CheckedListBox>(pb, list);
            for (int i = 0; i < box.Items.Count; i++)
            {
                // Entries read "nr: title"; the colon keeps nr 1 from matching entry 13.
                if (box.Items[i].ToString().StartsWith(nr + ":")) box.SetItemChecked(i, true);
            }
        }

        // Options > MIDI: the stand-in's MIDI in and out on; the action puts back their earlier state.
        static Action MidiOn(Form main, out EVDEVAN_Midi.Midi midi)
        {
            // The local copy m is what the lambda captures, because an out parameter cannot be
            // used inside a lambda.
            EVDEVAN_Midi.Midi m = midi = Harness.Get<EVDEVAN_Midi.Midi>(main, "evdevan_midi");
            string inname = "Stand-in MIDI in 1", outname = "Stand-in MIDI out 1";
            // A state of 1 means enabled; these earlier states are what the returned action
            // restores.
            bool inwas = m.m_data.midi_in_enabled[Array.IndexOf(m.m_data.midi_in_names, inname)] == 1;
            bool outwas = m.m_data.midi_out_enabled[Array.IndexOf(m.m_data.midi_out_names, outname)] == 1;
            Assert.True(m.ChangeMidiInState(inname, true, Reg));
            Assert.True(m.ChangeMidiOutState(outname, true, Reg));
            return () =>
            {
                m.ChangeMidiInState(inname, inwas, Reg);
                m.ChangeMidiOutState(outname, outwas, Reg);
            };
        }

        // The button's MIDI in from the stand-in, on: play, stop and break on these keys.
        static void MidiIn(PlayerButton pb, int play, int stop, int brk)
        {
            Harness.Click(pb, "SettingsMenuButton_Click");
            // The device is chosen by the index of its name in the combo.
            Pick(pb, "MidiInDeviceCombo", Ctl<ComboBox>(pb, "MidiInDeviceCombo").Items.IndexOf("Stand-in MIDI in 1"));
            Tick(pb, "MidiEnableCheckBox");
            Pick(pb, "PlayValueCombo", play);
            Pick(pb, "StopValueCombo", stop);
            Pick(pb, "BreakValueCombo", brk);
        }

        // The LTC frames on the left channel of 16-bit stereo, each as "sample hh:mm:ss:ff": a level
        // change at every bit edge and one more in the middle of a 1 (bi-phase mark); a frame's 64
        // bits are followed by the sync word.
        static List<string> Ltc(byte[] raw, int fps)
        {
            // bits holds each decoded bit, and at holds the sample where that bit began.
            List<int> bits = new List<int>(), at = new List<int>();
            int edge = 0, start = 0;
            bool half = false;
            // i counts stereo frames of 4 bytes; the left sample of frame i is at byte 4*i.
            for (int i = 1; i < raw.Length / 4; i++)
            {
                // Only a change of sign on the left channel counts as an edge.
                if ((BitConverter.ToInt16(raw, 4 * i) < 0) == (BitConverter.ToInt16(raw, 4 * i - 4) < 0)) continue;
                // A bit lasts 44100/fps/80 samples: at 30 fps that is 18.375, and a run longer
                // than three quarters of it (13.8) is a whole bit cell, a 0.
                bool longrun = i - edge > 0.75 * 44100 / fps / 80;
                edge = i;
                // A short run is half a cell: the first one is remembered, and the second
                // completes a 1.
                if (!longrun && !half)
                {
                    half = true;
                    continue;
                }
                bits.Add(longrun ? 0 : 1);
                // A bit starts at the edge where the previous bit ended.
                at.Add(start);
                start = i;
                half = false;
            }
            string sync = "0011111111111101", all = string.Concat(bits);
            List<string> frames = new List<string>();
            // The search starts at 64 so that each match has a whole frame of bits before it.
            for (int j = all.IndexOf(sync, 64); j != -1; j = all.IndexOf(sync, j + 1))
            {
                // Fields are sent least significant bit first, so the bits are reversed before
                // being read in base 2: the bits 0010 give 4.
                Func<int, int, int> bcd = (from, n) => Convert.ToInt32(new string(all.Substring(j - 64 + from, n).Reverse().ToArray()), 2);
                // Units and tens sit at bits 48/56 for hours, 32/40 for minutes, 16/24 for seconds
                // and 0/8 for frames; the line starts with the sample of the frame's first bit.
                frames.Add(string.Format("{0} {1:00}:{2:00}:{3:00}:{4:00}", at[j - 64], bcd(48, 4) + 10 * bcd(56, 2),
                    bcd(32, 4) + 10 * bcd(40, 3), bcd(16, 4) + 10 * bcd(24, 3), bcd(0, 4) + 10 * bcd(8, 2)));
            }
            return frames;
        }

        static int Position(PlayerButton pb)
        {
            // The button's private NativeMethods and audio handle are read by name; the tests
            // treat the result as milliseconds.
            return Ctl<NordeLix.NativeMethods>(pb, "nordelix").getPlaybackTime(Ctl<int>(pb, "audio_handle"), false, 0);
        }

        static void StopAll(params PlayerButton[] pbs)
        {
            // Each button is stopped as if from outside, then the pump lets the stops take effect.
            foreach (PlayerButton pb in pbs) pb.ExternStop();
            Harness.Pump(100);
        }

        [Fact]
        public void HotKeyPlaysButtonsOfEveryPageOrOnlyOfTheShownPage()
        {
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 3000);
                Sign(a, Keys.A);
                // The new page is confirmed with OK and becomes the shown page, where the next Add
                // puts b.
                Harness.WithDialog(() => Harness.Click(main, "AddPageMenuItem_Click"), f => Harness.Press(f, "OK"));
                PlayerButton b = Add(main, dir, 3000);
                // Both buttons, on different pages, get the same hot key A.
                Sign(b, Keys.A);
                // The play sign shows the hot key's letter.
                Assert.Equal("A", Ctl<Button>(b, "PlaySignButton").Text);

                // No button has B, so nothing plays.
                Key(main, Keys.B);
                Assert.False(a.isPlaying() || b.isPlaying());
                // By default, A plays the buttons of every page.
                Key(main, Keys.A);
                Assert.True(a.isPlaying() && b.isPlaying());
                StopAll(a, b);

                // After this item is clicked, only the shown page, which holds b, answers the key.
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
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 3000);
                Sign(a, Keys.D1);
                Key(main, Keys.D1);
                // About 800 ms into the 3 s clip.
                Harness.Pump(800);
                Assert.InRange(Position(a), 500, 1500);
                // By default a second press starts the clip again from the beginning.
                Key(main, Keys.D1);
                Assert.True(a.isPlaying());
                Assert.InRange(Position(a), 0, 400);

                Choose(a, "SecondKeyStopRadioButton");
                Key(main, Keys.D1);
                Assert.False(a.isPlaying());

                Choose(a, "SecondKeyBreakRadioButton");
                // In break mode the key plays, then pauses, then resumes.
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
            using (Form main = Harness.StartMain())
            {
                // a lasts one second, so its end comes during the test.
                PlayerButton a = Add(main, dir, 1000);
                PlayerButton b = Add(main, dir, 3000);
                PlayerButton c = Add(main, dir, 3000);
                Link(a, "StartListBox", b.getNr());
                Link(a, "StopCheckListBox", c.getNr());
                // c is both stopped when a plays and started when a ends.
                Link(a, "NextCheckListBox", c.getNr());
                Harness.Click(a, "NextPlayButton_Click");
                // c plays first so that a's stop link can be seen.
                Press(c);
                Assert.True(c.isPlaying());

                Press(a);
                Harness.Pump(100);
                Assert.True(a.isPlaying() && b.isPlaying());
                Assert.False(c.isPlaying());
                // a ends after about one second, and only then may the next link start c.
                Assert.True(Harness.Until(() => !a.isPlaying(), 3000));
                Assert.True(Harness.Until(() => c.isPlaying(), 1000));
                StopAll(b, c);
            }
        }

        [Fact]
        public void LinksFollowDeletedAndRenamedButtons()
        {
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 3000);
                PlayerButton b = Add(main, dir, 3000);
                PlayerButton c = Add(main, dir, 3000);
                // b is deleted before linking, so only c is left in a's lists.
                Harness.Click(b, "DeleteButton_Click");
                Link(a, "StartListBox", c.getNr());
                // A double click starts editing the title, and Enter commits it.
                Harness.Call(c, "TitelTextBox_MouseDoubleClick", null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                Ctl<TextBox>(c, "TitelTextBox").Text = "Intro";
                Harness.Call(c, "TitelTextBox_KeyPress", null, new KeyPressEventArgs('\r'));
                CheckedListBox starts = Ctl<CheckedListBox>(a, "StartListBox");
                // The entry keeps c's number 3 and shows its new title, still checked.
                Assert.Equal(new object[] { "3: Intro" }, starts.Items.Cast<object>().ToArray());
                Assert.True(starts.GetItemChecked(0));
                Press(a);
                Assert.True(Harness.Until(() => c.isPlaying(), 1000));
                StopAll(a, c);
            }
        }

        [Fact]
        public void MidiInPlaysAtTheVelocitysVolumeBreaksAndStops()
        {
            using (Form main = Harness.StartMain())
            {
                EVDEVAN_Midi.Midi midi;
                Action restore = MidiOn(main, out midi);
                try
                {
                    PlayerButton a = Add(main, dir, 3000);
                    MidiIn(a, 60, 61, 62);
                    Tick(a, "PlayVelocityCheck");
                    // Note On 60 with velocity 64 on channel 3 (any channel): 20 log(64/127) = -5.95 dB.
                    midi.Send_Midi_Data(0, 2, 60, 64, 0);
                    Assert.True(Harness.Until(() => a.isPlaying(), 1000));
                    // -5.95 dB shows as -5, with the fraction dropped.
                    Assert.Equal(-5, Ctl<TrackBar>(a, "VolumeTrack").Value);
                    Assert.Equal(-5, Ctl<NordeLix.NativeMethods>(a, "nordelix").getLeftVolume(Ctl<int>(a, "audio_handle")));
                    // Key 62, the break key, pauses; key 61 below stops.
                    midi.Send_Midi_Data(0, 0, 62, 100, 0);
                    Assert.True(Harness.Until(() => a.isPause(), 1000));
                    midi.Send_Midi_Data(0, 0, 61, 100, 0);
                    Assert.True(Harness.Until(() => !a.isPlaying(), 1000));
                }
                finally
                {
                    restore();
                }
            }
        }

        [Fact]
        public void MidiOutOnPlayAndStopSetsOffAnotherButtonThroughTheLoop()
        {
            using (Form main = Harness.StartMain())
            {
                EVDEVAN_Midi.Midi midi;
                Action restore = MidiOn(main, out midi);
                try
                {
                    PlayerButton a = Add(main, dir, 3000);
                    MidiIn(a, 60, 61, 62);
                    // With index 1, a's stop key answers the Note Off that b sends when it stops
                    // below.
                    Pick(a, "StopDirectionCombo", 1);
                    PlayerButton b = Add(main, dir, 3000);
                    Harness.Click(b, "SettingsMenuButton_Click");
                    Pick(b, "MidiOutDeviceCombo", Ctl<ComboBox>(b, "MidiOutDeviceCombo").Items.IndexOf("Stand-in MIDI out 1"));
                    // b sends Note On key 60 on channel index 0 when it plays, and Note Off key 61
                    // at velocity 64 on channel index 15 when it stops.
                    Tick(b, "MidiOutPlayEnableCheckBox");
                    Pick(b, "MidiOutPlayTypeCombo", 0);
                    Pick(b, "MidiOutPlayChannelCombo", 0);
                    Pick(b, "MidiOutPlayValueCombo", 60);
                    Tick(b, "MidiOutStopEnableCheckBox");
                    Pick(b, "MidiOutStopTypeCombo", 1);
                    Pick(b, "MidiOutStopChannelCombo", 15);
                    Pick(b, "MidiOutStopValueCombo", 61);
                    Pick(b, "MidiOutStopVelocityCombo", 64);

                    Press(b);
                    Assert.True(Harness.Until(() => a.isPlaying(), 1000));
                    Harness.Click(b, "StopButton_Click");
                    Assert.True(Harness.Until(() => !a.isPlaying(), 1000));
                    // Each line is a packed message in hex: 7F3C90 is Note On (0x90) key 60 (0x3C)
                    // velocity 127; 403D8F is Note Off on channel 16 (0x8F) key 61 (0x3D) velocity
                    // 64.
                    Assert.Equal(new[] { "7F3C90", "403D8F" }, File.ReadAllLines(Path.Combine(dir, "midiout0.txt")));
                }
                finally
                {
                    restore();
                }
            }
        }

        [Fact]
        public void MidiInTakesOnlyItsChannelAndDirection()
        {
            using (Form main = Harness.StartMain())
            {
                EVDEVAN_Midi.Midi midi;
                Action restore = MidiOn(main, out midi);
                try
                {
                    PlayerButton a = Add(main, dir, 3000);
                    MidiIn(a, 60, 61, 62);
                    Pick(a, "PlayChannelCombo", 2);
                    Pick(a, "PlayDirectionCombo", 1);
                    // A press on channel argument 1 and a type 1 message on channel argument 0
                    // must both leave the button still.
                    midi.Send_Midi_Data(0, 1, 60, 100, 0);
                    midi.Send_Midi_Data(1, 0, 60, 100, 0);
                    Harness.Pump(300);
                    Assert.False(a.isPlaying());
                    // Note On with velocity 0 is a key release.
                    midi.Send_Midi_Data(0, 1, 60, 0, 0);
                    Assert.True(Harness.Until(() => a.isPlaying(), 1000));
                    StopAll(a);
                }
                finally
                {
                    restore();
                }
            }
        }

        [Fact]
        public void VoxPlaysWhileVoiceOrAtVoiceOrTogglesAtVoice()
        {
            // Wave in 0, looped: 0.4 s silence, then 0.4 s of voice level.
            Wav(Path.Combine(dir, "wavein0.wav"), 800, 400);
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 4000);
                // vox_real_value, read by name, is the button's live detection state.
                Func<bool> voice = () => Harness.Get<bool>(a, "vox_real_value");
                Pick(a, "VoxAudioDeviceCombo", 0);
                // This click turns VOX on; the one in finally turns it off again.
                Harness.Click(a, "VoxButton_Click");
                try
                {
                    // In the default mode the button plays during voice and stops in the silence
                    // that follows.
                    Assert.True(Harness.Until(() => a.isPlaying(), 2000));
                    Assert.True(Harness.Until(() => !a.isPlaying(), 1500));

                    Choose(a, "VoxPulseOn");
                    Assert.True(Harness.Until(() => a.isPlaying(), 2000));
                    // In VoxPulseOn mode the button keeps playing after the voice has ended.
                    Assert.True(Harness.Until(() => !voice(), 1500));
                    Harness.Pump(200);
                    Assert.True(a.isPlaying());
                    StopAll(a);

                    Choose(a, "VoxPulseOnOff");
                    Assert.True(Harness.Until(() => a.isPlaying(), 2000));
                    // In VoxPulseOnOff mode the end of voice does not stop it; the next burst,
                    // after 0.4 s of silence, does.
                    Assert.True(Harness.Until(() => !voice(), 1500));
                    Harness.Pump(200);
                    Assert.True(a.isPlaying());
                    Assert.True(Harness.Until(() => !a.isPlaying(), 1500));
                }
                finally
                {
                    Harness.Click(a, "VoxButton_Click");
                }
            }
        }

        [Fact]
        public void VoxListensOnTheChosenChannel()
        {
            // The tone is on the right channel only; the left is silent.
            Wav(Path.Combine(dir, "wavein0.wav"), 1000, 0, false, true);
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 3000);
                Pick(a, "VoxAudioDeviceCombo", 0);
                Harness.Click(a, "VoxButton_Click");
                try
                {
                    Harness.Pump(600);
                    // The default channel hears only the silent left, so nothing plays within 600
                    // ms.
                    Assert.False(a.isPlaying());
                    Choose(a, "VoxRightRadioButton");
                    Assert.True(Harness.Until(() => a.isPlaying(), 1500));
                }
                finally
                {
                    Harness.Click(a, "VoxButton_Click");
                    StopAll(a);
                }
            }
        }

        [Fact]
        public void TimecodeGoesOutOnTheTcDeviceFromTheStartTimeAndTheClipAfterThePreroll()
        {
            using (Form main = Harness.StartMain())
            {
                PlayerButton a = Add(main, dir, 3000);
                Harness.Click(a, "MenuButton_Click");
                // Timecode on device 1 is recorded as waveout1.raw.
                Pick(a, "TCOutComboBox", 1);
                Tick(a, "TCEnableCheckBox");
                Choose(a, "RadioButton30df");
                Ctl<TextBox>(a, "TCHourTextBox").Text = "1";
                Ctl<TextBox>(a, "TCMinTextBox").Text = "2";
                Ctl<TextBox>(a, "TCSecTextBox").Text = "3";
                Ctl<TextBox>(a, "TCFrameTextBox").Text = "0";
                // Leave checks the entered time and rewrites it in its two-digit form.
                Harness.Call(a, "MTCtrlTimecode_Leave", null, EventArgs.Empty);
                // Drop-frame skips frames 0 and 1 only at second 0 of a minute not divisible by ten.
                Assert.Equal("00", Ctl<TextBox>(a, "TCFrameTextBox").Text);
                Choose(a, "RadioButton30");
                // At 30 non-drop, frame 4 is kept, giving the start 01:02:03:04 checked below.
                Ctl<TextBox>(a, "TCFrameTextBox").Text = "4";
                Harness.Call(a, "MTCtrlTimecode_Leave", null, EventArgs.Empty);
                Harness.Pump(20);
                // Preroll index 1 gives the second of silence checked at the end.
                Pick(a, "PrerollCombo", 1);
                Press(a);
                string played = Path.Combine(dir, "waveout0.raw");
                // More than 1.2 s recorded means 1.2 × 44100 × 4 = 211680 bytes.
                Assert.True(Harness.Until(() => File.Exists(played) && new FileInfo(played).Length > 1.2 * 44100 * 4, 3000));
                StopAll(a);
            }
            // Decoded after the form is gone, so the record is complete.
            List<string> tc = Ltc(File.ReadAllBytes(Path.Combine(dir, "waveout1.raw")), 30);
            // The start time from the first sample on, a second later at 30 frames per second.
            Assert.Equal("0 01:02:03:04", tc[0]);
            // tc[30] is 30 frames after the first: 01:02:03:04 plus one second.
            Assert.EndsWith(" 01:02:04:04", tc[30]);
            // That frame starts within two samples of 44100, one second in.
            Assert.InRange(int.Parse(tc[30].Split(' ')[0]), 44100 - 2, 44100 + 2);
            // The clip on its own device after the second of preroll.
            byte[] audio = File.ReadAllBytes(Path.Combine(dir, "waveout0.raw"));
            // The first 176400 bytes of device 0, one second, are all zero.
            Assert.Equal(-1, Array.FindIndex(audio, 0, 44100 * 4, v => v != 0));
            // The next 4410 bytes, about 25 ms, hold sound.
            Assert.True(audio.Skip(44100 * 4).Take(4410).Any(v => v != 0));
        }

        [Fact]
        public void SerialCommandsAreLearnedAndThenPlayAndStop()
        {
            string tty = Path.Combine(dir, "tty");
            // socat links two raw ptys as ttyA and ttyB in the folder: the program opens A, and
            // the test writes into B.
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + tty + "A pty,raw,echo=0,link=" + tty + "B");
            // Options > serial: the port, two-byte commands, one stop bit, on.
            string[] names = { "ComPort", "CmdLength", "StopBits", "SerialEnabled" };
            RegistryKey key = Registry.CurrentUser.CreateSubKey(Reg);
            // The earlier values are kept for the finally block; null means the value was absent.
            object[] old = names.Select(n => key.GetValue(n)).ToArray();
            object[] ours = { tty + "A", 2, "One", "True" };
            try
            {
                // socat creates its links a moment after it starts.
                Assert.True(Harness.Until(() => File.Exists(tty + "B"), 5000));
                for (int i = 0; i < names.Length; i++) key.SetValue(names[i], ours[i]);
                Form main = null;
                // A port that does not open is told in a message box.
                Harness.WithDialog(() => main = Harness.StartMain(), f => Harness.Press(f, "OK"));
                using (main)
                using (FileStream port = new FileStream(tty + "B", FileMode.Open, FileAccess.Write))
                {
                    Action<string> send = text =>
                    {
                        // ASCII gives one byte per character, so text.Length is the byte count.
                        port.Write(System.Text.Encoding.ASCII.GetBytes(text), 0, text.Length);
                        port.Flush();
                    };
                    PlayerButton a = Add(main, dir, 3000);
                    Harness.Click(a, "MenuButton_Click");
                    Tick(a, "SerialReadStartCheckBox");
                    send("S1");
                    // "S1" is learned as its bytes 0x53 0x31 in hex, padded with zeros to
                    // 53310000.
                    Assert.True(Harness.Until(() => Ctl<TextBox>(a, "SerialStartEdit").Text == "53310000", 2000));
                    Tick(a, "SerialReadStopCheckBox");
                    send("T1");
                    // 'T' is 0x54, so "T1" becomes 54310000.
                    Assert.True(Harness.Until(() => Ctl<TextBox>(a, "SerialStopEdit").Text == "54310000", 2000));
                    // Learning a command does not play it.
                    Assert.False(a.isPlaying());

                    // From now on the learned commands trigger: S1 plays and T1 stops.
                    Tick(a, "SerialEnableCheckBox");
                    send("S1");
                    Assert.True(Harness.Until(() => a.isPlaying(), 2000));
                    send("T1");
                    Assert.True(Harness.Until(() => !a.isPlaying(), 2000));
                    main.Close();
                }
            }
            finally
            {
                for (int i = 0; i < names.Length; i++)
                {
                    // false keeps DeleteValue from throwing when the value is missing.
                    if (old[i] == null) key.DeleteValue(names[i], false);
                    else key.SetValue(names[i], old[i]);
                }
                key.Close();
                // Killing socat removes the ptys.
                socat.Kill();
            }
        }
    }
}
