/*
 * Binds two text boxes to LicenceSettings. UpdateUIFromSettings fills them from the settings, and
 * each TextChanged handler writes the new text back and clears AuthToken.
 */
using System;
using System.Windows.Forms;
using VelnoRa.Common.Settings.GUI;

namespace VelnoRa.Common.Licence
{
    /// <summary>
    /// The Account page: the e-mail and password the licence is checked for. A new e-mail or
    /// password drops the stored token, so the next check logs in with them.
    /// </summary>
    public class LicenceSettingsEditor : SettingsEditor
    {
        private TextBox emailTextBox;
        private TextBox passwordTextBox;

        public LicenceSettingsEditor()
        {
            InitializeComponent();
        }

        private LicenceSettings Settings => (LicenceSettings)base.Settings;

        protected override void UpdateUIFromSettings()
        {
            base.UpdateUIFromSettings();
            // Setting Text raises TextChanged, but the handlers find the value unchanged and
            // return, so loading the page does not clear the token.
            emailTextBox.Text = Settings?.EMail ?? "";
            passwordTextBox.Text = Settings?.Password ?? "";
        }

        private void OnEmailTextBoxTextChanged(object sender, EventArgs e)
        {
            // A null Settings means no settings object is bound yet, so edits are not stored.
            if (Settings == null || Settings.EMail == emailTextBox.Text)
                return;
            Settings.EMail = emailTextBox.Text;
            // The token is cleared only when the e-mail actually changed, so a stored token never
            // outlives the e-mail it was kept for.
            Settings.AuthToken = null;
        }

        private void OnPasswordTextBoxTextChanged(object sender, EventArgs e)
        {
            if (Settings == null || Settings.Password == passwordTextBox.Text)
                return;
            Settings.Password = passwordTextBox.Text;
            Settings.AuthToken = null;
        }

        private void InitializeComponent()
        {
            var emailLabel = new Label { AutoSize = true, Location = new System.Drawing.Point(3, 7), Text = "E-mail:" };
            var passwordLabel = new Label { AutoSize = true, Location = new System.Drawing.Point(3, 33), Text = "Password:" };
            emailTextBox = new TextBox { Name = "emailTextBox", Location = new System.Drawing.Point(70, 4), Size = new System.Drawing.Size(300, 20), TabIndex = 0 };
            passwordTextBox = new TextBox { Name = "passwordTextBox", Location = new System.Drawing.Point(70, 30), Size = new System.Drawing.Size(300, 20), TabIndex = 1, UseSystemPasswordChar = true };
            emailTextBox.TextChanged += OnEmailTextBoxTextChanged;
            passwordTextBox.TextChanged += OnPasswordTextBoxTextChanged;
            SuspendLayout();
            Controls.Add(emailLabel);
            Controls.Add(emailTextBox);
            Controls.Add(passwordLabel);
            Controls.Add(passwordTextBox);
            Name = "LicenceSettingsEditor";
            Size = new System.Drawing.Size(494, 320);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
