/*
 * Tests that drive the options dialog through the same menu handler the main window uses, checking
 * what it writes to the registry and what the serial port and timecode input do with those values.
 * The constructor snapshots the registry key and starts socat. Each test then calls Start to write
 * its serial values and open the main window, and uses Options to open the dialog, run its steps
 * and press OK. Dispose closes the window, stops socat and restores the snapshot. Registry values,
 * the pty links and the main window are shared between helpers through fields and fixed paths.
 */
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
    // Options > Serial and Options > TC as MainWindow.OptionsToolStripMenuItem_Click shows
    // them, from the program's start. The serial line is a socat pty pair (the program uses ttyA, the
    // test writes into ttyB; needs LD_PRELOAD=stubs/bin/libmodemsig.so). The values under
    // Software\ZaldeVan are put back after each test.
    public class OptionFormTests : IDisposable
    {
        const string Key = "Software\\ZaldeVan";
        const string Dir = "/tmp/zvopt";
        const string TtyA = Dir + "/ttyA";
        /// <summary>
        /// Each entry holds a value's name, its data and its kind, so Dispose can restore both the
        /// data and the value type.
        /// </summary>
        readonly List<object[]> kept = new List<object[]>();
        readonly Process socat;
        Form main;

        public OptionFormTests()
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Key))
            {
                // Taken before any test writes to the key, so the snapshot holds the values as
                // they were before the test.
                foreach (string n in k.GetValueNames()) kept.Add(new object[] { n, k.GetValue(n), k.GetValueKind(n) });
            }
            Directory.CreateDirectory(Dir);
            // Killed, socat leaves its links behind.
            foreach (string f in Directory.GetFileSystemEntries(Dir)) File.Delete(f);
            // The two pty ends are linked, so bytes written to ttyB by Send arrive at ttyA, which
            // the program opens as its port.
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + TtyA + " pty,raw,echo=0,link=" + Dir + "/ttyB");
            // Fails the constructor if the ttyB link does not appear within 3000 ms.
            Assert.True(Harness.Until(() => File.Exists(Dir + "/ttyB"), 3000));
        }

        public void Dispose()
        {
            // main stays null if a test fails before calling Start.
            if (main != null)
            {
                main.Close();
                main.Dispose();
            }
            socat.Kill();
            socat.WaitForExit(2000);
            socat.Dispose();
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Key))
            {
                // All values are deleted first, so values a test added that were absent before do
                // not survive. Then the snapshot is written back with its original kinds.
                foreach (string n in k.GetValueNames()) k.DeleteValue(n);
                foreach (object[] v in kept) k.SetValue((string)v[0], v[1], (RegistryValueKind)v[2]);
            }
        }

        // The serial values the program starts with, then the program.
        void Start(string port, bool enabled, int cmdlength)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Key))
            {
                k.SetValue("ComPort", port);
                // Integers are stored as DWORD values, so Value later returns boxed ints, for
                // example Assert.Equal(3, Value("CmdLength")).
                k.SetValue("Baudrate", 9600);
                k.SetValue("DataBits", 8);
                k.SetValue("Parity", "None");
                k.SetValue("StopBits", "One");
                k.SetValue("CmdLength", cmdlength);
                // SerialEnabled is a string, so the tests compare it to "True" or "False".
                k.SetValue("SerialEnabled", enabled ? "True" : "False");
            }
            main = Harness.StartMain();
        }

        static object Value(string name)
        {
            // Opened read-only. The result is the raw registry object, either an int or a string
            // depending on how the value was stored.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Key)) return k.GetValue(name);
        }

        // Opens Options, runs steps on the dialog and presses OK. Message boxes that open meanwhile
        // are answered; their texts are returned.
        string Options(Action<Form> steps)
        {
            string shown = "";
            // A Windows Forms timer ticks on the UI thread, so it also runs inside the dialog's
            // modal loop and can answer message boxes that would otherwise block the steps.
            Timer t = new Timer();
            t.Interval = 100;
            t.Tick += delegate
            {
                // Copied with ToArray first, so forms closing when their DialogResult is set
                // cannot change the collection being looped over.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    // Each text is followed by a bar. One box gives "text|" and no box gives "",
                    // which is what most tests assert.
                    shown += Harness.Get<string>(f, "msgbox_text") + "|";
                    f.DialogResult = DialogResult.OK;
                }
            };
            t.Start();
            try
            {
                Harness.WithDialog(() => Harness.Click(main, "OptionsToolStripMenuItem_Click"), d =>
                {
                    steps(d);
                    Harness.Press(d, "OK");
                });
            }
            finally
            {
                // Disposed in finally so that a failing step does not leave a timer answering
                // boxes during later tests.
                t.Dispose();
            }
            return shown;
        }

        static T Ctl<T>(Form d, string name)
        {
            return Harness.Get<T>(d, name);
        }

        // Enter, the text, then Return (or Leave) in one of the dialog's edit fields.
        static void Type(Form d, string edit, string text, bool enter)
        {
            TextBox box = Ctl<TextBox>(d, edit);
            // The handlers are called directly with the box as sender, in the order focus would
            // raise them: Enter, then the text change, then Return or Leave.
            Harness.Call(d, edit + "_Enter", box, EventArgs.Empty);
            box.Text = text;
            // Return commits through KeyDown. Otherwise Leave commits, and the tests use both
            // paths.
            if (enter) Harness.Call(d, edit + "_KeyDown", box, new KeyEventArgs(Keys.Return));
            else Harness.Call(d, edit + "_Leave", box, EventArgs.Empty);
        }

        static void Send(params byte[] bytes)
        {
            // The pty end is opened, written and closed again for each call.
            using (FileStream f = new FileStream(Dir + "/ttyB", FileMode.Open, FileAccess.Write)) f.Write(bytes, 0, bytes.Length);
        }

        static string Selected(Form d, string combo)
        {
            return Ctl<ComboBox>(d, combo).Text;
        }

        // Audio > add file, with serial learn of the start command ticked.
        PlayerButton Add()
        {
            Harness.Click(main, "AddFileMenuItem_Click");
            Control.ControlCollection c = Harness.Get<TabControl>(main, "PlaylistControl").SelectedTab.Controls;
            // A newly added button is the last control on the selected playlist tab.
            PlayerButton pb = (PlayerButton)c[c.Count - 1];
            // With learn ticked, the next command read from the port is stored as the button's
            // serialstart_cmd.
            Harness.Get<CheckBox>(pb, "SerialReadStartCheckBox").Checked = true;
            return pb;
        }

        [Fact]
        public void SerialSettingsChosenInTheDialogAreKeptAndShownByANewDialog()
        {
            Start(Dir + "/gone", false, 1);
            Assert.Equal("", Options(d =>
            {
                ComboBox port = Ctl<ComboBox>(d, "SerialSettingsPortCombo");
                Assert.Equal(Dir + "/gone", port.Text);
                // Items.Add returns the new index, so ttyA is added to the list and selected in
                // one step.
                port.SelectedIndex = port.Items.Add(TtyA);
                Type(d, "SerialSettingsBaudEdit", "19200", false);
                Ctl<ComboBox>(d, "SerialSettingsBitsCombo").SelectedItem = "7";
                Ctl<ComboBox>(d, "SerialSettingsParityCombo").SelectedItem = "Even";
                Ctl<ComboBox>(d, "SerialSettingsStopBitsCombo").SelectedItem = "Two";
            }));
            // Maps each name through Value and joins the results. SerialEnabled stays "False"
            // because the box was never ticked.
            Assert.Equal(TtyA + "|19200|7|Even|Two|False", string.Join("|", new[] { "ComPort", "Baudrate", "DataBits", "Parity", "StopBits", "SerialEnabled" }.Select(Value)));
            string shown = "";
            Assert.Equal("", Options(d => shown = Selected(d, "SerialSettingsPortCombo") + "|" + Ctl<TextBox>(d, "SerialSettingsBaudEdit").Text + "|" + Selected(d, "SerialSettingsBitsCombo") + "|"
                + Selected(d, "SerialSettingsParityCombo") + "|" + Selected(d, "SerialSettingsStopBitsCombo") + "|" + Ctl<CheckBox>(d, "SerialSettingsEnableCheckBox").Checked));
            Assert.Equal(TtyA + "|19200|7|Even|Two|False", shown);
        }

        [Fact]
        public void EnabledPortShowsTheBytesSentIntoItAsHexInTheMonitor()
        {
            Start(TtyA, false, 1);
            string seen = "";
            Assert.Equal("", Options(d =>
            {
                RichTextBox monitor = Ctl<RichTextBox>(d, "SerialSettingsMonitorEdit");
                Ctl<CheckBox>(d, "SerialSettingsEnableCheckBox").Checked = true;
                Send(0x3C, 0x0A, 0xFF);
                // The result of Until is not asserted; if the time runs out, the comparison below
                // fails instead.
                Harness.Until(() => monitor.Text.Length >= 11, 3000);
                seen = monitor.Text;
                // The expected text ends right after the bar, so the monitor must be empty once
                // Clear has run.
                Harness.Click(d, "SerialSettingsClearButton_Click");
                seen += "|" + monitor.Text;
            }));
            Assert.Equal(">3C 0A FF  |", seen);
            Assert.Equal("True", Value("SerialEnabled"));
            // Unticked after a stored enable, the port stays closed when the baud rate is edited.
            Options(d =>
            {
                Ctl<CheckBox>(d, "SerialSettingsEnableCheckBox").Checked = false;
                Type(d, "SerialSettingsBaudEdit", "19200", false);
            });
            Assert.Equal("False", Value("SerialEnabled"));
        }

        [Fact]
        public void CommandLengthFromTheDialogHoldsAndSplitsWhatThePortSends()
        {
            Start(TtyA, true, 1);
            // Commits with Return, so the KeyDown path stores the length.
            Options(d => Type(d, "SerialSettingsCmdEdit", "3", true));
            Assert.Equal(3, Value("CmdLength"));
            string shown = "";
            Options(d => shown = Ctl<TextBox>(d, "SerialSettingsCmdEdit").Text);
            Assert.Equal("3", shown);
            PlayerButton pb = Add();
            Send(1, 2, 3);
            Assert.True(Harness.Until(() => pb.getButtonSettings().serialstart_cmd != 0, 3000));
            // Bytes 1, 2, 3 combine with the first byte lowest: 1 + (2 << 8) + (3 << 16) =
            // 0x030201.
            Assert.Equal(0x030201u, pb.getButtonSettings().serialstart_cmd);
        }

        [Fact]
        public void PortBytesReachEveryButtonAsCommandsOfTheLength()
        {
            Start(TtyA, true, 2);
            PlayerButton a = Add();
            PlayerButton b = Add();
            Harness.Get<CheckBox>(b, "SerialReadStopCheckBox").Checked = true;
            // With a length of 2, the first command is bytes 1 and 2, giving 0x0201. It reaches
            // both buttons, and the wait is on b's stop value.
            Send(1, 2, 3, 4, 5);
            Assert.True(Harness.Until(() => b.getButtonSettings().serialstop_cmd != 0, 3000));
            Assert.Equal(0x0201u, a.getButtonSettings().serialstart_cmd);
            Assert.Equal(0x0201u, b.getButtonSettings().serialstop_cmd);
        }

        [Fact]
        public void TcPageShowsTheIncomingTimecode()
        {
            // Prepares the audio input so that timecode whose label starts with 10:20:3 arrives on
            // it.
            TimecodeReaderTests.LtcOnInput();

            Start(TtyA, false, 1);
            string shown = "";
            Options(d =>
            {
                Label label = Ctl<Label>(d, "OptionTCAktLabel");
                // Index 0 picks the first listed audio input.
                Ctl<ComboBox>(d, "OptionTCAudioInComboBox").SelectedIndex = 0;
                CheckBox enable = Ctl<CheckBox>(d, "OptionTCEnableCheckBox");
                enable.Checked = true;
                Harness.Until(() => label.Text.StartsWith("10:20:3"), 3000);
                shown = label.Text;
                enable.Checked = false;
            });
            Assert.StartsWith("10:20:3", shown);
        }

        [Fact]
        public void TextThatIsNoNumberKeepsTheOldValue()
        {
            Start(TtyA, true, 2);
            string shown = "";
            Options(d =>
            {
                // "fast" goes through Return and "three" through Leave. Both fields fall back to
                // their stored values, 9600 and 2, and the registry keeps them too.
                Type(d, "SerialSettingsBaudEdit", "fast", true);
                Type(d, "SerialSettingsCmdEdit", "three", false);
                shown = Ctl<TextBox>(d, "SerialSettingsBaudEdit").Text + "|" + Ctl<TextBox>(d, "SerialSettingsCmdEdit").Text;
            });
            Assert.Equal("9600|2", shown);
            Assert.Equal(9600, Value("Baudrate"));
            Assert.Equal(2, Value("CmdLength"));
            PlayerButton pb = Add();
            Send(1, 2);
            // The length of 2 still applies after the rejected edit: bytes 1 and 2 give 0x0201.
            Assert.True(Harness.Until(() => pb.getButtonSettings().serialstart_cmd != 0, 3000));
            Assert.Equal(0x0201u, pb.getButtonSettings().serialstart_cmd);
        }

        [Fact]
        public void PortThatCannotOpenIsReportedAndStaysDisabled()
        {
            Start(Dir + "/gone", false, 1);
            bool ticked = true;
            // Exactly one message box is expected, its text followed by the bar that Options
            // appends.
            Assert.Equal("The serial port could not be opened.|", Options(d =>
            {
                CheckBox enable = Ctl<CheckBox>(d, "SerialSettingsEnableCheckBox");
                enable.Checked = true;
                // CheckedChanged runs synchronously inside the setter, so reading Checked straight
                // away shows the dialog has already unticked the box after the port failed to
                // open.
                ticked = enable.Checked;
            }));
            Assert.False(ticked);
            Assert.Equal("False", Value("SerialEnabled"));
        }
    }
}
