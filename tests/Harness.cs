using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    // Starts the program's main window as Program.Main does and drives it: the message loop, private
    // members, and answers to the modal dialogs it opens.
    public static class Harness
    {
        public static Form StartMain()
        {
            Form main = new ZaldeVan.MainWindow();
            main.Show();
            Pump(200);
            return main;
        }

        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < end);
        }

        public static bool Until(Func<bool> condition, int timeout_ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout_ms);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo m = null;
            for (Type t = target.GetType(); m == null && t != null; t = t.BaseType)
            {
                foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (c.Name == name && c.GetParameters().Length == args.Length) m = c;
                }
            }
            return m.Invoke(target, args);
        }

        public static void Click(object target, string handler)
        {
            Call(target, handler, target, EventArgs.Empty);
        }

        public static T Get<T>(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        // While the action runs, the first modal form that opens is handed to answer on the UI
        // thread (a message box, a file dialog or one of the program's dialogs).
        public static void WithDialog(Action action, Action<Form> answer)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.Modal && f.Visible)
                    {
                        timer.Stop();
                        answer(f);
                        return;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        // Presses the button whose text (without '&') is one of texts.
        public static bool Press(Control parent, params string[] texts)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is IButtonControl && Array.IndexOf(texts, c.Text.Replace("&", "")) >= 0)
                {
                    ((IButtonControl)c).PerformClick();
                    return true;
                }
                if (Press(c, texts)) return true;
            }
            return false;
        }

        // Answers a file dialog with a path: the file name box gets it and Open/Save is pressed.
        public static void ChooseFile(Form dialog, string path)
        {
            SetFileName(dialog, path);
            Press(dialog, "Open", "Save", "OK");
        }

        static bool SetFileName(Control parent, string path)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is ComboBox && ((ComboBox)c).DropDownStyle != ComboBoxStyle.DropDownList)
                {
                    c.Text = path;
                    return true;
                }
                if (SetFileName(c, path)) return true;
            }
            return false;
        }

        // Runs action and answers the modal forms it opens in turn: a file dialog with the next
        // path, a message box (whose text is returned) or a folder dialog with the next button.
        public static string Answer(Action action, params string[] answers)
        {
            string shown = "";
            int next = 0;
            List<Form> done = new List<Form>();
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 100;
            t.Tick += delegate
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !done.Contains(f));
                if (top == null || next >= answers.Length) return;
                done.Add(top);
                string a = answers[next++];
                if (top.GetType().Name == "MessageBoxForm") shown += Harness.Get<string>(top, "msgbox_text") + "|";
                top.BeginInvoke(new Action(() =>
                {
                    if (!Harness.Press(top, a)) Harness.ChooseFile(top, a);
                }));
            };
            t.Start();
            try
            {
                action();
            }
            finally
            {
                t.Dispose();
            }
            return shown;
        }
    }
}
