/*
 * Starts the real program by calling MainForm.Main through reflection on one static STA thread
 * that takes programs from a blocking queue, so each run begins only after the previous Main has
 * returned. The constructor blocks until the main form has a handle and the source list is filled,
 * then installs a UI-thread timer that checks for new dialogs every 100 ms. Tests drive the form
 * through reflection helpers that read private fields, call handlers and poll conditions on the UI
 * thread. Dispose must end each run before the next Running is created, or the queued program
 * waits behind it.
 */
using System;
using System.Collections.Concurrent;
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
    /// Runs the program through MainForm.Main and answers its dialogs as a user would: a message
    /// box is read and closed, another dialog is handed to Answer. Every run takes the same UI
    /// thread, since Mono's WindowsFormsSynchronizationContext posts to the first one.
    /// </summary>
    internal sealed class Running : IDisposable
    {
        /// <summary>
        /// Consumed only by the thread started in the static constructor, one program at a time.
        /// </summary>
        private static readonly BlockingCollection<Action> Programs = new BlockingCollection<Action>();

        public const string SettingsFile = "Renverio.FlickrWall.Engine.settings";
        public readonly MainForm Form;
        public readonly List<string> Messages = new List<string>();
        public Action<Form> Answer = form => form.Close();
        /// <summary>
        /// The ThreadException handler is added once, so it records into whichever Running was
        /// constructed last.
        /// </summary>
        private static Running current;
        private Exception failure;
        /// <summary>
        /// Set in the finally block, so it is signalled whether Main returned or threw.
        /// </summary>
        private readonly ManualResetEvent ended = new ManualResetEvent(false);
        /// <summary>
        /// Keeps a dialog from being handled again on later ticks while it is still open.
        /// </summary>
        private readonly HashSet<Form> answered = new HashSet<Form>();

        public Running(bool keepSettings = false)
        {
            // Deleting the settings file makes the run start from defaults; passing true lets a
            // run read what an earlier run saved.
            if (!keepSettings)
                UserSettings.DeleteFile(SettingsFile);
            current = this;
            Programs.Add(() =>
            {
                try
                {
                    typeof(MainForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    failure = e.InnerException;
                }
                finally
                {
                    ended.Set();
                }
            });
            // Polls at most 300 times at 100 ms, about 30 seconds, and stops at once if Main
            // threw; only a form with a live handle counts.
            for (int i = 0; Form == null; i++)
            {
                Assert.True(i < 300 && failure == null, "the program did not start: " + failure);
                Thread.Sleep(100);
                Form = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
            }
            // Tests choose a source by its item text, so they must wait until the combo box has
            // been filled.
            Until(() => Control<ComboBox>("sourceComboBox").Items.Count > 0);
            Run(() =>
            {
                // Created inside Run so the timer belongs to the UI thread and its ticks run
                // there, where OpenForms and the dialogs may be touched.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    if (Ended)
                        timer.Stop();
                    else
                        AnswerDialogs();
                };
                timer.Start();
            });
        }

        static Running()
        {
            var thread = new Thread(() =>
            {
                // An exception that reaches the message loop is recorded, and the program goes on
                // as after "Continue" in the dialog that would show it.
                Application.ThreadException += (s, e) => current.Record("Exception: " + e.Exception.Message);
                foreach (Action program in Programs.GetConsumingEnumerable())
                    program();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        internal Engine Engine
        {
            get { return Field<Engine>("engine"); }
        }

        public bool Ended
        {
            get { return ended.WaitOne(0); }
        }

        /// <summary>A private field of the engine.</summary>
        public static FieldInfo EngineField(string name)
        {
            return typeof(Engine).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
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
            // Once Main has ended no message loop would run an invoked call, so the handler then
            // runs on the calling thread, as it also does when already on the UI thread.
            if (Ended || !Form.InvokeRequired)
                handle();
            else
                Run(handle);
        }

        public void Until(Func<bool> done, int seconds = 30)
        {
            // The condition is evaluated on the UI thread; with the default of 30 seconds it gets
            // 300 tries.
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
            // The update is taken as finished when the update button is enabled again.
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
                // Opening the page throws under Mono; the exception is ignored so the code is
                // still passed to the engine.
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

        public string ParamText
        {
            get { return Get(() => Control<TextBox>("paramsTextBox").Text); }
        }

        public string LastMessage
        {
            get { lock (Messages) return Messages.LastOrDefault(); }
        }

        private void AnswerDialogs()
        {
            // Copied to a list because closing or answering forms changes OpenForms while it would
            // be enumerated.
            List<Form> open = Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm) && !answered.Contains(f)).ToList();
            foreach (Form f in open)
            {
                answered.Add(f);
                // Only a message box form has this private field; any other dialog goes to Answer,
                // which by default closes it.
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text == null)
                {
                    Answer(f);
                    continue;
                }
                Record(f.Text + ": " + text.GetValue(f));
                // Closed through BeginInvoke, so the close runs later from the message loop rather
                // than inside this tick.
                f.BeginInvoke((Action)f.Close);
            }
        }

        private void Record(string message)
        {
            // Locked because the UI thread adds messages while the test thread reads them through
            // LastMessage.
            lock (Messages)
                Messages.Add(message);
        }

        /// <summary>Exits as the tray menu does; a refused exit is retried with a valid source.</summary>
        public void Dispose()
        {
            if (!Ended)
                Form.BeginInvoke((Action)Application.Exit);
            // If the program is still running after 3 seconds, the exit was refused, so a valid
            // source with an empty parameter is chosen and Exit is posted again.
            if (!ended.WaitOne(TimeSpan.FromSeconds(3)))
            {
                Choose("Explore top 100", string.Empty);
                Form.BeginInvoke((Action)Application.Exit);
            }
            // Allows 30 more seconds for Main to return before the test fails.
            Assert.True(ended.WaitOne(TimeSpan.FromSeconds(30)), "the program did not end");
        }
    }
}
