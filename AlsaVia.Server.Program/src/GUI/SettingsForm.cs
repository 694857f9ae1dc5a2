/*
 * Builds one tab per settings type. For each type it fetches the settings object from the manager,
 * creates the editor type that object names, and hands the editor both the manager and the object.
 * Save checks IsChanged on the very objects given to the editors and passes only the changed ones
 * to the manager. Cancel closes the window without saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VelnoRa.Common;
using VelnoRa.Common.Settings;
using VelnoRa.Common.Settings.GUI;

namespace AlsaVia.Server.Program
{
    /// <summary>
    /// One page for each settings type, named "Category/Name" and built from its EditorType. Save
    /// stores every page through the settings manager and closes the window.
    /// </summary>
    internal sealed class SettingsForm : Form
    {
        private readonly ISettingsManager settingsManager;
        private readonly List<SettingsBase> settings;
        private readonly TabControl pages;

        public SettingsForm(ISettingsManager settingsManager, IReadOnlyList<Type> settingsTypes)
        {
            this.settingsManager = settingsManager;
            // Every settings type must yield a SettingsBase here, or construction fails with an
            // InvalidCastException.
            this.settings = settingsTypes.Select(t => (SettingsBase)settingsManager.GetSettings(t)).ToList();

            this.pages = new TabControl { Dock = DockStyle.Fill };
            foreach (var pageSettings in this.settings)
            {
                // EditorType must be a SettingsEditor with a public parameterless constructor.
                var editor = (SettingsEditor)Activator.CreateInstance(pageSettings.EditorType);
                editor.Dock = DockStyle.Fill;
                editor.SetSettingsManager(settingsManager);
                editor.SetSettings(pageSettings);
                // Category "Network" and Name "Ports" show as "Network/Ports"; only Name is used
                // by SelectPage.
                var page = new TabPage(pageSettings.Category + "/" + pageSettings.Name) { Name = pageSettings.Name };
                page.Controls.Add(editor);
                this.pages.TabPages.Add(page);
            }

            var saveButton = new Button { Text = "Save", Dock = DockStyle.Right, Width = 100 };
            saveButton.Click += (s, e) =>
            {
                // The settings are stored before closing; closing alone saves nothing.
                this.Save();
                this.Close();
            };
            var cancelButton = new Button { Text = "Cancel", Dock = DockStyle.Right, Width = 100 };
            cancelButton.Click += (s, e) => this.Close();
            var buttonsPanel = new Panel { Dock = DockStyle.Bottom, Height = 34, Padding = new Padding(4) };
            buttonsPanel.Controls.Add(saveButton);
            buttonsPanel.Controls.Add(cancelButton);

            // The filled tab control is added first so that it docks last and takes the space the
            // bottom panel leaves.
            this.Controls.Add(this.pages);
            this.Controls.Add(buttonsPanel);
            this.Text = ApplicationInfo.ProductName + " Settings";
            this.ClientSize = new Size(760, 560);
            this.StartPosition = FormStartPosition.CenterScreen;
            // Enter saves and closes the window, and Escape cancels.
            this.AcceptButton = saveButton;
            this.CancelButton = cancelButton;
        }

        public void SelectPage(string pageName)
        {
            // The name must match exactly; with no match the selection stays as it is.
            var page = this.pages.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Name == pageName);
            if (page != null)
                this.pages.SelectedTab = page;
        }

        /// <summary>
        /// Saves the pages whose settings changed.
        /// </summary>
        public void Save()
        {
            var changed = this.settings.Where(s => s.IsChanged).Cast<ISettings>().ToList();
            // When nothing changed, the manager is not called.
            if (changed.Count > 0)
                this.settingsManager.SaveSettings(changed);
        }
    }
}
