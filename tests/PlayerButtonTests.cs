using System;
using System.IO;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class PlayerButtonTests
    {
        readonly ITestOutputHelper o;
        public PlayerButtonTests(ITestOutputHelper o) { this.o = o; }

        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pbtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("WINAPI_STANDIN_DIR", dir);
            return dir;
        }

        static string Wav(string dir, string name, int rate, int channels, double seconds)
        {
            string path = Path.Combine(dir, name + ".wav");
            using (WaveFileWriter w = new WaveFileWriter(path, new WaveFormat(rate, 16, channels)))
            {
                int n = (int)(rate * seconds);
                for (int i = 0; i < n; i++)
                    for (int c = 0; c < channels; c++)
                        w.WriteSample((i % 2 == 0 ? 1 : -1) * 0.5f);
            }
            return path;
        }

        static Control AddButton(Form main)
        {
            Harness.Click(main, "AddFileMenuItem_Click");
            TabControl tc = Harness.Get<TabControl>(main, "PlaylistControl");
            foreach (Control c in tc.SelectedTab.Controls)
                if (c.Name == "BelmeNix") return c;
            return null;
        }

        static void Load(Control pb, string file)
        {
            Harness.WithDialog(() => Harness.Click(pb, "LoadButton_Click"), f => Harness.ChooseFile(f, file));
        }

        [Fact]
        public void Explore()
        {
            string dir = NewDir();
            string wav = Wav(dir, "clip", 8000, 2, 0.5);
            using (Form main = Harness.StartMain())
            {
                Control pb = AddButton(main);
                File.AppendAllText("/tmp/pbt/log", "added\n");
                Load(pb, wav);
                File.AppendAllText("/tmp/pbt/log", "loaded\n");
                o.WriteLine("title " + Harness.Get<TextBox>(pb, "TitelTextBox").Text + " time " + Harness.Get<TextBox>(pb, "TimeTextBox").Text);
                Harness.Call(pb, "PlaySignButton_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Harness.Pump(200);
                o.WriteLine("playing " + Harness.Call(pb, "isPlaying") + " time " + Harness.Get<TextBox>(pb, "TimeTextBox").Text);
                bool stopped = Harness.Until(() => !(bool)Harness.Call(pb, "isPlaying"), 3000);
                Harness.Pump(200);
                o.WriteLine("stopped " + stopped + " time " + Harness.Get<TextBox>(pb, "TimeTextBox").Text);
                o.WriteLine("raw " + new FileInfo(Path.Combine(dir, "waveout0.raw")).Length);
            }
        }
    }
}
