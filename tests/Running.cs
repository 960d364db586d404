using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Renverio.FlickrWall;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlickrWall.Tests
{
    /// <summary>
    /// Runs the program as MainForm.Main does, on a UI thread of its own, and answers its dialogs
    /// as a user would: a message box is read and closed, another dialog is handed to Answer.
    /// </summary>
    internal sealed class Running : IDisposable
    {
        public const string SettingsFile = "Renverio.FlickrWall.Engine.settings";
        public readonly MainForm Form;
        public readonly List<string> Messages = new List<string>();
        public Action<Form> Answer = form => form.Close();
        private readonly Thread thread;
        private readonly HashSet<Form> answered = new HashSet<Form>();

        public Running(bool keepSettings = false)
        {
            if (!keepSettings)
                UserSettings.DeleteFile(SettingsFile);
            thread = new Thread(() => typeof(MainForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            for (int i = 0; Form == null; i++)
            {
                Assert.True(i < 300, "the program did not start");
                Thread.Sleep(100);
                lock (Messages)
                    Form = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
            }
            Until(() => Control<ComboBox>("sourceComboBox").Items.Count > 0);
            Run(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => AnswerDialogs();
                timer.Start();
            });
        }

        internal Engine Engine
        {
            get { return Field<Engine>("engine"); }
        }

        public bool Ended
        {
            get { return !thread.IsAlive; }
        }

        public T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public T Control<T>(string name) where T : Control
        {
            return (T)Form.Controls[name];
        }

        public void Run(Action action)
        {
            Form.Invoke(action);
        }

        public T Get<T>(Func<T> read)
        {
            return (T)Form.Invoke(read);
        }

        /// <summary>Calls one of MainForm's event handlers, on the UI thread while it runs.</summary>
        public void Handle(string handler, EventArgs e = null)
        {
            Action handle = () => typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { Form, e ?? EventArgs.Empty });
            if (Ended || !Form.InvokeRequired)
                handle();
            else
                Run(handle);
        }

        public void Until(Func<bool> done, int seconds = 30)
        {
            for (int i = 0; !Get(done); i++)
            {
                Assert.True(i < seconds * 10, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>Picks the source, types the parameter and presses Update now.</summary>
        public void Update(string source, string param)
        {
            Choose(source, param);
            Handle("updateButton_Click");
            Until(() => Control<Button>("updateButton").Enabled);
        }

        public void Choose(string source, string param)
        {
            Run(() =>
            {
                Control<ComboBox>("sourceComboBox").SelectedItem = source;
                Control<TextBox>("paramsTextBox").Text = param;
            });
        }

        /// <summary>
        /// Signs in as MainForm.SignIn does: Engine.SignIn gets a request token and opens the
        /// authorization page, which Mono cannot open; the code then goes to the engine.
        /// </summary>
        public bool SignIn(string code)
        {
            try
            {
                Engine.SignIn();
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
            Engine.VerificationCode = code;
            return Engine.SignedIn;
        }

        public string TrayText
        {
            get { return Get(() => Field<NotifyIcon>("trayIcon").Text); }
        }

        public string LastMessage
        {
            get { lock (Messages) return Messages.LastOrDefault(); }
        }

        private void AnswerDialogs()
        {
            List<Form> open;
            lock (Messages)
                open = Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm) && !answered.Contains(f)).ToList();
            foreach (Form f in open)
            {
                answered.Add(f);
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text == null)
                {
                    Answer(f);
                    continue;
                }
                lock (Messages)
                    Messages.Add(f.Text + ": " + text.GetValue(f));
                f.BeginInvoke((Action)f.Close);
            }
        }

        public void Dispose()
        {
            if (!Ended)
                Form.BeginInvoke((Action)Application.Exit);
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)), "the program did not end");
        }
    }
}
