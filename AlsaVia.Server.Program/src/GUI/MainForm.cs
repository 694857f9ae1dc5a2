/*
 * Keeps the program alive through a window that is never seen: it stays off-screen, borderless and
 * out of the taskbar, and hides itself once shown. It owns the tray icon and rebuilds the tray
 * menu each time it opens, letting subscribers add their items first. Callers on any thread go
 * through BeginInvokeIfRequired, which marshals work onto the window's thread. The Transfers and
 * settings windows are each created once and reused until the user closes them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlsaVia.Common.FileTransfer;
using AlsaVia.Common.GUI;
using AlsaVia.GUI.FileTransfers;
using AlsaVia.Server.Program.Properties;
using VelnoRa.Common;
using VelnoRa.Common.Settings;

namespace AlsaVia.Server.Program
{
    /// <summary>
    /// The program's hidden main window: it owns the tray icon and its menu, the Transfers window
    /// and the settings window. Closing it ends the program.
    /// </summary>
    internal sealed class MainForm : Form, IAppUI
    {
        private readonly ISettingsManager settingsManager;
        private readonly IReadOnlyList<Type> settingsTypes;
        private readonly IFileTransferManager fileTransferManager;
        private readonly NotifyIcon trayIcon;
        private readonly ContextMenuStrip trayMenu;

        private FileTransfersForm fileTransfersForm;
        private SettingsForm settingsForm;

        public MainForm(ISettingsManager settingsManager, IReadOnlyList<Type> settingsTypes, IFileTransferManager fileTransferManager)
        {
            this.settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            this.settingsTypes = settingsTypes ?? throw new ArgumentNullException(nameof(settingsTypes));
            this.fileTransferManager = fileTransferManager ?? throw new ArgumentNullException(nameof(fileTransferManager));

            this.Text = ApplicationInfo.ProductName;
            this.Icon = Resources.TrayIcon;
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            // Placed off-screen at 1x1 so that nothing flashes before OnShown hides the window.
            this.Location = new Point(-2000, -2000);
            this.Size = new Size(1, 1);

            this.trayMenu = new ContextMenuStrip();
            // The menu is built on each opening rather than here.
            this.trayMenu.Opening += this.OnTrayMenuOpening;
            this.trayIcon = new NotifyIcon
            {
                Icon = Resources.TrayIcon,
                Text = ApplicationInfo.ProductName,
                ContextMenuStrip = this.trayMenu,
                Visible = true,
            };
            // The tray event is raised again with this form as the sender.
            this.trayIcon.DoubleClick += (s, e) => this.TrayIconDoubleClick(this, EventArgs.Empty);
        }

        public event EventHandler<TrayMenuOpeningEventArgs> TrayMenuOpening = delegate { };

        public event EventHandler TrayIconDoubleClick = delegate { };

        public IWin32Window MainWindow => this;

        public void Notify(string message)
        {
            // Balloons may be requested from worker threads, so they are marshalled to the UI
            // thread; 5000 is the display time in milliseconds.
            this.BeginInvokeIfRequired(() => this.trayIcon.ShowBalloonTip(5000, ApplicationInfo.ProductName, message, ToolTipIcon.Info));
        }

        public void Warn(string message)
        {
            this.BeginInvokeIfRequired(() => this.trayIcon.ShowBalloonTip(5000, ApplicationInfo.ProductName, message, ToolTipIcon.Warning));
        }

        /// <summary>
        /// "-" adds a separator.
        /// </summary>
        public ToolStripItem AddTrayMenuItem(string text)
        {
            // The text "-" makes a separator instead of a menu item with that text.
            var item = text == "-" ? (ToolStripItem)new ToolStripSeparator() : new ToolStripMenuItem(text);
            this.AddTrayMenuItem(item);
            return item;
        }

        public void AddTrayMenuItem(ToolStripItem value)
        {
            this.trayMenu.Items.Add(value);
        }

        public void BeginInvokeIfRequired(MethodInvoker method)
        {
            // BeginInvoke posts the delegate and does not wait; on the UI thread the delegate runs
            // at once.
            if (this.InvokeRequired)
                this.BeginInvoke(method);
            else
                method();
        }

        public void ShowFileTransfers()
        {
            this.BeginInvokeIfRequired(() =>
            {
                // Closing a window that was opened with Show disposes it, so a new one is made
                // after the user closes it; otherwise the open one is brought forward.
                if (this.fileTransfersForm == null || this.fileTransfersForm.IsDisposed)
                    this.fileTransfersForm = new FileTransfersForm(this.fileTransferManager);
                this.fileTransfersForm.Show();
                this.fileTransfersForm.Activate();
            });
        }

        /// <summary>
        /// Opens the settings window on the page with the name, or on the first page.
        /// </summary>
        public void ShowSettings(string pageName = null)
        {
            this.BeginInvokeIfRequired(() =>
            {
                if (this.settingsForm == null || this.settingsForm.IsDisposed)
                    this.settingsForm = new SettingsForm(this.settingsManager, this.settingsTypes);
                // A null or unknown page name leaves the current tab selected, which is the first
                // page on a new window.
                this.settingsForm.SelectPage(pageName);
                this.settingsForm.Show();
                this.settingsForm.Activate();
            });
        }

        void IAppUI.Close()
        {
            // Implemented explicitly so that callers going through IAppUI can close from any
            // thread.
            this.BeginInvokeIfRequired(this.Close);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Hidden once shown, so the window never appears while its message loop keeps running.
            this.Hide();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Hiding the icon before disposing it removes it from the notification area at once.
            this.trayIcon.Visible = false;
            this.trayIcon.Dispose();
            base.OnFormClosed(e);
        }

        private void OnTrayMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Subscribers add their items first. If they add "Send", the menu becomes Send,
            // separator, Settings..., Exit; if they add nothing, only Settings... and Exit remain.
            this.trayMenu.Items.Clear();
            // The event args tell subscribers whether Shift was held when the menu opened.
            this.TrayMenuOpening(this, new TrayMenuOpeningEventArgs((Control.ModifierKeys & Keys.Shift) == Keys.Shift));
            // No separator is added when the menu is empty or already ends in one.
            if (this.trayMenu.Items.Count > 0 && !(this.trayMenu.Items[this.trayMenu.Items.Count - 1] is ToolStripSeparator))
                this.AddTrayMenuItem("-");
            this.trayMenu.Items.Add(new ToolStripMenuItem("Settings...", null, (s, args) => this.ShowSettings()));
            this.trayMenu.Items.Add(new ToolStripMenuItem("Exit", null, (s, args) => this.Close()));
            // A ContextMenuStrip that is empty when it starts opening sets Cancel, which would
            // stop the first opening; the items are added by now.
            e.Cancel = false;
        }
    }
}
