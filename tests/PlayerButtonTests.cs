using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelmeNix;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    public class PlayerButtonTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "pbtest" + Guid.NewGuid().ToString("N"));
        readonly List<Form> windows = new List<Form>();

        public PlayerButtonTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("WINAPI_STANDIN_DIR", dir);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir);
        }

        public void Dispose()
        {
            foreach (Form f in windows) f.Dispose();
        }

        static void Log(string s) { File.AppendAllText("/tmp/pbt/log", s + "\n"); }

        // 8 kHz 16-bit stereo; each sample is its frame number, so a played sample / 8 is its ms.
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

        short[] Played(int device)
        {
            string f = Path.Combine(dir, "waveout" + device + ".raw");
            if (!File.Exists(f)) return new short[0];
            byte[] b = File.ReadAllBytes(f);
            short[] s = new short[b.Length / 2];
            Buffer.BlockCopy(b, 0, s, 0, s.Length * 2);
            return s;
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
            if (wav != null) Harness.WithDialog(() => Harness.Click(pb, "LoadButton_Click"), f => Harness.ChooseFile(f, wav));
            return pb;
        }

        static void Play(PlayerButton pb)
        {
            Harness.Call(pb, "PlaySignButton_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
        }

        static string Text(Control pb, string box)
        {
            return Harness.Get<Control>(pb, box).Text;
        }

        [Fact]
        public void Explore()
        {
            Form main = Start();
            PlayerButton pb = Add(main, Wav("short", 200));
            Log("short title " + Text(pb, "TitelTextBox") + " time " + Text(pb, "TimeTextBox"));
            PlayerButton a = Add(main, Wav("a", 600));
            PlayerButton b = Add(main, Wav("b", 600));
            Log("a " + Text(a, "TitelTextBox") + " b " + Text(b, "TitelTextBox") + " next items " + string.Join(",", Harness.Get<CheckedListBox>(a, "NextCheckListBox").Items.Cast<object>()));
            Harness.Click(a, "LoopPlayButton_Click");
            Play(a);
            Harness.Pump(1500);
            Log("loop playing " + a.isPlaying() + " frames " + Played(0).Length / 2);
            Harness.Click(a, "StopButton_Click");
            Log("stopped " + a.isPlaying());
            CheckedListBox nx = Harness.Get<CheckedListBox>(a, "NextCheckListBox");
            nx.SetItemChecked(nx.Items.Count - 1, true);
            Harness.Click(a, "NextPlayButton_Click");
            Play(a);
            Harness.Until(() => !a.isPlaying(), 2000);
            Harness.Pump(100);
            Log("next: a " + a.isPlaying() + " b " + b.isPlaying());
            Harness.Until(() => !b.isPlaying(), 2000);
        }
    }
}
