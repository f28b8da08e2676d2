using System;
using System.IO;
using System.Threading;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // The LTC reader and VOX of NativeMethods, fed through wave in 0 of the native stand-in
    // (WINAPI_STANDIN_DIR/wavein0.wav). Needs LD_LIBRARY_PATH=stubs/bin and a display.
    public class TimecodeReaderTests
    {
        static string StandInDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tcreader-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("WINAPI_STANDIN_DIR", dir);
            return dir;
        }

        // A button's timecode output (10:20:30:00, 25 fps, device 1) written through the stand-in
        // and fed back as wave in 0.
        internal static void LtcOnInput()
        {
            string dir = StandInDir();
            // The clip's audio is silent; only the timecode on device 1 is used.
            string clip = Path.Combine(dir, "silence.wav");
            using (WaveFileWriter w = new WaveFileWriter(clip, new WaveFormat(44100, 16, 2)))
            {
                // 44100 frames × 4 bytes give one second of silence, so about 25 timecode frames
                // come out.
                w.Write(new byte[44100 * 4], 0, 44100 * 4);
            }
            using (NordeLix.NativeMethods nordelix = new NordeLix.NativeMethods())
            {
                bool stopped = false;
                nordelix.stopplaying += (s, e) => stopped = true;
                int handle = nordelix.OpenAudioFile(clip);
                nordelix.setAudioOutputDevice(handle, 0);
                // Timecode goes to device 1, so it is recorded apart from the clip on device 0.
                nordelix.setTCOutputDevice(handle, 1);
                nordelix.setTCEnable(handle, true);
                nordelix.setTCFrameRate(handle, 25, false);
                // The arguments run from frames up to hours: 0 frames, 30 s, 20 min, 10 h.
                nordelix.setStartTC(handle, 0, 30, 20, 10);
                Assert.True(nordelix.Play(handle));
                // Timecode is written while the clip plays, so the record is complete only after
                // the stop.
                Assert.True(Harness.Until(() => stopped, 5000));
            }
            // Read after NativeMethods is disposed.
            byte[] ltc = File.ReadAllBytes(Path.Combine(dir, "waveout1.raw"));
            using (WaveFileWriter w = new WaveFileWriter(Path.Combine(dir, "wavein0.wav"), new WaveFormat(44100, 16, 2)))
            {
                // The raw bytes keep their format; only a WAV header is added around them.
                w.Write(ltc, 0, ltc.Length);
            }
        }

        [Fact]
        public void LtcReaderShowsTimecodeOfTheProgramsOwnTcOutputAdvancing()
        {
            LtcOnInput();
            using (NordeLix.NativeMethods nordelix = new NordeLix.NativeMethods())
            {
                Assert.True(nordelix.StartLTCReader(0, true));
                try
                {
                    string first = "";
                    string later = "";
                    // Waits until the string is no longer the placeholder XX:XX:XX:XX, that is,
                    // until a frame has been decoded.
                    Assert.True(Harness.Until(() => { nordelix.getTCString(ref first); return first != "XX:XX:XX:XX"; }, 2000));
                    // A second, different value shows the reader keeps decoding as the timecode
                    // advances.
                    Assert.True(Harness.Until(() => { nordelix.getTCString(ref later); return later != first; }, 2000));
                    // Only the prefix is checked: one second from 10:20:30:00 reaches at most
                    // 10:20:31, and both start with 10:20:3.
                    Assert.StartsWith("10:20:3", first);
                    Assert.StartsWith("10:20:3", later);
                }
                finally
                {
                    nordelix.StopLTCReader();
                }
            }
        }

        [Fact]
        public void StartVoxRaisesOnVoxChangedForVoiceOnTheInput()
        {
            string dir = StandInDir();
            using (WaveFileWriter w = new WaveFileWriter(Path.Combine(dir, "wavein0.wav"), new WaveFormat(44100, 16, 2)))
            {
                for (int i = 0; i < 44100; i++)
                {
                    // 0.6 of full scale at 300 Hz; WriteSample converts each float to the file's
                    // 16-bit format.
                    float v = 0.6f * (float)Math.Sin(2 * Math.PI * 300 * i / 44100d);
                    w.WriteSample(v);
                    // The same value goes to both channels.
                    w.WriteSample(v);
                }
            }

            using (NordeLix.NativeMethods nordelix = new NordeLix.NativeMethods())
            {
                ManualResetEvent voice = new ManualResetEvent(false);
                // Only a change to voice sets the event; a change back to silence is ignored.
                nordelix.OnVoxChanged += (s, e) => { if (e.isvox) voice.Set(); };
                int handle = nordelix.StartVox(0, true);
                // -1 is the failure value.
                Assert.NotEqual(-1, handle);
                try
                {
                    Assert.True(voice.WaitOne(2000));
                    // The event comes from inside the poll, and StopVox does not wait for a running poll.
                    Thread.Sleep(50);
                }
                finally
                {
                    nordelix.StopVox(handle);
                }
            }
        }
    }
}
