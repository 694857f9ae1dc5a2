/*
 * Lists the devices that getDevices returns, rebuilding the list on load and then every second
 * while the dialog is open. The selection is kept across rebuilds by device ID. Double-clicking an
 * item or pressing the action button picks the selected device only if it is available, then sets
 * SelectedDevice and closes the dialog. Cancel, Escape or closing the window leaves SelectedDevice
 * null, and the timer is disposed on close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlsaVia.Common.Remote;
using AlsaVia.Server.Properties;

namespace AlsaVia.Server.GUI
{
    /// <summary>
    /// Lists the devices that are online, refreshed every second, and lets the user pick one for
    /// the action. SelectedDevice is null when the dialog closes without a pick.
    /// </summary>
    public sealed class SelectDeviceDialog : Form
    {
        private readonly Func<IReadOnlyCollection<IRemoteDevice>> getDevices;
        private readonly ListView devicesListView;
        private readonly Button actionButton;
        private readonly Timer refreshTimer;

        public SelectDeviceDialog(string actionText, Func<IReadOnlyCollection<IRemoteDevice>> getDevices)
        {
            this.getDevices = getDevices ?? throw new ArgumentNullException(nameof(getDevices));

            var images = new ImageList { ImageSize = new Size(16, 16) };
            images.Images.Add("available", Resources.available);
            images.Images.Add("busy", Resources.busy);
            this.devicesListView = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.List,
                MultiSelect = false,
                HideSelection = false,
                SmallImageList = images,
            };
            // The handler runs only after construction, when actionButton is set. A busy device
            // still enables the button, and Select then refuses it.
            this.devicesListView.SelectedIndexChanged += (s, e) => this.actionButton.Enabled = this.devicesListView.SelectedItems.Count == 1;
            // ItemActivate fires on a double-click or on Enter.
            this.devicesListView.ItemActivate += (s, e) => this.Select(this.devicesListView.SelectedItems.Cast<ListViewItem>().FirstOrDefault());
            this.actionButton = new Button { Text = actionText, Enabled = false, Dock = DockStyle.Right, Width = 100 };
            this.actionButton.Click += (s, e) => this.Select(this.devicesListView.SelectedItems.Cast<ListViewItem>().FirstOrDefault());
            // Shown with ShowDialog, this button closes the dialog with the Cancel result.
            var cancelButton = new Button { Text = "Cancel", Dock = DockStyle.Right, Width = 100, DialogResult = DialogResult.Cancel };
            cancelButton.Click += (s, e) => this.Close();
            var buttonsPanel = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(4) };
            buttonsPanel.Controls.Add(this.actionButton);
            buttonsPanel.Controls.Add(cancelButton);

            this.Controls.Add(this.devicesListView);
            this.Controls.Add(buttonsPanel);
            this.CancelButton = cancelButton;
            this.ClientSize = new Size(320, 240);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Icon = Resources.TrayIcon;
            // Kept on top so that the dialog, opened from the tray, is not hidden behind other
            // windows.
            this.TopMost = true;

            // This Windows Forms timer ticks on the UI thread, so RefreshDevices can touch the
            // list directly.
            this.refreshTimer = new Timer { Interval = 1000 };
            this.refreshTimer.Tick += (s, e) => this.RefreshDevices();
            // The first refresh happens at load, so the list is not empty for the first second.
            this.Load += (s, e) =>
            {
                this.RefreshDevices();
                this.refreshTimer.Start();
            };
            // Disposing the timer on close stops ticks from reaching a closed form.
            this.FormClosed += (s, e) => this.refreshTimer.Dispose();
        }

        public IRemoteDevice SelectedDevice { get; private set; }

        /// <summary>
        /// Picks the device of the item and closes the dialog; a busy device is not picked.
        /// </summary>
        private void Select(ListViewItem item)
        {
            var device = item?.Tag as IRemoteDevice;
            // A missing or busy device leaves the dialog open with nothing picked.
            if (device == null || !device.IsAvailable)
                return;
            this.SelectedDevice = device;
            // DialogResult is not set here, so SelectedDevice is what shows that a device was
            // picked.
            this.Close();
        }

        private void RefreshDevices()
        {
            var devices = this.getDevices();
            // Items are recreated on every refresh, so the selection is remembered by device ID; a
            // device that has gone away leaves nothing selected.
            var selectedID = (this.devicesListView.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.Tag as IRemoteDevice)?.ID;
            // BeginUpdate and EndUpdate repaint once for the whole rebuild instead of once per
            // item.
            this.devicesListView.BeginUpdate();
            this.devicesListView.Items.Clear();
            foreach (var device in devices)
            {
                // A busy device shows with the busy icon and a suffix, for example "Laptop
                // (busy)".
                var item = new ListViewItem(device.IsAvailable ? device.Name : device.Name + " (busy)", device.IsAvailable ? "available" : "busy") { Tag = device };
                this.devicesListView.Items.Add(item);
                item.Selected = device.ID == selectedID;
            }
            this.devicesListView.EndUpdate();
        }
    }
}
