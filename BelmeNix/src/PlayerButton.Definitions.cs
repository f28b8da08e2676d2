/*
 * Declares the nested types that the PlayerButton control shares across its partial class: a
 * wrapper for two Win32 caret functions, event argument classes with matching handler delegates,
 * private callback delegates, and two plain value structs. Each event argument class holds only
 * public fields that its constructor sets, so handlers read the values straight from the fields.
 * Each public delegate pairs one argument type with an (object sender, args) signature. The
 * settings struct gathers a button's state into one value type, so assigning it copies every
 * field.
 */
using System;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Media;


using NordeLix;
using BRAVEVIA;
using PrideRel;
using NAudio.CoreAudioApi;
using NAudio.Midi;

namespace BelmeNix
{
    public partial class PlayerButton : UserControl
    {
        #region SafeNativeMethods

        /// <summary>
        /// Imports HideCaret and ShowCaret from user32, which act on the caret of the window whose
        /// handle is passed and return true on success. Win32 counts hides, so each HideCaret needs
        /// a matching ShowCaret before the caret shows again.
        /// </summary>
        private class SafeNativeMethods
        {
            [DllImport("user32.dll")]
            public static extern bool HideCaret(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern bool ShowCaret(IntPtr hWnd);

            /// <summary>
            /// Both imports are static, so an instance of this class holds no state.
            /// </summary>
            public SafeNativeMethods()
            {
            }

        }

        #endregion

        #region Definitions

        public class ChangeSignEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the single on/off flag passed to the constructor.
            /// </summary>
            public bool enable;

            public ChangeSignEventArgs(bool enable)
            {
                this.enable = enable;
            }
        }
        public class DeleteButtonEventArgs : EventArgs
        {
            /// <summary>
            /// Holds the int passed to the constructor, unchanged.
            /// </summary>
            public int number;

            public DeleteButtonEventArgs(int number)
            {
                this.number = number;
            }
        }
        public class ButtonChangeNameEventArgs : EventArgs
        {
            public int number;
            public string name;

            public ButtonChangeNameEventArgs(int number, string name)
            {
                this.number = number;
                this.name = name;
            }
        }
        public class ExternPlayEventArgs : EventArgs
        {
            /// <summary>
            /// Stores the caller's array reference as given, so later changes the caller makes to
            /// that array are visible to handlers.
            /// </summary>
            public int[] numbers;

            public ExternPlayEventArgs(int[] numbers)
            {
                this.numbers = numbers;
            }
        }
        public class ExternStopEventArgs : EventArgs
        {
            public int[] numbers;
            public int output;

            public ExternStopEventArgs(int[] numbers, int output)
            {
                this.numbers = numbers;
                this.output = output;
            }
        }
        /// <summary>
        /// Carries no data, so raising the event is itself the whole message.
        /// </summary>
        public class RequestMidiEventArgs : EventArgs
        {
            public RequestMidiEventArgs() { }
        }

        public class SendMidiEventArgs : EventArgs
        {
            /// <summary>
            /// Each byte field limits its value to 0–255. Only midi_adr is an int.
            /// </summary>
            public byte velocity;
            public byte message;
            public byte channel;
            public byte value;
            public int midi_adr;

            /// <summary>
            /// The parameter order (message, channel, value, velocity, midi_adr) differs from the
            /// field order. Callers must pass velocity fourth, because swapping two byte arguments
            /// still compiles.
            /// </summary>
            public SendMidiEventArgs(byte message, byte channel, byte value, byte velocity, int midi_adr)
            {
                this.velocity = velocity;
                this.message = message;
                this.channel = channel;
                this.value = value;
                this.midi_adr = midi_adr;
            }
        }

