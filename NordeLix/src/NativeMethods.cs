using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using PrideRel;
using System.Collections;

namespace NordeLix
{
    /// <summary>
    /// All per-file, per-mixer, per-MIDI and per-vox state lives in arrays of structs held by one
    /// instance. Public methods take an integer handle and look up the entry's array position on
    /// every call, because positions shift when earlier entries are removed while the handles stay
    /// the same.
    /// </summary>
    public class NativeMethods : IDisposable
    {
        private bool disposed = false; // Track whether Dispose has been called

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the message timer is released here. Open files, devices, worker threads and
        /// unmanaged buffers are left to CloseAudioFile, CloseAllAudioFiles, Stop, StopVox,
        /// StopLTCReader and the MIDI close methods.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // MessageTimer is created lazily by the first successful Play or EditPlay, so it
                // can still be null here.
                if (disposing && MessageTimer != null)
                    MessageTimer.Dispose();
                disposed = true;
            }
        }



        /// <summary>
        /// Interval of MessageTimer in milliseconds. Each tick handles at most one queued driver
        /// message, so at 10 ms the queue drains at up to about a hundred messages a second.
        /// </summary>
        private const int Buffered_Audio_Part_Time = 10; //millisec

        /// <summary>
        /// Return codes of the winmm calls; zero means success, and results in this class are
        /// compared against MMSYSERR_NOERROR. The values 0 to 21 also index the matching texts in
        /// MMError_Text.
        /// </summary>
        public const int MMSYSERR_NOERROR = 0;
        public const int MMSYSERR_ERROR = 1;
        public const int MMSYSERR_BADDEVICEID = 2;
        public const int MMSYSERR_NOTENABLED = 3;
        public const int MMSYSERR_ALLOCATED = 4;
        public const int MMSYSERR_INVALHANDLE = 5;
        public const int MMSYSERR_NODRIVER = 6;
        public const int MMSYSERR_NOMEM = 7;
        public const int MMSYSERR_NOTSUPPORTED = 8;
        public const int MMSYSERR_BADERRNUM = 9;
        public const int MMSYSERR_INVALFLAG = 10;
        public const int MMSYSERR_INVALPARAM = 11;
        public const int MMSYSERR_HANDLEBUSY = 12;
        public const int MMSYSERR_INVALIDALIAS = 13;
        public const int MMSYSERR_BADDB = 14;
        public const int MMSYSERR_KEYNOTFOUND = 15;
        public const int MMSYSERR_READERROR = 16;
        public const int MMSYSERR_WRITEERROR = 17;
        public const int MMSYSERR_DELETEERROR = 18;
        public const int MMSYSERR_VALNOTFOUND = 19;
        public const int MMSYSERR_NODRIVERCB = 20;
        public const int MMSYSERR_MOREDATA = 21;
        public const int MMSYSERR_LASTERROR = 21;

        /// <summary>
        /// A Windows Forms timer: its Tick runs on the UI thread through that thread's message
        /// loop, so playback buffers are refilled only while that loop is pumped.
        /// </summary>
        private System.Windows.Forms.Timer MessageTimer;


        public delegate int waveInClose(IntPtr hwi);
        /// <summary>
        /// Signature the driver calls for CALLBACK_FUNCTION opens. dwInstance returns whatever was
        /// passed to the open call: the mixer packs its array position and input index into it,
        /// while playback passes the audio_data position. Each delegate instance handed to an open
        /// call is also stored in a struct field, so it stays reachable while the driver may still
        /// call it.
        /// </summary>
        public delegate void waveInProc(IntPtr hwi, WAVEINMESSAGE uMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);
        public delegate void waveOutProc(IntPtr hwi, WAVEOUTMESSAGE uMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);
        /// <summary>
        /// The MIDI callbacks use uint for the instance and message parameters; MidiInCallback
        /// reads the packed short message from dwpara1.
        /// </summary>
        public delegate void midiInProc(IntPtr hMidiIn, uint wmsg, uint dwinstance, uint dwpara1, uint dwpara2);
        public delegate void midiOutProc(IntPtr hMidiIn, uint wmsg, uint dwinstance, uint dwpara1, uint dwpara2);


        public delegate void Del_OnMixerInData(object sender, MixerInDataArgs e);
        public delegate void Del_OnMixerOutDone(object sender, MixerOutDoneArgs e);
        public delegate void Del_StopPlaying(object sender, EventArgs e);


        /// <summary>
        /// Raised by MessageTimer_Tick with null EventArgs when the header that just finished was
        /// the file's last part, just before the devices are paused and Stop runs.
        /// </summary>
        public event Del_StopPlaying stopplaying;


        public event Del_OnMixerInData OnMixerInData;
        public event Del_OnMixerOutDone OnMixerOutDone;


        public class MixerInDataArgs : EventArgs
        {
            public int mixer_nr;
            public int part_nr;
            public WAVEINMESSAGE message;

            public MixerInDataArgs(int mixer_nr, int part_nr, WAVEINMESSAGE message)
            {
                this.mixer_nr = mixer_nr;
                this.part_nr = part_nr;
                this.message = message;
            }
        }

        public class MixerOutDoneArgs : EventArgs
        {
            public int mixer_nr;
            public WAVEOUTMESSAGE message;



            public MixerOutDoneArgs(int mixer_nr, WAVEOUTMESSAGE message)
            {
                this.mixer_nr = mixer_nr;
                this.message = message;
            }
        }

        /// <summary>
        /// command holds the upper four bits of the status byte and channel the lower four. byte1
        /// and byte2 are the two data bytes, and devicenr is the handle of the midi_data entry
        /// whose device sent the message, or -1 when none matches.
        /// </summary>
        public class MidiEventArgs : EventArgs
        {
            public byte command;
            public byte channel;
            public byte byte1;
            public byte byte2;
            public int devicenr;

            public MidiEventArgs(byte command, byte channel, byte byte1, byte byte2, int devicenr)
            {
                this.command = command;
                this.channel = channel;
                this.byte1 = byte1;
                this.byte2 = byte2;
                this.devicenr = devicenr;
            }
        }

        /// <summary>
        /// State of one mixer. Each input device owns two buffers and two headers at positions i*2
        /// and i*2+1, the output owns two, and in_akt_buffer and out_akt_buffer say which header of
        /// a pair comes back from the driver next. Because this is a struct stored in an array, its
        /// setters change the stored entry only when called as mixer_data[nr].setX(...); calling
        /// them on a copy leaves the array unchanged.
        /// </summary>
        public struct def_mixer_data : IDisposable
        {
            bool disposed; // Track whether Dispose has been called.
            public int handle;

            /// <summary>
            /// One flag per input, set by MixerWaveInCallback when that input returns a buffer.
            /// When every flag is set, the callback copies data to the output and clears them all.
            /// </summary>
            public bool[] readdone;

            // Mixerbuffer
            public Thread mixer;
            /// <summary>
            /// MixIt blocks on this event twice before each copy.
            /// </summary>
            public AutoResetEvent mixer_wait;

            public int bytespersample;
            public int samplerate;
            /// <summary>
            /// Bytes in one channel's buffer: bufferlength_samples times bytespersample. Header
            /// lengths multiply this by the device's channel count.
            /// </summary>
            public long bufferlength_bytes;
            /// <summary>
            /// Samples per buffer and channel, samplerate / 1000 * buffer_ms truncated: 44100 Hz
            /// and 10 ms give 441.
            /// </summary>
            public int bufferlength_samples;

            public int in_count;
            /// <summary>
            /// Byte size of each of input i's two buffers: bufferlength_bytes times that device's
            /// channel count.
            /// </summary>
            public int[] in_buffer_size;
            public bool[] in_link;
            public int[] in_channels;
            public int[] in_devices;
            IntPtr[] in_devices_handle;

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only marks the struct as disposed; no buffer, header or device is released here.
            /// </summary>
            public void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                }
            }


            /// <summary>
            /// Array.Resize keeps the existing pointers and fills new slots with zero pointers, so
            /// growing the list never loses an allocated buffer.
            /// </summary>
            public void setInputBufferLength(int len)
            {
                if (in_buffer == null) { in_buffer = new IntPtr[0]; };
                Array.Resize(ref in_buffer, len);
            }

            /// <summary>
            /// Returns the zero pointer when the array is missing or nr is past its end. The
            /// cleanup loops in newAudioMixer treat a zero entry as the first buffer that was never
            /// allocated.
            /// </summary>
            public unsafe IntPtr getInputBuffer(int nr)
            {
                if (in_buffer == null) {return (IntPtr)null; }
                if (in_buffer.Length <= nr) return (IntPtr)null;
                return in_buffer[nr];
            }

            /// <summary>
            /// Positions out of range are ignored instead of raising an exception.
            /// </summary>
            public void setInputBuffer(IntPtr buffer, int nr)
            {
                if (in_buffer == null) { return; }
                if (in_buffer.Length <= nr) return ;
                in_buffer[nr] = buffer;
            }


            /// <summary>
            /// Same pattern as the input list, holding the two output buffers.
            /// </summary>
            public void setOutputBufferLength(int len)
            {
                if (out_buffer == null) { out_buffer = new IntPtr[0]; };
                Array.Resize(ref out_buffer, len);
            }


            public unsafe IntPtr getOutputBuffer(int nr)
            {
                if (out_buffer == null) { return (IntPtr)null; }
                if (out_buffer.Length <= nr) return (IntPtr)null;
                return out_buffer[nr];
            }

            public void setOutputBuffer(IntPtr buffer, int nr)
            {
                if (out_buffer == null) { return; }
                if (out_buffer.Length <= nr) return;
                out_buffer[nr] = buffer;
            }



            /// <summary>
            /// Input buffers in pairs: input i uses entries i*2 and i*2+1.
            /// </summary>
            public IntPtr[] in_buffer ;
            public WAVEFORMATEX[] in_wfx;
            /// <summary>
            /// Managed copies of the input headers. The driver works only on the unmanaged copies
            /// in in_p_whdr, so a change made here reaches it only after Marshal.StructureToPtr,
            /// and flags the driver writes do not appear here.
            /// </summary>
            public WaveHdr[] in_whdr;
            public IntPtr[] in_p_whdr;
            public waveInProc[] in_callback;
            /// <summary>
            /// Per input, 0 or 1: which header of the pair the driver is expected to return next.
            /// </summary>
            public int[] in_akt_buffer;

            /// <summary>
            /// These accessors do no range check, so an nr outside the array raises
            /// IndexOutOfRangeException.
            /// </summary>
            public void setInDeviceHandleLength(int len)
            {
                in_devices_handle = new IntPtr[len];
            }

            public IntPtr getInDeviceHandle(int nr)
            {
                return in_devices_handle[nr];
            }

            public void setInDeviceHandle(IntPtr val, int nr)
            {
                in_devices_handle[nr] = val;
            }

            public void setInWaveHeaderPointerLength(int len)
            {
                in_p_whdr = new IntPtr[len];
            }

            public IntPtr getInWaveHeaderPointer(int nr)
            {
                return in_p_whdr[nr];
            }

            public void setInWaveHeaderPointer(IntPtr val, int nr)
            {
                in_p_whdr[nr] = val;
            }

            public int channels;

            public IntPtr[] out_buffer ;
            /// <summary>
            /// 0 or 1: the output header that MixerWaveOutCallback queues again when the next
            /// MM_WOM_DONE arrives.
            /// </summary>
            public int out_akt_buffer;
            public WAVEFORMATEX out_wfx;
            public WaveHdr[] out_whdr;
            public IntPtr[] out_p_whdr; 

            public int out_device;
            public IntPtr out_device_handle;
            public waveOutProc out_callback;

            public void setOutDeviceHandle(IntPtr val)
            {
                out_device_handle = val;
            }

            public IntPtr getOutDeviceHandle()
            {
                return out_device_handle;
            }

            public void setOutWaveHeaderPointerLength(int len)
            {
                out_p_whdr = new IntPtr[len];
            }

            /// <summary>
            /// A missing array is ignored, but nr is not range-checked.
            /// </summary>
            public void setOutWaveHeaderPointer(IntPtr val, int nr)
            {
                if (out_p_whdr == null) return;
                out_p_whdr[nr] = val;
            }


            public IntPtr getOutWaveHeaderPointer(int nr)
            {
                if (out_p_whdr == null) return (IntPtr)null;
                return out_p_whdr[nr];
            }
        }

        /// <summary>
        /// One open MIDI device, either input or output. handle is the number given to callers and
        /// device_nr the winmm device index. The stored callback delegate keeps the instance passed
        /// to the open call reachable.
        /// </summary>
        public struct def_midi_data : IDisposable
        {
            bool disposed; // Track whether Dispose has been called.
            public int handle;
            public int device_nr;
            IntPtr device_handle;
            public midiInProc midi_callback;
            public midiOutProc midi_out_callback;

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            public void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                }
            }

            public void set_midi_device_handle(IntPtr handle)
            {
                device_handle = handle;
            }

            public IntPtr get_midi_device_handle()
            {
                return device_handle;
            }
        }

        /// <summary>
        /// State of one opened WAV file. Raw file bytes go into audio_buffer; CalcAudioData writes
        /// the processed samples into the unmanaged buffer blocks that whdr and p_whdr point to.
        /// When timecode is on, tc_buffer holds the generated timecode audio for the second device.
        /// </summary>
        public struct def_audio_data : IDisposable
        {
            bool disposed; // Track whether Dispose has been called.
            public int handle;
            /// <summary>
            /// Set to 'w' when the file was opened as RIFF/WAVE.
            /// </summary>
            public char type;
            public string filename;
            public ushort audio_format;
            public ushort channels;
            public uint sample_rate;
            public uint byte_rate;
            public ushort block_align;
            public ushort bits_per_sample;
            /// <summary>
            /// Byte length of the data chunk, as read from the chunk header.
            /// </summary>
            public uint audio_data_size;
            /// <summary>
            /// Playable length in milliseconds, computed from the data size minus start_offset and
            /// end_offset. OpenWaveAudioFile, setStartOffset and setEndOffset recompute it.
            /// </summary>
            public int audio_lenght_in_ms;
            /// <summary>
            /// File position just after the data chunk's size field, where the first sample byte
            /// lies.
            /// </summary>
            public long audio_data_start_in_file;
            /// <summary>
            /// bits_per_sample / 8, rounded up when the bit count is not a multiple of 8.
            /// </summary>
            public int bytes_per_sample;
            public FileStream fs;
            /// <summary>
            /// Two unmanaged blocks of buffer_size bytes that the playback headers point to.
            /// CalcAudioData writes the processed samples here, while the raw file bytes stay in
            /// audio_buffer.
            /// </summary>
            public IntPtr[] buffer;
            /// <summary>
            /// Two managed arrays holding the raw bytes read from the file for each buffer.
            /// CalcAudioData reads from them, so volume and fades can be recomputed without reading
            /// the file again.
            /// </summary>
            public byte[][] audio_buffer;
            public int buffer_count;
            /// <summary>
            /// Bytes per buffer, ten seconds of audio: sample_rate * 10 * bytes_per_sample *
            /// channels.
            /// </summary>
            public int buffer_size;
            /// <summary>
            /// How many buffers the rest of the file needs: 1 or 2 when it fits in one or two, -1
            /// when more data follows or the file loops. Play ends the header chain after the first
            /// or second header to match.
            /// </summary>
            public int needed_buffer;
            public int device_id;
            IntPtr device_handle;
            public WAVEFORMATEX wfe;
            public waveOutProc callback;
            public WaveHdr[] whdr;
            public IntPtr[] p_whdr;
            /// <summary>
            /// Valid bytes in each buffer after the last load, including any preroll silence; Play
            /// uses them as header lengths.
            /// </summary>
            public int[] bytes_per_header;
            /// <summary>
            /// True while the device is open and headers are prepared; Stop releases the device and
            /// headers only when it is set.
            /// </summary>
            public bool is_prepared;
            /// <summary>
            /// Index of the header expected back next. MessageTimer_Tick refills and requeues that
            /// header and then moves on to the other one.
            /// </summary>
            public int playing_mem;
            /// <summary>
            /// Byte position of the next file read, counted from the data start plus start_offset.
            /// </summary>
            public long akt_play_pos;
            public int played_parts;
            /// <summary>
            /// Set around device calls and reloads; while it is set, getPlaybackTime returns -1
            /// instead of querying the device.
            /// </summary>
            public bool no_other_operations;
            public bool is_playing;
            /// <summary>
            /// Gain in decibels, applied by CalcAudioData as 10^(value/20): 0 keeps the level, -6
            /// gives about 0.50 and -20 gives 0.1.
            /// </summary>
            public int volume_l;
            public int volume_r;
            public bool loopit;
            /// <summary>
            /// Start time in milliseconds set by setStartTime; while it is nonzero, getPlaybackTime
            /// does not subtract the preroll.
            /// </summary>
            public int setted_playpos;
            /// <summary>
            /// Bytes cut from the start and the end of the data chunk; reads, lengths and end
            /// checks all leave them out.
            /// </summary>
            public long start_offset;
            public long end_offset;
            public bool fade_in;
            public bool fade_out;
            /// <summary>
            /// Fade lengths in milliseconds; OpenWaveAudioFile sets 3000 for the fade in and 10000
            /// for the fade out.
            /// </summary>
            public int fade_in_time;
            public int fade_out_time;
            /// <summary>
            /// When set, the fade out starts at fade_out_now_start milliseconds instead of
            /// fade_out_time before the end. It acts only while fade_out is on, because
            /// CalcAudioData reads it inside the fade-out pass.
            /// </summary>
            public bool fade_out_now;
            public long fade_out_now_start;
            /// <summary>
            /// True while a part started by EditPlay is playing; Play sets it back to false.
            /// </summary>
            public bool editplay;

            /// <summary>
            /// Two unmanaged blocks of buffer_size bytes holding generated timecode audio, one per
            /// playback buffer. They are sent to the device tc_device_id in step with the audio.
            /// </summary>
            public IntPtr[] tc_buffer;
            public int tc_device_id;
            IntPtr tc_device_handle;
            public WAVEFORMATEX tc_wfe;
            public WaveHdr[] tc_whdr;
            public IntPtr[] tc_p_whdr;
            public bool tc_enable;
            public double tc_framerate;
            public TC start_tc;
            public TC akt_tc;
            /// <summary>
            /// Timecode bits advanced per sample frame: framerate * 80 / sample_rate. At 25 fps and
            /// 48000 Hz this is 2000 / 48000 = 1/24, so 24 samples per bit and 1920 per frame.
            /// </summary>
            public double tc_smpl_add;
            /// <summary>
            /// Position inside the current 80-bit frame: the integer part is the bit index and the
            /// fraction is the place within that bit.
            /// </summary>
            public double tc_akt_bit;
            /// <summary>
            /// Signal level carried from one buffer to the next, so the timecode waveform continues
            /// without a jump.
            /// </summary>
            public bool tc_akt_high;
            public bool tc_dropframe;
            /// <summary>
            /// Preroll length as a byte count, since setPrerollTime stores bytes here. LoadNewData
            /// clears that many bytes at the start of the first buffer.
            /// </summary>
            public long tc_preroll_smpls;
            public int tc_preroll_ms;

            public BackgroundWorker CalcAudioData;
            /// <summary>
            /// Per buffer: the buffer has new data or new settings and must be processed again.
            /// Setting the flag while the worker runs also ends the worker's pass over that buffer
            /// early; the buffer is then processed again in a later pass.
            /// </summary>
            public bool[] calcaudio;
            /// <summary>
            /// Per buffer: the bytes loaded, the akt_play_pos before the load, and the start_offset
            /// the load used. CalcAudioData turns these into time positions for the fades.
            /// </summary>
            public long[] calc_data_length;
            public long[] calc_start_position;
            public long[] calc_offset;
            /// <summary>
            /// Set when a request arrives while the worker is busy; DoWork repeats its whole pass
            /// while the flag is set.
            /// </summary>
            public bool calc_repeat;

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            public void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                }
            }

            public void set_device_handle(IntPtr handle)
            {
                device_handle = handle;
            }

            public IntPtr get_device_handle()
            {
                return device_handle;
            }

            public void set_tc_device_handle(IntPtr handle)
            {
                tc_device_handle = handle;
            }

            public IntPtr get_tc_device_handle()
            {
                return tc_device_handle;
            }
        }

        /// <summary>
        /// Managed layout of the winmm wave header, with the pointer fields as IntPtr so the struct
        /// matches the process's pointer size. The code passes Marshal.SizeOf of this struct as the
        /// header size to every wave call.
        /// </summary>
        public struct WaveHdr
        {
            IntPtr lpData;
            public uint dwBufferLength;
            /// <summary>
            /// The driver fills this in the unmanaged copy for recorded buffers; readers get it
            /// back with Marshal.PtrToStructure.
            /// </summary>
            public uint dwBytesRecorded;
            IntPtr dwUser;
            /// <summary>
            /// The driver sets WHDR_DONE in the unmanaged copy when a buffer returns; the LTC
            /// reader polls for this flag.
            /// </summary>
            public WAVEHDRFLAGS dwFlags;
            public uint dwLoops;
            /// <summary>
            /// Playback code stores the other header's unmanaged pointer here and reads it back
            /// from the managed copy. A zero value marks the header of the last part, which
            /// MessageTimer_Tick and LoadNewData test for.
            /// </summary>
            IntPtr lpNext;
            public uint reserved;

            public void set_lpdata(IntPtr lpdata)
            {
                lpData = lpdata;
            }

            public IntPtr get_lpdata()
            {
                return lpData;
            }

            public void set_dwuser(IntPtr dwuser)
            {
                dwUser = dwuser;
            }

            public IntPtr get_dwuser()
            {
                return dwUser;
            }

            public void set_lpnext(IntPtr lpnext)
            {
                lpNext = lpnext;
            }

            public IntPtr get_lpnext()
            {
                return lpNext;
            }
        }

        /// <summary>
        /// PCM format block. The code fills nBlockAlign as bytes per sample times channels (Play
        /// takes it from the file header) and nAvgBytesPerSec as block size times rate: 16-bit
        /// stereo at 44100 Hz gives 4 and 176400.
        /// </summary>
        public struct WAVEFORMATEX
        {
            public short wFormatTag;
            public short nChannels;
            public int nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public short nBlockAlign;
            public short wBitsPerSample;
            public short cbSize;
        }

        /// <summary>
        /// Capability block read for device names and the channel count. szPname is marshaled as a
        /// fixed inline string of 32 characters.
        /// </summary>
        public struct WAVEINCAPS
        {
            public short wMid;
            public short wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwFormats;
            public short wChannels;
            public short wReserved1;
        }

        public struct WAVEOUTCAPS
        {
            public short wMid;
            public short wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwFormats;
            public short wChannels;
            public short wReserved1;
            public uint dwSupport;
        }

        public struct MIDIINCAPS
        {
            public short wMid;
            public short wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwSupport;
        }

        public struct MIDIOUTCAPS
        {
            public short wMid;
            public short wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public short wTechnology;
            public short wVoices;
            public short wNotes;
            public short wChannelMask;
            public uint dwSupport;
        }

        /// <summary>
        /// Position block for waveOutGetPosition: getPlaybackTime sets wType to TIME_SAMPLES and
        /// reads the sample count from wData1.
        /// </summary>
        public struct MMTIME
        {
            public uint wType;
            public uint wData1;
            public uint wData2;
        }

        /// <summary>
        /// Timecode value. hour, min, sec and frame are plain numbers. rawtc holds one decimal
        /// digit per byte: units then tens for frame, second, minute and hour in bytes 0 to 7, with
        /// fixed values in bytes 8 and 9. bit_rawtc holds the 80 bits of rawtc, where bit 0 is the
        /// lowest bit of byte 0.
        /// </summary>
        public struct TC
        {
            public int hour;
            public int min;
            public int sec;
            public int frame;
            public bool dropframe;
            public int framerate;
            public byte[] rawtc;
            public BitArray bit_rawtc;
        }

        /// <summary>
        /// The only MIDI input message that MidiInCallback acts on.
        /// </summary>
        public enum MIDIINMESSAGE : int
        {
            MM_MIDI_DATA = 963,
        }

        public enum MMTIME_TYPE : int
        {
            TIME_MS = 1,
            TIME_SAMPLES = 2,
            TIME_BYTES = 4,
            TIME_SMPTE = 8,
            TIME_MIDI = 16,
            TIME_TICKS = 32,
        }

        /// <summary>
        /// Header flags. Playback marks the first header WHDR_BEGINLOOP and the second
        /// WHDR_ENDLOOP, and the driver reports a returned buffer with WHDR_DONE.
        /// </summary>
        public enum WAVEHDRFLAGS : int
        {
            WHDR_BEGINLOOP = 4,
            WHDR_DONE = 1,
            WHDR_ENDLOOP = 8,
            WHDR_INQUEUE = 16,
            WHDR_PREPARED = 2,
        }

        public enum WAVEINMESSAGE : int
        {
            MM_WIM_OPEN = 958,
            MM_WIM_CLOSE = 959,
            MM_WIM_DATA = 960,
        }

        /// <summary>
        /// CALLBACK_FUNCTION makes the driver call the delegate passed to the open call.
        /// CALLBACK_NULL is used where the code polls instead: the LTC reader, vox and the timecode
        /// output. Every callback-driven wave open here adds WAVE_FORMAT_DIRECT.
        /// </summary>
        public enum WAVEOPENFLAGS : int
        {
            CALLBACK_NULL = 0,
            CALLBACK_WINDOW = 65536,
            CALLBACK_THREAD = 131072,
            CALLBACK_TASK = 131072,
            CALLBACK_FUNCTION = 196608,
            WAVE_FORMAT_QUERY = 1,
            WAVE_ALLOWSYNC = 2,
            WAVE_MAPPED = 4,
            WAVE_FORMAT_DIRECT = 8,
        }

        public enum WAVEOUTMESSAGE : int
        {
            MM_WOM_CLOSE = 956,
            MM_WOM_DONE = 957,
            MM_WOM_OPEN = 955,
        }



        /// <summary>
        /// Platform calls into winmm.dll and kernel32.dll. The wave and MIDI functions return an
        /// MMRESULT as int, zero on success; the GetDevCaps functions take the device index as
        /// IntPtr.
        /// </summary>
        private class Winmm
        {
            [DllImport("winmm.dll")]
            public static extern int waveInGetNumDevs();
            [DllImport("winmm.dll")]
            public static extern int waveOutGetNumDevs();
            [DllImport("winmm.dll")]
            public static extern int waveOutGetPosition(IntPtr hwo, ref MMTIME pmmt, uint cbwh);
            [DllImport("winmm.dll")]
            public static extern int waveInGetDevCaps(IntPtr uDeviceID, ref WAVEINCAPS pwic, uint cbwic);
            [DllImport("winmm.dll")]
            public static extern int waveOutGetDevCaps(IntPtr uDeviceID, ref WAVEOUTCAPS pwic, uint cbwic);
            [DllImport("winmm.dll")]
            public static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);
            [DllImport("winmm.dll")]
            public static extern int waveOutGetVolume(IntPtr hwo, ref uint dwVolume);
            [DllImport("winmm.dll")]
            public static extern int waveOutOpen(ref IntPtr phwo, uint DEVICEID, ref WAVEFORMATEX pwfx, waveOutProc dwCallback, IntPtr dwInstance, WAVEOPENFLAGS fdwOpen);
            [DllImport("winmm.dll")]
            public static extern int waveOutClose(IntPtr phwo);
            [DllImport("winmm.dll")]
            public static extern int waveOutPause(IntPtr phwo);
            [DllImport("winmm.dll")]
            public static extern int waveOutRestart(IntPtr phwo);
            [DllImport("winmm.dll")]
            public static extern int waveOutReset(IntPtr phwo);
            [DllImport("winmm.dll")]
            public static extern int waveInOpen(ref IntPtr lphWaveIn, uint DEVICEID, ref WAVEFORMATEX lpWaveFormat, waveInProc dwCallback, IntPtr dwInstance, WAVEOPENFLAGS dwFlags);
            [DllImport("winmm.dll")]
            public static extern int waveInPrepareHeader(IntPtr hwi, IntPtr pwh, uint cbwh);
            [DllImport("winmm.dll")]
            public static extern int waveOutPrepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);
            [DllImport("winmm.dll")]
            public static extern int waveOutUnprepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);
            [DllImport("winmm.dll")]
            public static extern int waveOutWrite(IntPtr hwi, IntPtr pwh, uint cbwh);

            [DllImport("winmm.dll")]
            public static extern int waveInReset(IntPtr hwi);
            [DllImport("winmm.dll")]
            public static extern int waveInStart(IntPtr hwi);
            [DllImport("winmm.dll")]
            public static extern int waveInStop(IntPtr hwi);

            [DllImport("winmm.dll")]
            public static extern int waveInUnprepareHeader(IntPtr hwi, IntPtr pwh, uint cbwh);
            [DllImport("winmm.dll")]
            public static extern int waveInAddBuffer(IntPtr hwi, IntPtr pwh, uint cbwh);

            [DllImport("winmm.dll")]
            public static extern int waveInClose(IntPtr hwi);

            [DllImport("winmm.dll")]
            public static extern int waveInGetPosition(IntPtr hwi, ref MMTIME pmmt, uint cbmmt);

            [DllImport("winmm.dll")]
            public static extern int midiOutOpen(ref IntPtr lphMidiOut, uint uDeviceID, midiOutProc dwCallback, IntPtr dwCallbackInstance, WAVEOPENFLAGS dwFlags);

            [DllImport("winmm.dll")]
            public static extern int midiOutGetNumDevs();

            [DllImport("winmm.dll")]
            public static extern int midiOutClose(IntPtr hMidiOut);

            [DllImport("winmm.dll")]
            public static extern int midiOutShortMsg(IntPtr hMidiOut, int msg);

            [DllImport("winmm.dll")]
            public static extern int midiOutGetDevCaps(IntPtr uDeviceID, ref MIDIOUTCAPS moc, uint cbmic);

            [DllImport("winmm.dll")]
            public static extern int midiInGetNumDevs();

            [DllImport("winmm.dll")]
            public static extern int midiInClose(IntPtr hMidiIn);

            [DllImport("winmm.dll")]
            public static extern int midiInOpen(ref IntPtr lphMidiIn, uint uDeviceID, midiInProc dwCallback, IntPtr dwCallbackInstance, WAVEOPENFLAGS dwFlags);

            [DllImport("winmm.dll")]
            public static extern int midiInStart(IntPtr hMidiIn);

            [DllImport("winmm.dll")]
            public static extern int midiInStop(IntPtr hMidiIn);

            [DllImport("winmm.dll")]
            public static extern int midiInGetDevCaps(IntPtr uDeviceID, ref MIDIINCAPS mic, uint cbmic);


            [DllImport("kernel32.dll")]
            public static extern void CopyMemory(IntPtr destination, IntPtr source, uint length);

            /// <summary>
            /// Used to fill the mixer's output buffers with zero bytes.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern void RtlZeroMemory(IntPtr dst, int length);

        }






        /// <summary>
        /// OnNewLog carries error texts. newAudioMixer and OpenAudioFile attach an empty handler
        /// when none is attached, so their direct OnNewLog(...) calls find a delegate.
        /// </summary>
        public delegate void Del_OnNewLog(object sender, log.LogEventArgs e);

        public event Del_OnNewLog OnNewLog;

        public delegate void Del_OnNewTcData(object sender, NewTCDataArgs e);

        /// <summary>
        /// Raised with each timecode frame the LTC reader decodes, and once with insync false when
        /// the reader stops.
        /// </summary>
        public event Del_OnNewTcData OnNewTCData;

        public delegate void Del_VoxChanged(object sender, VoxChangedArgs e);

        /// <summary>
        /// Raised from the vox timer when the watched channel goes above or falls back below the
        /// level threshold.
        /// </summary>
        public event Del_VoxChanged OnVoxChanged;

        public class VoxChangedArgs : EventArgs
        {

            public bool isvox;
            public int handle;
            public VoxChangedArgs(bool isvox, int handle)
            {
                this.isvox = isvox;
                this.handle = handle;
            }
        }

        /// <summary>
        /// insync is true for a decoded frame and false for the message StopLTCReader sends.
        /// </summary>
        public class NewTCDataArgs : EventArgs
        {

            public TC tc_data;
            public bool insync;

            public NewTCDataArgs(bool insync, TC tc_data)
            {
                this.tc_data = tc_data;
                this.insync = insync;
            }
        }



        // teil für den mixer //////////////////////////////////////////////////////////

        System.Windows.Forms.Timer stoptimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Starts a mixer created by newAudioMixer. It queues both output headers, then for each
        /// input queues its two headers and starts recording. Returns false if the handle is
        /// unknown, an output write fails, or an input's first queue or start call fails; in that
        /// last case the inputs started before it are stopped again.
        /// </summary>
        public bool startAudioMixer(int handle)
        {
            int nr = getNrFromMixerHandle(handle);
            if (nr == -1) return false;
            int b = 0;

  


            // Both output headers are queued at once, so the device always has one queued while
            // the other is refilled.
            b = Winmm.waveOutWrite(mixer_data[nr].getOutDeviceHandle(), mixer_data[nr].getOutWaveHeaderPointer(0), Convert.ToUInt32(Marshal.SizeOf(mixer_data[nr].out_whdr[0])));
            int w = Winmm.waveOutWrite(mixer_data[nr].getOutDeviceHandle(), mixer_data[nr].getOutWaveHeaderPointer(1), Convert.ToUInt32(Marshal.SizeOf(mixer_data[nr].out_whdr[1])));
            // Header 0 was queued first, so it comes back first.
            mixer_data[nr].out_akt_buffer = 0;
            if ((b != MMSYSERR_NOERROR) | (w != MMSYSERR_NOERROR))
                return false;




            for (int i = 0; i < mixer_data[nr].in_count; i++)
            {

                // Input i's headers sit at i*2 and i*2+1 in every per-header array.
                int l = Winmm.waveInAddBuffer(mixer_data[nr].getInDeviceHandle(i), mixer_data[nr].getInWaveHeaderPointer(i * 2), Convert.ToUInt32(Marshal.SizeOf(mixer_data[nr].in_whdr[i * 2])));
                int k = Winmm.waveInAddBuffer(mixer_data[nr].getInDeviceHandle(i), mixer_data[nr].getInWaveHeaderPointer(i * 2 + 1), Convert.ToUInt32(Marshal.SizeOf(mixer_data[nr].in_whdr[i * 2 + 1])));

                int r = Winmm.waveInStart(mixer_data[nr].getInDeviceHandle(i));
                mixer_data[nr].in_akt_buffer[i] = 0;
                if ((l != MMSYSERR_NOERROR) | (r != MMSYSERR_NOERROR))
                {

                    for (int j = 0; j < i; j++)
                    {
                        Winmm.waveInStop(mixer_data[nr].getInDeviceHandle(j));
                    };

                    return false;
                };

            }


            return true;
        }



        /// <summary>
        /// Mixer entries; newAudioMixer appends one per mixer.
        /// </summary>
        public def_mixer_data[] mixer_data = new def_mixer_data[0];

        /// <summary>
        /// Creates a mixer. It validates the arguments, takes a new mixer_data entry, allocates two
        /// buffers per input and two output buffers, opens and prepares every input, opens and
        /// prepares the output, and starts a MixIt thread. On any failure it logs through OnNewLog,
        /// frees the memory allocated so far and returns -1. On success it returns the number from
        /// getNewMixerData, which this method also uses as the array position.
        /// </summary>
        public unsafe int newAudioMixer(int[] inputdevices, bool[] link, int outputdevice, int buffer_ms, int samplerate, int bytespersample, int out_channels)
        {
            string tmpstr;
            if (OnNewLog == null) OnNewLog += new Del_OnNewLog(NativeMethods_OnNewLog);
            // The | operators evaluate both tests; the null checks run before inputdevices.Length
            // is read below.
            if ((inputdevices == null) | (link == null)) { tmpstr = "audiolib (newAudioMixer):\nSome arguments are zero!"; OnNewLog(this, new log.LogEventArgs(tmpstr, log.logType.ERROR)); return -1; }
            if (inputdevices.Length != link.Length) { tmpstr = "audiolib (newAudioMixer):\n Inputdevices and Link - Array must have the same size!"; OnNewLog(this, new log.LogEventArgs(tmpstr, log.logType.ERROR)); return -1; }
            // Buffer time must lie in 1..1000 ms, and samples must be 2 or 4 bytes.
            if ((buffer_ms < 1) | (buffer_ms > 1000)) { tmpstr = "audiolib (newAudioMixer):\nBuffertime have to be between 1 and 1000 ms!"; OnNewLog(this, new log.LogEventArgs(tmpstr, log.logType.ERROR)); return -1; }
            if ((bytespersample != 2) & (bytespersample != 4)) { tmpstr = "audiolib (newAudioMixer):\nBytespersample have to be 2 or 4!"; OnNewLog(this, new log.LogEventArgs(tmpstr, log.logType.ERROR)); return -1; }

            int akt_nr = getNewMixerData(); if (akt_nr == -1) { tmpstr = "audiolib (newAudioMixer):\nError while allocating mixer data!"; OnNewLog(this, new log.LogEventArgs(tmpstr, log.logType.ERROR)); return -1; }




            // Two buffer slots per input device, so 3 inputs take 6 slots.
            mixer_data[akt_nr].setInputBufferLength(inputdevices.Length * 2);
            mixer_data[akt_nr].in_count = inputdevices.Length;
            mixer_data[akt_nr].in_link = new bool[inputdevices.Length];
            mixer_data[akt_nr].in_devices = new int[inputdevices.Length];
            mixer_data[akt_nr].in_channels = new int[inputdevices.Length];
            mixer_data[akt_nr].in_devices = new int[inputdevices.Length];
            mixer_data[akt_nr].setInDeviceHandleLength(inputdevices.Length);

            mixer_data[akt_nr].setOutputBufferLength(2);

            mixer_data[akt_nr].in_wfx = new WAVEFORMATEX[inputdevices.Length];
            mixer_data[akt_nr].in_whdr = new WaveHdr[inputdevices.Length * 2];
            mixer_data[akt_nr].setInWaveHeaderPointerLength(inputdevices.Length * 2);

            mixer_data[akt_nr].in_callback = new waveInProc[inputdevices.Length];
            mixer_data[akt_nr].in_buffer_size = new int[inputdevices.Length];
            mixer_data[akt_nr].readdone = new bool[inputdevices.Length];
            mixer_data[akt_nr].in_akt_buffer = new int[inputdevices.Length];


            
            // Empty handlers keep both events non-null.
            if(OnMixerInData == null) OnMixerInData +=new Del_OnMixerInData(NativeMethods_OnMixerInData);
            if(OnMixerOutDone == null) OnMixerOutDone += new Del_OnMixerOutDone(NativeMethods_OnMixerOutDone);



            for (int i = 0; i < inputdevices.Length; i++)
            {
                mixer_data[akt_nr].in_link[i] = link[i];
                mixer_data[akt_nr].in_devices[i] = inputdevices[i];

                mixer_data[akt_nr].readdone[i] = false;
                mixer_data[akt_nr].in_akt_buffer[i] = 0;
            }
            mixer_data[akt_nr].out_akt_buffer = 0;
            mixer_data[akt_nr].out_device = outputdevice;

            mixer_data[akt_nr].samplerate = samplerate;
            mixer_data[akt_nr].bytespersample = bytespersample;
            // Example: 48000 Hz and 10 ms give 480 samples; at 2 bytes per sample, bufferlength is
            // 960 bytes per channel.
            mixer_data[akt_nr].bufferlength_samples = (int)((double)samplerate / 1000d * buffer_ms);
            int bufferlength = mixer_data[akt_nr].bufferlength_samples * bytespersample;
            mixer_data[akt_nr].bufferlength_bytes = bufferlength;

            //für jedes Gerät 2 inbuffer
            int in_buffer_count = inputdevices.Length *2;

            // All slots start as zero pointers, so the cleanup loops below can stop at the first
            // one never allocated.
            for (int i = 0; i < in_buffer_count; i++) mixer_data[akt_nr].setInputBuffer((IntPtr)null, i);

            //INBUFFER ALLOCATION
            for (int i = 0; i < inputdevices.Length; i++)
            {
                try
                {
                    // The device's channel count sizes its buffers: 960 bytes per channel times 2
                    // channels gives 1920 bytes each. A failed caps query returns -1, and the
                    // buffers of earlier inputs are then freed.
                    int in_channels = getInputDeviceChannels(inputdevices[i]);
                    if (in_channels == -1)
                    {
                        // Buffers are allocated in slot order, so the first zero slot ends the
                        // cleanup.
                        for (int j = 0; j < in_buffer_count; j++)
                        {
                            if (mixer_data[akt_nr].getInputBuffer(j) == (IntPtr)null) { break; }
                            Marshal.FreeHGlobal(mixer_data[akt_nr].getInputBuffer(j));
                        }
                        OnNewLog(this, new log.LogEventArgs("audiolib (newAudioMixer):\nError while reading input channel count!", log.logType.ERROR));
                        return -1;
                    }
                    mixer_data[akt_nr].setInputBuffer(Marshal.AllocHGlobal(bufferlength * in_channels), i * 2);
                    mixer_data[akt_nr].setInputBuffer(Marshal.AllocHGlobal(bufferlength * in_channels), i * 2 + 1);
                    mixer_data[akt_nr].in_channels[i] = in_channels;
                    mixer_data[akt_nr].in_buffer_size[i] = bufferlength * in_channels;

                }
                catch (OutOfMemoryException e)
                {
                    for (int j = 0; j < in_buffer_count; j++)
                    {
                        if (mixer_data[akt_nr].getInputBuffer(j) == (IntPtr)null) { break; }
                        Marshal.FreeHGlobal(mixer_data[akt_nr].getInputBuffer(j));
                    };
                    OnNewLog(this, new log.LogEventArgs("audiolib (newAudioMixer):\n" + e.Message, log.logType.ERROR));

                    return -1;
                };
            }

            //OUTBUFFER ALLOCATION
            for (int i = 0; i < 2; i++)
                try
                {
                    // Zero-filled, so the output plays silence until input data has been copied
                    // in.
                    mixer_data[akt_nr].setOutputBuffer(Marshal.AllocHGlobal(bufferlength * out_channels), i);
                    Winmm.RtlZeroMemory(mixer_data[akt_nr].getOutputBuffer(i), bufferlength * out_channels);
                }
                catch (OutOfMemoryException e)
                {
                    // All input buffers exist by now, so every one of them is freed, followed by
                    // the output buffers allocated before this one.
                    for (int j = 0; j < in_buffer_count; j++)
                    {
                        Marshal.FreeHGlobal(mixer_data[akt_nr].getInputBuffer(j));
                    };
                    for (int j = 0; j < i; j++)
                    {
                        Marshal.FreeHGlobal(mixer_data[akt_nr].getOutputBuffer(j));
                    }

                    OnNewLog(this, new log.LogEventArgs("audiolib (newAudioMixer):\n" + e.Message, log.logType.ERROR));
                    return -1;
                };

            for (int i = 0; i < mixer_data[akt_nr].in_count; i++)
            {
                try
                {
                    mixer_data[akt_nr].in_wfx[i] = new WAVEFORMATEX();
                    mixer_data[akt_nr].in_wfx[i].cbSize = 0;
                    // Example: 2 bytes, 2 channels and 48000 Hz give 192000 bytes per second, a
                    // block of 4 bytes and 16 bits per sample.
                    mixer_data[akt_nr].in_wfx[i].nAvgBytesPerSec = (uint)(mixer_data[akt_nr].bytespersample * mixer_data[akt_nr].in_channels[i] * mixer_data[akt_nr].samplerate);
                    mixer_data[akt_nr].in_wfx[i].nBlockAlign = (short)(mixer_data[akt_nr].bytespersample * mixer_data[akt_nr].in_channels[i]);
                    mixer_data[akt_nr].in_wfx[i].nChannels = (short)mixer_data[akt_nr].in_channels[i];
                    mixer_data[akt_nr].in_wfx[i].nSamplesPerSec = mixer_data[akt_nr].samplerate;
                    mixer_data[akt_nr].in_wfx[i].wBitsPerSample = (short)(mixer_data[akt_nr].bytespersample * 8);
                    mixer_data[akt_nr].in_wfx[i].wFormatTag = 1;

                    // The delegate is stored in the struct, so it stays referenced while the
                    // device is open.
                    mixer_data[akt_nr].in_callback[i] = new waveInProc(MixerWaveInCallback);

                    // Mixer position in the upper 16 bits and input index in the lower 16: mixer
                    // 1, input 3 gives 65539, which MixerWaveInCallback splits back into 1 and 3.
                    int instance = ((akt_nr << 16) | i);
                    IntPtr device_handle = (IntPtr)null;
                    int res = Winmm.waveInOpen(ref device_handle, (uint)mixer_data[akt_nr].in_devices[i], ref mixer_data[akt_nr].in_wfx[i], mixer_data[akt_nr].in_callback[i], (IntPtr)instance, WAVEOPENFLAGS.CALLBACK_FUNCTION | WAVEOPENFLAGS.WAVE_FORMAT_DIRECT);

                    if (res == MMSYSERR_NOERROR)
                    {
                        mixer_data[akt_nr].setInDeviceHandle(device_handle, i);
                        // Header blocks live in unmanaged memory because the driver keeps using
                        // them after the call returns.
                        mixer_data[akt_nr].setInWaveHeaderPointer(Marshal.AllocHGlobal(Marshal.SizeOf(mixer_data[akt_nr].in_whdr[i * 2])), i * 2);
                        mixer_data[akt_nr].setInWaveHeaderPointer(Marshal.AllocHGlobal(Marshal.SizeOf(mixer_data[akt_nr].in_whdr[i * 2 + 1])), i * 2 + 1);

                        

                        // The two headers point at each other through lpNext. Both use
                        // bufferlength_bytes * channels, the same size as the buffer they
                        // describe.
                        mixer_data[akt_nr].in_whdr[i * 2].set_dwuser((IntPtr)0);
                        mixer_data[akt_nr].in_whdr[i * 2].dwFlags = WAVEHDRFLAGS.WHDR_BEGINLOOP | WAVEHDRFLAGS.WHDR_ENDLOOP;
                        mixer_data[akt_nr].in_whdr[i * 2].dwLoops = 0;
                        mixer_data[akt_nr].in_whdr[i * 2].set_lpdata(mixer_data[akt_nr].getInputBuffer(i * 2));
                        mixer_data[akt_nr].in_whdr[i * 2].dwBufferLength = (uint)(mixer_data[akt_nr].bufferlength_bytes * mixer_data[akt_nr].in_channels[i]);
                        mixer_data[akt_nr].in_whdr[i * 2].set_lpnext(mixer_data[akt_nr].getInWaveHeaderPointer(i * 2 + 1));


                        mixer_data[akt_nr].in_whdr[i * 2 + 1].set_dwuser((IntPtr)0);
                        mixer_data[akt_nr].in_whdr[i * 2 + 1].dwFlags = WAVEHDRFLAGS.WHDR_ENDLOOP;
                        mixer_data[akt_nr].in_whdr[i * 2 + 1].dwLoops = 0;
                        mixer_data[akt_nr].in_whdr[i * 2 + 1].set_lpdata(mixer_data[akt_nr].getInputBuffer(i * 2 + 1));
                        mixer_data[akt_nr].in_whdr[i * 2 + 1].dwBufferLength = (uint)(mixer_data[akt_nr].bufferlength_bytes * mixer_data[akt_nr].in_channels[i]);
                        mixer_data[akt_nr].in_whdr[i * 2 + 1].set_lpnext(mixer_data[akt_nr].getInWaveHeaderPointer(i * 2));


                        // Copies the managed headers into the unmanaged blocks; only those copies
                        // are given to the driver.
                        Marshal.StructureToPtr(mixer_data[akt_nr].in_whdr[i * 2], mixer_data[akt_nr].in_p_whdr[i * 2], true);
                        Marshal.StructureToPtr(mixer_data[akt_nr].in_whdr[i * 2 + 1], mixer_data[akt_nr].in_p_whdr[i * 2 + 1], true);
                        // Both headers must prepare. Otherwise all buffers and the header blocks
                        // of earlier inputs are freed and -1 is returned.
                        int res1 = Winmm.waveInPrepareHeader(mixer_data[akt_nr].getInDeviceHandle(i), mixer_data[akt_nr].getInWaveHeaderPointer(i * 2), Convert.ToUInt32(Marshal.SizeOf(mixer_data[akt_nr].in_whdr[i * 2])));
                        int res2 = Winmm.waveInPrepareHeader(mixer_data[akt_nr].getInDeviceHandle(i), mixer_data[akt_nr].getInWaveHeaderPointer(i * 2 +1), Convert.ToUInt32(Marshal.SizeOf(mixer_data[akt_nr].in_whdr[i * 2 +1])));

                        if ((res1 != MMSYSERR_NOERROR) | (res2 != MMSYSERR_NOERROR))
                        {
                            Delete_newAudioMixer_Memory_PrepareHeader(akt_nr, i);
                            OnNewLog(this, new log.LogEventArgs("audiolib (newAudioMixer):\nError while waveInPrepareHeader Nr.:" + res1.ToString()+"/"+res2.ToString(), log.logType.ERROR));
                            return -1;
                        }

                    }
                    else
                    {

                        Delete_newAudioMixer_Memory_PrepareHeader(akt_nr, i);

                        OnNewLog(this, new log.LogEventArgs("audiolib (newAudioMixer):\nError while waveOutOpen Nr.:" + res.ToString(), log.logType.ERROR));

                        return -1;
                    };

                }
                catch (Exception e)
                {
                    // Any exception while opening input i goes through the same cleanup.
                    Delete_newAudioMixer_Memory_PrepareHeader(akt_nr, i);
                    OnNewLog(this, new log.LogEventArgs(e.Message, log.logType.ERROR));
                    return -1;
                };
            }

            //OUT CHANNEL
            try
            {
                // The output format uses out_channels, with the same sample size and rate as the
                // inputs.
                mixer_data[akt_nr].out_wfx = new WAVEFORMATEX();
                mixer_data[akt_nr].out_wfx.cbSize = 0;
                mixer_data[akt_nr].out_wfx.nAvgBytesPerSec = (uint)(mixer_data[akt_nr].bytespersample * out_channels * mixer_data[akt_nr].samplerate);
                mixer_data[akt_nr].out_wfx.nBlockAlign = (short)(mixer_data[akt_nr].bytespersample * out_channels);
                mixer_data[akt_nr].out_wfx.nChannels = (short)out_channels;
                mixer_data[akt_nr].out_wfx.nSamplesPerSec = mixer_data[akt_nr].samplerate;
                mixer_data[akt_nr].out_wfx.wBitsPerSample = (short)(mixer_data[akt_nr].bytespersample * 8);
                mixer_data[akt_nr].out_wfx.wFormatTag = 1;

                mixer_data[akt_nr].out_callback = new waveOutProc(MixerWaveOutCallback);
                IntPtr device_handle = (IntPtr)null;
                // The output callback gets the plain mixer position as its instance value.
                if (Winmm.waveOutOpen(ref device_handle, Convert.ToUInt32(mixer_data[akt_nr].out_device), ref mixer_data[akt_nr].out_wfx, mixer_data[akt_nr].out_callback, (IntPtr)akt_nr, WAVEOPENFLAGS.CALLBACK_FUNCTION | WAVEOPENFLAGS.WAVE_FORMAT_DIRECT) == MMSYSERR_NOERROR)
                {
                    
                    mixer_data[akt_nr].setOutDeviceHandle(device_handle);
                    mixer_data[akt_nr].out_whdr = new WaveHdr[2];
                    mixer_data[akt_nr].setOutWaveHeaderPointerLength(2);
                    mixer_data[akt_nr].setOutWaveHeaderPointer(Marshal.AllocHGlobal(Marshal.SizeOf(mixer_data[akt_nr].out_whdr[0])), 0);
                    mixer_data[akt_nr].setOutWaveHeaderPointer(Marshal.AllocHGlobal(Marshal.SizeOf(mixer_data[akt_nr].out_whdr[1])), 1);
                   
                    
                    // Header 0 carries WHDR_BEGINLOOP and header 1 WHDR_ENDLOOP, and each names
                    // the other as lpNext. Both hold bufferlength_bytes * out_channels bytes.
                    mixer_data[akt_nr].out_whdr[0].set_dwuser((IntPtr)0);
                    mixer_data[akt_nr].out_whdr[0].dwFlags = WAVEHDRFLAGS.WHDR_BEGINLOOP;
                    mixer_data[akt_nr].out_whdr[0].dwLoops = 0;
                    mixer_data[akt_nr].out_whdr[0].set_lpdata(mixer_data[akt_nr].getOutputBuffer(0));
                    mixer_data[akt_nr].out_whdr[0].dwBufferLength = (uint)(mixer_data[akt_nr].bufferlength_bytes * out_channels);
                    mixer_data[akt_nr].out_whdr[0].set_lpnext(mixer_data[akt_nr].getOutWaveHeaderPointer(1));

                    mixer_data[akt_nr].out_whdr[1].set_dwuser((IntPtr)0);
                    mixer_data[akt_nr].out_whdr[1].dwFlags = WAVEHDRFLAGS.WHDR_ENDLOOP;
                    mixer_data[akt_nr].out_whdr[1].dwLoops = 0;
                    mixer_data[akt_nr].out_whdr[1].set_lpdata(mixer_data[akt_nr].getOutputBuffer(1));
                    mixer_data[akt_nr].out_whdr[1].dwBufferLength = (uint)(mixer_data[akt_nr].bufferlength_bytes * out_channels);
                    mixer_data[akt_nr].out_whdr[1].set_lpnext(mixer_data[akt_nr].getOutWaveHeaderPointer(0));
                    Marshal.StructureToPtr(mixer_data[akt_nr].out_whdr[0], mixer_data[akt_nr].out_p_whdr[0], true);
                    Marshal.StructureToPtr(mixer_data[akt_nr].out_whdr[1], mixer_data[akt_nr].out_p_whdr[1], true);
                    int res1=Winmm.waveOutPrepareHeader(mixer_data[akt_nr].getOutDeviceHandle(), mixer_data[akt_nr].out_p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(mixer_data[akt_nr].out_whdr[0])));
                    int res2=Winmm.waveOutPrepareHeader(mixer_data[akt_nr].getOutDeviceHandle(), mixer_data[akt_nr].out_p_whdr[1], Convert.ToUInt32(Marshal.SizeOf(mixer_data[akt_nr].out_whdr[1])));

                    if ((res1 != MMSYSERR_NOERROR) | (res2 != MMSYSERR_NOERROR))
                    {
                        // This cleanup frees all input and output buffers and every input's header
                        // blocks, then the two output header blocks.
                        Delete_newAudioMixer_Memory_OutPrepareHeader(akt_nr); 
                        OnNewLog(this, new log.LogEventArgs("audiolib (newAudioMixer):\nError while prepare waveOutHeader - Errnr:" + res1.ToString() + "/" + res2.ToString(), log.logType.ERROR));
                        return -1;
                    }

                }
                else
                {
                    Delete_newAudioMixer_Memory_OutPrepareHeader(akt_nr);

                    OnNewLog(this, new log.LogEventArgs("audiolib (newAudioMixer):\nError while open waveOut!", log.logType.ERROR));
                    return -1;
                };
            }
            catch (Exception e)
            {
                Delete_newAudioMixer_Memory_OutPrepareHeader(akt_nr);

                OnNewLog(this, new log.LogEventArgs("audiolib (newAudioMixer):\n" + e.Message, log.logType.ERROR));
                return -1;
            };

            // One thread per mixer, named with its position and run at highest priority; it
            // receives akt_nr as its start argument.
            mixer_data[akt_nr].mixer_wait = new AutoResetEvent(false);
            mixer_data[akt_nr].mixer = new Thread(MixIt);
            mixer_data[akt_nr].mixer.Priority = ThreadPriority.Highest;
            mixer_data[akt_nr].mixer.Name = "EVDEVAN_MixIt_Nr " + akt_nr.ToString();
            mixer_data[akt_nr].mixer.Start(akt_nr);

            return akt_nr;
        }

 
        /// <summary>
        /// Mixer thread loop. After two signals of mixer_wait, it copies the input-0 buffer that
        /// was filled last into the output buffer that is not queued next. The copy is limited to
        /// the smaller of the input buffer size and the output header length. The loop has no exit.
        /// </summary>
        void MixIt(object o)
        {
            int akt_mix_nr = (int)o; 
     
            while (true)
            {
                mixer_data[akt_mix_nr].mixer_wait.WaitOne();
                mixer_data[akt_mix_nr].mixer_wait.WaitOne();
             
                int dstnr = mixer_data[akt_mix_nr].out_akt_buffer;
                // out_akt_buffer names the header queued next, so the other header is the
                // destination.
                if (dstnr == 0) { dstnr = 1; } else { dstnr = 0; }


                
                int  srcnr = mixer_data[akt_mix_nr].in_akt_buffer[0];
                // in_akt_buffer[0] names the header input 0 fills next, so the other header holds
                // the latest data.
                if (srcnr == 0) { srcnr = 1; } else { srcnr = 0; }
               
                Winmm.CopyMemory(mixer_data[akt_mix_nr].out_buffer[dstnr], mixer_data[akt_mix_nr].in_buffer[srcnr], Math.Min((uint)mixer_data[akt_mix_nr].in_buffer_size[0], mixer_data[akt_mix_nr].out_whdr[dstnr].dwBufferLength));
            }
        }


        void NativeMethods_OnMixerOutDone(object sender, MixerOutDoneArgs e)
        {

        }


        void NativeMethods_OnMixerInData(object sender, MixerInDataArgs e)
        {

        }


        /// <summary>
        /// Frees everything newAudioMixer allocated once all inputs were set up. Passing in_count
        /// frees every input's header blocks; the two output header blocks are then freed and their
        /// pointers reset to zero.
        /// </summary>
        private unsafe void Delete_newAudioMixer_Memory_OutPrepareHeader(int nr)
        {
            Delete_newAudioMixer_Memory_PrepareHeader(nr, mixer_data[nr].in_count);
            if (mixer_data[nr].getOutWaveHeaderPointer(0) != (IntPtr)null) Marshal.FreeHGlobal(mixer_data[nr].getOutWaveHeaderPointer(0));
            if (mixer_data[nr].getOutWaveHeaderPointer(1) != (IntPtr)null) Marshal.FreeHGlobal(mixer_data[nr].getOutWaveHeaderPointer(1));
            mixer_data[nr].setOutWaveHeaderPointer((IntPtr)null, 0);
            mixer_data[nr].setOutWaveHeaderPointer((IntPtr)null, 1);
        }


        /// <summary>
        /// Frees all input buffers and both output buffers, then the header blocks of inputs 0 to
        /// i-1, whose headers were allocated before input i failed. Marshal.FreeHGlobal does
        /// nothing for a zero pointer, so buffers that were never allocated pass through without
        /// effect.
        /// </summary>
        private unsafe void Delete_newAudioMixer_Memory_PrepareHeader(int nr, int i)
        {
            for (int j = 0; j < mixer_data[nr].in_count * 2; j++)
            {
                Marshal.FreeHGlobal(mixer_data[nr].getInputBuffer(j));
            }

            for (int j = 0; j < 2; j++)
            {
                Marshal.FreeHGlobal(mixer_data[nr].getOutputBuffer(j));
            }

            for (int j = 0; j < i; j++)
            {
                if (mixer_data[nr].in_p_whdr[j * 2] != (IntPtr)null) Marshal.FreeHGlobal(mixer_data[nr].in_p_whdr[j * 2]);
                if (mixer_data[nr].in_p_whdr[j * 2 + 1] != (IntPtr)null) Marshal.FreeHGlobal(mixer_data[nr].in_p_whdr[j * 2 + 1]);
            }
        }

        /// <summary>
        /// Driver callback for mixer inputs. On MM_WIM_DATA it queues the returned header again,
        /// marks the input as done and flips its current header. Once every input has returned a
        /// buffer, it copies input 0's latest buffer into the output buffer not queued next and
        /// clears all done flags.
        /// </summary>
        void MixerWaveInCallback(IntPtr waveInHandle, WAVEINMESSAGE message, IntPtr instance, IntPtr param1, IntPtr param2)
        {
            int t = (int)instance;
            // Splits the instance value from newAudioMixer: the lower 16 bits are the input index
            // and the upper 16 the mixer position, so 65539 gives input 3 of mixer 1.
            int akt_cp_nr = t & 65535;
            int akt_mix_nr = (int)((t & 4294901760)>>16);
            if (message == WAVEINMESSAGE.MM_WIM_DATA)
            {
                // Writes the managed header over the unmanaged one, which resets dwFlags and
                // dwBytesRecorded to the values in the managed copy. The header is then prepared
                // and queued again.
                Marshal.StructureToPtr(mixer_data[akt_mix_nr].in_whdr[akt_cp_nr*2+ mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr]], mixer_data[akt_mix_nr].getInWaveHeaderPointer(akt_cp_nr*2 + mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr]), true);
                Winmm.waveInPrepareHeader(mixer_data[akt_mix_nr].getInDeviceHandle(akt_cp_nr), mixer_data[akt_mix_nr].getInWaveHeaderPointer(akt_cp_nr*2+mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr]), Convert.ToUInt32(Marshal.SizeOf(mixer_data[akt_mix_nr].in_whdr[akt_cp_nr*2 + mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr]])));
                Winmm.waveInAddBuffer(mixer_data[akt_mix_nr].getInDeviceHandle(akt_cp_nr), mixer_data[akt_mix_nr].getInWaveHeaderPointer(akt_cp_nr*2+mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr]), Convert.ToUInt32(Marshal.SizeOf(mixer_data[akt_mix_nr].in_whdr[akt_cp_nr*2 + mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr]])));

              

                mixer_data[akt_mix_nr].readdone[akt_cp_nr] = true;

                
                // The header just handled is now the older one of the pair.
                if (mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr] == 0) { mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr] = 1; } else { mixer_data[akt_mix_nr].in_akt_buffer[akt_cp_nr] = 0; };
                

                bool no_more = false;
                // no_more stays true while at least one input has not yet returned a buffer in
                // this round.
                foreach (bool b1 in mixer_data[akt_mix_nr].readdone) { if (b1 == false) { no_more = true; break; }; };
                
                if (no_more == false)
                {
                    int dstnr = mixer_data[akt_mix_nr].out_akt_buffer;
                    if (dstnr == 0) { dstnr = 1; } else { dstnr = 0; }
                    

                    int  srcnr =mixer_data[akt_mix_nr].in_akt_buffer[0];
                    if (srcnr == 0) { srcnr = 1; } else { srcnr = 0; }


                    // Copies at most the smaller of input 0's buffer size and the output header
                    // length.
                    Winmm.CopyMemory(mixer_data[akt_mix_nr].out_buffer[dstnr], mixer_data[akt_mix_nr].in_buffer[srcnr], Math.Min((uint)mixer_data[akt_mix_nr].in_buffer_size[0], mixer_data[akt_mix_nr].out_whdr[dstnr].dwBufferLength));
                    for (int i = 0; i < mixer_data[akt_mix_nr].in_count; i++) mixer_data[akt_mix_nr].readdone[i] = false;
                    
                };
            }
        }

        /// <summary>
        /// On MM_WOM_DONE, queues the output header named by out_akt_buffer again and flips it.
        /// Headers return in the order they were queued, so this is the one that just finished,
        /// while the other header's buffer is the one MixerWaveInCallback writes into meanwhile.
        /// </summary>
        void MixerWaveOutCallback(IntPtr waveOutHandle, WAVEOUTMESSAGE message, IntPtr instance, IntPtr param1, IntPtr param2)
        {

            int akt_mix_nr = (int)instance;
            if (message == WAVEOUTMESSAGE.MM_WOM_DONE)
            {

                Winmm.waveOutWrite(mixer_data[akt_mix_nr].getOutDeviceHandle(), mixer_data[akt_mix_nr].getOutWaveHeaderPointer(mixer_data[akt_mix_nr].out_akt_buffer), Convert.ToUInt32(Marshal.SizeOf(mixer_data[akt_mix_nr].out_whdr[mixer_data[akt_mix_nr].out_akt_buffer])));
               

                if (mixer_data[akt_mix_nr].out_akt_buffer == 0) { mixer_data[akt_mix_nr].out_akt_buffer = 1; } else { mixer_data[akt_mix_nr].out_akt_buffer = 0; };
              }
           
        }


        /// <summary>
        /// Picks the smallest handle no entry uses: with handles 0, 1 and 3 present it tries 0, 1
        /// and 2 and takes 2. It then appends an entry with that handle and returns the handle; the
        /// new entry is the last element. Returns -1 if the array cannot grow.
        /// </summary>
        private int getNewMixerData()
        {
            int new_handle = 0;

            bool used = false;
            do
            {
                used = false;
                for (int i = 0; i < mixer_data.Length; i++)
                {
                    if (mixer_data[i].handle == new_handle)
                    {
                        used = true;
                        break;
                    }
                }
                if (used == false) break;
                new_handle++;
            } while (used == true);

            try
            {
                Array.Resize(ref mixer_data, mixer_data.Length + 1);
            }
            catch (Exception e)
            {
                OnNewLog(this, new log.LogEventArgs("audiolib (getNewMixerData):" + "\n" + e.Message, log.logType.ERROR));
                return -1;
            };
            int new_nr = mixer_data.Length - 1;
            mixer_data[new_nr].handle = new_handle;
            return new_handle;

        }


        private void deleteMixerData(int nr)
        {
            if (nr < 0) { return; }
            if (mixer_data.Length <= nr) { return; }
            if (nr < (mixer_data.Length - 1)) Array.Copy(mixer_data, nr + 1, mixer_data, nr, (mixer_data.Length - nr - 1));
            Array.Resize(ref mixer_data, mixer_data.Length - 1);

        }

        /// <summary>
        /// Linear search from handle to array position; returns -1 when no entry has the handle.
        /// </summary>
        private int getNrFromMixerHandle(int handle)
        {
            for (int i = 0; i < mixer_data.Length; i++)
            {
                if (mixer_data[i].handle == handle) { return i; }
            }
            return -1;
        }




        /// <summary>
        /// Pauses the main output device only. no_other_operations is set around the call, so
        /// getPlaybackTime returns -1 instead of querying the device meanwhile.
        /// </summary>
        public void Pause_ON(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return; }
            audio_data[nr].no_other_operations = true;
            Winmm.waveOutPause(audio_data[nr].get_device_handle());
            audio_data[nr].no_other_operations = false;
        }


        /// <summary>
        /// Resumes the main output device, with the same guard as Pause_ON.
        /// </summary>
        public void Pause_OFF(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return; }
            audio_data[nr].no_other_operations = true;
            Winmm.waveOutRestart(audio_data[nr].get_device_handle());
            audio_data[nr].no_other_operations = false;
        }

        /// <summary>
        /// Starts a fade out relative to the current position. The start is getPlaybackTime plus
        /// offset plus the preroll, so at 12000 ms with offset 500 and a 2000 ms preroll the fade
        /// begins at 14500 ms. A running worker is cancelled and awaited; then both buffers are
        /// flagged and processed again, so data already loaded gets the fade.
        /// </summary>
        public void SetFadeOutNow(int handle, int offset)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return; }
            audio_data[nr].fade_out_now_start = getPlaybackTime(handle, false, 0)+offset+audio_data[nr].tc_preroll_ms;
            
            audio_data[nr].fade_out_now = true;
            if(audio_data[nr].CalcAudioData.IsBusy)
            {
                // CancelAsync only requests a stop, and the worker checks CancellationPending in
                // its loops. The wait that follows pumps messages with Application.DoEvents, so
                // timer ticks keep being handled.
                audio_data[nr].CalcAudioData.CancelAsync();
                while (audio_data[nr].CalcAudioData.IsBusy) { Application.DoEvents(); };
            }
            for (int j = 0; j < audio_data[nr].buffer_count; j++) audio_data[nr].calcaudio[j] = true;
            audio_data[nr].CalcAudioData.RunWorkerAsync(nr);
        }

        /// <summary>
        /// Truncating conversion: 48000 Hz and 96000 samples give 2000 ms, and 44100 Hz and 1000
        /// samples give 22 ms.
        /// </summary>
        public int getMsFromSamples(uint samplerate, long samples)
        {
            double sr_ms = (double)samplerate / 1000;
            return (int)((double)samples / sr_ms);
        }

        /// <summary>
        /// Stops playback and returns to the start. Under waveoutloadlock, if headers are prepared,
        /// it resets, unprepares and closes the timecode and main devices and frees the header
        /// blocks. It then empties the message queues and reloads both buffers from position 0.
        /// </summary>
        public unsafe void Stop(int handle)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }

            // Any immediate fade out set earlier is cancelled, so the next processing uses the
            // normal fade-out start.
            audio_data[nr].fade_out_now_start = 0;
            audio_data[nr].fade_out_now = false;

            lock (waveoutloadlock)
            {
                audio_data[nr].no_other_operations = true;
                audio_data[nr].is_playing = false;

                  
                    if (audio_data[nr].is_prepared)
                    {
                        audio_data[nr].is_prepared = false;
                        if (audio_data[nr].tc_enable)
                        {
                            // waveOutReset first returns every queued header to the application,
                            // so the unprepare calls that follow find the headers out of the
                            // queue.
                            Winmm.waveOutReset(audio_data[nr].get_tc_device_handle());
                            Winmm.waveOutUnprepareHeader(audio_data[nr].get_tc_device_handle(), audio_data[nr].tc_p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].tc_whdr[0])));
                            Winmm.waveOutUnprepareHeader(audio_data[nr].get_tc_device_handle(), audio_data[nr].tc_p_whdr[1], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].tc_whdr[1])));
                            Marshal.FreeHGlobal(audio_data[nr].tc_p_whdr[0]);
                            Marshal.FreeHGlobal(audio_data[nr].tc_p_whdr[1]);
                            audio_data[nr].tc_p_whdr[0] = (IntPtr)null;
                            audio_data[nr].tc_p_whdr[1] = (IntPtr)null;
                            Winmm.waveOutClose(audio_data[nr].get_tc_device_handle());

                        };

                        Winmm.waveOutReset(audio_data[nr].get_device_handle());
                        Winmm.waveOutUnprepareHeader(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[0])));
                        Winmm.waveOutUnprepareHeader(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[1], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[1])));
                        Marshal.FreeHGlobal(audio_data[nr].p_whdr[0]);
                        Marshal.FreeHGlobal(audio_data[nr].p_whdr[1]);
                        audio_data[nr].p_whdr[0] = (IntPtr)null;
                        audio_data[nr].p_whdr[1] = (IntPtr)null;

                        Winmm.waveOutClose(audio_data[nr].get_device_handle());
                    };

                    // The queues are shared by all open files, so this drops every pending
                    // message, including any MM_WOM_DONE messages already queued for the headers
                    // the reset returned.
                    msg_messagequeue.Clear();
                    nr_messagequeue.Clear();
                    queuecount = 0;

                    audio_data[nr].akt_play_pos = 0;
                    audio_data[nr].setted_playpos = 0;
                    // Recomputes needed_buffer and loads both buffers without touching headers;
                    // Play builds new headers from bytes_per_header.
                    LoadNewData(nr, -1, 0, false, true);
                    audio_data[nr].no_other_operations = false;
                
            }
        }

        /// <summary>
        /// Moves the start point to time_ms. It advances the running timecode to match and, only
        /// when the offset lies inside the data chunk, reloads both buffers from that byte offset.
        /// </summary>
        public void setStartTime(int handle, int time_ms)
        {
          
            lock (waveoutloadlock)
            {



                int nr = getNrFromHandle(handle); 
                if (nr == -1) { return; }


                // Byte offset from milliseconds, with the samples per millisecond truncated first:
                // at 44100 Hz, 1000 ms, 2 bytes and 2 channels this gives 44 * 1000 * 4 = 176000
                // bytes.
                long offset_bytes = (int)((double)audio_data[nr].sample_rate / 1000) * time_ms * audio_data[nr].bytes_per_sample * audio_data[nr].channels;
                // Number of timecode frames covering time_ms plus the preroll: samples times bits
                // per sample, divided by 80 bits per frame. At 48000 Hz and 25 fps, 1000 ms with
                // no preroll gives 48000 * (1/24) / 80 = 25 frames.
                int addval = (int)(((long)((double)audio_data[nr].sample_rate / 1000 * ((double)time_ms + (double)audio_data[nr].tc_preroll_ms)) *audio_data[nr].tc_smpl_add / 80));
                audio_data[nr].akt_tc.hour = audio_data[nr].start_tc.hour;
                audio_data[nr].akt_tc.min = audio_data[nr].start_tc.min;
                audio_data[nr].akt_tc.sec = audio_data[nr].start_tc.sec;
                audio_data[nr].akt_tc.frame = audio_data[nr].start_tc.frame;
                // akt_tc restarts from start_tc and is stepped one frame at a time, so the minute,
                // hour and drop-frame rules apply.
                for (int i = 0; i < addval; i++)
                {
                    AddFrame(ref audio_data[nr].akt_tc, audio_data[nr].tc_framerate, audio_data[nr].tc_dropframe);
                };

                if ((long)audio_data[nr].audio_data_size > offset_bytes)
                {


                    audio_data[nr].akt_play_pos = 0;
                    // akt_play_pos is zeroed first because LoadNewData reads at akt_play_pos plus
                    // the offset and afterwards adds the offset to akt_play_pos.
                    LoadNewData(nr, -1, offset_bytes, false, true);
                    audio_data[nr].setted_playpos = time_ms;
                }
            }
        }

        /// <summary>
        /// Open files. Each entry keeps its handle, while its position changes when earlier entries
        /// are removed.
        /// </summary>
        public def_audio_data[] audio_data = new def_audio_data[0];
        public def_midi_data[] midi_data = new def_midi_data[0];
        private object waveoutlock = new object();
        /// <summary>
        /// Guards nr_messagequeue, msg_messagequeue and queuecount between the driver thread
        /// (InternalCallback) and the UI thread (MessageTimer_Tick).
        /// </summary>
        private object queuelock = new object();
        /// <summary>
        /// Serialises loading file data, changing headers and tearing down devices across Stop, the
        /// timer tick and the setters.
        /// </summary>
        private object waveoutloadlock = new object();
        /// <summary>
        /// Number of queued messages; MessageTimer_Tick reads it without the lock as a quick test
        /// before locking.
        /// </summary>
        int queuecount = 0;

        /// <summary>
        /// Two parallel queues: the entries at the same place form one message, made of the
        /// audio_data position and the driver message.
        /// </summary>
        Queue<int> nr_messagequeue = new Queue<int>();
        Queue<WAVEOUTMESSAGE> msg_messagequeue = new Queue<WAVEOUTMESSAGE>();
    

        /// <summary>
        /// Plays a short excerpt in an endless loop on the given device. LoadNewPartData puts the
        /// part plus half a second of silence into buffer 0, and a single header with
        /// WHDR_BEGINLOOP, WHDR_ENDLOOP and the largest loop count is queued.
        /// </summary>
        public unsafe bool EditPlay(int handle, int device, int type, int ms)
        {
            // Each buffer holds ten seconds, and LoadNewPartData adds half a second to the part,
            // so 9500 ms is the longest part that still fits: 9500 + 500 = 10000 ms.
            if (ms > 9500) ms = 9500; // sicherheitsabfrage
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return false; }
            if (audio_data[nr].device_id == -1) { return false; }



           int bufferlength= LoadNewPartData(nr, type, ms);

            audio_data[nr].wfe = new WAVEFORMATEX();
            audio_data[nr].wfe.wFormatTag = 1;
            audio_data[nr].wfe.wBitsPerSample = (short)audio_data[nr].bits_per_sample;
            audio_data[nr].wfe.nSamplesPerSec = (int)audio_data[nr].sample_rate;
            audio_data[nr].wfe.nChannels = (short)audio_data[nr].channels;
            audio_data[nr].wfe.nBlockAlign = (short)audio_data[nr].block_align;
            audio_data[nr].wfe.nAvgBytesPerSec = (uint)(audio_data[nr].bytes_per_sample * audio_data[nr].channels) * audio_data[nr].sample_rate;
            audio_data[nr].wfe.cbSize = 0;
            // Same callback as Play, so returned headers also pass through the message queue and
            // MessageTimer_Tick.
            audio_data[nr].callback = new waveOutProc(InternalCallback);

            IntPtr device_handle = (IntPtr)null;
            // The device comes from the argument; device_id is only checked for -1 above.
            if (Winmm.waveOutOpen(ref device_handle, Convert.ToUInt32(device), ref audio_data[nr].wfe, audio_data[nr].callback, (IntPtr)nr, WAVEOPENFLAGS.CALLBACK_FUNCTION | WAVEOPENFLAGS.WAVE_FORMAT_DIRECT) == MMSYSERR_NOERROR)
            {
                audio_data[nr].set_device_handle(device_handle);
                // uint.MaxValue sets both channel volumes of the device to their maximum; level
                // changes are made in the samples by CalcAudioData instead.
                Winmm.waveOutSetVolume(audio_data[nr].get_device_handle(), uint.MaxValue);

                audio_data[nr].whdr = new WaveHdr[2];
                audio_data[nr].p_whdr = new IntPtr[2];
                audio_data[nr].whdr[0] = new WaveHdr();
                int tsize = Marshal.SizeOf(audio_data[nr].whdr[0]);
                audio_data[nr].p_whdr[0] = Marshal.AllocHGlobal(tsize);
                audio_data[nr].whdr[1] = new WaveHdr();
                tsize = Marshal.SizeOf(audio_data[nr].whdr[1]);
                audio_data[nr].p_whdr[1] = Marshal.AllocHGlobal(tsize);
               



                audio_data[nr].whdr[0].set_lpdata(audio_data[nr].buffer[0]);
                audio_data[nr].whdr[0].dwBufferLength =(uint) bufferlength;
                // With both loop flags on one header, dwLoops makes the driver replay it, and
                // UInt32.MaxValue keeps it repeating until Stop resets the device.
                audio_data[nr].whdr[0].dwLoops = UInt32.MaxValue;
                audio_data[nr].whdr[0].dwFlags = WAVEHDRFLAGS.WHDR_BEGINLOOP | WAVEHDRFLAGS.WHDR_ENDLOOP;
                audio_data[nr].whdr[0].set_lpnext((IntPtr)null);
                Marshal.StructureToPtr(audio_data[nr].whdr[0], audio_data[nr].p_whdr[0], true);
                if (Winmm.waveOutPrepareHeader(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[0]))) == MMSYSERR_NOERROR)
                {

                    Winmm.waveOutWrite(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[0])));
                  
                    audio_data[nr].playing_mem = 0;
                    audio_data[nr].played_parts = 0;
                    audio_data[nr].no_other_operations = false;
                    audio_data[nr].is_playing = true;
                    audio_data[nr].is_prepared = true;

                    audio_data[nr].editplay = true;

                    // The timer is created once and then keeps running; Dispose releases it.
                    if (MessageTimer == null)
                    {
                        MessageTimer = new System.Windows.Forms.Timer();
                        MessageTimer.Interval = Buffered_Audio_Part_Time;
                        MessageTimer.Tick += new EventHandler(MessageTimer_Tick);
                        MessageTimer.Enabled = true;
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts playback of the loaded buffers. It opens the timecode device if timecode is
        /// enabled, opens the main device with InternalCallback, builds two headers per device
        /// linked according to needed_buffer, prepares them and queues both. Returns false for an
        /// unknown handle, a device id of -1, a failed open, or a failed prepare of header 0.
        /// </summary>
        public unsafe bool Play(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return false; }
            if (audio_data[nr].device_id == -1) { return false; }

            audio_data[nr].fade_out_now = false;
            audio_data[nr].fade_out_now_start = 0;


            IntPtr device_handle;
            // The timecode device uses the same format as the audio and has no callback. Its
            // headers are queued in the same steps as the main ones and never report back.
            if (audio_data[nr].tc_enable)
            {
                audio_data[nr].tc_wfe = new WAVEFORMATEX();
                audio_data[nr].tc_wfe.wFormatTag = 1;
                audio_data[nr].tc_wfe.wBitsPerSample = (short)audio_data[nr].bits_per_sample;
                audio_data[nr].tc_wfe.nSamplesPerSec = (int)audio_data[nr].sample_rate;
                audio_data[nr].tc_wfe.nChannels = (short)audio_data[nr].channels;
                audio_data[nr].tc_wfe.nBlockAlign = (short)audio_data[nr].block_align;
                audio_data[nr].tc_wfe.nAvgBytesPerSec = (uint)(audio_data[nr].bytes_per_sample * audio_data[nr].channels) * audio_data[nr].sample_rate;
                audio_data[nr].tc_wfe.cbSize = 0;

                device_handle = (IntPtr)null;
                Winmm.waveOutOpen(ref device_handle, Convert.ToUInt32(audio_data[nr].tc_device_id), ref audio_data[nr].tc_wfe, null, (IntPtr)null, WAVEOPENFLAGS.CALLBACK_NULL);
                audio_data[nr].set_tc_device_handle(device_handle);
            };

            audio_data[nr].wfe = new WAVEFORMATEX();
            audio_data[nr].wfe.wFormatTag = 1;
            audio_data[nr].wfe.wBitsPerSample = (short)audio_data[nr].bits_per_sample;
            audio_data[nr].wfe.nSamplesPerSec = (int)audio_data[nr].sample_rate;
            audio_data[nr].wfe.nChannels = (short)audio_data[nr].channels;
            audio_data[nr].wfe.nBlockAlign = (short)audio_data[nr].block_align;
            audio_data[nr].wfe.nAvgBytesPerSec = (uint)(audio_data[nr].bytes_per_sample * audio_data[nr].channels) * audio_data[nr].sample_rate;
            audio_data[nr].wfe.cbSize = 0;
            audio_data[nr].callback = new waveOutProc(InternalCallback);

            device_handle = (IntPtr)null;
            // The callback instance is the array position nr, which InternalCallback puts into the
            // queue.
            if (Winmm.waveOutOpen(ref device_handle, Convert.ToUInt32(audio_data[nr].device_id), ref audio_data[nr].wfe, audio_data[nr].callback, (IntPtr)nr, WAVEOPENFLAGS.CALLBACK_FUNCTION | WAVEOPENFLAGS.WAVE_FORMAT_DIRECT) == MMSYSERR_NOERROR)
            {
                audio_data[nr].set_device_handle(device_handle);
                Winmm.waveOutSetVolume(audio_data[nr].get_device_handle(), uint.MaxValue);
                int tsize = 0;
                if (audio_data[nr].tc_enable)
                {
                    audio_data[nr].tc_whdr = new WaveHdr[2];
                    audio_data[nr].tc_p_whdr = new IntPtr[2];
                    audio_data[nr].tc_whdr[0] = new WaveHdr();
                    tsize = Marshal.SizeOf(audio_data[nr].tc_whdr[0]);
                    audio_data[nr].tc_p_whdr[0] = Marshal.AllocHGlobal(tsize);
                    audio_data[nr].tc_whdr[1] = new WaveHdr();
                    tsize = Marshal.SizeOf(audio_data[nr].tc_whdr[1]);
                    audio_data[nr].tc_p_whdr[1] = Marshal.AllocHGlobal(tsize);
                }
                audio_data[nr].whdr = new WaveHdr[2];
                audio_data[nr].p_whdr = new IntPtr[2];
                audio_data[nr].whdr[0] = new WaveHdr();
                tsize = Marshal.SizeOf(audio_data[nr].whdr[0]);
                audio_data[nr].p_whdr[0] = Marshal.AllocHGlobal(tsize);
                audio_data[nr].whdr[1] = new WaveHdr();
                tsize = Marshal.SizeOf(audio_data[nr].whdr[1]);
                audio_data[nr].p_whdr[1] = Marshal.AllocHGlobal(tsize);


                //TC WHDR INIT
                if (audio_data[nr].tc_enable)
                {
                    // Timecode headers mirror the audio headers: same byte counts from
                    // bytes_per_header and the same chain, so both devices go through the buffers
                    // together.
                    audio_data[nr].tc_whdr[0].set_lpdata(audio_data[nr].tc_buffer[0]);
                    audio_data[nr].tc_whdr[0].dwBufferLength = (uint)audio_data[nr].bytes_per_header[0];
                    audio_data[nr].tc_whdr[0].dwLoops = 0;
                    audio_data[nr].tc_whdr[0].dwFlags = WAVEHDRFLAGS.WHDR_BEGINLOOP;
                    // needed_buffer 1 makes header 0 end the chain and 2 makes header 1 end it;
                    // with -1 each header links to the other and the tick keeps refilling.
                    if (audio_data[nr].needed_buffer == 1)
                    {
                        audio_data[nr].tc_whdr[0].set_lpnext((IntPtr)null);
                    }
                    else
                    {
                        audio_data[nr].tc_whdr[0].set_lpnext(audio_data[nr].tc_p_whdr[1]);
                    };

                    audio_data[nr].tc_whdr[1].set_lpdata(audio_data[nr].tc_buffer[1]);
                    audio_data[nr].tc_whdr[1].dwBufferLength = (uint)audio_data[nr].bytes_per_header[1];
                    audio_data[nr].tc_whdr[1].dwLoops = 0;
                    audio_data[nr].tc_whdr[1].dwFlags = WAVEHDRFLAGS.WHDR_ENDLOOP;
                    if (audio_data[nr].needed_buffer == 2)
                    {
                        audio_data[nr].tc_whdr[1].set_lpnext((IntPtr)null);
                    }
                    else
                    {
                        audio_data[nr].tc_whdr[1].set_lpnext(audio_data[nr].tc_p_whdr[0]);
                    };
                    // Header 1 is copied and prepared before header 0; only header 0's prepare
                    // result decides whether playback starts.
                    Marshal.StructureToPtr(audio_data[nr].tc_whdr[1], audio_data[nr].tc_p_whdr[1], true);
                    Winmm.waveOutPrepareHeader(audio_data[nr].get_tc_device_handle(), audio_data[nr].tc_p_whdr[1], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].tc_whdr[1])));

                    Marshal.StructureToPtr(audio_data[nr].tc_whdr[0], audio_data[nr].tc_p_whdr[0], true);
                    Winmm.waveOutPrepareHeader(audio_data[nr].get_tc_device_handle(), audio_data[nr].tc_p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].tc_whdr[0])));
                };


                audio_data[nr].whdr[0].set_lpdata(audio_data[nr].buffer[0]);
                audio_data[nr].whdr[0].dwBufferLength = (uint)audio_data[nr].bytes_per_header[0];
                audio_data[nr].whdr[0].dwLoops = 0;
                audio_data[nr].whdr[0].dwFlags = WAVEHDRFLAGS.WHDR_BEGINLOOP;
                if (audio_data[nr].needed_buffer == 1)
                {
                    audio_data[nr].whdr[0].set_lpnext((IntPtr)null);
                }
                else
                {
                    audio_data[nr].whdr[0].set_lpnext(audio_data[nr].p_whdr[1]);
                };

                audio_data[nr].whdr[1].set_lpdata(audio_data[nr].buffer[1]);
                audio_data[nr].whdr[1].dwBufferLength = (uint)audio_data[nr].bytes_per_header[1];
                audio_data[nr].whdr[1].dwLoops = 0;
                audio_data[nr].whdr[1].dwFlags = WAVEHDRFLAGS.WHDR_ENDLOOP;
                if (audio_data[nr].needed_buffer == 2)
                {
                    audio_data[nr].whdr[1].set_lpnext((IntPtr)null);
                }
                else
                {
                    audio_data[nr].whdr[1].set_lpnext(audio_data[nr].p_whdr[0]);
                };
                Marshal.StructureToPtr(audio_data[nr].whdr[1], audio_data[nr].p_whdr[1], true);
                Winmm.waveOutPrepareHeader(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[1], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[1])));

                Marshal.StructureToPtr(audio_data[nr].whdr[0], audio_data[nr].p_whdr[0], true);
                if (Winmm.waveOutPrepareHeader(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[0]))) == MMSYSERR_NOERROR)
                {
                    // Timecode headers are queued just before the audio headers, so both outputs
                    // start as close together as the calls allow.
                    if (audio_data[nr].tc_enable)
                    {
                        Winmm.waveOutWrite(audio_data[nr].get_tc_device_handle(), audio_data[nr].tc_p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].tc_whdr[0])));
                        Winmm.waveOutWrite(audio_data[nr].get_tc_device_handle(), audio_data[nr].tc_p_whdr[1], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].tc_whdr[1])));
                    };
                    Winmm.waveOutWrite(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[0], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[0])));
                    Winmm.waveOutWrite(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[1], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[1])));
                    // Header 0 returns first, so playing_mem starts at 0.
                    audio_data[nr].playing_mem = 0;
                    audio_data[nr].played_parts = 0;
                    audio_data[nr].no_other_operations = false;
                    audio_data[nr].is_playing = true;
                    audio_data[nr].is_prepared = true;
                    audio_data[nr].editplay = false;

                    if (MessageTimer == null)
                    {
                        MessageTimer = new System.Windows.Forms.Timer();
                        MessageTimer.Interval = Buffered_Audio_Part_Time;
                        MessageTimer.Tick += new EventHandler(MessageTimer_Tick);
                        MessageTimer.Enabled = true;
                    }

                    return true;
                }
            }
            return false;
        }







        // A request made after the loop of DoWork ended, while IsBusy was still true, only set
        // calcaudio; the worker runs again for it.
        private void CalcAudioData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The sender is compared by reference to find the entry whose worker finished; that
            // worker is started again when any of its buffers is still flagged.
            for (int nr = 0; nr < audio_data.Length; nr++)
                if (audio_data[nr].CalcAudioData == sender && Array.IndexOf(audio_data[nr].calcaudio, true) != -1)
                    audio_data[nr].CalcAudioData.RunWorkerAsync(nr);
        }

        /// <summary>
        /// Background pass over the flagged buffers. For each flagged buffer it clears the flag and
        /// rewrites every sample of the loaded bytes from audio_buffer into the unmanaged buffer,
        /// applying fade in, fade out and the per-channel volume and clamping to the sample range.
        /// A buffer's pass stops early when its flag is set again or cancellation is requested. The
        /// whole pass repeats while calc_repeat was set during it.
        /// </summary>
        private void CalcAudioData_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            int nr = (int)e.Argument;
            do
            {
                // Cleared before the pass; a setter that finds the worker busy sets it again to
                // ask for another pass.
                audio_data[nr].calc_repeat = false;



                for (int audio_nr = 0; audio_nr < 2; audio_nr++)
                    if (audio_data[nr].calcaudio[audio_nr])
                    {
                        bool audio_managed = false;
                        // Cleared before processing, so a new request during the pass shows up as
                        // a set flag and ends this buffer's loop.
                        audio_data[nr].calcaudio[audio_nr] = false;
                        // Start time of the buffer in milliseconds: bytes / bytes per sample /
                        // channels / samples per ms. At 16-bit stereo 44100 Hz, 1764000 bytes give
                        // 441000 frames and 10000 ms.
                        double akt_pos = (double)audio_data[nr].calc_start_position[audio_nr] / audio_data[nr].bytes_per_sample / audio_data[nr].channels / ((double)audio_data[nr].sample_rate / 1000);
                        // Milliseconds per sample frame, about 0.0227 at 44100 Hz; the fade clocks
                        // advance by this once per frame.
                        double akt_pos_add = 1000d * (1d / audio_data[nr].sample_rate);

                        // Decibels to linear gain: 0 gives 1, -6 about 0.501 and +6 about 1.995.
                        double calc_volume_l = Math.Pow(10d, ((double)audio_data[nr].volume_l / 20d));
                        double calc_volume_r = Math.Pow(10d, ((double)audio_data[nr].volume_r / 20d));

                        // Largest sample value for the bit depth, 32767 for 16 bits; the lower
                        // clamp is its negative, -32767.
                        int maxval = (int)Math.Pow(2,(audio_data[nr].bits_per_sample-1)) - 1;
                        int minval = maxval * -1;



                        // Bytes loaded into this buffer; the passes stop at this count, so bytes
                        // past it are not rewritten.
                        long count = audio_data[nr].calc_data_length[audio_nr];

                        // Linear fade in: the gain is the time since the start divided by
                        // fade_in_time, so with 3000 ms the sample at 1500 ms is halved. With
                        // timecode on, the preroll is skipped first and the fade runs from the end
                        // of the preroll.
                        if (audio_data[nr].fade_in)
                        {
                            double fadektime = akt_pos;

                            double fade_scale = 1d / audio_data[nr].fade_in_time;
                            int calc_nr = 0;

                            do
                            {
                                for (int i = 0; i < audio_data[nr].channels; i++)
                                {
                                    byte[] val = new byte[audio_data[nr].bytes_per_sample];

                                    // Samples are little-endian: 1-byte samples are read unsigned,
                                    // and 2- and 4-byte samples signed.
                                    Array.Copy(audio_data[nr].audio_buffer[audio_nr], calc_nr, val, 0, audio_data[nr].bytes_per_sample);

                                    int oldval = 0;
                                    if (audio_data[nr].bytes_per_sample == 1) { oldval = Convert.ToInt32(Convert.ToUInt32(val[0])); };
                                    if (audio_data[nr].bytes_per_sample == 2) { oldval = Convert.ToInt32(BitConverter.ToInt16(val, 0)); };
                                    if (audio_data[nr].bytes_per_sample == 4) { oldval = Convert.ToInt32(BitConverter.ToInt32(val, 0)); };

                                    if (audio_data[nr].tc_enable == false)
                                    {
                                        if (fadektime < audio_data[nr].fade_in_time)
                                        {
                                            oldval = (int)((double)oldval * fade_scale * fadektime);
                                        }
                                    }
                                    else
                                    {
                                        if ((fadektime > audio_data[nr].tc_preroll_ms) & (fadektime < (audio_data[nr].fade_in_time + audio_data[nr].tc_preroll_ms)))
                                        {
                                            oldval = (int)((double)oldval * fade_scale * (fadektime - (double)audio_data[nr].tc_preroll_ms));
                                        }
                                    }
                                    



                                    // Odd channel indexes take volume_l and even ones volume_r, so
                                    // channel 0 of a stereo file gets volume_r.
                                    if ((i % 2) == 1)
                                    {
                                        oldval = (int)((double)oldval * calc_volume_l);
                                    }
                                    else
                                    {
                                        oldval = (int)((double)oldval * calc_volume_r);
                                    }

                              
                                    // Clamping keeps the scaled value inside the bit depth before
                                    // it is written back.
                                    if (oldval > maxval) oldval = maxval;
                                    if (oldval < minval) { oldval = minval; };

                                    // Writes the low byte first and then shifts right. The shift
                                    // keeps the sign, so -2 at 16 bits becomes the bytes 0xFE,
                                    // 0xFF.
                                    for (int j = 0; j < audio_data[nr].bytes_per_sample; j++)
                                    {
                                        val[j] = Convert.ToByte(oldval & 255);
                                        oldval = oldval >> 8;
                                    }


                                    // The result goes to the same offset in the unmanaged buffer
                                    // the header plays from.
                                    Marshal.Copy(val, 0, audio_data[nr].buffer[audio_nr] + calc_nr, audio_data[nr].bytes_per_sample);

                                    calc_nr += audio_data[nr].bytes_per_sample;

                                }

                                fadektime = fadektime + akt_pos_add;
                            } while ((((calc_nr) < count) & (audio_data[nr].calcaudio[audio_nr] == false)) & (bw.CancellationPending == false));
                            // Marks that this buffer's output already holds volume-scaled data, so
                            // the fade-out pass reads from the unmanaged buffer and skips the
                            // volume.
                            audio_managed = true;

                          
                        }



                       


                        // Fade out on a logarithmic curve, starting fade_out_time before the end
                        // of the trimmed data, or at fade_out_now_start.
                        if (audio_data[nr].fade_out)
                        {
                            double calc_out_len = akt_pos;
                            // Start of the fade in the buffer's time base: length minus fade time,
                            // minus the load offset in milliseconds. A 60000 ms file with a 10000
                            // ms fade and no offset starts fading at 50000 ms.
                            long fade_out_at = audio_data[nr].audio_lenght_in_ms - audio_data[nr].fade_out_time - (int)(((double)audio_data[nr].calc_offset[audio_nr] / (double)(audio_data[nr].bytes_per_sample * audio_data[nr].channels) / ((double)audio_data[nr].sample_rate / 1000)));
                            if (audio_data[nr].fade_out_now) fade_out_at = audio_data[nr].fade_out_now_start - (int)(((double)audio_data[nr].calc_offset[audio_nr] / (double)(audio_data[nr].bytes_per_sample * audio_data[nr].channels) / ((double)audio_data[nr].sample_rate / 1000)));
                            // With fade_scale = 10 / fade_out_time, the log argument below reaches
                            // 1 after a tenth of the fade time.
                            double fade_scale = 10d / audio_data[nr].fade_out_time; 

                            double log_basis = 0.1;
                            // Math.Log(10, 0.1) is -1, so log_base is 0.9.
                            double log_base = Math.Log(1 / log_basis, 0.1) * (-0.9);

                            double fo_value = 0;

                            int calc_nr = 0;
                            do
                            {
                                
                                for (int i = 0; i < audio_data[nr].channels; i++)
                                {
                                    byte[] val = new byte[audio_data[nr].bytes_per_sample];
                                    if (audio_managed == false)
                                    {
                                        Array.Copy(audio_data[nr].audio_buffer[audio_nr], calc_nr, val, 0, audio_data[nr].bytes_per_sample);
                                    }
                                    else
                                    {
                                        Marshal.Copy(audio_data[nr].buffer[audio_nr] + calc_nr, val, 0, audio_data[nr].bytes_per_sample);
                                    };
                                    int oldval = 0;
                                    if (audio_data[nr].bytes_per_sample == 1) { oldval = Convert.ToInt32(Convert.ToUInt32(val[0])); };
                                    if (audio_data[nr].bytes_per_sample == 2) { oldval = Convert.ToInt32(BitConverter.ToInt16(val, 0)); };
                                    if (audio_data[nr].bytes_per_sample == 4) { oldval = Convert.ToInt32(BitConverter.ToInt32(val, 0)); };


                                    // Gain = 0.9 - log10(10 * t / F) for t ms into a fade of F ms,
                                    // clamped to 0..1. With F = 10000 the gain stays 1 up to about
                                    // 794 ms, is 0.9 at 1000 ms and about 0.6 at 2000 ms, and
                                    // reaches 0 at about 7943 ms. Before the fade start the
                                    // argument is negative and the result is NaN, but the gain is
                                    // applied only from fade_out_at on, where t = 0 gives infinity
                                    // clamped to 1.
                                    fo_value = Math.Log((calc_out_len - fade_out_at) * fade_scale, log_basis) + log_base;
                                    if (fo_value > 1) fo_value = 1; 
                                    if (fo_value < 0) fo_value = 0; 

                                    if (calc_out_len >= fade_out_at)
                                    {
                                        oldval = (int)((double)oldval * fo_value);
                                    }

                                    // Volume is applied here only when the fade-in pass did not
                                    // run, since that pass's output already carries it.
                                    if (audio_managed == false)
                                    {
                                        if ((i % 2) == 1)
                                        {
                                            oldval = (int)((double)oldval * calc_volume_l);
                                        }
                                        else
                                        {
                                            oldval = (int)((double)oldval * calc_volume_r);
                                        }
                                    };

                                    if (oldval > maxval) oldval = maxval;
                                    if (oldval < minval) { oldval = minval; };

                                    for (int j = 0; j < audio_data[nr].bytes_per_sample; j++)
                                    {
                                        val[j] = Convert.ToByte(oldval & 255);
                                        oldval = oldval >> 8;
                                    }

                                    Marshal.Copy(val, 0, audio_data[nr].buffer[audio_nr] + calc_nr, audio_data[nr].bytes_per_sample);

                                    calc_nr += audio_data[nr].bytes_per_sample;

                                }

                                calc_out_len = calc_out_len + akt_pos_add;
                            }while (((calc_nr < count) & (audio_data[nr].calcaudio[audio_nr] == false)) & (bw.CancellationPending == false));
                            audio_managed = true;
                        }

                        // Neither fade is on: a plain volume pass from audio_buffer into the
                        // unmanaged buffer.
                        if (audio_managed == false)
                        {
                            int calc_nr = 0;
                            do
                            {
                                
                                for (int i = 0; i < audio_data[nr].channels; i++)
                                {
                                    byte[] val = new byte[audio_data[nr].bytes_per_sample];

                                    Array.Copy(audio_data[nr].audio_buffer[audio_nr], calc_nr, val, 0, audio_data[nr].bytes_per_sample);

                                    int oldval = 0;
                                    if (audio_data[nr].bytes_per_sample == 1) { oldval = Convert.ToInt32(Convert.ToUInt32(val[0])); };
                                    if (audio_data[nr].bytes_per_sample == 2) { oldval = Convert.ToInt32(BitConverter.ToInt16(val, 0)); };
                                    if (audio_data[nr].bytes_per_sample == 4) { oldval = Convert.ToInt32(BitConverter.ToInt32(val, 0)); };

                                    if ((i % 2) == 1)
                                    {
                                        oldval = (int)((double)oldval * calc_volume_l);
                                    }
                                    else
                                    {
                                        oldval = (int)((double)oldval * calc_volume_r);
                                    }

                                    if (oldval > maxval) oldval = maxval;
                                    if (oldval < minval) { oldval = minval; };

                                    for (int j = 0; j < audio_data[nr].bytes_per_sample; j++)
                                    {
                                        val[j] = Convert.ToByte(oldval & 255);
                                        oldval = oldval >> 8;
                                    }

                                    Marshal.Copy(val, 0, audio_data[nr].buffer[audio_nr] + calc_nr, audio_data[nr].bytes_per_sample);

                                    calc_nr += audio_data[nr].bytes_per_sample;

                                }

                              
                            } while (((calc_nr) < count) & (audio_data[nr].calcaudio[audio_nr] == false) & (bw.CancellationPending == false));
                        };
                    }
            } while (audio_data[nr].calc_repeat == true);

           
            e.Cancel = true;                
        }




        /// <summary>
        /// Takes one queued driver message per tick. For MM_WOM_DONE of a playing file it either
        /// ends playback, when the returned header has no successor and no loops left, or requeues
        /// that header and moves playing_mem to the other one. Before requeueing, it refills the
        /// header's buffer when needed_buffer is -1 and the other header still links on. Other
        /// messages are dropped.
        /// </summary>
        unsafe void MessageTimer_Tick(object sender, EventArgs e)
        {
            // queuecount is read without the lock as a cheap test; the lock is taken only when
            // something is queued.
            if (queuecount > 0)
            {

                lock (queuelock)
                {
                    queuecount--;
                     int nr = nr_messagequeue.Dequeue(); ;
                    WAVEOUTMESSAGE message = msg_messagequeue.Dequeue();




                    // Only MM_WOM_DONE of a file still marked as playing is acted on; messages for
                    // a stopped file are discarded.
                    if ((message == WAVEOUTMESSAGE.MM_WOM_DONE) & (audio_data[nr].is_playing))
                    {

                        // The managed copy of the header is tested, which holds what LoadNewData
                        // or Play last set: no loops and no lpNext mean the last part has played.
                        if ((audio_data[nr].whdr[audio_data[nr].playing_mem].dwLoops == 0) & (audio_data[nr].whdr[audio_data[nr].playing_mem].get_lpnext() == (IntPtr)null))
                        {
                            // stopplaying is raised before the devices are paused and Stop tears
                            // them down and reloads from the start.
                            if (stopplaying != null) stopplaying(this, null);
                            if(audio_data[nr].tc_enable)Winmm.waveOutPause(audio_data[nr].get_tc_device_handle());
                            Winmm.waveOutPause(audio_data[nr].get_device_handle());
                            Stop(audio_data[nr].handle);
                        }
                        else
                        {
                            // no_other_operations keeps getPlaybackTime from querying the device
                            // while headers change.
                            audio_data[nr].no_other_operations = true;
                            lock (waveoutloadlock)
                            {
                                int next_mem = audio_data[nr].playing_mem + 1;
                                if (next_mem == 2) next_mem = 0;
                                // Only a file that needs more than two buffers, or loops, is
                                // reloaded, and only while the other header still links on.
                                // LoadNewData with change_header rewrites this header's length and
                                // link and prepares it again.
                                if ((audio_data[nr].needed_buffer == -1) & (audio_data[nr].whdr[next_mem].get_lpnext() != (IntPtr)null))
                                {
                                    if (audio_data[nr].is_playing) LoadNewData(nr, audio_data[nr].playing_mem, 0, true, false);
                                    if (audio_data[nr].tc_enable) Winmm.waveOutWrite(audio_data[nr].get_tc_device_handle(), audio_data[nr].tc_p_whdr[audio_data[nr].playing_mem], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].tc_whdr[audio_data[nr].playing_mem])));
                                }
                                // The audio header is queued again whether or not its buffer was
                                // reloaded.
                                Winmm.waveOutWrite(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[audio_data[nr].playing_mem], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[audio_data[nr].playing_mem])));
                                audio_data[nr].played_parts++;
                                audio_data[nr].playing_mem++;
                                if (audio_data[nr].playing_mem == 2) audio_data[nr].playing_mem = 0;
                            };
                            audio_data[nr].no_other_operations = false;
                        };
                    };
                };
            };
        }

        /// <summary>
        /// Runs on the driver's thread and only records the message; every winmm call and all
        /// buffer work happen later on the UI thread in MessageTimer_Tick. instance carries the
        /// audio_data position given to waveOutOpen.
        /// </summary>
        void InternalCallback(IntPtr waveOutHandle, WAVEOUTMESSAGE message, IntPtr instance, IntPtr param1, IntPtr param2)
        {
            int nr = (int)instance;

            lock (queuelock)
            {
                nr_messagequeue.Enqueue(nr);
                msg_messagequeue.Enqueue(message);
                queuecount++;
            }
        }

        /// <summary>
        /// Fills buffer 0 with a part of the trimmed data for EditPlay and returns the byte count
        /// to play, which includes half a second of zeros after the part. type 0 takes the first
        /// length_ms, type 1 the last, and type 2 the last half-length followed by the first, so
        /// the end joins the start. Example at 16-bit stereo 44100 Hz and 2000 ms: len = 4 * 44 *
        /// 2000 = 352000 bytes and half a second is 88200 bytes, so 440200 bytes are copied.
        /// </summary>
        public int LoadNewPartData(int nr, int type, int length_ms)
        {
            long len = audio_data[nr].bytes_per_sample * audio_data[nr].channels * ((int)((double)audio_data[nr].sample_rate / 1000) * length_ms);
            long max = audio_data[nr].audio_data_size - audio_data[nr].start_offset - audio_data[nr].end_offset;
            // The part never exceeds the data left between start_offset and end_offset.
            if (max < len) len = max;

           

            int buffersize = audio_data[nr].bytes_per_sample * audio_data[nr].channels * (int)((double)audio_data[nr].sample_rate / 2) + (int)len;
            byte[] getpartdata = new byte[buffersize];
           

            if (type == 0) { audio_data[nr].fs.Seek(audio_data[nr].audio_data_start_in_file + audio_data[nr].start_offset, SeekOrigin.Begin); }
            if (type == 1) { audio_data[nr].fs.Seek(audio_data[nr].audio_data_start_in_file + audio_data[nr].audio_data_size - audio_data[nr].end_offset - len, SeekOrigin.Begin); }
            if (type == 2) //MITTE
            {
                // len1 is half the frames of len, rounded down to whole frames, so both halves
                // start on a frame border: 352000 bytes give 176000 and 176000.
                int len1 = (int)(len / (audio_data[nr].bytes_per_sample * audio_data[nr].channels) /(long) 2 * (audio_data[nr].channels * audio_data[nr].bytes_per_sample));
                int len2 = (int)len - len1;

                audio_data[nr].fs.Seek(audio_data[nr].audio_data_start_in_file + audio_data[nr].audio_data_size - audio_data[nr].end_offset - len2, SeekOrigin.Begin);
                audio_data[nr].fs.Read(getpartdata, 0, len2);
                audio_data[nr].fs.Seek(audio_data[nr].audio_data_start_in_file + audio_data[nr].start_offset, SeekOrigin.Begin);
                audio_data[nr].fs.Read(getpartdata, len2, len1);
            }
            else audio_data[nr].fs.Read(getpartdata, 0, (int)len);
            // The whole array goes to the device buffer; bytes after the part are still zero from
            // the array's creation.
            Marshal.Copy(getpartdata, 0, audio_data[nr].buffer[0], buffersize);
            return buffersize;
        }



        /// <summary>
        /// Reads file data into the managed buffers and asks the worker to process them.
        /// play_mem_nr -1 loads both buffers, any other value only that one; start_offset is an
        /// extra byte offset for this load. change_header rewrites and prepares the header of each
        /// loaded buffer, and set_buffer_count recomputes needed_buffer. With timecode on, it also
        /// renders the timecode audio for each loaded buffer.
        /// </summary>
        public unsafe void LoadNewData(int nr, int play_mem_nr, long start_offset, bool change_header, bool set_buffer_count)
        {
            // | binds tighter than &&, so the test reads: change_header and (either header has no
            // successor), and a single buffer is being loaded. In that case the header is first
            // emptied to length 0, with no loops and no successor, and prepared.
            if (((change_header) && ( audio_data[nr].whdr[0].get_lpnext() == (IntPtr)null) | (audio_data[nr].whdr[1].get_lpnext() == (IntPtr)null)) & (play_mem_nr != -1))
            {
                audio_data[nr].whdr[play_mem_nr].dwBufferLength = 0;
                audio_data[nr].whdr[play_mem_nr].dwLoops = 0;
                audio_data[nr].whdr[play_mem_nr].set_lpnext((IntPtr)null);
                Marshal.StructureToPtr(audio_data[nr].whdr[play_mem_nr], audio_data[nr].p_whdr[play_mem_nr], true);

               Winmm.waveOutPrepareHeader(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[play_mem_nr], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[play_mem_nr])));
            };
           

            long _buffer_size = audio_data[nr].buffer_size;

            // needed_buffer from the bytes left after start_offset, with 10-second buffers of
            // 1764000 bytes: 1000000 left gives 1, 3000000 gives 2 and 5000000 gives -1. A looping
            // file always gets -1.
            if (set_buffer_count)
            {
                if (audio_data[nr].loopit)
                {
                    audio_data[nr].needed_buffer = -1;
                }
                else
                {
                    long max_len = audio_data[nr].audio_data_size - start_offset - audio_data[nr].start_offset - audio_data[nr].end_offset; // wieviel darf noch geladen werden

                    audio_data[nr].needed_buffer = 1;
                    if (max_len > (long)audio_data[nr].buffer_size) audio_data[nr].needed_buffer = 2;
                    if (max_len > (long)(audio_data[nr].buffer_size * 2)) audio_data[nr].needed_buffer = -1;
                };

            };
            int i = 0;
     
            int max_i = audio_data[nr].buffer_count;
            if (play_mem_nr != -1)
            {
                i = play_mem_nr;
                max_i = i + 1;
            };
            // Bytes from the read position to the trimmed end; a header keeps its successor below
            // only while the load so far is less than this.
            long maxus = audio_data[nr].audio_data_size - audio_data[nr].akt_play_pos - start_offset - audio_data[nr].start_offset - audio_data[nr].end_offset;

            // At most two buffers' worth is loaded per call, or less when the trimmed end is
            // nearer and the file does not loop.
            long max_load = audio_data[nr].buffer_size*2; 
            if (audio_data[nr].loopit == false)
            {
                long max_pos = audio_data[nr].audio_data_size - start_offset - audio_data[nr].akt_play_pos - audio_data[nr].start_offset - audio_data[nr].end_offset;
                if (max_pos < max_load)
                {
                    max_load = max_pos;
                }
            }


            long total_loaded_bytes = 0;
            for (; i < max_i; i++)
            {
                // Read position before this buffer's read, handed to the worker as its start
                // position.
                long posbackup = audio_data[nr].akt_play_pos;
                long tcoffset = 0;

                // A load from the very start with timecode on begins with tc_preroll_smpls bytes
                // of silence, and the audio is read in after them.
                if ((audio_data[nr].akt_play_pos == 0 ) & (audio_data[nr].tc_enable) & (start_offset == 0))
                {
                    tcoffset=audio_data[nr].tc_preroll_smpls;
                    // Played from its start, the timecode starts at the start time again.
                    audio_data[nr].akt_tc.hour = audio_data[nr].start_tc.hour;
                    audio_data[nr].akt_tc.min = audio_data[nr].start_tc.min;
                    audio_data[nr].akt_tc.sec = audio_data[nr].start_tc.sec;
                    audio_data[nr].akt_tc.frame = audio_data[nr].start_tc.frame;
                    audio_data[nr].tc_akt_bit = 0;
                    Array.Clear(audio_data[nr].audio_buffer[i], 0, (int)tcoffset);
                }


                // Without looping, one read fills the buffer up to the trimmed end. With looping,
                // the read repeats and wraps to the start until the buffer is full: a 3-second
                // loop in a 10-second buffer is read as 3 + 3 + 3 + 1 seconds.
                if ((total_loaded_bytes < max_load) || (audio_data[nr].loopit == true))
                    do
                    {
                        _buffer_size = audio_data[nr].buffer_size;
                        if ((audio_data[nr].akt_play_pos + audio_data[nr].buffer_size + start_offset + audio_data[nr].start_offset + audio_data[nr].end_offset) > (long)audio_data[nr].audio_data_size)
                        {
                            _buffer_size = (int)((long)audio_data[nr].audio_data_size - audio_data[nr].akt_play_pos - start_offset - audio_data[nr].start_offset - audio_data[nr].end_offset);
                            if (_buffer_size < 0) _buffer_size = 0;
                        }
                        // Keeps the read inside the part of the buffer not taken by preroll or by
                        // earlier loop rounds.
                        if (_buffer_size > audio_data[nr].buffer_size - tcoffset) _buffer_size = audio_data[nr].buffer_size - tcoffset;
                        // File position: data chunk start + read position + this call's offset +
                        // trimmed start.
                        audio_data[nr].fs.Seek(audio_data[nr].audio_data_start_in_file + audio_data[nr].akt_play_pos + start_offset + audio_data[nr].start_offset, SeekOrigin.Begin);

                        audio_data[nr].fs.Read(audio_data[nr].audio_buffer[i], (int)tcoffset, (int)_buffer_size);
                        audio_data[nr].akt_play_pos += _buffer_size;
                        tcoffset += _buffer_size;
                        total_loaded_bytes += _buffer_size;

                        // At the trimmed end, the position and this call's offset return to 0, so
                        // a looping read continues at the trimmed start.
                        if ((audio_data[nr].akt_play_pos + start_offset + audio_data[nr].start_offset + audio_data[nr].end_offset) >= audio_data[nr].audio_data_size)
                        {
                            audio_data[nr].akt_play_pos = 0;
                            start_offset = 0;
                        };
                    } while ((audio_data[nr].loopit) & (tcoffset < audio_data[nr].buffer_size));

                if (audio_data[nr].loopit) { _buffer_size = audio_data[nr].buffer_size; }; //loopit is playing



              

                // The worker gets the offset, the position before the read and the byte count,
                // preroll included, to place the buffer in time for the fades.
                audio_data[nr].calc_offset[i] = start_offset;
                audio_data[nr].calc_start_position[i] = posbackup;
                audio_data[nr].calc_data_length[i] = tcoffset;

                // Flags the buffer. A busy worker is asked to repeat its pass instead of being
                // started again, since BackgroundWorker throws when RunWorkerAsync is called while
                // it is busy.
                audio_data[nr].calcaudio[i] = true;
                if (audio_data[nr].CalcAudioData.IsBusy)
                {
                    audio_data[nr].calc_repeat = true;
                }
                else
                {
                    audio_data[nr].CalcAudioData.RunWorkerAsync(nr);
                }



                // Timecode audio is rendered right after each load, continuing from akt_tc and
                // tc_akt_bit, so it stays continuous across buffers.
                if (audio_data[nr].tc_enable)
                {
                    CreateTCAudio(nr, i);
                }

                audio_data[nr].bytes_per_header[i] = (int)tcoffset;

                // Header i links to the next header, or to header 0 after the last one. The link
                // is kept only while data remains beyond this load or the file loops; otherwise
                // the header becomes the last part.
                if (change_header)
                {
                    IntPtr ContactWhdr;
                    if (i < audio_data[nr].buffer_count - 1)
                    {
                        ContactWhdr = audio_data[nr].p_whdr[i + 1];
                    }
                    else
                    {
                        ContactWhdr = audio_data[nr].p_whdr[0];
                    };


                    audio_data[nr].whdr[i].dwBufferLength = Convert.ToUInt32(tcoffset);

                    audio_data[nr].whdr[i].dwLoops = 0;
                    if ((total_loaded_bytes < maxus) || (audio_data[nr].loopit))
                    {
                        audio_data[nr].whdr[i].set_lpnext(ContactWhdr);
                    }
                    else
                    {
                        audio_data[nr].whdr[i].set_lpnext((IntPtr)null);
                    };
                    // The changed header must be copied to its unmanaged block and prepared again
                    // before MessageTimer_Tick queues it.
                    Marshal.StructureToPtr(audio_data[nr].whdr[i], audio_data[nr].p_whdr[i], true);
                    Winmm.waveOutPrepareHeader(audio_data[nr].get_device_handle(), audio_data[nr].p_whdr[i], Convert.ToUInt32(Marshal.SizeOf(audio_data[nr].whdr[i])));
                };
            };
            // The offset is folded into the read position, so the next loads continue after it.
            if (start_offset != 0) audio_data[nr].akt_play_pos += start_offset; 
        }


        /// <summary>
        /// Renders buffer_size bytes of bi-phase timecode for one buffer from akt_tc. For every
        /// sample frame it writes full-scale high or low to every channel and advances tc_akt_bit
        /// by tc_smpl_add. After 80 bits it moves akt_tc to the next frame, whose digits AddFrame
        /// writes into bit_rawtc.
        /// </summary>
        private void CreateTCAudio(int nr, int buffernumber)
        {
            // Rebuilds the 80 bits from akt_tc before rendering.
            CreateRawTC(nr, ref audio_data[nr].akt_tc);



            byte[] buffer = new byte[audio_data[nr].buffer_size];
            long count = 0;



            int oldbit = (int)audio_data[nr].tc_akt_bit;

            do
            {
                int akt_bit = (int)audio_data[nr].tc_akt_bit;
                bool bitval = audio_data[nr].akt_tc.bit_rawtc[akt_bit];
                // On entering a new bit, the stored level flips only when the previous bit was 0;
                // after a 1, the output level already returns from its mid-bit inversion. Either
                // way the emitted level changes at every bit border. The akt_bit != 0 test keeps
                // the index in range at the start of a frame.
                if (akt_bit != oldbit)
                {
                    if ((akt_bit!=0)&&(audio_data[nr].akt_tc.bit_rawtc[akt_bit-1] == false))
                    {
                        audio_data[nr].tc_akt_high = !audio_data[nr].tc_akt_high;
                    };
                    
                    oldbit = akt_bit;
                };
                bool high = audio_data[nr].tc_akt_high;

                // A 1 bit inverts the level for its second half, which gives the extra change in
                // the middle of the bit.
                if (((audio_data[nr].tc_akt_bit - (double)akt_bit) >= 0.5) & bitval)
                {
                    high = !high;
                }



                    // High is written as 0x7F in the top byte and 0xFF below it, low as 0x80 with
                    // zeros below; at 16 bits that is 32767 and -32768.
                    int tchigh = audio_data[nr].bytes_per_sample-1;

                        for (int i = 0; i < audio_data[nr].channels; i++)
                        {


                            for (int j = 0; j < audio_data[nr].bytes_per_sample; j++)
                            {
                                if(j==tchigh)
                                {
                                    if (high)
                                    {
                                        buffer[count] = 127;
                                    }
                                    else
                                    {
                                        buffer[count] = 128;
                                    };
                                }
                                else
                                {
                                    if (high)
                                    {
                                        buffer[count] = 255;
                                    }
                                    else
                                    {
                                        buffer[count] = 0;
                                    };
                                };


                                count++;
                            };
                        };
                    



                audio_data[nr].tc_akt_bit = audio_data[nr].tc_akt_bit + audio_data[nr].tc_smpl_add;

                // At 80 bits one frame is done: the integer part is dropped, the fraction kept,
                // and akt_tc steps one frame.
                if (audio_data[nr].tc_akt_bit >= 80)
                {
                    int add1 = (int)audio_data[nr].tc_akt_bit;
                    audio_data[nr].tc_akt_bit = audio_data[nr].tc_akt_bit - add1;
                    AddFrame(ref audio_data[nr].akt_tc,audio_data[nr].tc_framerate, audio_data[nr].tc_dropframe);
                };

            } while (count < audio_data[nr].buffer_size);


            // buffer_size is a whole number of sample frames, so the loop stops exactly at the
            // buffer end and the whole array is copied.
            Marshal.Copy(buffer, 0, audio_data[nr].tc_buffer[buffernumber], audio_data[nr].buffer_size);
        }

        /// <summary>
        /// Steps a timecode one frame, carrying into seconds, minutes and hours, wrapping after
        /// 23:59:59, and rewrites the affected digits in rawtc and bit_rawtc. frame counts up to
        /// framerate, so 25 fps runs 0..24 and 29.97 runs 0..29. With drop frame, a new minute not
        /// divisible by ten starts tc.frame at 2.
        /// </summary>
        private void AddFrame(ref TC tc, double framerate, bool dropframe)
        {
            tc.frame = tc.frame + 1;
            if (tc.frame >= framerate)
            {
                tc.frame = 0;
                tc.sec = tc.sec + 1;
                SetFrames(ref tc, dropframe);
                SetSeconds(ref tc);
            }
            else
            {
                SetFrames(ref tc, dropframe);
            };

            if (tc.sec >= 60)
            {
                tc.frame = 0;
                tc.sec = 0;
                tc.min = tc.min + 1;
                // Example: 00:00:59:29 at 29.97 drop frame becomes minute 1, second 0, frame 2; at
                // minute 10 the frame stays 0.
                if (dropframe & ((tc.min % 10) != 0))
                {
                    tc.frame = 2;
                }
                SetSeconds(ref tc);
                SetMinutes(ref tc);

            };
            if (tc.min >= 60)
            {
                tc.frame = 0;
                tc.sec = 0;
                tc.min = 0;
                tc.hour = tc.hour + 1;
                SetMinutes(ref tc);
                SetHours(ref tc);
            }
            if (tc.hour >= 24)
            {
                tc.frame = 0;
                tc.sec = 0;
                tc.min = 0;
                tc.hour = 0;
                SetHours(ref tc);
            }
        }

        /// <summary>
        /// Writes all eight digit bytes from tc, then sets bytes 8 and 9 to fixed values that the
        /// LTC reader compares against. Finally it rebuilds the bit array and sets the parity bit.
        /// </summary>
        private void CreateRawTC(int nr, ref TC tc)
        {
            SetFrames(ref tc, audio_data[nr].tc_dropframe);
            SetSeconds(ref tc);
            SetMinutes(ref tc);
            SetHours(ref tc);

            tc.rawtc[8] = 0xFC;
            tc.rawtc[9] = 0xBF;
            tc.bit_rawtc = new BitArray(tc.rawtc);

            SetParity(ref tc);



        }

        /// <summary>
        /// The product flips sign for every set bit, bit 27 included, so it ends at 1 for an even
        /// count and -1 for an odd one; bit 27 is set for an odd count. The bit changes only in
        /// bit_rawtc, so each rebuild from rawtc drops it and this method runs again.
        /// </summary>
        private void SetParity(ref TC tc)
        {
            int len_bits = tc.bit_rawtc.Length;
            int paritycheck = 1;

            for (int i = 0; i < len_bits; i++)
            {
                if (tc.bit_rawtc[i]) paritycheck = paritycheck * (-1);
            }


            if (paritycheck == 1)
            {
                tc.bit_rawtc[27] = false;
            }
            else
            {
                tc.bit_rawtc[27] = true;
            }
        }

        /// <summary>
        /// Frame units go in byte 0 and tens in byte 1; drop frame adds 4 to the tens byte, so
        /// frame 23 becomes 3 and 6. Like the other setters, it rebuilds bit_rawtc and the parity.
        /// </summary>
        private void SetFrames(ref TC tc, bool dropframe)
        {
            int tenns_val = tc.frame % 10;
            tc.rawtc[0] = (byte)tenns_val;
            tenns_val = (int)((double)tc.frame / 10);
            if (dropframe) tenns_val = tenns_val + 4;
            tc.rawtc[1] = (byte)tenns_val;
            tc.bit_rawtc = new BitArray(tc.rawtc);
            SetParity(ref tc);
        }

        /// <summary>
        /// Seconds as units in byte 2 and tens in byte 3: 47 gives 7 and 4.
        /// </summary>
        private void SetSeconds(ref TC tc)
        {
            int tenns_val = tc.sec % 10;
            tc.rawtc[2] = (byte)tenns_val;
            tenns_val = (int)((double)tc.sec / 10);
            tc.rawtc[3] = (byte)tenns_val;
            tc.bit_rawtc = new BitArray(tc.rawtc);
            SetParity(ref tc);
        }

        /// <summary>
        /// Minutes as units in byte 4 and tens in byte 5.
        /// </summary>
        private void SetMinutes(ref TC tc)
        {
            int tenns_val = tc.min % 10;
            tc.rawtc[4] = (byte)tenns_val;
            tenns_val = (int)((double)tc.min / 10);
            tc.rawtc[5] = (byte)tenns_val;
            tc.bit_rawtc = new BitArray(tc.rawtc);
            SetParity(ref tc);
        }

        /// <summary>
        /// Hours as units in byte 6 and tens in byte 7.
        /// </summary>
        private void SetHours(ref TC tc)
        {
            int tenns_val = tc.hour % 10;
            tc.rawtc[6] = (byte)tenns_val;
            tenns_val = (int)((double)tc.hour / 10);
            tc.rawtc[7] = (byte)tenns_val;
            tc.bit_rawtc = new BitArray(tc.rawtc);
            SetParity(ref tc);
        }


        private void intTobytes(ref byte[] by, int index, int vlen, int value)
        {
            for (int i = 0; i < vlen; i++)
            {
                by[index] = Convert.ToByte(value & 255);
                value = value >> 8;
                index++;
            };
            Convert.ToInt32(BitConverter.ToInt16(by, 0));
        }


        private int bytesToint(ref byte[] by, int index, int bytes)
        {
            int ret = 0;
            if (bytes == 1) { ret = Convert.ToInt32(Convert.ToUInt32(by[index])); };
            if (bytes == 2) { ret = Convert.ToInt32(BitConverter.ToInt16(by, index)); };
            if (bytes == 4) { ret = Convert.ToInt32(BitConverter.ToInt32(by, index)); };
            return ret;
        }






        public bool isPlaying(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return false; }
            return audio_data[nr].is_playing;
        }


        /// <summary>
        /// Switches looping and reloads both buffers from the start; needed_buffer becomes -1 while
        /// looping. Headers already queued keep their links until they are rewritten.
        /// </summary>
        public void doLoop(int handle, bool loop)
        {
            lock (waveoutloadlock)
            {
                int nr = getNrFromHandle(handle);
                if (nr == -1) { return; }
                audio_data[nr].loopit = loop;
                audio_data[nr].akt_play_pos = 0;
                LoadNewData(nr, -1, 0, false, true);
            };
        }

        public bool isLoop(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return false; }
            return audio_data[nr].loopit;
        }



        /// <summary>
        /// Stores the gains in decibels and has the worker reprocess both buffers. The worker
        /// writes straight into the device buffers, so the change reaches parts not yet played
        /// without a reload.
        /// </summary>
        public void setVolume(int handle, int left, int right)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return; }
            audio_data[nr].volume_l = left;
            audio_data[nr].volume_r = right;

            audio_data[nr].calcaudio[0] = true;
            audio_data[nr].calcaudio[1] = true;
            if (audio_data[nr].CalcAudioData.IsBusy)
            {
                audio_data[nr].calc_repeat = true;
            }
            else
            {
                audio_data[nr].CalcAudioData.RunWorkerAsync(nr);
            }
        }

        public int getLeftVolume(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return 0; }
            return audio_data[nr].volume_l;
        }

        public int getRightVolume(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return 0; }
            return audio_data[nr].volume_r;
        }

        /// <summary>
        /// Current position in ms from the device's sample count, plus offset: 441000 samples at
        /// 44100 Hz give 10000 ms. When stopped it returns offset; it returns -1 for an unknown
        /// handle or while no_other_operations is set.
        /// </summary>
        public int getPlaybackTime(int handle, bool remain, int offset)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return -1; }
            if (audio_data[nr].is_playing == false) return offset;
            MMTIME mmt = new MMTIME();
            mmt.wType = (int)MMTIME_TYPE.TIME_SAMPLES;
            if (audio_data[nr].no_other_operations) return -1;
            Winmm.waveOutGetPosition(audio_data[nr].get_device_handle(), ref mmt, Convert.ToUInt32(Marshal.SizeOf(mmt)));
            int pos = (int)((double)mmt.wData1 / (double)audio_data[nr].sample_rate * 1000) + offset;
            // Without a set start time the preroll is taken off, so the count starts at 0 when the
            // audio itself begins.
            if (audio_data[nr].tc_enable && audio_data[nr].setted_playpos == 0) pos -= audio_data[nr].tc_preroll_ms;
            // Positions past the end are folded back for looping files: with a 30000 ms file,
            // 75000 ms becomes 15000.
            if (pos > audio_data[nr].audio_lenght_in_ms)
            {
                int foo1 = pos % audio_data[nr].audio_lenght_in_ms;
                int loops = (int)((double)pos / (double)audio_data[nr].audio_lenght_in_ms);
                pos = pos - (loops * audio_data[nr].audio_lenght_in_ms);
            }
            // remain gives the time left: length minus position.
            if (remain)
            {
                pos = audio_data[nr].audio_lenght_in_ms - pos;
            };
            return pos;
        }




        /// <summary>
        /// Works only while stopped; the reload adds or removes the preroll silence at the start of
        /// buffer 0.
        /// </summary>
        public void setTCEnable(int handle, bool enable)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }
            if (audio_data[nr].is_playing) return;
            audio_data[nr].tc_enable = enable;
            audio_data[nr].akt_play_pos = 0;
            LoadNewData(nr, -1, 0, false, true);
        }

        /// <summary>
        /// -1 leaves a field unchanged. akt_tc follows start_tc at once, and while stopped the
        /// timecode audio of both buffers is rendered again.
        /// </summary>
        public void setStartTC(int handle, int frame, int sec, int min, int hour)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }
            if (frame != -1) audio_data[nr].start_tc.frame = frame;
            if (sec != -1) audio_data[nr].start_tc.sec = sec;
            if (min != -1) audio_data[nr].start_tc.min = min;
            if (hour != -1) audio_data[nr].start_tc.hour = hour;
            audio_data[nr].akt_tc.hour = audio_data[nr].start_tc.hour;
            audio_data[nr].akt_tc.min = audio_data[nr].start_tc.min;
            audio_data[nr].akt_tc.sec = audio_data[nr].start_tc.sec;
            audio_data[nr].akt_tc.frame = audio_data[nr].start_tc.frame;


            if (audio_data[nr].is_playing) return;
            for (int i = 0; i < audio_data[nr].buffer_count; i++) CreateTCAudio(nr, i);
        }

        /// <summary>
        /// 30 fps with drop frame runs at 29.97. tc_smpl_add becomes framerate * 80 / sample_rate,
        /// so 29.97 * 80 / 48000 ≈ 0.04995 bits per sample. Works only while stopped; a reload
        /// follows when timecode is on.
        /// </summary>
        public void setTCFrameRate(int handle, int framerate, bool dropframe)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }
            if (audio_data[nr].is_playing) return;
            audio_data[nr].tc_framerate = framerate;
            if ((framerate == 30) && dropframe) audio_data[nr].tc_framerate = 29.97;
            audio_data[nr].tc_dropframe = dropframe;
            audio_data[nr].tc_smpl_add = 1 / ((1 / (audio_data[nr].tc_framerate * 80)) / (1d / audio_data[nr].sample_rate));

            if (audio_data[nr].tc_enable) { audio_data[nr].akt_play_pos = 0; LoadNewData(nr, -1, 0, false, true); };
        }

        /// <summary>
        /// While stopped, both buffers are flagged for processing. While playing, no flag is set
        /// here, so unless a buffer is already flagged the worker's pass changes nothing and the
        /// new fade applies to data loaded later.
        /// </summary>
        public void setFadeIn(int handle, int ms, bool on)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }
            audio_data[nr].fade_in = on;
            audio_data[nr].fade_in_time = ms;
            if (audio_data[nr].is_playing == false)
            {
                for (int i = 0; i < audio_data[nr].buffer_count; i++) { audio_data[nr].calcaudio[i] = true; };
            }

            if (audio_data[nr].CalcAudioData.IsBusy)
            {
                audio_data[nr].calc_repeat = true;
            }
            else
            {
                audio_data[nr].CalcAudioData.RunWorkerAsync(nr);
            }

        }
        /// <summary>
        /// Same rules as setFadeIn, for the fade out.
        /// </summary>
        public void setFadeOut(int handle, int ms, bool on)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }
            audio_data[nr].fade_out = on;
            audio_data[nr].fade_out_time = ms;
            if (audio_data[nr].is_playing == false)
            {
                for (int i = 0; i < audio_data[nr].buffer_count; i++) { audio_data[nr].calcaudio[i] = true; };
            };


            if (audio_data[nr].CalcAudioData.IsBusy)
            {
                audio_data[nr].calc_repeat = true;
            }
            else
            {
                audio_data[nr].CalcAudioData.RunWorkerAsync(nr);
            }
        }

        /// <summary>
        /// Takes effect at the next Play; -1 makes Play return false.
        /// </summary>
        public void setAudioOutputDevice(int handle, int device)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }
            audio_data[nr].device_id = device;
        }

        /// <summary>
        /// Device for the timecode output, used at the next Play with timecode on.
        /// </summary>
        public void setTCOutputDevice(int handle, int device)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }
            audio_data[nr].tc_device_id = device;
        }

        /// <summary>
        /// Device names in the order of their device ids, which the open methods take.
        /// </summary>
        public string[] getAudioInputDevices()
        {
            int numDevs = Winmm.waveInGetNumDevs();
            string[] names = new string[numDevs];
            for (int i = 0; i < numDevs; i++)
            {
                WAVEINCAPS tWic = new WAVEINCAPS();
                Winmm.waveInGetDevCaps((IntPtr)i, ref tWic, Convert.ToUInt32(Marshal.SizeOf(tWic)));
                names[i] = tWic.szPname;
            }
            return names;
        }

        /// <summary>
        /// Channel count of a wave input from its capabilities, or -1 when the query fails.
        /// </summary>
        public int getInputDeviceChannels(int devicenr)
        {
            WAVEINCAPS caps = new WAVEINCAPS();
            if (Winmm.waveInGetDevCaps((IntPtr)devicenr, ref caps, Convert.ToUInt32(Marshal.SizeOf(caps))) == MMSYSERR_NOERROR)
            {
                return caps.wChannels;
            }
            return -1;
        }

        public string[] getAudioOutputDevices()
        {
            int numDevs = Winmm.waveOutGetNumDevs();
            string[] names = new string[numDevs];
            for (int i = 0; i < numDevs; i++)
            {
                WAVEOUTCAPS tWoc = new WAVEOUTCAPS();
                Winmm.waveOutGetDevCaps((IntPtr)i, ref tWoc, Convert.ToUInt32(Marshal.SizeOf(tWoc)));
                names[i] = tWoc.szPname;
            }
            return names;
        }

        public string[] getMidiInputDevices()
        {
            string[] names = null;
            int numDevs = Winmm.midiInGetNumDevs();
            names = new string[numDevs];
            for (int i = 0; i < numDevs; i++)
            {
                MIDIINCAPS mic = new MIDIINCAPS();
                Winmm.midiInGetDevCaps((IntPtr)i, ref mic, Convert.ToUInt32(Marshal.SizeOf(mic)));
                names[i] = mic.szPname;
            }
            return names;
        }

        public string[] getMidiOutputDevices()
        {
            string[] names = null;
            int numDevs = Winmm.midiOutGetNumDevs();
            names = new string[numDevs];
            for (int i = 0; i < numDevs; i++)
            {
                MIDIOUTCAPS moc = new MIDIOUTCAPS();
                Winmm.midiOutGetDevCaps((IntPtr)i, ref moc, Convert.ToUInt32(Marshal.SizeOf(moc)));
                names[i] = moc.szPname;
            }
            return names;
        }



        /// <summary>
        /// Sends one packed short message to the device of the entry with this handle: status in
        /// the low byte, then the two data bytes, so 0x643C90 is note-on, channel 1, note 60,
        /// velocity 100. Returns false for an unknown handle; the result of midiOutShortMsg is not
        /// returned.
        /// </summary>
        public bool SendMidiData(int handle, int msg)
        {
            int nr = -1;
            for (int i = 0; i < midi_data.Length; i++) { if (midi_data[i].handle == handle) { nr = i; break; }; };
            if (nr == -1) { return false; }
            Winmm.midiOutShortMsg(midi_data[nr].get_midi_device_handle(), msg);
            return true;
        }



        /// <summary>
        /// Opens a MIDI output under the smallest unused handle. The entry is appended before the
        /// open and removed again when the open fails. Returns the handle or -1.
        /// </summary>
        public unsafe int openMidiOutDevice(int devicenr)
        {


            int new_handle = 0;

            bool used = false;
            do
            {
                used = false;
                for (int i = 0; i < midi_data.Length; i++)
                {
                    if (midi_data[i].handle == new_handle)
                    {
                        used = true;
                        break;
                    }
                }
                if (used == true) new_handle++;
            } while (used == true);



            Array.Resize(ref midi_data, midi_data.Length + 1);
            int new_nr = midi_data.Length - 1;
            midi_data[new_nr].handle = new_handle;
            midi_data[new_nr].device_nr = devicenr;

            if (midi_data[new_nr].device_nr == -1) { return -1; }

            midi_data[new_nr].midi_out_callback = new midiOutProc(MidiOutCallback);
            if (midi_data[new_nr].get_midi_device_handle() != (IntPtr)null) Winmm.midiOutClose(midi_data[new_nr].get_midi_device_handle());

            IntPtr device_handle = (IntPtr)null;
            // The callback instance is the entry's array position.
            int ret = Winmm.midiOutOpen(ref device_handle, Convert.ToUInt32(midi_data[new_nr].device_nr), midi_data[new_nr].midi_out_callback, (IntPtr)new_nr, WAVEOPENFLAGS.CALLBACK_FUNCTION);
            midi_data[new_nr].set_midi_device_handle(device_handle);

            if (ret == MMSYSERR_NOERROR) { return new_handle; }

            midi_data[new_nr].set_midi_device_handle((IntPtr)null);
            Array.Resize(ref midi_data, midi_data.Length - 1);



            return -1;
        }

        /// <summary>
        /// Opens and starts a MIDI input under the smallest unused handle; any failure removes the
        /// appended entry and returns -1. A successful open attaches an empty OnMidiCommand handler
        /// when none is attached.
        /// </summary>
        public unsafe int openMidiInDevice(int devicenr)
        {


            int new_handle = 0;

            bool used = false;
            do
            {
                used = false;
                for (int i = 0; i < midi_data.Length; i++)
                {
                    if (midi_data[i].handle == new_handle)
                    {
                        used = true;
                        break;
                    }
                }
                if (used == true) new_handle++;
            } while (used == true);



            Array.Resize(ref midi_data, midi_data.Length + 1);
            int new_nr = midi_data.Length - 1;
            midi_data[new_nr].handle = new_handle;
            midi_data[new_nr].device_nr = devicenr;

            if (midi_data[new_nr].device_nr == -1) { Array.Resize(ref midi_data, midi_data.Length - 1); return -1; }

            midi_data[new_nr].midi_callback = new midiInProc(MidiInCallback);
            if (midi_data[new_nr].get_midi_device_handle() != (IntPtr)null) { Winmm.midiInStop(midi_data[new_nr].get_midi_device_handle()); Winmm.midiInClose(midi_data[new_nr].get_midi_device_handle()); };


            IntPtr device_handle = (IntPtr)null;
            int ret = Winmm.midiInOpen(ref device_handle, Convert.ToUInt32(midi_data[new_nr].device_nr), midi_data[new_nr].midi_callback, (IntPtr)new_nr, WAVEOPENFLAGS.CALLBACK_FUNCTION);
            midi_data[new_nr].set_midi_device_handle(device_handle);


            if (ret == MMSYSERR_NOERROR)
            {
                if (Winmm.midiInStart(midi_data[new_nr].get_midi_device_handle()) != MMSYSERR_NOERROR) { Winmm.midiInClose(midi_data[new_nr].get_midi_device_handle()); midi_data[new_nr].set_midi_device_handle((IntPtr)null); Array.Resize(ref midi_data, midi_data.Length - 1); return -1; };

                if (OnMidiCommand == null) OnMidiCommand += new Del_MidiCommand(NativeMethods_OnMidiCommand);
                return new_handle;
            }
            else
            {
                midi_data[new_nr].set_midi_device_handle((IntPtr)null);
                Array.Resize(ref midi_data, midi_data.Length - 1);
                return -1;
            }
        }

        private int getMidiNrFromHandle(int handle)
        {
            for (int i = 0; i < midi_data.Length; i++)
            {
                if (midi_data[i].handle == handle) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Closes the output and removes its entry, moving later entries down one place.
        /// </summary>
        public unsafe void CloseMidiOutDevice(int handle)
        {
            int nr = getMidiNrFromHandle(handle); if (nr == -1) { return; }


            if (midi_data[nr].get_midi_device_handle() != (IntPtr)null)
            {
                Winmm.midiOutClose(midi_data[nr].get_midi_device_handle());
                midi_data[nr].set_midi_device_handle((IntPtr)null);
                
            }


            if (nr == midi_data.Length - 1) { Array.Resize(ref midi_data, midi_data.Length - 1); return; }
            Array.Copy(midi_data, nr + 1, midi_data, nr, midi_data.Length - nr - 1);
            Array.Resize(ref midi_data, midi_data.Length - 1);
        }

        /// <summary>
        /// Stops and closes a MIDI input and removes its entry the same way.
        /// </summary>
        public unsafe void CloseMidiDevice(int handle)
        {
            int nr = getMidiNrFromHandle(handle); if (nr == -1) { return; }


            if (midi_data[nr].get_midi_device_handle() != (IntPtr)null)
            {
                Winmm.midiInStop(midi_data[nr].get_midi_device_handle());
                Winmm.midiInClose(midi_data[nr].get_midi_device_handle());
                midi_data[nr].set_midi_device_handle((IntPtr)null);
                
            }


            if (nr == midi_data.Length - 1) { Array.Resize(ref midi_data, midi_data.Length - 1); return; }
            Array.Copy(midi_data, nr + 1, midi_data, nr, midi_data.Length - nr - 1);
            Array.Resize(ref midi_data, midi_data.Length - 1);
        }


        /// <summary>
        /// Driver callback for MIDI input. It splits the packed message in dwpara1 and finds the
        /// entry by device handle: 0x643C91 gives command 9, channel 1, byte1 60 and byte2 100.
        /// OnMidiCommand runs on the driver's thread, not the UI thread.
        /// </summary>
        public void MidiInCallback(IntPtr hMidiIn, uint wmsg, uint dwinstance, uint dwpara1, uint dwpara2)
        {
            if (wmsg == (int)MIDIINMESSAGE.MM_MIDI_DATA)
            {
                var byte2 = Convert.ToByte((dwpara1 & 0xFF0000) >> 16);
                var byte1 = Convert.ToByte((dwpara1 & 0xFF00) >> 8);
                var command = Convert.ToByte((dwpara1 & 0xF0) >> 4);
                var channel = Convert.ToByte(dwpara1 & 0xF);

                int devnr = -1;
                for (int i = 0; i < midi_data.Length; i++)
                {
                    if (midi_data[i].get_midi_device_handle() == hMidiIn)
                    {
                        devnr = midi_data[i].handle;
                        break;
                    };
                }
                if (OnMidiCommand != null)
                    OnMidiCommand(this, new MidiEventArgs(command, channel, byte1, byte2, devnr));
            }

        }

        public void MidiOutCallback(IntPtr hMidiOut, uint wmsg, uint dwinstance, uint dwpara1, uint dwpara2)
        {

        }


        public event Del_MidiCommand OnMidiCommand;

        public delegate void Del_MidiCommand(object sender, MidiEventArgs e);




        // TIMECODE Reader
        // getting timecodegeneratorvalues from inputdevice
        private WaveHdr[] TCConv_WaveHdr = new WaveHdr[2];
        /// <summary>
        /// Two recording buffers of a tenth of a second each, queued alternately.
        /// </summary>
        private IntPtr[] TCConv_data = new IntPtr[2];
        private IntPtr[] TCConv_WaveHdrPtr = new IntPtr[2];
        /// <summary>
        /// The reader records 16-bit samples at this rate.
        /// </summary>
        private int TCConv_Samplerate = 44100;
        private int TCConv_Channel_Count = 2;
        /// <summary>
        /// Last decoded timecode as HH:MM:SS:FF, updated by NativeMethods_OnNewTCData and read with
        /// getTCString.
        /// </summary>
        private string TCConv_TC_String = "XX:XX:XX:XX";

        private WAVEFORMATEX TCConv_Waveformatex;
        private IntPtr TCConv_devicehandle;
        private IntPtr TCConv_Mem;
        /// <summary>
        /// Which of the two buffers the timer expects back next.
        /// </summary>
        private int TCConv_aktbuffer;
        private int TCConv_bufferlength;
        private uint TCConv_WaveHdrSize;
        /// <summary>
        /// Half-bit count since the last sync word; 160 means one full 80-bit frame.
        /// </summary>
        private int TCConv_Sync_Step;
        /// <summary>
        /// 0 for the first channel of the interleaved samples, 1 for the second.
        /// </summary>
        private int TCConv_Selected_Channel;
        /// <summary>
        /// Gap length in samples that separates half bits from whole bits, set in StartLTCReader.
        /// </summary>
        private int TCConv_minspace;
        /// <summary>
        /// Ten-byte unmanaged shift register holding the last 80 decoded bits.
        /// </summary>
        private IntPtr TCConv_Array;
        private int TCConv_loops;
        private IntPtr TCConv_midihandle;
        /// <summary>
        /// Peak of the current buffer; the threshold is half of it and gives the hysteresis for
        /// level detection.
        /// </summary>
        private int TCConv_maxval;
        private int TCConv_threshold;
        /// <summary>
        /// Samples since the last level change and the level after it; both carry over from one
        /// buffer to the next.
        /// </summary>
        private int TCConv_oldaktstep;
        private bool TCConv_oldaktstatus;
        private int TCConv_maxframerate = 30;
        private Form TCConv_Form;
        /// <summary>
        /// Thread-pool timer polling the input every 25 ms.
        /// </summary>
        private System.Threading.Timer TCConv_Timer;


        /// <summary>
        /// Starts the LTC reader on one channel of a wave input. It opens the input at 44100 Hz and
        /// 16 bits with no callback, queues two buffers of 0.1 s and starts a 25 ms timer that
        /// polls them. Returns false if the device reports no channels, cannot be opened, or the
        /// first header cannot be prepared.
        /// </summary>
        public bool StartLTCReader(int audio_input_device, bool left)
        {
            int channel_count = WaveInGetChannelCount(audio_input_device);
            if (channel_count == 0) return false;
            // Devices with more than two channels are opened as stereo.
            if (channel_count > 1) channel_count = 2;

            TCConv_Channel_Count = channel_count;
            if (left) { TCConv_Selected_Channel = 0; } else { TCConv_Selected_Channel = 1; };

            TCConv_Sync_Step = 0;
            TCConv_loops = 0;
            // A half bit is half as long as a whole bit, so gaps under 4/5 of a bit at the highest
            // frame rate count as half bits: 44100 * 4 / (5 * 80 * 30) = 14 samples, against about
            // 18.4 samples per bit at 30 fps.
            TCConv_minspace = TCConv_Samplerate * 4 / (5 * 80 * TCConv_maxframerate);

            TCConv_Waveformatex = new WAVEFORMATEX();
            TCConv_Waveformatex.wFormatTag = 1;
            TCConv_Waveformatex.nChannels = (short)channel_count;
            TCConv_Waveformatex.nSamplesPerSec = TCConv_Samplerate;
            TCConv_Waveformatex.wBitsPerSample = 16;
            TCConv_Waveformatex.nAvgBytesPerSec = (uint)(TCConv_Samplerate * 2 * channel_count);
            TCConv_Waveformatex.nBlockAlign = (short)(2 * channel_count);
            TCConv_Waveformatex.cbSize = 0;

            if (Winmm.waveInOpen(ref TCConv_devicehandle, (uint)audio_input_device, ref TCConv_Waveformatex, null, (IntPtr)0, WAVEOPENFLAGS.CALLBACK_NULL) != MMSYSERR_NOERROR)
            {
                return false;
            }

            TCConv_aktbuffer = 0;
            // Samples per tenth of a second times block size: 4410 * 4 = 17640 bytes for stereo.
            TCConv_bufferlength = TCConv_Samplerate / 10 * TCConv_Waveformatex.nBlockAlign;
            TCConv_data[0] = Marshal.AllocHGlobal(TCConv_bufferlength);
            TCConv_data[1] = Marshal.AllocHGlobal(TCConv_bufferlength);

            TCConv_WaveHdr[0] = new WaveHdr();
            TCConv_WaveHdr[0].set_lpdata(TCConv_data[0]);
            TCConv_WaveHdr[0].dwBufferLength = (uint)TCConv_bufferlength;
            TCConv_WaveHdr[0].dwBytesRecorded = 0;
            TCConv_WaveHdr[0].set_dwuser((IntPtr)0);
            TCConv_WaveHdr[0].dwLoops = 0;
            TCConv_WaveHdr[1] = new WaveHdr();
            TCConv_WaveHdr[1].set_lpdata(TCConv_data[1]);
            TCConv_WaveHdr[1].dwBufferLength = (uint)TCConv_bufferlength;
            TCConv_WaveHdr[1].dwBytesRecorded = 0;
            TCConv_WaveHdr[1].set_dwuser((IntPtr)0);
            TCConv_WaveHdr[1].dwLoops = 0;
            TCConv_WaveHdrPtr[0] = Marshal.AllocHGlobal(Marshal.SizeOf(TCConv_WaveHdr[0]));
            Marshal.StructureToPtr(TCConv_WaveHdr[0], TCConv_WaveHdrPtr[0], true);
            TCConv_WaveHdrPtr[1] = Marshal.AllocHGlobal(Marshal.SizeOf(TCConv_WaveHdr[0]));
            Marshal.StructureToPtr(TCConv_WaveHdr[1], TCConv_WaveHdrPtr[1], true);
            // Ten bytes hold the 80 bits of one frame.
            TCConv_Array = Marshal.AllocHGlobal(10);

            TCConv_WaveHdrSize = Convert.ToUInt32(Marshal.SizeOf(TCConv_WaveHdr[0]));
            if (Winmm.waveInPrepareHeader(TCConv_devicehandle, TCConv_WaveHdrPtr[0], TCConv_WaveHdrSize) != MMSYSERR_NOERROR)
            {
                Marshal.FreeHGlobal(TCConv_WaveHdrPtr[0]);
                Marshal.FreeHGlobal(TCConv_WaveHdrPtr[1]);
                Marshal.FreeHGlobal(TCConv_data[0]);
                Marshal.FreeHGlobal(TCConv_data[1]);
                Marshal.FreeHGlobal(TCConv_Array);
                Winmm.waveInClose(TCConv_devicehandle);
                return false;
            }
            Winmm.waveInPrepareHeader(TCConv_devicehandle, TCConv_WaveHdrPtr[1], TCConv_WaveHdrSize);
            Winmm.waveInAddBuffer(TCConv_devicehandle, TCConv_WaveHdrPtr[0], TCConv_WaveHdrSize);
            Winmm.waveInAddBuffer(TCConv_devicehandle, TCConv_WaveHdrPtr[1], TCConv_WaveHdrSize);
            Winmm.waveInStart(TCConv_devicehandle);

            TimerCallback x = new TimerCallback(TCConv_Timer_DoWork);
            TCConv_Timer = new System.Threading.Timer(x, x, 25, 25);

            // Keeps TCConv_TC_String up to date with each decoded frame.
            OnNewTCData += new Del_OnNewTcData(NativeMethods_OnNewTCData);

            return true;
        }

        /// <summary>
        /// Polled by the timer. When the expected buffer has come back, it flips the expected
        /// buffer and scans the selected channel, measuring gaps between level changes and turning
        /// them into bits. The bits are shifted into the register, and on a sync word after a full
        /// frame the timecode is decoded and sent. The buffer is then queued again.
        /// </summary>
        private unsafe void TCConv_Timer_DoWork(Object sender)
        {

            int oldbuffer = TCConv_aktbuffer;
            WaveHdr tTCConv_WaveHdr;
            // The driver's flags and recorded byte count are visible only in the unmanaged header,
            // so it is copied back into a managed struct.
            tTCConv_WaveHdr = (WaveHdr)Marshal.PtrToStructure(TCConv_WaveHdrPtr[oldbuffer], typeof(WaveHdr));
            // the two buffers come back full in the order they were queued
            if ((tTCConv_WaveHdr.dwFlags & WAVEHDRFLAGS.WHDR_DONE) == 0) return;
            TCConv_aktbuffer++;
            if (TCConv_aktbuffer == 2) { TCConv_aktbuffer = 0; };

            // bi-phase mark: a change at every bit border, a 1 has one more change in its middle
            short* tdata = (short*)tTCConv_WaveHdr.get_lpdata().ToPointer();
            byte* tArray = (byte*)TCConv_Array.ToPointer();
            // Samples are 16-bit, so there are bytes recorded / 2 values; the loop steps over the
            // other channel's values.
            int tcount = (int)tTCConv_WaveHdr.dwBytesRecorded / 2;
            TCConv_maxval = 0;
            for (int i = TCConv_Selected_Channel; i < tcount; i += TCConv_Channel_Count) TCConv_maxval = Math.Max(TCConv_maxval, Math.Abs((int)tdata[i]));
            // Half the buffer's peak: the level counts as high above +threshold and low below
            // -threshold, and keeps its last state in between.
            TCConv_threshold = TCConv_maxval / 2;
            for (int i = TCConv_Selected_Channel; i < tcount; i += TCConv_Channel_Count)
            {
                TCConv_oldaktstep++;
                bool status = TCConv_oldaktstatus;
                if (tdata[i] > TCConv_threshold) status = true;
                if (tdata[i] < -TCConv_threshold) status = false;
                if (status == TCConv_oldaktstatus) continue;
                TCConv_oldaktstatus = status;

                // TCConv_Sync_Step counts half bits since the last sync word
                bool high = TCConv_oldaktstep < TCConv_minspace;
                TCConv_Sync_Step += high ? 1 : 2;
                TCConv_oldaktstep = 0;
                // The first of two short gaps is held back and the second completes a 1 bit; a
                // long gap gives a 0 bit.
                if (high && (TCConv_Sync_Step % 2 != 0)) continue;
                TCArrayLeftShift(high);
                // Bits enter at the top of the register, so when the last bit of bytes 8 and 9
                // arrives, the first bit of the frame sits at bit 0 of byte 0. This is the same
                // order in which CreateTCAudio sends them.
                if ((tArray[8] != 0xFC) || (tArray[9] != 0xBF)) continue;

                // a whole frame of 80 bits lies before the sync word
                if (TCConv_Sync_Step == 160)
                {
                    TC ttc = new TC();
                    // Each digit is units plus tens times ten, with the tens masked to 2 or 3
                    // bits. Frame bytes 4 and 6 give 4 + (6 & 3) * 10 = 24, the mask dropping the
                    // 4 that SetFrames adds for drop frame.
                    ttc.frame = (tArray[0] & 15) + (tArray[1] & 3) * 10;
                    ttc.sec = (tArray[2] & 15) + (tArray[3] & 7) * 10;
                    ttc.min = (tArray[4] & 15) + (tArray[5] & 7) * 10;
                    ttc.hour = (tArray[6] & 15) + (tArray[7] & 3) * 10;
                    SendTCData(null, new NewTCDataArgs(true, ttc));
                }
                // Any sync word restarts the count, so a first or broken frame is skipped and the
                // next complete one is decoded.
                TCConv_Sync_Step = 0;
            }

            // The buffer goes back into the queue in the same order, keeping the pair alternating.
            Winmm.waveInAddBuffer(TCConv_devicehandle, TCConv_WaveHdrPtr[oldbuffer], TCConv_WaveHdrSize);
        }

        /// <summary>
        /// Stops the reader. It disposes the timer, sends a last out-of-sync message with a zero TC
        /// and detaches the string handler. It then stops, unprepares and closes the input and
        /// frees the buffers.
        /// </summary>
        public void StopLTCReader()
        {
            TCConv_Timer.Dispose();



            NewTCDataArgs tc_a = new NewTCDataArgs(false, new TC());
            OnNewTCData(null, tc_a);

            // Delegates built from the same method and instance compare equal, so this removes the
            // handler StartLTCReader added.
            OnNewTCData -= new Del_OnNewTcData(NativeMethods_OnNewTCData);


            Winmm.midiOutClose(TCConv_midihandle);

            Winmm.waveInStop(TCConv_devicehandle);
            Winmm.waveInUnprepareHeader(TCConv_devicehandle, TCConv_WaveHdrPtr[0], TCConv_WaveHdrSize);
            Winmm.waveInClose(TCConv_devicehandle);

            Marshal.FreeHGlobal(TCConv_WaveHdrPtr[0]);
            Marshal.FreeHGlobal(TCConv_WaveHdrPtr[1]);
            Marshal.FreeHGlobal(TCConv_data[0]);
            Marshal.FreeHGlobal(TCConv_data[1]);
            Marshal.FreeHGlobal(TCConv_Array);
        }

        private delegate void EventArgsDelegate(object sender, NewTCDataArgs ea);

        /// <summary>
        /// When TCConv_Form is set and the call comes from another thread, the call is repeated on
        /// the form's thread through Invoke, which waits until it is done. Otherwise OnNewTCData
        /// runs on the calling thread.
        /// </summary>
        private void SendTCData(object sender, NewTCDataArgs ea)
        {
            if ((TCConv_Form != null) && TCConv_Form.InvokeRequired)
            {
                TCConv_Form.Invoke(new EventArgsDelegate(SendTCData), new object[] { sender, ea });
                return;
            };
            OnNewTCData(null, ea);
        }




        /// <summary>
        /// Copies the latest formatted timecode into b.
        /// </summary>
        public void getTCString(ref string b)
        {
            b = TCConv_TC_String;
        }


        void NativeMethods_OnNewTCData(object sender, NewTCDataArgs e)
        {
            TCConv_TC_String = TCConvValue(e.tc_data.hour) + ":" + TCConvValue(e.tc_data.min) + ":" + TCConvValue(e.tc_data.sec) + ":" + TCConvValue(e.tc_data.frame);
        }

        /// <summary>
        /// Pads to two digits: 7 becomes 07, while longer numbers stay as they are.
        /// </summary>
        private string TCConvValue(int val)
        {
            string tstring = val.ToString();
            if (tstring.Length == 1) tstring = "0" + tstring;
            return tstring;
        }


        /// <summary>
        /// Moves all 80 bits one place toward bit 0: each byte shifts right and takes bit 0 of the
        /// next byte as its bit 7. The new bit goes into bit 7 of byte 9, the highest position.
        /// </summary>
        private unsafe void TCArrayLeftShift(bool high)
        {
            byte* bArray = (byte*)TCConv_Array.ToPointer();

            for (int i = 0; i < 9; i++)
            {
                bArray[i] = (byte)(bArray[i] >> 1);
                if (((byte)(bArray[i + 1] & 1)) > 0) { bArray[i] = (byte)(bArray[i] | 128); };
            }
            bArray[9] = (byte)(bArray[9] >> 1);

            if (high) { bArray[9] = (byte)(bArray[9] | 128); }
        }


        /// <summary>
        /// Preroll in bytes from milliseconds: 2000 ms at 48000 Hz, 16-bit stereo gives 96000
        /// samples and 384000 bytes. Works only while stopped; the reload places the silence when
        /// timecode is on.
        /// </summary>
        public void setPrerollTime(int handle, int ms)
        {
            int nr = getNrFromHandle(handle); if (nr == -1) { return; }
            if (audio_data[nr].is_playing) return;
            long preroll_samples = (long)((double)audio_data[nr].sample_rate / 1000 * ms);
            long preroll_bytes = audio_data[nr].bytes_per_sample * audio_data[nr].channels * preroll_samples;
            audio_data[nr].tc_preroll_smpls = preroll_bytes;
            audio_data[nr].tc_preroll_ms = ms;
            if (audio_data[nr].tc_enable) { audio_data[nr].akt_play_pos = 0; LoadNewData(nr, -1, 0, false, true); };
        }

        /// <summary>
        /// Sets the trimmed start in bytes, resets akt_tc to start_tc, reloads from the new start
        /// and recomputes the length. 60 s of 16-bit stereo 44100 Hz data (10584000 bytes) with
        /// 5000 ms trimmed leaves 55000 ms.
        /// </summary>
        public void setStartOffset(int handle, int ms)
        {
            lock (waveoutloadlock)
            {
                int nr = getNrFromHandle(handle);
                if (nr == -1) { return; }

                long offset_samples = (long)((double)audio_data[nr].sample_rate / 1000 * ms);
                audio_data[nr].akt_tc.hour = audio_data[nr].start_tc.hour;
                audio_data[nr].akt_tc.min = audio_data[nr].start_tc.min;
                audio_data[nr].akt_tc.sec = audio_data[nr].start_tc.sec;
                audio_data[nr].akt_tc.frame = audio_data[nr].start_tc.frame;
                long offset_bytes = audio_data[nr].bytes_per_sample * audio_data[nr].channels * offset_samples;
                audio_data[nr].start_offset = offset_bytes;
                audio_data[nr].akt_play_pos = 0;
                LoadNewData(nr, -1, 0, false, true);
                audio_data[nr].audio_lenght_in_ms = (int)(((long)audio_data[nr].audio_data_size - audio_data[nr].start_offset - audio_data[nr].end_offset) / (audio_data[nr].bits_per_sample / 8f * audio_data[nr].channels) / ((float)audio_data[nr].sample_rate / 1000f));
            }
        }

        /// <summary>
        /// Same for the trimmed end; the sample count is truncated before it is turned into bytes.
        /// </summary>
        public void setEndOffset(int handle, int ms)
        {
            lock (waveoutloadlock)
            {
                int nr = getNrFromHandle(handle);
                if (nr == -1) { return; }

                double offset_samples = (long)((double)audio_data[nr].sample_rate / 1000 * ms);
                long offset_bytes = (long)(audio_data[nr].bytes_per_sample * audio_data[nr].channels * offset_samples);
                audio_data[nr].end_offset = offset_bytes;
                audio_data[nr].akt_play_pos = 0;
                LoadNewData(nr, -1, 0, false, true);
                audio_data[nr].audio_lenght_in_ms = (int)(((long)audio_data[nr].audio_data_size - audio_data[nr].start_offset - audio_data[nr].end_offset) / (audio_data[nr].bits_per_sample / 8f * audio_data[nr].channels) / ((float)audio_data[nr].sample_rate / 1000f));
            }
        }

        /// <summary>
        /// Converts bytes back to milliseconds: 882000 bytes at 176.4 bytes per ms give 5000.
        /// </summary>
        public int getStartOffset(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return 0; }
            long offset = audio_data[nr].start_offset;
            double bytes_per_ms = audio_data[nr].bytes_per_sample * audio_data[nr].channels * (long)audio_data[nr].sample_rate / 1000d;
            return (int)(offset / bytes_per_ms);
        }

        public int getEndOffset(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return 0; }
            long offset = audio_data[nr].end_offset;
            double bytes_per_ms = audio_data[nr].bytes_per_sample * audio_data[nr].channels * (long)audio_data[nr].sample_rate / 1000d;
            return (int)(offset / bytes_per_ms);
        }

        public string getFilename(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return null; }
            return audio_data[nr].filename;
        }




        private class mp3
        {
            [DllImport("madlldlib.dll")]
            public static extern int CbMpegAudioDecoder(char[] InFN, char[] OutFN, int WavPad, char[] StatMsg, CbFunc cbfunc);
        }


        public delegate void CbFunc(ulong FrameCnt, ulong InByteTot, ref mp3_wavhdr Header);

        public struct mp3_wavhdr
        {
            public int RIFF;
            public int size;
            public int WAVE;
            public int fmt;
            public int wFormatLength;
            public short wFormatTag;
            public short nChannels;
            public int nSamplesPerSec;
            public int nAvgBytesPerSec;
            public short nBlockAlign;
            public short wBitsPerSample;
            public int data;
            public int datasize;
        }


        /// <summary>
        /// Opens a file and hands it on when it is RIFF/WAVE: bytes 0..3 must read RIFF and bytes
        /// 8..11 WAVE, compared in upper case. Returns the new handle or -1. From then on
        /// OpenWaveAudioFile owns the stream: it closes the stream on failure and keeps it open in
        /// the entry on success.
        /// </summary>
        public int OpenAudioFile(string filename)
        {
            // Ensures OnNewLog has a handler before any error path calls it.
            if (OnNewLog == null) OnNewLog += new Del_OnNewLog(NativeMethods_OnNewLog);



            ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

            if (File.Exists(filename) == false) { return -1; };
            FileStream fs = null;

            try
            {
                fs = File.OpenRead(filename);
            }
            catch (Exception e)
            {
                OnNewLog(this, new log.LogEventArgs("audiolib (OpenAudioFile):\n" + e.Message, log.logType.ERROR));
                return -1;
            }





            byte[] filebytes = new byte[4];
            fs.Read(filebytes, 0, 4);
            String header = encoding.GetString(filebytes).Substring(0, 4).ToUpper();
            // Bytes 4..7, the RIFF size, are read and ignored.
            fs.Read(filebytes, 0, 4);
            fs.Read(filebytes, 0, 4);
            String contenttype = encoding.GetString(filebytes).Substring(0, 4).ToUpper();

            if (header == "RIFF" & contenttype == "WAVE")
            {
                return OpenWaveAudioFile(fs, filename);

            };

            fs.Close();
            return -1;
        }

        void NativeMethods_OnNewLog(object sender, log.LogEventArgs e)
        {
        }




        /// <summary>
        /// Creates an audio_data entry from an open RIFF/WAVE stream. It walks the chunks for fmt
        /// and data, checks the format, allocates two 10-second buffers each for raw audio,
        /// processed audio and timecode, sets defaults, creates the worker and loads both buffers.
        /// On any failure it removes the entry, closes the stream and returns -1.
        /// </summary>
        private int OpenWaveAudioFile(FileStream fs, string filename)
        {
            ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

            // ANLEGEN IN ARRAY
            int new_handle = getNewAudioStructure();
            // The entry is created first, and every error path below removes it again with
            // deleteAudioStructure.
            int akt_nr = getNrFromHandle(new_handle);
            audio_data[akt_nr].type = 'w';
            audio_data[akt_nr].filename = filename;



            fs.Seek(0, SeekOrigin.Begin);
            byte[] filebytes = new byte[20];
            // Skips the 12-byte RIFF header; the first chunk id follows.
            fs.Read(filebytes, 0, 12);


            uint[] uval = new uint[1];
            bool fmt_found = false; bool data_found = false;
            fs.Read(filebytes, 0, 4);
            // Each round holds a four-byte chunk id in filebytes. Ids are compared in upper case,
            // so both data and fmt chunk ids match in any case.
            do
            {
                String header = encoding.GetString(filebytes).Substring(0, 4).ToUpper();
                if (header == "DATA")
                {
                    fs.Read(filebytes, 0, 4);
                    Buffer.BlockCopy(filebytes, 0, uval, 0, 4);
                    audio_data[akt_nr].audio_data_size = uval[0];
                    audio_data[akt_nr].audio_data_start_in_file = fs.Position;
                    // The sample bytes are skipped here; playback reads them later through
                    // audio_data_start_in_file.
                    fs.Seek(uval[0], SeekOrigin.Current);
                    data_found = true;
                };
                if (header == "FMT ")
                {
                    fs.Read(filebytes, 0, 4);
                    Buffer.BlockCopy(filebytes, 0, uval, 0, 4);
                    uint tskip = uval[0];

                    ushort[] ushortval = new ushort[1];
                    fs.Read(filebytes, 0, 2);
                    Buffer.BlockCopy(filebytes, 0, ushortval, 0, 2);
                    audio_data[akt_nr].audio_format = ushortval[0];
                    fs.Read(filebytes, 0, 2);
                    Buffer.BlockCopy(filebytes, 0, ushortval, 0, 2);
                    audio_data[akt_nr].channels = ushortval[0];
                    fs.Read(filebytes, 0, 4);
                    Buffer.BlockCopy(filebytes, 0, uval, 0, 4);
                    audio_data[akt_nr].sample_rate = uval[0];
                    fs.Read(filebytes, 0, 4);
                    Buffer.BlockCopy(filebytes, 0, uval, 0, 4);
                    audio_data[akt_nr].byte_rate = uval[0];
                    fs.Read(filebytes, 0, 2);
                    Buffer.BlockCopy(filebytes, 0, ushortval, 0, 2);
                    audio_data[akt_nr].block_align = ushortval[0];
                    fs.Read(filebytes, 0, 2);
                    Buffer.BlockCopy(filebytes, 0, ushortval, 0, 2);
                    audio_data[akt_nr].bits_per_sample = ushortval[0];
                    // The chunk size may exceed the 16 bytes read, as with 18 for a format
                    // carrying an extension size field; the rest is skipped.
                    if (tskip - 16 != 0) fs.Seek(tskip - 16, SeekOrigin.Current);
                    fmt_found = true;
                };
            } while (fs.Read(filebytes, 0, 4) != 0);



            // Only 8, 16 and 32 bits per sample are accepted.
            if ((audio_data[akt_nr].bits_per_sample != 8) & (audio_data[akt_nr].bits_per_sample != 16) & (audio_data[akt_nr].bits_per_sample != 32))
            {
                deleteAudioStructure(new_handle);
                fs.Close();
                return -1;

            }
            if ((fmt_found == false) | (data_found == false)) { deleteAudioStructure(new_handle); fs.Close(); return -1; };
            if ((audio_data[akt_nr].channels == 0) | (audio_data[akt_nr].sample_rate == 0)) { deleteAudioStructure(new_handle); fs.Close(); return -1; };




            // Length in ms: 10584000 bytes at 16-bit stereo 44100 Hz give 10584000 / 4 / 44.1 =
            // 60000 ms.
            audio_data[akt_nr].audio_lenght_in_ms = (int)((float)audio_data[akt_nr].audio_data_size / (audio_data[akt_nr].bits_per_sample / 8f * audio_data[akt_nr].channels) / ((float)audio_data[akt_nr].sample_rate / 1000f));



            int bytes_per_sample = audio_data[akt_nr].bits_per_sample / 8;
            if ((audio_data[akt_nr].bits_per_sample % 8) != 0) { bytes_per_sample++; }
            audio_data[akt_nr].bytes_per_sample = bytes_per_sample;



            audio_data[akt_nr].fs = fs;




            // Ten seconds per buffer, computed in long so the limit test can reject sizes beyond
            // int: 48000 Hz, 2 bytes and 2 channels give 1920000 bytes.
            long bufferlength_bytes = (long)audio_data[akt_nr].sample_rate * 10L * audio_data[akt_nr].bytes_per_sample * audio_data[akt_nr].channels;
            if ((bufferlength_bytes <= 0) | (bufferlength_bytes > int.MaxValue))
            {
                deleteAudioStructure(new_handle);
                fs.Close();
                return -1;
            }
            int bufferlength = (int)bufferlength_bytes;


            // buffer, tc_buffer and audio_buffer get two entries each; the unmanaged ones start as
            // zero pointers.
            audio_data[akt_nr].buffer_count = 2;
            audio_data[akt_nr].bytes_per_header = new int[2];
            audio_data[akt_nr].buffer_size = bufferlength;
            Array.Resize(ref audio_data[akt_nr].buffer, audio_data[akt_nr].buffer_count);
            Array.Resize(ref audio_data[akt_nr].tc_buffer, audio_data[akt_nr].buffer_count);
            Array.Resize(ref audio_data[akt_nr].audio_buffer, audio_data[akt_nr].buffer_count);

            for (int i = 0; i < audio_data[akt_nr].buffer_count; i++)
            {
                audio_data[akt_nr].buffer[i] = IntPtr.Zero;
                audio_data[akt_nr].tc_buffer[i] = IntPtr.Zero;
            };



            // On failure, each allocation step frees the unmanaged blocks allocated by the steps
            // before it.
            try
            {
                audio_data[akt_nr].audio_buffer[0] = new byte[bufferlength];
                audio_data[akt_nr].buffer[0] = Marshal.AllocHGlobal(bufferlength);
            }
            catch (Exception memerr)
            {
                OnNewLog(this, new log.LogEventArgs("audiolib (OpenWaveAudioFile/1):" + "\n" + memerr.Message, log.logType.ERROR));
                deleteAudioStructure(new_handle);
                fs.Close();
                return -1;
            }


            try
            {
                audio_data[akt_nr].audio_buffer[1] = new byte[bufferlength];

                audio_data[akt_nr].buffer[1] = Marshal.AllocHGlobal(bufferlength);
            }
            catch (Exception memerr)
            {
                OnNewLog (this, new log.LogEventArgs("audiolib (OpenWaveAudioFile/2):" + "\n" + memerr.Message, log.logType.ERROR));
                Marshal.FreeHGlobal(audio_data[akt_nr].buffer[0]);
                deleteAudioStructure(new_handle);
                fs.Close();
                return -1;
            }

            try
            {
                audio_data[akt_nr].tc_buffer[0] = Marshal.AllocHGlobal(bufferlength);
            }
            catch (Exception memerr)
            {
                OnNewLog (this, new log.LogEventArgs("audiolib (OpenWaveAudioFile/3):" + "\n" + memerr.Message, log.logType.ERROR));
                Marshal.FreeHGlobal(audio_data[akt_nr].buffer[0]);
                Marshal.FreeHGlobal(audio_data[akt_nr].buffer[1]);
                deleteAudioStructure(new_handle);
                fs.Close();
                return -1;
            }
            try
            {
                audio_data[akt_nr].tc_buffer[1] = Marshal.AllocHGlobal(bufferlength);

            }
            catch (Exception memerr)
            {
                OnNewLog (this, new log.LogEventArgs("audiolib (OpenWaveAudioFile/4):" + "\n" + memerr.Message, log.logType.ERROR));
                Marshal.FreeHGlobal(audio_data[akt_nr].buffer[0]);
                Marshal.FreeHGlobal(audio_data[akt_nr].buffer[1]);
                Marshal.FreeHGlobal(audio_data[akt_nr].tc_buffer[0]);
                deleteAudioStructure(new_handle);
                fs.Close();
                return -1;
            }





            audio_data[akt_nr].is_playing = false;
            audio_data[akt_nr].volume_l = 0;
            audio_data[akt_nr].volume_r = 0;
            audio_data[akt_nr].loopit = false;
            audio_data[akt_nr].is_prepared = false;
            audio_data[akt_nr].setted_playpos = 0;
            audio_data[akt_nr].start_offset = 0;
            audio_data[akt_nr].end_offset = 0;
            audio_data[akt_nr].fade_in = false;
            audio_data[akt_nr].fade_out = false;
            audio_data[akt_nr].fade_in_time = 3000;
            audio_data[akt_nr].fade_out_time = 10000;
            audio_data[akt_nr].fade_out_now = false;
            audio_data[akt_nr].fade_out_now_start = 0;
            audio_data[akt_nr].editplay = false;


            audio_data[akt_nr].tc_enable = false;
            audio_data[akt_nr].tc_framerate = 25;
            audio_data[akt_nr].start_tc.hour = 0;
            audio_data[akt_nr].start_tc.min = 0;
            audio_data[akt_nr].start_tc.sec = 0;
            audio_data[akt_nr].start_tc.frame = 0;
            audio_data[akt_nr].akt_tc.hour = 0;
            audio_data[akt_nr].akt_tc.min = 0;
            audio_data[akt_nr].akt_tc.sec = 0;
            audio_data[akt_nr].akt_tc.frame = 0;
            // rawtc must exist before CreateRawTC writes the digits into it.
            audio_data[akt_nr].akt_tc.rawtc = new byte[10];
            CreateRawTC(akt_nr, ref audio_data[akt_nr].akt_tc);
            audio_data[akt_nr].tc_dropframe = false;
            audio_data[akt_nr].tc_akt_bit = 0;
            audio_data[akt_nr].tc_akt_high = true;


            // Default 25 fps: 25 * 80 / 44100 ≈ 0.0454 bits per sample at 44100 Hz.
            audio_data[akt_nr].tc_smpl_add = 1 / ((1 / (audio_data[akt_nr].tc_framerate * 80)) / (1d / audio_data[akt_nr].sample_rate));




            audio_data[akt_nr].CalcAudioData = null;




            audio_data[akt_nr].tc_preroll_ms = 0;
            audio_data[akt_nr].tc_preroll_smpls = 0;


            // The calc arrays and the worker must exist before LoadNewData, which fills the arrays
            // and starts the worker.
            Array.Resize(ref audio_data[akt_nr].calcaudio, audio_data[akt_nr].buffer_count);
            Array.Resize(ref audio_data[akt_nr].calc_data_length, audio_data[akt_nr].buffer_count);
            Array.Resize(ref audio_data[akt_nr].calc_start_position, audio_data[akt_nr].buffer_count);
            Array.Resize(ref audio_data[akt_nr].calc_offset, audio_data[akt_nr].buffer_count);
            for (int i = 0; i < audio_data[akt_nr].buffer_count; i++)
            {
                audio_data[akt_nr].calcaudio[i] = false;
                audio_data[akt_nr].calc_data_length[i] = 0;
                audio_data[akt_nr].calc_start_position[i] = 0;
                audio_data[akt_nr].calc_offset[i] = 0;
            };



            if (audio_data[akt_nr].CalcAudioData != null) audio_data[akt_nr].CalcAudioData.Dispose();
            audio_data[akt_nr].CalcAudioData = null;


            // Cancellation is enabled because SetFadeOutNow, CloseAudioFile and CloseAllAudioFiles
            // cancel the worker and wait for it.
            audio_data[akt_nr].CalcAudioData = new System.ComponentModel.BackgroundWorker();
            audio_data[akt_nr].CalcAudioData.WorkerSupportsCancellation = true;
            audio_data[akt_nr].CalcAudioData.WorkerReportsProgress = true;
            audio_data[akt_nr].CalcAudioData.DoWork += new DoWorkEventHandler(CalcAudioData_DoWork);
            audio_data[akt_nr].CalcAudioData.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CalcAudioData_RunWorkerCompleted);

            audio_data[akt_nr].akt_play_pos = 0;
            // Loads and processes both buffers now, so Play can queue them at once.
            lock (waveoutloadlock)
            {
                LoadNewData(akt_nr, -1, 0, false, true);
            };
            return new_handle;
        }



        void NativeMethods_OnMidiCommand(object sender, MidiEventArgs e)
        {




        }



        // getter

        public int getAudioLength(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return -1; };
            return audio_data[nr].audio_lenght_in_ms;

        }

        public int getBitsPerSample(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return -1; };
            return audio_data[nr].bits_per_sample;
        }

        public int getChannels(int handle)
        {

            int nr = getNrFromHandle(handle);
            if (nr == -1) { return -1; };
            return audio_data[nr].channels;

        }

  


      

        /// <summary>
        /// Fills samples with a peak pair per point and channel for drawing. For point i and
        /// channel j, samples[i*channels*2 + j*2] is the highest value and the next entry the
        /// lowest, taken over width frames read at that point. Points are pos_jump frames apart:
        /// 10584000 bytes of 16-bit stereo are 2646000 frames, so 1000 points give 2646. It opens
        /// its own stream, so the playback stream's position is untouched.
        /// </summary>
        public void getWaveFormValues(int handle, ref int[] samples, int count, int width)
        {

            int nr = getNrFromHandle(handle);
            int next_pos = audio_data[nr].bytes_per_sample * audio_data[nr].channels;
            int pos_jump = (int)(((float)audio_data[nr].audio_data_size / next_pos / count));
            // Returns without change when the file has fewer frames than points, or when samples
            // is too short.
            if (pos_jump == 0) return;


            if ((count * audio_data[nr].channels * 2) > samples.Length) return;

            FileStream fs = null;

            if (File.Exists(audio_data[nr].filename) == false) { return; };


            try
            {
                fs = File.OpenRead(audio_data[nr].filename);
            }
            catch (Exception e)
            {
                OnNewLog (this, new log.LogEventArgs("audiolib (getWaveFormValues):" + "\n" + e.Message, log.logType.ERROR));
                return;
            }


            byte[] draw_read_buffer = new byte[next_pos * width];
            fs.Seek((int)(audio_data[nr].audio_data_start_in_file), SeekOrigin.Begin);


            int sample_max_len = (int)audio_data[nr].channels;
            int[] negbuf = new int[sample_max_len];
            // Peaks start at 0, so the highest value is never below 0 and the lowest never above
            // it.
            int[] posbuf = new int[sample_max_len];

            for (int i = 0; i < count; i++)
            {
                fs.Read(draw_read_buffer, 0, draw_read_buffer.Length);

                for (int h = 0; h < width; h++)
                    for (int j = 0; j < audio_data[nr].channels; j++)
                    {
                        byte[] subbuffer = new byte[audio_data[nr].bytes_per_sample];
                        Buffer.BlockCopy(draw_read_buffer, h * next_pos + j * audio_data[nr].bytes_per_sample, subbuffer, 0, audio_data[nr].bytes_per_sample);

                        int val = GetAudioValue(subbuffer);
                        if (val <= 0) { if (negbuf[j] > val) negbuf[j] = val; };
                        if (val >= 0) { if (posbuf[j] < val) posbuf[j] = val; };
                    };


                int calclen = (int)audio_data[nr].channels * 2 * i;
                for (int j = 0; j < audio_data[nr].channels; j++)
                {
                    samples[calclen] = posbuf[j];
                    samples[calclen + 1] = negbuf[j];
                    calclen = calclen + 2;

                    posbuf[j] = 0;
                    negbuf[j] = 0;
                }

                // width frames were already read, so the seek moves on by the rest of the step.
                fs.Seek((pos_jump - width) * next_pos, SeekOrigin.Current);

            };
            fs.Close();
        }


        /// <summary>
        /// Decodes one little-endian sample to int: 1 byte as unsigned 0..255, 2 and 3 bytes with
        /// sign extension, 4 bytes directly. The 3-byte branch runs before the 2-byte one; after
        /// its resize the length is 4, so the 2-byte branch no longer matches.
        /// </summary>
        private int GetAudioValue(byte[] val)
        {
            byte[] bufcopy = new byte[val.Length];
            Buffer.BlockCopy(val, 0, bufcopy, 0, val.Length);

            if (bufcopy.Length == 1)
            {
                int[] i_val = new int[1];
                Buffer.BlockCopy(bufcopy, 0, i_val, 0, 1);

                return i_val[0];
            }

            if (bufcopy.Length == 3)
            {
                int neg = bufcopy[2] & 128;
                Array.Resize(ref bufcopy, 4);
                if (neg > 0) { bufcopy[3] = 0xff; }
            }

            if (bufcopy.Length == 2)
            {
                int neg = bufcopy[1] & 128;
                Array.Resize(ref bufcopy, 4);
                // A set top bit fills the upper bytes with 0xFF, so FE FF becomes -2.
                if (neg > 0) { bufcopy[2] = 0xff; bufcopy[3] = 0xff; }
            }

            int[] i_val1 = new int[1];
            Buffer.BlockCopy(bufcopy, 0, i_val1, 0, 4);

            return i_val1[0];

        }

        /// <summary>
        /// Formats milliseconds, leaving out leading zero units: 3723456 with show_ms gives
        /// 1:02:03::456, 61000 without it gives 1:01, and 250 with show_ms gives -250. 0 gives 0,
        /// or -000 with show_ms.
        /// </summary>
        public string msInTime(int ms, bool show_ms)
        {
            string ret = "";
            int hours = ms / 3600000;
            ms -= hours * 3600000;
            int mins = ms / 60000;
            ms -= mins * 60000;
            int secs = ms / 1000;
            ms -= secs * 1000;
            bool used = false;
            if (hours != 0) { ret = Convert.ToString(hours) + ":"; used = true; };
            if (used | (mins != 0))
            {
                string tstring = Convert.ToString(mins);
                if ((used) & (tstring.Length == 1)) tstring = "0" + tstring;
                ret = ret + tstring + ":";
                used = true;
            };
            if (used | (secs != 0))
            {
                string tstring = Convert.ToString(secs);
                if ((used) & (tstring.Length == 1)) tstring = "0" + tstring;
                ret += tstring;
                if (show_ms) ret += "::";
                used = true;
            };
            if (((used) | (ms != 0)) & show_ms)
            {
                string tstring = Convert.ToString(ms);
                if (tstring.Length == 1) tstring = "0" + tstring;
                if (tstring.Length == 2) tstring = "0" + tstring;
                if (!used) ret = "-";
                ret = ret + tstring;
                used = true;
            };
            if ((!used) & show_ms) { ret = "-000"; };
            if ((!used) & (!show_ms)) { ret = "0"; };
            return ret;
        }


        /// <summary>
        /// Removes the entry by moving later entries down one place; it neither closes the stream
        /// nor frees buffers, which callers do first. Later entries change position while their
        /// handles stay the same.
        /// </summary>
        private void deleteAudioStructure(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return; }
            if (nr == audio_data.Length - 1)
            {
                Array.Resize(ref audio_data, audio_data.Length - 1);
                return;
            };
            int more = nr + 1;
            int count = audio_data.Length - nr - 1;
            Array.Copy(audio_data, more, audio_data, nr, count);
            Array.Resize(ref audio_data, audio_data.Length - 1);
        }

        private int getNrFromHandle(int handle)
        {
            for (int i = 0; i < audio_data.Length; i++)
            {
                if (audio_data[i].handle == handle) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Appends a default entry, then picks the smallest handle not used by the older entries:
        /// with 0 and 2 in use, the new entry gets 1.
        /// </summary>
        private int getNewAudioStructure()
        {
            Array.Resize(ref audio_data, audio_data.Length + 1);
            int new_nr = audio_data.Length - 1;
            audio_data[new_nr] = new def_audio_data();
            bool used = false;
            int new_handle = 0;
            if (audio_data.Length > 1)
            {
                do
                {
                    used = false;
                    for (int i = 0; i < (audio_data.Length - 1); i++)
                    {
                        if (audio_data[i].handle == new_handle)
                        {
                            used = true;
                        };
                    }
                    if (used) new_handle++;
                } while (used);

                ;
            };

            audio_data[new_nr].handle = new_handle;
            return new_handle;

        }

        /// <summary>
        /// Cancels and awaits the worker, closes the stream, frees the unmanaged audio and timecode
        /// buffers and removes the entry.
        /// </summary>
        public void CloseAudioFile(int handle)
        {
            int nr = getNrFromHandle(handle);
            if (nr == -1) { return; }
            if (audio_data[nr].CalcAudioData != null)
            {
                audio_data[nr].CalcAudioData.CancelAsync();
                // The buffers are freed below: the worker has to have left them first.
                while (audio_data[nr].CalcAudioData.IsBusy) { Application.DoEvents(); };
                audio_data[nr].CalcAudioData.Dispose();
            }
            audio_data[nr].fs.Close();
            for (int i = 0; i < audio_data[nr].buffer.Length; i++)
            {
                Marshal.FreeHGlobal(audio_data[nr].buffer[i]);
                Marshal.FreeHGlobal(audio_data[nr].tc_buffer[i]);
            };
            deleteAudioStructure(handle);
        }
        /// <summary>
        /// Does the same for every entry and then empties the array.
        /// </summary>
        public void CloseAllAudioFiles()
        {
            for (int nr = 0; nr < audio_data.Length; nr++)
            {
                if (audio_data[nr].CalcAudioData != null)
                {
                    audio_data[nr].CalcAudioData.CancelAsync();
                    while (audio_data[nr].CalcAudioData.IsBusy) { Application.DoEvents(); };
                    audio_data[nr].CalcAudioData.Dispose();
                }
                audio_data[nr].fs.Close();
                for (int i = 0; i < audio_data[nr].buffer.Length; i++)
                {
                    Marshal.FreeHGlobal(audio_data[nr].buffer[i]);
                    Marshal.FreeHGlobal(audio_data[nr].tc_buffer[i]);
                };
            }
            Array.Resize(ref audio_data, 0);
        }



        /// <summary>
        /// Returns 0 when the query fails, since the struct starts zeroed; StartVox and
        /// StartLTCReader treat 0 as failure.
        /// </summary>
        public int WaveInGetChannelCount(int devid)
        {
            WAVEINCAPS devinfo = new WAVEINCAPS();
            Winmm.waveInGetDevCaps((IntPtr)devid, ref devinfo, Convert.ToUInt32(Marshal.SizeOf(devinfo)));
            return devinfo.wChannels;
        }



        //Vox
        private VoxReaderData[] vox_data = new VoxReaderData[0];




        /// <summary>
        /// State of one vox detector. A copy is marshaled into the unmanaged block pvoxdata and
        /// passed to the timer as state; the timer works on that copy, and
        /// NativeMethods_OnVoxChanged keeps isvox in vox_data in step.
        /// </summary>
        public struct VoxReaderData
        {
            public int handle;
            public IntPtr wptr;
            public WAVEFORMATEX wex;
            public WAVEINCAPS win;
            public WaveHdr whdr;
            public IntPtr pwhdr;
            public IntPtr buffer;
            public bool mono;
            public bool left;
            public bool isvox;


            public IntPtr pvoxdata;
            [MarshalAs(UnmanagedType.IUnknown)]
            public System.Threading.Timer vox_worker;
        }




        /// <summary>
        /// Stops one detector. It disposes the timer, stops, unprepares and closes the input, frees
        /// its memory and removes the entry. When no detector remains, the OnVoxChanged handler is
        /// detached.
        /// </summary>
        public void StopVox(int handle)
        {
            int nr = -1;
            for (int i = 0; i < vox_data.Length; i++)
            {
                if (vox_data[i].handle == handle) { nr = i; break; };
            }
            if (nr == -1) return;
            vox_data[nr].vox_worker.Dispose();
            Winmm.waveInStop(vox_data[nr].wptr);
            Winmm.waveInUnprepareHeader(vox_data[nr].wptr, vox_data[nr].pwhdr, Convert.ToUInt32(Marshal.SizeOf(vox_data[nr].whdr)));

            Winmm.waveInClose(vox_data[nr].wptr);
            Marshal.FreeHGlobal(vox_data[nr].pvoxdata);
            Marshal.FreeHGlobal(vox_data[nr].pwhdr);
            Marshal.FreeHGlobal(vox_data[nr].buffer);
            if (vox_data.Length == 1)
            {
                Array.Resize(ref vox_data, 0);
                OnVoxChanged -= new Del_VoxChanged(NativeMethods_OnVoxChanged);
                return;
            };
            if (vox_data.Length - 1 != nr) { Array.Copy(vox_data, nr + 1, vox_data, nr, vox_data.Length - nr - 1); }
            Array.Resize(ref vox_data, vox_data.Length - 1);
        }

        /// <summary>
        /// Text for each MMSYSERR code, indexed by the code; StartVox uses it for its log message.
        /// </summary>
        public string[] MMError_Text =
            {
	            "0x00 - no error",
	            "0x01 - unspecified error",
	            "0x02 - device ID out of range",
	            "0x03 - driver failed enable",
	            "0x04 - device already allocated",
	            "0x05 - device handle is invalid",
	            "0x06 - no device driver present",
	            "0x07 - memory allocation error",
	            "0x08 - function isn't supported",
	            "0x09 - error value out of range",
	            "0x0a - invalid flag passed",
	            "0x0b - invalid parameter passed",
	            "0x0c - handle being used simultaneously on another thread (eg callback)",
	            "0x0d - specified alias not found",
	            "0x0e - bad registry database",
	            "0x0f - registry key not found",
	            "0x10 - registry read error",
	            "0x11 - registry write error",
	            "0x12 - registry delete error",
	            "0x13 - registry value not found",
	            "0x14 - driver does not call DriverCallback",
	            "0x15 - more data to be returned"
	        };



        /// <summary>
        /// Starts a level detector on one channel of a wave input and returns its handle, or -1. It
        /// opens the device with the first of four rate and bit-depth pairs that works, queues one
        /// 20000-byte buffer, and starts a timer that checks it every 100 ms.
        /// </summary>
        public int StartVox(int devid, bool left)
        {

            int numChs = WaveInGetChannelCount(devid);
            if (numChs == 0) return -1;

            // Smallest free handle: each time the candidate is found in use, the scan restarts, so
            // with 0 and 1 in use the result is 2.
            int akt_handle = 0;
            for (int i = 0; i < vox_data.Length; i++)
            {
                if (akt_handle == vox_data[i].handle)
                {
                    akt_handle += 1;
                    i = -1;
                }
            }




            Array.Resize(ref vox_data, vox_data.Length + 1);
            int new_nr = vox_data.Length - 1;
            vox_data[new_nr].handle = akt_handle;

            // More than one channel is opened as stereo; a mono device uses one.
            if (numChs == 1) { vox_data[new_nr].mono = true; } else { vox_data[new_nr].mono = false; numChs = 2; };

            vox_data[new_nr].win = new WAVEINCAPS();
            Winmm.waveInGetDevCaps((IntPtr)devid, ref vox_data[new_nr].win, Convert.ToUInt32(Marshal.SizeOf(vox_data[new_nr].win)));

            int[] rates = { 41000, 48000, 41000, 48000 };
            int[] bpresamp = { 16, 16, 32, 32 };

            // The loop leaves at the first successful open or after all pairs have been tried.
            int j = 0; int res = 0;
            do
            {
                vox_data[new_nr].wex = new WAVEFORMATEX();
                vox_data[new_nr].wex.nChannels = (short)numChs;
                vox_data[new_nr].wex.wBitsPerSample = (short)bpresamp[j];
                vox_data[new_nr].wex.nSamplesPerSec = rates[j];
                vox_data[new_nr].wex.nBlockAlign = (short)((vox_data[new_nr].wex.wBitsPerSample / 8) * vox_data[new_nr].wex.nChannels);
                vox_data[new_nr].wex.nAvgBytesPerSec = (uint)(vox_data[new_nr].wex.nBlockAlign * vox_data[new_nr].wex.nSamplesPerSec);
                vox_data[new_nr].wex.wFormatTag = 1;
                vox_data[new_nr].wex.cbSize = 0;
                vox_data[new_nr].wptr = IntPtr.Zero;
                res = Winmm.waveInOpen(ref vox_data[new_nr].wptr, (uint)devid, ref vox_data[new_nr].wex, null, (IntPtr)0, WAVEOPENFLAGS.CALLBACK_NULL);
                j++;
            } while ((res != MMSYSERR_NOERROR) & (j < rates.Length));

            if (res != MMSYSERR_NOERROR)
            {
                //error

                string err_text = "not defined";

                // Codes past the end of the table keep the default text.
                if (MMError_Text.Length > res) { err_text = MMError_Text[res]; };



                log.LogEventArgs err_event = new log.LogEventArgs(ToString() + "// StartVox: " + err_text, log.logType.ERROR);

                OnNewLog(this, err_event);

  
                Array.Resize(ref vox_data, vox_data.Length - 1);
                return -1;
            };






            vox_data[new_nr].whdr = new WaveHdr();


            // One buffer of 20000 bytes, about 104 ms of 16-bit stereo at 48000 Hz; the timer
            // requeues it on every tick.
            vox_data[new_nr].buffer = Marshal.AllocHGlobal(20000);
            vox_data[new_nr].whdr.set_lpdata(vox_data[new_nr].buffer);
            vox_data[new_nr].whdr.dwFlags = 0;
            vox_data[new_nr].whdr.dwBufferLength = 20000;
            vox_data[new_nr].whdr.dwBytesRecorded = 0;


            vox_data[new_nr].pwhdr = Marshal.AllocHGlobal(Marshal.SizeOf(vox_data[new_nr].whdr));
            Marshal.StructureToPtr(vox_data[new_nr].whdr, vox_data[new_nr].pwhdr, true);

            Winmm.waveInPrepareHeader(vox_data[new_nr].wptr, vox_data[new_nr].pwhdr, Convert.ToUInt32(Marshal.SizeOf(vox_data[new_nr].whdr)));
            res = Winmm.waveInAddBuffer(vox_data[new_nr].wptr, vox_data[new_nr].pwhdr, Convert.ToUInt32(Marshal.SizeOf(vox_data[new_nr].whdr)));

            if (res != MMSYSERR_NOERROR)
            {
                Marshal.FreeHGlobal(vox_data[new_nr].buffer);

                Winmm.waveInUnprepareHeader(vox_data[new_nr].wptr, vox_data[new_nr].pwhdr, Convert.ToUInt32(Marshal.SizeOf(vox_data[new_nr].whdr)));
                Winmm.waveInClose(vox_data[new_nr].wptr);
                Array.Resize(ref vox_data, vox_data.Length - 1);
                return -1;
            }

            Winmm.waveInStart(vox_data[new_nr].wptr);
            

            vox_data[new_nr].left = left;
            vox_data[new_nr].isvox = false;


            // The first detector attaches the handler that mirrors isvox back into vox_data.
            if (vox_data.Length == 1) OnVoxChanged += new Del_VoxChanged(NativeMethods_OnVoxChanged);
            TimerCallback x = new TimerCallback(Vox_Worker_DoWork);
              
            // The unmanaged copy is made before vox_worker is assigned, so it does not hold the
            // timer. fDeleteOld is false because the fresh block holds nothing to release.
            vox_data[new_nr].pvoxdata = Marshal.AllocHGlobal(Marshal.SizeOf(vox_data[new_nr]));
            Marshal.StructureToPtr(vox_data[new_nr], vox_data[new_nr].pvoxdata, false);
           
            vox_data[new_nr].vox_worker = new System.Threading.Timer(x, vox_data[new_nr].pvoxdata, 100, 100);

            return akt_handle;
        }

        /// <summary>
        /// Runs on a thread-pool thread every 100 ms with pvoxdata as state. It reads the copy and
        /// the header and scans the recorded samples of the selected channel for any value beyond
        /// ±5000. It then queues the buffer again, raises OnVoxChanged when the result differs from
        /// the stored state, and writes the copy back.
        /// </summary>
        private unsafe void Vox_Worker_DoWork(object sender)
        {
            VoxReaderData voxdata = (VoxReaderData)Marshal.PtrToStructure((IntPtr)sender, typeof(VoxReaderData));
            WaveHdr twhdr = (WaveHdr)Marshal.PtrToStructure(voxdata.pwhdr, typeof(WaveHdr));




            bool tisvox = false;
            if (voxdata.wex.wBitsPerSample == 16)
            {
                short* tacontent = (short*)voxdata.buffer.ToPointer();
                int tstart = 0;
                if (!voxdata.left) tstart = 1;
                tisvox = false;
                int step = 2;
                // Stereo samples alternate, so the channel's values are two apart, starting at 0
                // for left and 1 for right; mono steps through every value.
                int end = (int)(twhdr.dwBytesRecorded / 2);
                if (voxdata.mono)
                {
                    step = 1;
                    tstart = 0;
                }
                for (int i = tstart; i < end; i = i + step)
                {
                    if ((tacontent[i] < -5000) | (tacontent[i] > 5000))
                    {
                        tisvox = true;
                        break;
                    }
                }
            }
            if (voxdata.wex.wBitsPerSample == 32)
            {
                int* tacontent = (int*)voxdata.buffer.ToPointer();
                int tstart = 0;
                if (!voxdata.left) tstart = 1;
                tisvox = false;
                int step = 2;
                int end = (int)(twhdr.dwBytesRecorded / 4);
                if (voxdata.mono)
                {
                    step = 1;
                    tstart = 0;
                }
                for (int i = tstart; i < end; i = i + step)
                {
                    if ((tacontent[i] < -5000) | (tacontent[i] > 5000))
                    {
                        tisvox = true;
                        break;
                    }
                }
            }



            Winmm.waveInAddBuffer(voxdata.wptr, voxdata.pwhdr, Convert.ToUInt32(Marshal.SizeOf(voxdata.whdr)));
            if (voxdata.isvox != tisvox)
            {
                voxdata.isvox = tisvox;
                VoxChangedArgs args = new VoxChangedArgs(tisvox, voxdata.handle);
                // OnVoxChanged has a handler, attached by StartVox, while any detector runs; the
                // handler runs on the timer thread.
                OnVoxChanged(null, args);
                tisvox = false;
            }
            // Storing the copy keeps the new state for the next tick's comparison.
            Marshal.StructureToPtr(voxdata, voxdata.pvoxdata, true);
        }

        /// <summary>
        /// Mirrors the detector's state into the managed vox_data entry with the same handle.
        /// </summary>
        private void NativeMethods_OnVoxChanged(object sender, VoxChangedArgs e)
        {
            for (int i = 0; i< vox_data.Length; i++)
            {
                if (vox_data[i].handle == e.handle)
                {
                    vox_data[i].isvox = e.isvox;
                    break;
                }
            }
        }

    }
}
