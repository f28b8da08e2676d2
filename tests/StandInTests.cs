using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // The engine's jobs that go through the native stand-in of stubs/ (winmm, Msacm32), run
    // through NativeMethods and NAudio as the player button does. Needs LD_LIBRARY_PATH=stubs/bin.
    public class StandInTests
    {
        // One second of a 440 Hz sine, 44.1 kHz 16-bit stereo, written as a WAV into dir.
        static byte[] WriteClip(string path)
        {
            // 44100 frames of two 16-bit samples at 4 bytes each make 176400 bytes.
            byte[] clip = new byte[44100 * 4];
            for (int i = 0; i < 44100; i++)
            {
                // The amplitude is 20000 of 32767; at i = 25 the phase is 2π·440·25/44100 ≈ 1.57,
                // so the sample is about 20000.
                byte[] v = BitConverter.GetBytes((short)(20000 * Math.Sin(2 * Math.PI * 440 * i / 44100d)));
                // The same two bytes go to the left sample (offset i*4) and the right one (offset
                // i*4+2) of the frame.
                v.CopyTo(clip, i * 4);
                v.CopyTo(clip, i * 4 + 2);
            }
            using (WaveFileWriter w = new WaveFileWriter(path, new WaveFormat(44100, 16, 2)))
            {
                w.Write(clip, 0, clip.Length);
            }
            // The raw PCM, without the WAV header, is what the test compares with the device's
            // output.
            return clip;
        }

        static string StandInDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("WINAPI_STANDIN_DIR", dir);
            return dir;
        }

        [Fact]
        public void PlayPlaysWavOnDevice0ToItsEnd()
        {
            string dir = StandInDir();
            byte[] clip = WriteClip(Path.Combine(dir, "clip.wav"));
            using (NordeLix.NativeMethods nordelix = new NordeLix.NativeMethods())
            {
                int handle = nordelix.OpenAudioFile(Path.Combine(dir, "clip.wav"));
                nordelix.setAudioOutputDevice(handle, 0);
                while (nordelix.audio_data[0].CalcAudioData.IsBusy) Application.DoEvents(); // a loaded button is played later
                bool stopped = false;
                // Subscribed before Play so an early end is not missed.
                nordelix.stopplaying += (s, e) => stopped = true;
                Stopwatch clock = Stopwatch.StartNew();
                Assert.True(nordelix.Play(handle));
                int at500 = -1;
                // DoEvents lets queued window messages run on this thread, and the 5 s limit makes
                // a missing stop fail the assert below instead of hanging.
                while (!stopped && clock.ElapsedMilliseconds < 5000)
                {
                    Application.DoEvents();
                    // Sampled once, on the first pass at or after 500 ms; it stays -1 if the loop
                    // ended before that.
                    if (at500 == -1 && clock.ElapsedMilliseconds >= 500) at500 = nordelix.getPlaybackTime(handle, false, 0);
                    Thread.Sleep(5);
                }
                Assert.True(stopped);
                // The clip lasts one second, so the stop must come between 950 ms and 2 s after
                // Play.
                Assert.InRange(clock.ElapsedMilliseconds, 950, 2000);
                Assert.InRange(at500, 400, 600);
                while (nordelix.audio_data[0].CalcAudioData.IsBusy) Application.DoEvents(); // Stop reloads; Close frees its buffers
                nordelix.CloseAudioFile(handle);
            }
            Assert.Equal(clip, File.ReadAllBytes(Path.Combine(dir, "waveout0.raw")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MidiMessageSentOnOutput0ArrivesOnInput0()
        {
            using (NordeLix.NativeMethods nordelix = new NordeLix.NativeMethods())
            {
                NordeLix.NativeMethods.MidiEventArgs got = null;
                ManualResetEvent arrived = new ManualResetEvent(false);
                int input = nordelix.openMidiInDevice(0);
                nordelix.OnMidiCommand += (s, e) => { got = e; arrived.Set(); };
                int output = nordelix.openMidiOutDevice(0);
                // Packed as a short MIDI message: status 0x91 (Note On, channel index 1) in the
                // low byte, then key 0x3C (60) and velocity 0x7F (127).
                Assert.True(nordelix.SendMidiData(output, 0x7F3C91));
                Assert.True(arrived.WaitOne(2000));
                nordelix.CloseMidiOutDevice(output);
                nordelix.CloseMidiDevice(input);
                Assert.Equal(new byte[] { 9, 1, 0x3C, 0x7F }, new byte[] { got.command, got.channel, got.byte1, got.byte2 });
                // The device number in the event is the handle that openMidiInDevice returned.
                Assert.Equal(input, got.devicenr);
            }
        }

        [Fact]
        public void Mp3ConvertsToWavOfItsLength()
        {
            string dir = StandInDir();
            WriteClip(Path.Combine(dir, "clip.wav"));
            // lame must be on the PATH; it reads clip.wav and writes clip.mp3 at 128 kbit/s in the
            // same folder.
            Process lame = Process.Start(new ProcessStartInfo("lame", "--quiet -b 128 clip.wav clip.mp3") { UseShellExecute = false, WorkingDirectory = dir });
            Assert.True(lame.WaitForExit(30000) && lame.ExitCode == 0);
            long mp3length;
            using (Mp3FileReader mp3 = new Mp3FileReader(Path.Combine(dir, "clip.mp3")))
            using (WaveStream pcm = WaveFormatConversionStream.CreatePcmStream(mp3))
            {
                mp3length = pcm.Length;
                WaveFileWriter.CreateWaveFile(Path.Combine(dir, "clip2.wav"), pcm);
            }
            using (WaveFileReader wav = new WaveFileReader(Path.Combine(dir, "clip2.wav")))
            {
                // The decoder keeps lame's encoder delay and padding, as the Windows codec does:
                // the clip and less than two frames more, NAudio's own length within a frame.
                Assert.Equal("16 bit PCM: 44kHz 2 channels", wav.WaveFormat.ToString());
                // One frame is 1152 samples of 4 bytes, so the file may be up to 4608 bytes
                // shorter than the stream's reported length.
                Assert.InRange(wav.Length, mp3length - 1152 * 4, mp3length);
                // Two frames of 1152 allow up to 46404 sample frames.
                Assert.InRange(wav.SampleCount, 44100, 44100 + 2 * 1152);
                byte[] data = new byte[wav.Length];
                wav.Read(data, 0, data.Length);
                int peak = 0;
                // The cast to int comes before Math.Abs, so a sample of -32768 does not overflow a
                // short.
                for (int i = 0; i < data.Length; i += 2) peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(data, i)));
                // The source peak is 20000, and the range leaves room for the codec's error.
                Assert.InRange(peak, 17000, 23000);
            }
            Directory.Delete(dir, true);
        }
    }
}