        /// <summary>
        /// Each public delegate takes the sender plus one of the argument classes above, so a
        /// handler receives only the fields that class defines.
        /// </summary>
        public delegate void Del_ButtonChangeName(object sender, ButtonChangeNameEventArgs e);
        public delegate void Del_ButtonChangeSign(object sender, ChangeSignEventArgs e);
        public delegate void Del_ExternPlayNumbers(object sender, ExternPlayEventArgs e);
        public delegate void Del_ExternStopNumbers(object sender, ExternStopEventArgs e);
        /// <summary>
        /// Reuses the argument type from PrideRel.log instead of declaring one in this file.
        /// </summary>
        public delegate void Del_OnNewLog(object sender, PrideRel.log.LogEventArgs e);
        public delegate void Del_DeletePlayerButton(object sender, DeleteButtonEventArgs e);
        public delegate void Del_RequestMidiArgs(object sender, RequestMidiEventArgs e);
        public delegate void Del_SendMidi(object sender, SendMidiEventArgs e);
        /// <summary>
        /// These take no parameters, so a method matching any of them can be passed to
        /// Control.Invoke without an argument array.
        /// </summary>
        private delegate void InvokeBreakCallback();
        private delegate void InvokePlayCallback();
        private delegate void InvokeRepaintCallback();
        private delegate void InvokeStopCallback();
        private delegate void InvokeVolumeCallback();
        /// <summary>
        /// Takes the value and the target control together, so one delegate type can serve any
        /// CheckBox, or any ComboBox for the next one.
        /// </summary>
        private delegate void SetInvokeCheckBoxCallback(bool value, CheckBox box);
        private delegate void SetInvokeComboCallback(int value, ComboBox box);

        /// <summary>
        /// This is a mutable struct. A copy taken from a field or collection is independent, so
        /// changes to it must be assigned back to take effect.
        /// </summary>
        public struct button_settings
        {
            public bool time_remain;
            public int aktplayxpos;
            public int audio_length;
            public int balance;
            public int volume;
            public int output_device;
            public bool show_ms;
            public int play_button_flash_timer;
            public bool is_pause;
            public bool changed_start_position;
            public int start_position;
            public bool is_edit;
            public int out_position;
            public int in_position;
            public bool is_editplay;
            public bool waveformpicture_m_down;
            public bool move_in;
            public bool move_out;
            public bool in_selected;
            public bool out_selected;
            public int edit_play_type;
            public int edit_time;
            public int fade_in_time;
            public bool fade_in;
            public int fade_out_time;
            public bool fade_out;
            public int old_mouse_x;
            public int old_mouse_y;
            public bool move_mouse_down;
            public bool isonline;
            public bool sel_sign;
            public int sign;
            public bool changetitel;
            public int buttonnumber;
            public int fps;
            public bool fps_dropframe;
            public int tc_output_device;
            public bool tc_enabled;
            public int tc_preroll;
            public int tc_hour_value;
            public int tc_min_value;
            public int tc_sec_value;
            public int tc_frame_value;
            public bool single_play;
            public bool next_play;
            public bool loop_play;
            public int midi_in_device;
            public bool midi_enabled;
            public int midi_play_channel;
            public int midi_play_value;
            public int midi_play_direction;
            public bool midi_play_velocity;
            public int midi_stop_channel;
            public int midi_stop_value;
            public int midi_stop_direction;
            public int midi_break_channel;
            public int midi_break_value;
            public int midi_break_direction;
            public bool in_activated;
            public bool out_activated;
            public bool serial_enabled;
            public uint serialstart_cmd;
            public uint serialstop_cmd;
            public uint serialbreak_cmd;
            public bool start_next_with_fadeout;
            public int second_keypress_action;
            public bool vox_enabled;
            public int vox_start_type;
            public int vox_dev_num;
            public bool vox_left_channel;
            public int midi_in_device_index;
            public int midi_out_device;
            public int midi_out_device_index;
            public bool midi_out_play_enabled;
            public bool midi_out_stop_enabled;
            public int midi_out_play_channel;
            public int midi_out_play_value;
            public int midi_out_stop_channel;
            public int midi_out_stop_value;
            public int midi_out_play_status;
            public int midi_out_stop_status;
            public int midi_out_play_velocity;
            public int midi_out_stop_velocity;
        }
        /// <summary>
        /// Pairs a name and a number with a selection flag. As a struct, it is copied on
        /// assignment, the same as button_settings.
        /// </summary>
        public struct players
        {
            public string name;
            public int number;
            public bool selected;
        }

        #endregion
    }
}
