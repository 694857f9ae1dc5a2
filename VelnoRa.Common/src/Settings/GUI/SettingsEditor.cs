using System;
using System.Windows.Forms;
using VelnoRa.Common.Settings;

namespace VelnoRa.Common.Settings.GUI
{
    /// <summary>
    /// Base class for editing settings in a GUI.
    /// </summary>
    public class SettingsEditor : UserControl
    {
        protected SettingsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set the settings manager instance.
        /// </summary>        
        public void SetSettingsManager(ISettingsManager settingsManager)
        {            
            SettingsManager = settingsManager;
        }
        

        /// <summary>
        /// Set the settings instance and listen for changes.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void SetSettings(SettingsBase settings)
        {
            // The same instance returns early, so the handler is never attached twice and the UI
            // is not refreshed again.
            if (ReferenceEquals(Settings, settings))
            {
                return;
            }

            if (Settings != null)
            {
                // Detach from the old instance so its later changes no longer refresh this editor.
                Settings.Changed -= OnSettingsChanged;
            }

            Settings = settings;

            if (Settings != null)
            {
                Settings.Changed += OnSettingsChanged;
            }
            
            // This also runs when settings is null, so overrides must handle a null Settings.
            UpdateUIFromSettings();
        }

        /// <summary>
        /// Save the settings.
        /// </summary>
        protected void Save()
        {
            // SetSettingsManager must be called before saving.
            SettingsManager.SaveSettings(Settings);
        }


        /// <summary>
        /// Updates the UI from settings.
        /// </summary>
        protected virtual void UpdateUIFromSettings()
        {
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        protected SettingsBase Settings { get; private set; }

        /// <summary>
        /// Gets the settings manager.
        /// </summary>
        private ISettingsManager SettingsManager { get; set; }

        /// <summary>
        /// Settings have been changed,
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnSettingsChanged(object sender, EventArgs eventArgs)
        {
            // Changed may be raised off the UI thread, so the refresh is posted to the control's
            // thread and runs after this handler returns. BeginInvoke needs the control's window
            // handle to exist.
            this.BeginInvoke(new Action(() => UpdateUIFromSettings()));
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The settings may outlive this editor; their changes no longer refresh it.
            if (disposing && Settings != null)
            {
                Settings.Changed -= OnSettingsChanged;
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        private System.ComponentModel.IContainer components;

        #endregion
    }
}
