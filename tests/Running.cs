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

        /// <summary>Calls one of MainForm's event handlers on the UI thread.</summary>
        public void Handle(string handler, EventArgs e = null)
        {
            Run(() => typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { Form, e ?? EventArgs.Empty }));
        }

        public void Until(Func<bool> done, int seconds = 30)
        {
            for (int i = 0; !Get(done); i++)
            {
                Assert.True(i < seconds * 10, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Tray menu "Options...": a button clicks only while its window shows. Under Mono the
        /// first show after a first run raises Shown, which hides the window again; a user then
        /// chooses "Options..." once more.
        /// </summary>
        public void ShowOptions()
        {
            for (int i = 0; i < 2 && !Get(() => Form.Visible); i++)
                Run(() => Field<MenuItem>("optionsMenuItem").PerformClick());
        }

        /// <summary>Types the parameter, presses Update now and waits for the download to end.</summary>
        public void Update(string source, string param)
        {
            ShowOptions();
            Run(() =>
            {
                Control<ComboBox>("sourceComboBox").SelectedItem = source;
                Control<TextBox>("paramsTextBox").Text = param;
            });
            Run(() => Control<Button>("updateButton").PerformClick());
            Until(() => Control<Button>("updateButton").Enabled);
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
