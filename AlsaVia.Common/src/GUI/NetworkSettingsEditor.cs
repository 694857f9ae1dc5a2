/*
 * Settings page with two check boxes bound to NetworkSettings. Loading writes the settings into
 * the boxes, and each box's CheckedChanged handler writes its value straight back into the
 * settings object.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using VelnoRa.Common.Settings.GUI;

namespace AlsaVia.Common.GUI
{
    public class NetworkSettingsEditor : SettingsEditor
    {
        private IContainer components;
        private CheckBox useLegacyConnectionsCheckBox;
        private CheckBox useRelayConnectionsCheckBox;

        public NetworkSettingsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Checked here fires CheckedChanged, which writes the same value back. The
        /// unchanged-value guard in NetworkSettings keeps that from marking the settings as
        /// changed.
        /// </summary>
        protected override void UpdateUIFromSettings()
        {
            base.UpdateUIFromSettings();
            useLegacyConnectionsCheckBox.Checked = Settings.UseLegacyConnections;
            useRelayConnectionsCheckBox.Checked = Settings.UseRelayConnections;
        }

        /// <summary>
        /// Assumes the base editor was given a NetworkSettings instance. Any other type throws
        /// InvalidCastException on first access.
        /// </summary>
        private NetworkSettings Settings => (NetworkSettings)base.Settings;

        private void OnUseLegacyConnectionsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            Settings.UseLegacyConnections = useLegacyConnectionsCheckBox.Checked;
        }

        private void OnUseRelayConnectionsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            Settings.UseRelayConnections = useRelayConnectionsCheckBox.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            useLegacyConnectionsCheckBox = new CheckBox();
            useRelayConnectionsCheckBox = new CheckBox();
            SuspendLayout();
            // 
            // useLegacyConnectionsCheckBox
            // 
            useLegacyConnectionsCheckBox.AutoSize = true;
            useLegacyConnectionsCheckBox.Location = new System.Drawing.Point(2, 2);
            useLegacyConnectionsCheckBox.Margin = new Padding(2);
            useLegacyConnectionsCheckBox.Name = "useLegacyConnectionsCheckBox";
            useLegacyConnectionsCheckBox.Size = new System.Drawing.Size(140, 17);
            useLegacyConnectionsCheckBox.TabIndex = 0;
            useLegacyConnectionsCheckBox.Text = "Use legacy connections";
            useLegacyConnectionsCheckBox.UseVisualStyleBackColor = true;
            useLegacyConnectionsCheckBox.CheckedChanged += OnUseLegacyConnectionsCheckBoxCheckedChanged;
            // 
            // useRelayConnectionsCheckBox
            // 
            useRelayConnectionsCheckBox.AutoSize = true;
            useRelayConnectionsCheckBox.Location = new System.Drawing.Point(2, 21);
            useRelayConnectionsCheckBox.Margin = new Padding(2);
            useRelayConnectionsCheckBox.Name = "useRelayConnectionsCheckBox";
            useRelayConnectionsCheckBox.Size = new System.Drawing.Size(131, 17);
            useRelayConnectionsCheckBox.TabIndex = 1;
            useRelayConnectionsCheckBox.Text = "Use relay connections";
            useRelayConnectionsCheckBox.UseVisualStyleBackColor = true;
            useRelayConnectionsCheckBox.CheckedChanged += OnUseRelayConnectionsCheckBoxCheckedChanged;
            // 
            // NetworkSettingsEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(useLegacyConnectionsCheckBox);
            Controls.Add(useRelayConnectionsCheckBox);
            Name = "NetworkSettingsEditor";
            Size = new System.Drawing.Size(494, 320);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
