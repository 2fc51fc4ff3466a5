using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share one profiles file and one Windows Forms thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickStartGadget.Tests
{
    internal static class TestSupport
    {
        public static string ProfilesFile { get { return Path.Combine(SettingsStore.BaseFolder, "Data", "profiles.json"); } }

        /// <summary>
        /// Starts every test from no profiles file and no open forms.
        /// </summary>
        public static void Reset()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) form.Dispose();
            if (File.Exists(ProfilesFile)) File.Delete(ProfilesFile);
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do { Application.DoEvents(); Thread.Sleep(10); } while (watch.ElapsedMilliseconds < milliseconds);
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition()) { if (watch.ElapsedMilliseconds > milliseconds) return false; Application.DoEvents(); Thread.Sleep(10); }
            return true;
        }

        /// <summary>
        /// While a modal loop runs, hands the first visible open form that fits to act, once.
        /// </summary>
        public static void WhenShown(Func<Form, bool> fits, Action<Form> act)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(item => item.Visible && fits(item));
                if (form == null) return;
                timer.Stop(); timer.Dispose(); act(form);
            };
            timer.Start();
        }

        public static void WhenShown<T>(Action<T> act) where T : Form { WhenShown(form => form is T, form => act((T)form)); }

        /// <summary>
        /// Answers the next message box with the given result and keeps its text.
        /// </summary>
        public static void AnswerMessageBox(DialogResult answer, Action<string> text = null)
        {
            WhenShown(form => form.GetType().Name == "MessageBoxForm", form =>
            {
                if (text != null) text(Field<string>(form, "msgbox_text") + " " + string.Join(" ", AllControls(form).Select(control => control.Text)) + " " + form.Text);
                form.DialogResult = answer;
            });
        }

        public static System.Collections.Generic.IEnumerable<Control> AllControls(Control root)
        {
            foreach (Control child in root.Controls)
            {
                yield return child;
                foreach (Control inner in AllControls(child)) yield return inner;
            }
        }

        public static T Find<T>(Control root, string name) where T : Control { return (T)root.Controls.Find(name, true).First(); }

        /// <summary>
        /// Calls a protected or private method, e.g. a control's OnClick or a form's handler.
        /// </summary>
        public static object Call(object target, string name, params object[] arguments)
        {
            Type type = target.GetType();
            while (type != null)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(item => item.Name == name && item.GetParameters().Length == arguments.Length);
                if (method != null) return method.Invoke(target, arguments);
                type = type.BaseType;
            }
            throw new MissingMethodException(target.GetType().Name, name);
        }

        public static T Field<T>(object target, string name) { return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target); }

        /// <summary>
        /// An executable script that writes a marker file when run; the name may carry .exe so that
        /// the dock counts it as an application.
        /// </summary>
        public static string Script(string name, string body)
        {
            string folder = Path.Combine(Path.GetTempPath(), "flickdock-tests");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        public static LauncherForm ShowDock(GadgetSettings settings, DockManagerContext context = null)
        {
            LauncherForm form = new LauncherForm(settings, context);
            form.Show();
            Pump(300);
            return form;
        }

        public static GadgetTile Tile(LauncherForm form, int index) { return Find<GadgetTile>(form, "DockTile" + index.ToString("00")); }
    }
}
