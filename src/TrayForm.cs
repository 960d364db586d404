namespace Renverio.FlickrWall
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// A form that starts hidden and lives in the tray; user closes hide it instead of exiting.
    /// </summary>
    public class TrayForm : Form
    {
        protected NotifyIcon trayIcon = new NotifyIcon();

        public TrayForm()
        {
            this.FormClosing += this.TrayForm_FormClosing;
            this.Load += this.TrayForm_Load;
        }

        public void RestoreFromTray()
        {
            this.ShowInTaskbar = true;
            this.Visible = true;
        }

        private void TrayForm_Load(object sender, EventArgs e)
        {
            this.trayIcon.Icon = this.Icon;
            this.trayIcon.Visible = true;
        }

        protected override void OnCreateControl()
        {
            // Only the form's first creation, as on Windows; Mono runs this again whenever the
            // window is recreated, as a ShowInTaskbar change does.
            if (created)
            {
                // Mono also takes a recreated window out of Application.OpenForms, whose forms
                // Application.Exit closes; showing it again puts it back.
                if (this.Visible)
                    this.SetVisibleCore(true);
                return;
            }
            created = true;

            // Static flag, so only the first form created in the process starts hidden.
            if (firstCreate & !this.DesignMode)
            {
                this.ShowInTaskbar = false;
                this.Visible = false;
                firstCreate = false;
            }

            base.OnCreateControl();

            // Every form is hidden, not only the first.
            if (!this.DesignMode)
                this.Hide();
        }

        private void TrayForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled; shutdown and other reasons remove the tray
            // icon so it does not linger, and let the close go ahead.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                this.trayIcon.Visible = false;
                return;
            }

            this.ShowInTaskbar = false;
            this.Visible = false;
            e.Cancel = true;
        }

        private static bool firstCreate = true;
        private bool created;
    }
}
