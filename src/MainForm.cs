/*
 * Builds the tray-resident settings window for a wallpaper changer. The constructor subscribes to
 * the engine's four events, and Load fills the source and interval lists, calls engine.Init and
 * hides the form unless the FirstRun setting is set. Engine events may arrive off the UI thread,
 * so every engine handler re-posts itself with BeginInvoke before touching controls. A download
 * start puts the UI into a busy state, and a wallpaper change restores it and refreshes the
 * preview, caption and next-update text. User edits flow back into the engine, ValidateSettings
 * gates manual updates and closing, and on close the settings and engine are saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Renverio.FlickrWall.Properties;

namespace Renverio.FlickrWall {
	public class MainForm : TrayForm {
		private System.Drawing.Icon busyIcon;
		private Engine engine = new Engine();
		private System.Drawing.Icon appIcon;
		/// <summary>
		/// Opened writable; the presence of the value named FlickWall under this per-user Run key
		/// is what startupCheckBox shows and edits.
		/// </summary>
		RegistryKey appStartupKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem closeMenuItem;
		private System.Windows.Forms.MenuItem nextMenuItem;
		private System.Windows.Forms.MenuItem goMenuItem;
		private System.Windows.Forms.ComboBox intervalComboBox;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem optionsMenuItem;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label paramsLabel;
		private System.Windows.Forms.TextBox paramsTextBox;
		private System.Windows.Forms.ComboBox sourceComboBox;
		private System.Windows.Forms.Button updateButton;
		private System.Windows.Forms.PictureBox previewPictureBox;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.CheckBox startupCheckBox;
		private System.Windows.Forms.LinkLabel homeLinkLabel;
		private System.Windows.Forms.StatusBarPanel updatePanel;
		private System.Windows.Forms.StatusBarPanel versionPanel;
		private System.Windows.Forms.LinkLabel signinLinkLabel;
		private System.Windows.Forms.PictureBox buddyIconPictureBox;
		private System.Windows.Forms.Label currentUserLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.goMenuItem = new System.Windows.Forms.MenuItem();
			this.nextMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.optionsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.closeMenuItem = new System.Windows.Forms.MenuItem();
			this.intervalComboBox = new System.Windows.Forms.ComboBox();
			this.sourceComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.paramsLabel = new System.Windows.Forms.Label();
			this.paramsTextBox = new System.Windows.Forms.TextBox();
			this.updateButton = new System.Windows.Forms.Button();
			this.previewPictureBox = new System.Windows.Forms.PictureBox();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.updatePanel = new System.Windows.Forms.StatusBarPanel();
			this.versionPanel = new System.Windows.Forms.StatusBarPanel();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.homeLinkLabel = new System.Windows.Forms.LinkLabel();
			this.startupCheckBox = new System.Windows.Forms.CheckBox();
			this.buddyIconPictureBox = new System.Windows.Forms.PictureBox();
			this.signinLinkLabel = new System.Windows.Forms.LinkLabel();
			this.currentUserLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.updatePanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.versionPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.buddyIconPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// trayIcon
			// 
			this.trayIcon.ContextMenu = this.contextMenu;
			this.trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("trayIcon.Icon")));
			this.trayIcon.Text = "No photo loaded";
			this.trayIcon.Visible = true;
			this.trayIcon.DoubleClick += new System.EventHandler(this.trayIcon_DoubleClick);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.goMenuItem,
																						this.nextMenuItem,
																						this.menuItem1,
																						this.optionsMenuItem,
																						this.menuItem2,
																						this.closeMenuItem});
			// 
			// goMenuItem
			// 
			this.goMenuItem.DefaultItem = true;
			this.goMenuItem.Index = 0;
			this.goMenuItem.Text = "&Go to photo page";
			this.goMenuItem.Click += new System.EventHandler(this.goMenuItem_Click);
			// 
			// nextMenuItem
			// 
			this.nextMenuItem.Index = 1;
			this.nextMenuItem.Text = "&Next";
			this.nextMenuItem.Click += new System.EventHandler(this.nextMenuItem_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 2;
			this.menuItem1.Text = "-";
			// 
			// optionsMenuItem
			// 
			this.optionsMenuItem.Index = 3;
			this.optionsMenuItem.Text = "&Options...";
			this.optionsMenuItem.Click += new System.EventHandler(this.optionsMenuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.Text = "-";
			// 
			// closeMenuItem
			// 
			this.closeMenuItem.Index = 5;
			this.closeMenuItem.Text = "E&xit";
			this.closeMenuItem.Click += new System.EventHandler(this.closeMenuItem_Click);
			// 
			// intervalComboBox
			// 
			this.intervalComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.intervalComboBox.Location = new System.Drawing.Point(9, 92);
			this.intervalComboBox.Name = "intervalComboBox";
			this.intervalComboBox.Size = new System.Drawing.Size(280, 21);
			this.intervalComboBox.TabIndex = 2;
			this.intervalComboBox.SelectedIndexChanged += new System.EventHandler(this.intervalComboBox_SelectedIndexChanged);
			// 
			// sourceComboBox
			// 
			this.sourceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sourceComboBox.Location = new System.Drawing.Point(9, 135);
			this.sourceComboBox.Name = "sourceComboBox";
			this.sourceComboBox.Size = new System.Drawing.Size(280, 21);
			this.sourceComboBox.TabIndex = 4;
			this.sourceComboBox.SelectedIndexChanged += new System.EventHandler(this.sourceComboBox_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(9, 73);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "&Change wallpaper";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(9, 116);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "&From";
			// 
			// paramsLabel
			// 
			this.paramsLabel.Location = new System.Drawing.Point(6, 159);
			this.paramsLabel.Name = "paramsLabel";
			this.paramsLabel.Size = new System.Drawing.Size(280, 16);
			this.paramsLabel.TabIndex = 5;
			// 
			// paramsTextBox
			// 
			this.paramsTextBox.Enabled = false;
			this.paramsTextBox.Location = new System.Drawing.Point(9, 178);
			this.paramsTextBox.Name = "paramsTextBox";
			this.paramsTextBox.Size = new System.Drawing.Size(280, 20);
			this.paramsTextBox.TabIndex = 6;
			this.paramsTextBox.TextChanged += new System.EventHandler(this.paramsTextBox_TextChanged);
			// 
			// updateButton
			// 
			this.updateButton.Location = new System.Drawing.Point(214, 204);
			this.updateButton.Name = "updateButton";
			this.updateButton.Size = new System.Drawing.Size(75, 23);
			this.updateButton.TabIndex = 8;
			this.updateButton.Text = "&Update now";
			this.toolTip.SetToolTip(this.updateButton, "Click here to update your wallpaper");
			this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
			// 
			// previewPictureBox
			// 
			this.previewPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.previewPictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
			this.previewPictureBox.Location = new System.Drawing.Point(45, 234);
			this.previewPictureBox.Name = "previewPictureBox";
			this.previewPictureBox.Size = new System.Drawing.Size(217, 144);
			this.previewPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.previewPictureBox.TabIndex = 8;
			this.previewPictureBox.TabStop = false;
			this.toolTip.SetToolTip(this.previewPictureBox, "no image loaded");
			this.previewPictureBox.Click += new System.EventHandler(this.previewPictureBox_Click);
			// 
			// statusBar
			// 
			this.statusBar.CausesValidation = false;
			this.statusBar.Location = new System.Drawing.Point(0, 387);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.updatePanel,
																						 this.versionPanel});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(312, 22);
			this.statusBar.SizingGrip = false;
			this.statusBar.TabIndex = 11;
			// 
			// updatePanel
			// 
			this.updatePanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.updatePanel.Name = "updatePanel";
			this.updatePanel.ToolTipText = "Date and time of next update";
			this.updatePanel.Width = 272;
			// 
			// versionPanel
			// 
			this.versionPanel.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.versionPanel.Name = "versionPanel";
			this.versionPanel.Text = "v 1.4.1";
			this.versionPanel.ToolTipText = "This is the version number";
			this.versionPanel.Width = 40;
			// 
			// homeLinkLabel
			// 
			this.homeLinkLabel.CausesValidation = false;
			this.homeLinkLabel.Location = new System.Drawing.Point(212, 9);
			this.homeLinkLabel.Name = "homeLinkLabel";
			this.homeLinkLabel.Size = new System.Drawing.Size(88, 16);
			this.homeLinkLabel.TabIndex = 10;
			this.homeLinkLabel.TabStop = true;
			this.homeLinkLabel.Text = "FlickrWall home";
			this.homeLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.homeLinkLabel, "Go to FlickrWall Home on the web");
			this.homeLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.homeLinkLabel_LinkClicked);
			// 
			// startupCheckBox
			// 
			this.startupCheckBox.Location = new System.Drawing.Point(9, 204);
			this.startupCheckBox.Name = "startupCheckBox";
			this.startupCheckBox.Size = new System.Drawing.Size(152, 24);
			this.startupCheckBox.TabIndex = 7;
			this.startupCheckBox.Text = "&Run at startup";
			this.toolTip.SetToolTip(this.startupCheckBox, "Check this box to run FlickrWall every time you log on");
			this.startupCheckBox.CheckedChanged += new System.EventHandler(this.startupCheckBox_CheckedChanged);
			// 
			// buddyIconPictureBox
			// 
			this.buddyIconPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.buddyIconPictureBox.ImageLocation = "http://www.flickr.com/images/buddyicon.jpg";
			this.buddyIconPictureBox.Location = new System.Drawing.Point(12, 12);
			this.buddyIconPictureBox.Name = "buddyIconPictureBox";
			this.buddyIconPictureBox.Size = new System.Drawing.Size(48, 48);
			this.buddyIconPictureBox.TabIndex = 13;
			this.buddyIconPictureBox.TabStop = false;
			this.toolTip.SetToolTip(this.buddyIconPictureBox, "Your buddy icon");
			// 
			// signinLinkLabel
			// 
			this.signinLinkLabel.AutoSize = true;
			this.signinLinkLabel.Location = new System.Drawing.Point(66, 47);
			this.signinLinkLabel.Name = "signinLinkLabel";
			this.signinLinkLabel.Size = new System.Drawing.Size(43, 13);
			this.signinLinkLabel.TabIndex = 12;
			this.signinLinkLabel.TabStop = true;
			this.signinLinkLabel.Text = "sign in?";
			this.signinLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.loginLinkLabel_LinkClicked);
			// 
			// currentUserLabel
			// 
			this.currentUserLabel.AutoSize = true;
			this.currentUserLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.currentUserLabel.Location = new System.Drawing.Point(66, 29);
			this.currentUserLabel.Name = "currentUserLabel";
			this.currentUserLabel.Size = new System.Drawing.Size(86, 16);
			this.currentUserLabel.TabIndex = 14;
			this.currentUserLabel.Text = "Not signed in";
			// 
			// MainForm
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(312, 409);
			this.Controls.Add(this.currentUserLabel);
			this.Controls.Add(this.buddyIconPictureBox);
			this.Controls.Add(this.signinLinkLabel);
			this.Controls.Add(this.homeLinkLabel);
			this.Controls.Add(this.startupCheckBox);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.previewPictureBox);
			this.Controls.Add(this.updateButton);
			this.Controls.Add(this.paramsTextBox);
			this.Controls.Add(this.paramsLabel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.sourceComboBox);
			this.Controls.Add(this.intervalComboBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "FlickrWall";
			this.Load += new System.EventHandler(this.Form_Load);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form_DragDrop);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form_DragEnter);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.updatePanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.versionPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.buddyIconPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			MainForm form = new MainForm();
			Application.Run(form);
		}

		/// <summary>
		/// The handlers touch controls that only exist after InitializeComponent, and engine.Init
		/// is called later in Form_Load.
		/// </summary>
		public MainForm() {
			engine.DownloadingWallpaper += new EventHandler(engine_DownloadingWallpaper);
			engine.WallpaperChanged += new EventHandler(engine_WallpaperChanged);
			engine.IntervalChanged += new EventHandler(engine_IntervalChanged);
			engine.SourceChanged += new EventHandler(engine_SourceChanged);

			InitializeComponent();
		}

		private void engine_IntervalChanged(object sender, EventArgs e) {
			if (InvokeRequired) {
				// BeginInvoke queues the call without waiting, so the raising thread is not held
				// up by UI work.
				BeginInvoke(new EventHandler(engine_IntervalChanged), new object[] { sender, e });
				return;
			}

			// Items are bound KeyValuePair entries, so the engine's interval is matched by key; if
			// no key matches, the selection is left as it was.
			foreach (KeyValuePair<Engine.UpdateInterval, string> i in intervalComboBox.Items)
				if (i.Key == engine.Interval)
					intervalComboBox.SelectedItem = i;
			// DateTime.MaxValue marks that no update is scheduled, which leaves the panel blank.
			if (engine.NextUpdate != DateTime.MaxValue)
				updatePanel.Text = "Next Update: " + engine.NextUpdate.ToString();
			else
				updatePanel.Text = string.Empty;
		}

		private void engine_SourceChanged(object sender, EventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new EventHandler(engine_SourceChanged), new object[] { sender, e });
				return;
			}

			// Setting a different name raises sourceComboBox_SelectedIndexChanged, which passes
			// the matching index to ChangePhotoSource.
			sourceComboBox.SelectedItem = engine.CurrentSource.Name;
			paramsTextBox.Enabled = engine.CurrentSource.NeedsParam;
			paramsLabel.Text = engine.CurrentSource.ParamText;
			// Assigning Text raises paramsTextBox_TextChanged, which forwards the value to
			// engine.ParamUpdated.
			paramsTextBox.Text = engine.CurrentSource.Param;
		}

		private void engine_DownloadingWallpaper(object sender, EventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new EventHandler(engine_DownloadingWallpaper), new object[] { sender, e });
				return;
			}

			EnterBusyUI();
		}

		private void engine_WallpaperChanged(object sender, EventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new EventHandler(engine_WallpaperChanged), new object[] { sender, e });
				return;
			}

			RefreshUI();
		}

		private void Form_Load(object sender, EventArgs e) {
			ResourceManager resources = new ResourceManager("Renverio.FlickrWall.icons",
				GetType().Assembly);
			// Both tray icons come from a separate resource set; if either is missing the form
			// cannot switch between idle and busy icons, so loading stops with an exception.
			busyIcon = (System.Drawing.Icon)resources.GetObject("BusyApp.ico");
			appIcon = (System.Drawing.Icon)resources.GetObject("App.ico");
			if (busyIcon == null || appIcon == null)
				throw new ApplicationException("Can not find icons");

			// Names are added in PhotoSources order, so a combo index is also a source index for
			// ChangePhotoSource.
			foreach (Interfaces.IPhotoSource source in engine.PhotoSources)
				sourceComboBox.Items.Add(source.Name);
			intervalComboBox.DataSource = engine.UpdateIntervals;
			intervalComboBox.DisplayMember = "Value";
			// Both lists start on their first entry before engine.Init; their change handlers
			// forward that choice to the engine.
			intervalComboBox.SelectedIndex = 0;
			sourceComboBox.SelectedIndex = 0;
			// If the value exists, checking the box raises CheckedChanged, which rewrites the
			// value with the current executable path.
			startupCheckBox.Checked = appStartupKey.GetValue("FlickWall") != null;
			
			engine.Init();

			if (engine.SignedIn) {
				currentUserLabel.Text = engine.UserName;
				signinLinkLabel.Text = "sign out?";
				buddyIconPictureBox.ImageLocation = engine.BuddyIcon;
			}
			if (engine.NextUpdate != DateTime.MaxValue)
				updatePanel.Text = "Next Update: " + engine.NextUpdate.ToString();
			else
				updatePanel.Text = string.Empty;

			// Application.Run makes the main form visible after Load, so MainForm_Shown hides it a
			// second time.
			if (!Properties.Settings.Default.FirstRun)
				Hide();
		}

		private void MainForm_Shown(object sender, EventArgs e) {
			if (!Properties.Settings.Default.FirstRun)
				Hide();
		}
	
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
			// An earlier handler may already have cancelled the close; validation is then skipped.
			if (e.Cancel)
				return;
			if (!ValidateSettings()) {
				e.Cancel = true;
				// TrayForm_FormClosing hid the tray icon before this refusal.
				trayIcon.Visible = true;
			}
		}
		
		private void MainForm_FormClosed(object sender, FormClosedEventArgs e) {
			// Clearing FirstRun makes later launches start hidden in the tray. The engine saves
			// before it is disposed.
			Properties.Settings.Default.FirstRun = false;
			Properties.Settings.Default.Save();
			engine.Save();
			engine.Dispose();
		}

		private void Form_DragDrop(object sender, DragEventArgs e) {
			// Errors from the engine are shown to the user instead of escaping the drop event.
			try { engine.DragDrop(e); }
			catch (Exception ex) { MessageBox.Show(ex.Message, "Drop wallpaper error"); }
		}

		private void Form_DragEnter(object sender, DragEventArgs e) {
			// Only URL drags are considered; anything else keeps the default effect.
			if (!e.Data.GetDataPresent("UniformResourceLocator", true))
				return;

			// Matches a host of farm plus one digit, for example farm3.static.flickr.com.
			Regex flickrStaticRegex = new Regex("http://farm\\d\\.static\\.flickr\\.com/*");
			string uri = (string) e.Data.GetData(DataFormats.Text);
			// IndexOf accepts the prefix anywhere in the dropped text, not only at its start.
			if (uri.IndexOf("http://www.flickr.com/") != -1) {
				e.Effect = DragDropEffects.Copy;
				return;
			}

			if (uri.IndexOf("http://flickr.com/") != -1) {
				e.Effect = DragDropEffects.Copy;
				return;
			}

			if (flickrStaticRegex.Match(uri).Success) {
				e.Effect = DragDropEffects.Copy;
				return;
			}

			e.Effect = DragDropEffects.None;
		}

		private void nextMenuItem_Click(object sender, EventArgs e) {
			engine.ChangeWallpaper();
		}

		private void closeMenuItem_Click(object sender, EventArgs e) {
			Application.Exit();
		}

		private void goMenuItem_Click(object sender, EventArgs e) {
			// Nothing has loaded yet, so there is no page to open.
			if (engine.CurrentPhoto == null) return;
			Process.Start(engine.CurrentPhoto.WebUrl);
		}

		private void optionsMenuItem_Click(object sender, EventArgs e) {
			RestoreFromTray();
		}

		private void trayIcon_DoubleClick(object sender, EventArgs e) {
			goMenuItem_Click(sender, e);
		}

		private void intervalComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			// No ValueMember is set, so SelectedValue is the whole bound KeyValuePair and its key
			// is the interval.
			KeyValuePair<Engine.UpdateInterval, string> item = (KeyValuePair<Engine.UpdateInterval, string>) intervalComboBox.SelectedValue;
			engine.Interval = item.Key;
		}

		private void sourceComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			// The returned source drives the parameter controls. Setting Text also pushes its
			// value through ParamUpdated.
			Interfaces.IPhotoSource source = engine.ChangePhotoSource(sourceComboBox.SelectedIndex);
			paramsTextBox.Enabled = source.NeedsParam;
			paramsLabel.Text = source.ParamText;
			paramsTextBox.Text = source.Param;
		}

		private void paramsTextBox_TextChanged(object sender, EventArgs e) {
			engine.ParamUpdated(paramsTextBox.Text);
		}

		private void updateButton_Click(object sender, EventArgs e) {
			// An invalid parameter blocks the manual change; ValidateSettings has already reported
			// it.
			if (!ValidateSettings())
				return;
			engine.ChangeWallpaper();
		}

		private void previewPictureBox_Click(object sender, EventArgs e) {
			goMenuItem_Click(sender, e);
		}

		private void startupCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (startupCheckBox.Checked)
				appStartupKey.SetValue("FlickWall", Application.ExecutablePath);
			else
				appStartupKey.DeleteValue("FlickWall", false);
		}

		private void homeLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			Cursor = Cursors.WaitCursor;
			// Failures to launch the browser are ignored; the finally block always restores the
			// cursor.
			try {
				Process.Start("http://home.example/");
			}
			catch (Exception) {
			}
			finally { Cursor = Cursors.Default; }
		}

		private void loginLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			if (!engine.SignedIn)
				SignIn();
			else
				SignOut();
		}

		private void RefreshUI() {
			ExitBusyUI();
			if (engine.NextUpdate != DateTime.MaxValue)
				updatePanel.Text = "Next Update: " + engine.NextUpdate.ToString();
			else
				updatePanel.Text = string.Empty;

			// The title is cut to 39 characters and the owner to 19, so the caption is at most 39
			// + 4 + 19 = 62 characters. That fits the 63-character limit on NotifyIcon.Text.
			StringBuilder caption = new StringBuilder(64);
			if (engine.CurrentPhoto != null) {
				caption.Append(engine.CurrentPhoto.Title.Length > 39 ? engine.CurrentPhoto.Title.Substring(0, 39) : engine.CurrentPhoto.Title);
				caption.Append(" by ");
				caption.Append(engine.CurrentPhoto.OwnerUserName.Length > 19 ? engine.CurrentPhoto.OwnerUserName.Substring(0, 19) : engine.CurrentPhoto.OwnerUserName);
			}

			toolTip.SetToolTip(previewPictureBox, caption.ToString());
			trayIcon.Text = caption.ToString();
			if (engine.CurrentImage != null) {
				// The previous preview bitmap is disposed before a freshly scaled copy replaces
				// it.
				if (previewPictureBox.Image != null)
					previewPictureBox.Image.Dispose();
				previewPictureBox.Image = Wallpaper.Scale(engine.CurrentImage,
					previewPictureBox.Size);
			}
		}

		private bool ValidateSettings() {
			// The box text is copied into the source first, because ValidateParam checks the
			// source's own Param; an empty string means success.
			engine.CurrentSource.Param = paramsTextBox.Text;
			string error = engine.CurrentSource.ValidateParam();
			if (error.Length > 0) {
				MessageBox.Show(error, "Validation error");
				paramsTextBox.Focus();
				return false;
			}
			// Validation may rewrite Param (Place swaps in a resolved place name), so the box
			// shows the stored form.
			paramsTextBox.Text = engine.CurrentSource.Param;
			return true;
		}

		private void EnterBusyUI() {
			// Exit and Next stay disabled until ExitBusyUI runs from RefreshUI on
			// WallpaperChanged.
			Cursor = Cursors.WaitCursor;
			trayIcon.Icon = busyIcon;
			nextMenuItem.Enabled = false;
			closeMenuItem.Enabled = false;
			intervalComboBox.Enabled = false;
			sourceComboBox.Enabled = false;
			paramsTextBox.Enabled = false;
			updateButton.Enabled = false;
			updatePanel.Text = "Updating...";
		}

		private void ExitBusyUI() {
			nextMenuItem.Enabled = true;
			closeMenuItem.Enabled = true;
			intervalComboBox.Enabled = true;
			sourceComboBox.Enabled = true;
			// The parameter box is re-enabled only for sources that take a parameter.
			paramsTextBox.Enabled = engine.CurrentSource.NeedsParam;
			updateButton.Enabled = true;
			trayIcon.Icon = appIcon;
			Cursor = Cursors.Default;
		}

		private void SignIn() {
			Cursor = Cursors.WaitCursor;
			try {
				// engine.SignIn runs before the dialog opens, and the code typed there is then
				// given to the engine.
				engine.SignIn();
				using (AccessCodeForm f = new AccessCodeForm()) {
					DialogResult r = f.ShowDialog(this);
					// A cancelled dialog leaves the labels unchanged; the finally block still
					// resets the cursor.
					if (r != DialogResult.OK)
						return;
					engine.VerificationCode = f.VerificationCode;
					// Reading SignedIn exchanges the request token with this code and tells
					// success from failure.
					if (!engine.SignedIn) {
						currentUserLabel.Text = "Not signed in";
						signinLinkLabel.Text = "sign in?";
						buddyIconPictureBox.ImageLocation = engine.BuddyIcon;
						MessageBox.Show("Authentication process failed. FlickrWall will keep running with public photos");
						return;
					}
					currentUserLabel.Text = engine.UserName;
					signinLinkLabel.Text = "sign out?";
					buddyIconPictureBox.ImageLocation = engine.BuddyIcon;
				}
			}
			catch (Exception) {}
			finally { Cursor = Cursors.Default; }
		}

		private void SignOut() {
			Cursor = Cursors.WaitCursor;
			try {
				// Exceptions from the engine are swallowed, so a failed sign-out leaves the labels
				// unchanged.
				engine.SignOut();
				currentUserLabel.Text = "Not signed in";
				signinLinkLabel.Text = "sign in?";
				buddyIconPictureBox.ImageLocation = engine.BuddyIcon;
			}
			catch (Exception) {}
			finally { Cursor = Cursors.Default; }
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
