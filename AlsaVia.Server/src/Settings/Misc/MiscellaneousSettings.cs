/*
 * Holds three server settings: where patient files are saved before import, whether old ones are
 * deleted, and after how many days. They are round-tripped through .NET serialization. Each
 * property setter sets IsChanged only when the value really differs, so reloading equal values
 * marks nothing as edited. An extension method finds a usable save folder by falling back from the
 * configured folder to the default and then to the temp path, and writes any fallback back into
 * the settings. A WinForms editor links the controls to the settings both ways:
 * UpdateUIFromSettings fills the controls, and the control handlers write user edits back through
 * the same setters.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using VelnoRa.Common;
using VelnoRa.Common.IO;
using VelnoRa.Common.Serialization;
using VelnoRa.Common.Settings;
using NLog;

namespace AlsaVia.Server.Settings.Misc
{
    /// <summary>
    /// Settings for the folder where patient (PAT) files are saved before import and how long they
    /// are kept. Defaults: user data "patients" folder, deletion on, 10 days.
    /// </summary>
    [Serializable]
    public class MiscellaneousSettings : SettingsBase
    {
        /// <summary>
        /// Computed once, when the type is first used. It is also the second choice in
        /// TryGetPreImportSaveFolder, so a fresh settings object and that fallback point at the
        /// same path.
        /// </summary>
        public static readonly string DefaultPreImportSaveFolder = Path.Combine(ApplicationInfo.UserDataDirectory, "patients");
        /// <summary>
        /// Returned by the Category and Name overrides below.
        /// </summary>
        public const string SettingsCategory = "Server";
        public const string SettingsName = "Misc";

        private const bool DefaultShouldDeleteOldPatientFiles = true;
        private const int DefaultDaysToKeepPatientFiles = 10;

        private string preImportSaveFolder;
        private bool shouldDeleteOldPatientFiles;
        private int daysToKeepPatientFiles;

        /// <summary>
        /// Used for new settings. The serialization constructor below is the other way to build
        /// one, and it fills the same three fields.
        /// </summary>
        public MiscellaneousSettings()
        {
            this.preImportSaveFolder = DefaultPreImportSaveFolder;
            this.daysToKeepPatientFiles = DefaultDaysToKeepPatientFiles;
            this.shouldDeleteOldPatientFiles = DefaultShouldDeleteOldPatientFiles;
        }

        public string PreImportSaveFolder
        {
            get { return this.preImportSaveFolder; }
            set
            {
                // Without this check, writing back an equal value, as the editor's change handlers
                // do, would mark the settings changed.
                if (this.preImportSaveFolder == value)
                    return;
                this.preImportSaveFolder = value;
                this.IsChanged = true;
            }
        }

        public bool ShouldDeleteOldPatientFiles
        {
            get { return this.shouldDeleteOldPatientFiles; }
            set
            {
                if (this.shouldDeleteOldPatientFiles == value)
                    return;
                this.shouldDeleteOldPatientFiles = value;
                this.IsChanged = true;
            }
        }

        public int DaysToKeepPatientFiles
        {
            get { return this.daysToKeepPatientFiles; }
            set
            {
                if (this.daysToKeepPatientFiles == value)
                    return;
                this.daysToKeepPatientFiles = value;
                this.IsChanged = true;
            }
        }

        /// <summary>
        /// Reads keys named after the properties, matching what GetObjectData writes. Renaming a
        /// property changes its key, so data saved earlier would no longer match it.
        /// </summary>
        protected MiscellaneousSettings(SerializationInfo info, StreamingContext context)
        {
            // This key is required; the two below fall back to their defaults when absent, so data
            // saved without them still loads.
            this.preImportSaveFolder = info.GetString(nameof(this.PreImportSaveFolder));
            this.shouldDeleteOldPatientFiles = info.GetBooleanOrDefault(nameof(this.ShouldDeleteOldPatientFiles), DefaultShouldDeleteOldPatientFiles);
            this.daysToKeepPatientFiles = info.GetInt32OrDefault(nameof(this.DaysToKeepPatientFiles), DefaultDaysToKeepPatientFiles);
        }

        /// <summary>
        /// These key names must stay in step with those read by the serialization constructor
        /// above.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(this.PreImportSaveFolder), this.PreImportSaveFolder);
            info.AddValue(nameof(this.ShouldDeleteOldPatientFiles), this.ShouldDeleteOldPatientFiles);
            info.AddValue(nameof(this.DaysToKeepPatientFiles), this.DaysToKeepPatientFiles);
        }

        /// <summary>
        /// Unlike the documents settings, base.CopyFrom is not called here.
        /// </summary>
        public override void CopyFrom(SettingsBase settings)
        {
            // A settings object of another type makes this cast throw. A null one passes the cast
            // and fails on the next line. Copying through the setters means IsChanged is set only
            // if some value really differs.
            var typedSettings = (MiscellaneousSettings)settings;
            this.PreImportSaveFolder = typedSettings.PreImportSaveFolder;
            this.ShouldDeleteOldPatientFiles = typedSettings.ShouldDeleteOldPatientFiles;
            this.DaysToKeepPatientFiles = typedSettings.DaysToKeepPatientFiles;
        }

        public override string Category
        {
            get { return SettingsCategory; }
        }

        public override string Name
        {
            get { return SettingsName; }
        }

        public override Type EditorType
        {
            get { return typeof(MiscellaneousSettingsEditor); }
        }
    }

    public static class MiscellaneousSettingsExtensions
    {
        /// <summary>
        /// Tries the configured folder, then the default folder, then the temp path, stopping at
        /// the first that can be created or found. A fallback that works is written back into the
        /// settings, which marks them changed. Returns false, with the out value unusable, only if
        /// all three fail.
        /// </summary>
        public static bool TryGetPreImportSaveFolder(this MiscellaneousSettings settings, IFileSystem fileSystem, ILogger log, out string preImportSaveFolder)
        {
            // First choice is the configured folder, created if it does not exist yet.
            preImportSaveFolder = settings.PreImportSaveFolder;
            if (fileSystem.TryCreateDirectory(preImportSaveFolder, out var folder))
                return true;
            // Second choice, reached only when the configured folder could neither be found nor
            // created.
            preImportSaveFolder = MiscellaneousSettings.DefaultPreImportSaveFolder;
            if (fileSystem.TryCreateDirectory(preImportSaveFolder, out folder))
            {
                // The log runs before the assignment so it still shows the old folder that failed.
                log.Debug($@"Directory ""{settings.PreImportSaveFolder}"" is not writable, changing settings for pre-import save folder to ""{preImportSaveFolder}"".");
                settings.PreImportSaveFolder = preImportSaveFolder;
                return true;
            }
            // Last choice. The log below still shows the configured folder, since the settings
            // were not changed when the default folder failed.
            if (fileSystem.TryGetTempPath(out preImportSaveFolder))
            {
                log.Debug($@"Directory ""{settings.PreImportSaveFolder}"" is not writable, changing settings for pre-import save folder to ""{preImportSaveFolder}"".");
                settings.PreImportSaveFolder = preImportSaveFolder;
                return true;
            }
            return false;
        }
    }

    public class MiscellaneousSettingsEditor : VelnoRa.Common.Settings.GUI.SettingsEditor
    {
        private readonly IFileSystem fileSystem;
        private readonly ILogger log;

        /// <summary>
        /// The editor builds its own file system and logger, and only the Open button uses them.
        /// </summary>
        public MiscellaneousSettingsEditor()
        {
            this.InitializeComponent();
            this.fileSystem = new FileSystem();
            this.log = LogManager.GetLogger(nameof(MiscellaneousSettingsEditor));
        }

        /// <summary>
        /// The host must have assigned a MiscellaneousSettings instance, or this cast throws.
        /// </summary>
        private MiscellaneousSettings Settings
        {
            get { return (MiscellaneousSettings)base.Settings; }
        }

        /// <summary>
        /// Setting the controls here raises their change handlers, which write the same values
        /// back; the setters ignore equal values, so nothing is marked changed.
        /// </summary>
        protected override void UpdateUIFromSettings()
        {
            base.UpdateUIFromSettings();
            this.preImportSaveFolderTextBox.Text = this.Settings.PreImportSaveFolder;
            this.shouldDeleteOldPATFilesCheckBox.Checked = this.Settings.ShouldDeleteOldPatientFiles;
            // Set here too: an unchanged check box raises no CheckedChanged.
            this.keepPatFilesDaysNumericUpDown.Enabled = this.Settings.ShouldDeleteOldPatientFiles;
            // The control's Maximum is 365, so a stored value outside 0 to 365 makes this
            // assignment throw.
            this.keepPatFilesDaysNumericUpDown.Value = this.Settings.DaysToKeepPatientFiles;
        }

        private void OnSelectSaveFolderButtonClick(object sender, EventArgs e)
        {
            // Only the settings change here; the text box is not refreshed by this handler.
            folderBrowserDialog.SelectedPath = this.Settings.PreImportSaveFolder;
            // Cancelling the dialog leaves the settings untouched.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.Settings.PreImportSaveFolder = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void OnOpenSaveFolderButtonClick(object sender, EventArgs e)
        {
            // This may rewrite PreImportSaveFolder to a fallback folder as a side effect of
            // opening it.
            if (this.Settings.TryGetPreImportSaveFolder(this.fileSystem, this.log, out var folder))
            {
                this.log.Debug($@"Opening ""{folder}"" folder.");
                // Explorer gets the folder path as its argument. The path opened may be a fallback
                // chosen by the call above rather than the configured one.
                System.Diagnostics.Process.Start("explorer.exe", folder);
            }
            else
                MessageBox.Show(
                    this, "Could not find writable PAT files pre-import folder, please set it first.", this.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void OnShouldDeleteOldPATFilesCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // Unchecking only disables the day count; the stored number of days is kept, so
            // checking the box again restores it.
            this.Settings.ShouldDeleteOldPatientFiles = this.shouldDeleteOldPATFilesCheckBox.Checked;
            // The day count is editable only while deletion is enabled.
            this.keepPatFilesDaysNumericUpDown.Enabled = this.Settings.ShouldDeleteOldPatientFiles;
        }

        private void OnKeepPatFilesDaysNumericUpDownValueChanged(object sender, EventArgs e)
        {
            // The control has no decimal places, a default Minimum of 0 and a Maximum of 365, so
            // the cast yields a whole number from 0 to 365. For example, a shown value of 10
            // stores 10.
            this.Settings.DaysToKeepPatientFiles = (int)this.keepPatFilesDaysNumericUpDown.Value;
        }

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose and not from a finalizer, when
            // its managed objects may already be gone.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer layout. The folder text box is read-only, so the folder changes only through
        /// the two buttons, and the day count is capped at 365. The handlers wired here are the
        /// ones defined above.
        /// </summary>
        private void InitializeComponent()
        {
            this.preImportSaveFolderTextBox = new System.Windows.Forms.TextBox();
            this.keepPatFilesDaysNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.shouldDeleteOldPATFilesCheckBox = new System.Windows.Forms.CheckBox();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            var preImportSaveFolderLabel = new System.Windows.Forms.Label();
            var openSaveFolderButton = new System.Windows.Forms.Button();
            var selectSaveFolderButton = new System.Windows.Forms.Button();
            var daysLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.keepPatFilesDaysNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // preImportSaveFolderLabel
            // 
            preImportSaveFolderLabel.AutoSize = true;
            preImportSaveFolderLabel.Location = new System.Drawing.Point(3, 7);
            preImportSaveFolderLabel.Name = "preImportSaveFolderLabel";
            preImportSaveFolderLabel.Size = new System.Drawing.Size(92, 13);
            preImportSaveFolderLabel.TabIndex = 6;
            preImportSaveFolderLabel.Text = "Save PAT files to:";
            // 
            // openSaveFolderButton
            // 
            openSaveFolderButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            openSaveFolderButton.Location = new System.Drawing.Point(448, 2);
            openSaveFolderButton.Margin = new System.Windows.Forms.Padding(2);
            openSaveFolderButton.Name = "openSaveFolderButton";
            openSaveFolderButton.Size = new System.Drawing.Size(50, 23);
            openSaveFolderButton.TabIndex = 9;
            openSaveFolderButton.Text = "Open";
            openSaveFolderButton.UseVisualStyleBackColor = true;
            openSaveFolderButton.Click += new System.EventHandler(this.OnOpenSaveFolderButtonClick);
            // 
            // selectSaveFolderButton
            // 
            selectSaveFolderButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            selectSaveFolderButton.Location = new System.Drawing.Point(418, 2);
            selectSaveFolderButton.Name = "selectSaveFolderButton";
            selectSaveFolderButton.Size = new System.Drawing.Size(25, 23);
            selectSaveFolderButton.TabIndex = 8;
            selectSaveFolderButton.Text = "...";
            selectSaveFolderButton.UseVisualStyleBackColor = true;
            selectSaveFolderButton.Click += new System.EventHandler(this.OnSelectSaveFolderButtonClick);
            // 
            // daysLabel
            // 
            daysLabel.AutoSize = true;
            daysLabel.Location = new System.Drawing.Point(187, 31);
            daysLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            daysLabel.Name = "daysLabel";
            daysLabel.Size = new System.Drawing.Size(29, 13);
            daysLabel.TabIndex = 17;
            daysLabel.Text = "days";
            // 
            // preImportSaveFolderTextBox
            // 
            this.preImportSaveFolderTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.preImportSaveFolderTextBox.Location = new System.Drawing.Point(101, 4);
            this.preImportSaveFolderTextBox.Name = "preImportSaveFolderTextBox";
            this.preImportSaveFolderTextBox.ReadOnly = true;
            this.preImportSaveFolderTextBox.Size = new System.Drawing.Size(314, 20);
            this.preImportSaveFolderTextBox.TabIndex = 7;
            // 
            // keepPatFilesDaysNumericUpDown
            // 
            this.keepPatFilesDaysNumericUpDown.Location = new System.Drawing.Point(134, 29);
            this.keepPatFilesDaysNumericUpDown.Margin = new System.Windows.Forms.Padding(2);
            this.keepPatFilesDaysNumericUpDown.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.keepPatFilesDaysNumericUpDown.Name = "keepPatFilesDaysNumericUpDown";
            this.keepPatFilesDaysNumericUpDown.Size = new System.Drawing.Size(49, 20);
            this.keepPatFilesDaysNumericUpDown.TabIndex = 16;
            this.keepPatFilesDaysNumericUpDown.ValueChanged += new System.EventHandler(this.OnKeepPatFilesDaysNumericUpDownValueChanged);
            // 
            // shouldDeleteOldPATFilesCheckBox
            // 
            this.shouldDeleteOldPATFilesCheckBox.AutoSize = true;
            this.shouldDeleteOldPATFilesCheckBox.Location = new System.Drawing.Point(3, 30);
            this.shouldDeleteOldPATFilesCheckBox.Name = "shouldDeleteOldPATFilesCheckBox";
            this.shouldDeleteOldPATFilesCheckBox.Size = new System.Drawing.Size(126, 17);
            this.shouldDeleteOldPATFilesCheckBox.TabIndex = 15;
            this.shouldDeleteOldPATFilesCheckBox.Text = "Delete PAT files after";
            this.shouldDeleteOldPATFilesCheckBox.UseVisualStyleBackColor = true;
            this.shouldDeleteOldPATFilesCheckBox.CheckedChanged += new System.EventHandler(this.OnShouldDeleteOldPATFilesCheckBoxCheckedChanged);
            // 
            // MiscellaneousSettingsEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.keepPatFilesDaysNumericUpDown);
            this.Controls.Add(this.shouldDeleteOldPATFilesCheckBox);
            this.Controls.Add(daysLabel);
            this.Controls.Add(openSaveFolderButton);
            this.Controls.Add(this.preImportSaveFolderTextBox);
            this.Controls.Add(selectSaveFolderButton);
            this.Controls.Add(preImportSaveFolderLabel);
            this.Name = "MiscellaneousSettingsEditor";
            this.Size = new System.Drawing.Size(500, 200);
            ((System.ComponentModel.ISupportInitialize)(this.keepPatFilesDaysNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Shows the folder only. It is refreshed from the settings in UpdateUIFromSettings.
        /// </summary>
        private System.Windows.Forms.TextBox preImportSaveFolderTextBox;
        private System.Windows.Forms.NumericUpDown keepPatFilesDaysNumericUpDown;
        private System.Windows.Forms.CheckBox shouldDeleteOldPATFilesCheckBox;
        /// <summary>
        /// Opened by the "..." button, starting at the currently stored folder.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    }
}
