using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CardTool.Tests
{
    /// <summary>
    /// One UI thread for the whole run, with its message loop, as the program has. Tests drive the
    /// windows from their own thread through it, and answer the message boxes the windows open.
    /// </summary>
    public static class Ui
    {
        private static Control marshal;
        public static readonly List<Exception> Errors = new List<Exception>();

        static Ui()
        {
            // The registry of this run stays in a folder of its own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Cards.NewFolder("registry"));
            // The thread touches no static of this class until the constructor has ended.
            var ready = new ManualResetEvent(false);
            Control control = null;
            var thread = new Thread(() =>
            {
                Application.ThreadException += (s, e) => { lock (Errors) Errors.Add(e.Exception); };
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            marshal = control;
        }

        public static T Do<T>(Func<T> f)
        {
            return (T)marshal.Invoke(f);
        }

        public static void Do(Action a)
        {
            marshal.Invoke(a);
        }

        /// <summary>Runs an action that may open a modal window, without waiting for it.</summary>
        public static void Post(Action a)
        {
            marshal.BeginInvoke(new Action(() =>
            {
                try { a(); }
                catch (Exception e) { lock (Errors) Errors.Add(e); }
            }));
        }

        public static void Until(Func<bool> condition, string what, int ms = 15000)
        {
            for (int waited = 0; !Do(condition); waited += 50)
            {
                if (waited > ms)
                    throw new TimeoutException("Waited for: " + what);
                Thread.Sleep(50);
            }
        }

        public static T Open<T>() where T : Form
        {
            T form = null;
            Until(() => (form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible)) != null, typeof(T).Name);
            return form;
        }

        /// <summary>Waits for a message box, answers it with the button given and returns its text.</summary>
        public static string Answer(DialogResult answer = DialogResult.OK)
        {
            Form box = null;
            Until(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible)) != null, "a message box");
            string text = Do(() =>
            {
                ((Button[])Field(box, "buttons")).First(b => b != null && b.Text == answer.ToString()).PerformClick();
                return (string)Field(box, "msgbox_text");
            });
            // The code after the box goes on once its loop has ended.
            Until(() => box.IsDisposed || !box.Visible, "the message box closed");
            Thread.Sleep(100);
            Do(() => { });
            return text;
        }

        public static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)Field(o, name);
        }

        /// <summary>Raises an event of a control as the user's action would, through its On method.</summary>
        public static void Raise(Control c, string method, EventArgs e)
        {
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        public static void CloseAll()
        {
            Do(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    f.Dispose();
            });
        }
    }
}
