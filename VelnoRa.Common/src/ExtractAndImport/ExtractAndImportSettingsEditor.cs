/*
 * Edits the extract-and-import settings through a Windows Forms user control bound to one shared
 * ServerExtractAndImportSettings object. The constructor fills the enum and file-type combo lists,
 * and UpdateUIFromSettings then copies the stored values into the controls. Most controls have a
 * change handler that writes its value straight back into that same settings object, so edits take
 * effect as they are made. Choosing a practice system stores it and runs SwitchPracticeSoftwareUI,
 * which uses GetPracticeControls to hide the other systems' controls and show the chosen system's
 * controls. The combo lists must be filled before UpdateUIFromSettings sets their indices.
 */
using VelnoRa.Common.Settings.GUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace VelnoRa.Common.ExtractAndImport
{
    /// <summary>
    /// A settings editor for the extract and import settings.
    /// </summary>
    public partial class ExtractAndImportSettingsEditor : SettingsEditor
    {
        /// <summary>
		/// Initializes a new instance of the <see cref="ExtractAndImportSettingsEditor"/> class.
		/// </summary>
		public ExtractAndImportSettingsEditor()
        {
            // This must run first, because the control fields used below stay null until it
            // creates them.
            this.InitializeComponent();
            // The lists are filled here, before UpdateUIFromSettings sets SelectedIndex, which
            // throws ArgumentOutOfRangeException for an index past the list. Enum.GetNames orders
            // names by underlying value, so list position i stands for enum value i only while the
            // values run 0, 1, 2 without gaps.
            this.practiceSoftwareSystemComboBox.Items.AddRange(GetEnumNames(typeof(PracticeSoftware)));
            this.savedDocumentFileTypeComboBox.Items.AddRange(ServerExtractAndImportSettings.SavedDocumentFileTypes.Cast<object>().ToArray());
            this.automationTimingComboBox.Items.AddRange(GetEnumNames(typeof(AutomationTiming)));
        }

		#region Properties

		/// <summary>
		/// Gives the base class's settings object as the extract-and-import type, and the cast
		/// throws InvalidCastException if the editor holds another settings type. Every handler
		/// below reads and writes through this one object.
		/// </summary>
		private ServerExtractAndImportSettings Settings
        {
            get
            {
                return (ServerExtractAndImportSettings)base.Settings;
            }
        }

		#endregion

		#region Methods

		/// <summary>
		/// Updates the user interface from the settings.
		/// </summary>
		protected override void UpdateUIFromSettings()
        {
            base.UpdateUIFromSettings();

            // Assigning control values here raises their change events, so the handlers below run
            // too and write each value back into Settings. For check boxes and index-based combos
            // the event fires only when the value actually changes.
            this.extractorPathTextBox.Text = this.Settings.ExtractorPath;
            this.shouldEncryptPatientFilesOnSendCheckBox.Checked = this.Settings.ShouldEncryptPatientFilesOnSend;
            this.shouldDeletePatientFilesOnCompletionCheckBox.Checked = this.Settings.ShouldDeletePatientFilesOnCompletion;
            this.lockMouseCheckBox.Checked = this.Settings.LockMouseDuringImport;
            // The designer sets the range to 0 through int.MaxValue, so any stored timeout that is
            // not negative fits.
            this.importTimeoutNumericUpDown.Value = this.Settings.ImportTimeoutSeconds;
            // This assignment is what brings up the per-system controls: a changed index raises
            // SelectedIndexChanged, which stores the value and calls SwitchPracticeSoftwareUI. If
            // the combo already shows this index, no event fires and visibility is left as it was.
            this.practiceSoftwareSystemComboBox.SelectedIndex = (int)this.Settings.PracticeSoftware;
            this.automationTimingComboBox.SelectedIndex = (int)this.Settings.AutomationTiming;
            this.dentrixSystemPathTextBox.Text = this.Settings.DentrixSystemPath;
            this.dentrixClipboardImportCheckBox.Checked = this.Settings.DentrixImportDocsViaClipboard;
            this.dentrixScannerConnectedCheckBox.Checked = this.Settings.DentrixIsScannerConnected;
            this.dentrixUseDatabaseCheckBox.Checked = this.Settings.DentrixUseDatabase;
            this.dentrixIsCanadianUserCheckBox.Checked = this.Settings.DentrixIsCanadianUser;
            this.dentrixBottomUpCheckBox.Checked = this.Settings.DentrixBottomUp;
            this.dentrixEnterpriseSystemPathTextBox.Text = this.Settings.DentrixEnterpriseSystemPath;
            // The designer starts the database panel hidden and the non-database panel shown,
            // which matches an unchecked box. A stored true raises CheckedChanged, and the handler
            // swaps the two panels.
            this.dentrixEnterpriseUseDatabaseCheckBox.Checked = this.Settings.DentrixEnterpriseUseDatabase;
            this.dentrixEnterpriseServerAddressTextBox.Text = this.Settings.DentrixEnterpriseServerAddress;
            this.dentrixEnterpriseHostAddressTextBox.Text = this.Settings.DentrixEnterpriseHostAddress;
            // The driver combo keeps the default editable style, so the setting may hold any text,
            // not just one of the two listed drivers.
            this.dentrixEnterpriseDatabaseDriverComboBox.Text = this.Settings.DentrixEnterpriseDatabaseDriver;
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.Checked = this.Settings.DentrixEnterpriseEnableDBMedicalAlerts;
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.Checked = this.Settings.DentrixEnterpriseEnableMedicalAlerts;
            this.dentrixEnterpriseEnablePatientPictureCheckBox.Checked = this.Settings.DentrixEnterpriseEnablePatientPicture;
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.Checked = this.Settings.DentrixEnterpriseExitOnSSNMatch;
            this.eaglesoftSystemPathTextBox.Text = this.Settings.EaglesoftSystemPath;
            this.eaglesoftDBServerTextBox.Text = this.Settings.EaglesoftDatabaseServer;
            this.eaglesoftDBPortTextBox.Text = this.Settings.EaglesoftDatabasePort;
            this.openDentalHostAddressTextBox.Text = this.Settings.OpenDentalHostAddress;
            this.openDentalHostPortTextBox.Text = this.Settings.OpenDentalHostPort;
            this.openDentalDatabaseTextBox.Text = this.Settings.OpenDentalDatabase;
            this.openDentalUsernameTextBox.Text = this.Settings.OpenDentalUsername;
            this.openDentalPasswordTextBox.Text = this.Settings.OpenDentalPassword;
            // The item is found by equality against the list filled in the constructor.
            this.savedDocumentFileTypeComboBox.SelectedItem = this.Settings.SavedDocumentFileType;
        }

        /// <summary>
        /// Lists the controls that belong to one practice system. As an iterator it runs nothing
        /// until enumerated, so an unknown value throws InvalidEnumArgumentException only then,
        /// inside MakeControlsVisible. Systems share controls: the path label goes with Dentrix,
        /// DentrixEnterprise and Eaglesoft; dentrixOptionsPanel with both Dentrix kinds; the two
        /// OpenDental panels with OpenDental and PracticeWeb; and otherOptionsPanel with EasyDental
        /// and Other.
        /// </summary>
        private IEnumerable<Control> GetPracticeControls(PracticeSoftware practiceSoftware)
        {
            switch (practiceSoftware)
            {
                case PracticeSoftware.Dentrix:
                    yield return this.practiceSoftwarePathLabel;
                    yield return this.dentrixSystemPathTextBox;
                    yield return this.selectDentrixSystemPathButton;
                    yield return this.dentrixOptionsPanel;
                    yield return this.dentrixAdditionalOptionsPanel;
                    break;
                case PracticeSoftware.DentrixEnterprise:
                    yield return this.practiceSoftwarePathLabel;
                    yield return this.dentrixEnterpriseSystemPathTextBox;
                    yield return this.selectDentrixEnterpriseSystemPathButton;
                    yield return this.dentrixOptionsPanel;
                    yield return this.dentrixEnterpriseOptionsPanel;
                    break;
                case PracticeSoftware.Eaglesoft:
                    yield return this.practiceSoftwarePathLabel;
                    yield return this.eaglesoftSystemPathTextBox;
                    yield return this.selectEaglesoftSystemPathButton;
                    yield return this.eaglesoftOptionsPanel;
                    break;
                case PracticeSoftware.OpenDental:
                    yield return this.openDentalHostOptionsPanel;
                    yield return this.openDentalDatabaseOptionsPanel;
                    break;
                case PracticeSoftware.PracticeWeb:
                    yield return this.openDentalHostOptionsPanel;
                    yield return this.openDentalDatabaseOptionsPanel;
                    break;
                case PracticeSoftware.EasyDental:
                    yield return this.otherOptionsPanel;
                    break;
                case PracticeSoftware.Other:
                    yield return this.otherOptionsPanel;
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(practiceSoftware), (int)practiceSoftware, typeof(PracticeSoftware));
            }
        }

        /// <summary>
        /// Shows only the selected system's controls, which the designer stacks in the same spots:
        /// the three path boxes at 56,46 and four lower panels at 6,281. Hiding the other systems
        /// first and showing the selected one last is needed because controls are shared. With
        /// Dentrix selected, the DentrixEnterprise pass hides dentrixOptionsPanel and the path
        /// label, and the final pass shows them again, so the opposite order would leave them
        /// hidden.
        /// </summary>
        private void SwitchPracticeSoftwareUI()
        {
            foreach (var practiceSoftware in (PracticeSoftware[])Enum.GetValues(typeof(PracticeSoftware)))
            {
                if (practiceSoftware != this.Settings.PracticeSoftware)
                {
                    MakeControlsVisible(this.GetPracticeControls(practiceSoftware), visible: false);
                }
            }

            MakeControlsVisible(this.GetPracticeControls(this.Settings.PracticeSoftware), visible: true);
        }

        /// <summary>
        /// Returns object[] because ComboBox.Items.AddRange takes objects; the entries are the enum
        /// member names as strings.
        /// </summary>
        private static object[] GetEnumNames(Type enumType)
        {
            return Enum.GetNames(enumType).Cast<object>().ToArray();
        }

        /// <summary>
        /// The foreach here is what actually runs the switch in GetPracticeControls.
        /// </summary>
        private static void MakeControlsVisible(IEnumerable<Control> controls, bool visible)
        {
            foreach (var control in controls)
            {
                control.Visible = visible;
            }
        }

        #endregion

        #region Event Handlers

        private void OnSelectExtractorButtonClick(object sender, EventArgs e)
        {
            // The dialog opens in the folder that holds the currently stored extractor.
            this.openExtractorFileDialog.InitialDirectory = Path.GetDirectoryName(this.Settings.ExtractorPath);

            // On cancel the setting is left alone. On OK only Settings is written, because this
            // handler does not touch the read-only path text box.
            if (this.openExtractorFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.Settings.ExtractorPath = this.openExtractorFileDialog.FileName;
            }
        }

        private void OnPracticeSoftwareComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is cast straight to the enum, relying on the position-to-value match set
            // up in the constructor. The value must be stored first, because
            // SwitchPracticeSoftwareUI reads Settings.PracticeSoftware, not the combo.
            this.Settings.PracticeSoftware = (PracticeSoftware)this.practiceSoftwareSystemComboBox.SelectedIndex;
            this.SwitchPracticeSoftwareUI();
        }

        private void OnLockMouseCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.LockMouseDuringImport = this.lockMouseCheckBox.Checked;
        }

        private void OnImportTimeoutNumericUpDownValueChanged(object sender, EventArgs e)
        {
            // DecimalPlaces stays at its default of 0, so the value is whole and the cast to int
            // drops nothing.
            this.Settings.ImportTimeoutSeconds = (int)this.importTimeoutNumericUpDown.Value;
        }

        private void OnAutomationTimingComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // This uses the same position-to-value match as the practice software combo.
            this.Settings.AutomationTiming = (AutomationTiming)this.automationTimingComboBox.SelectedIndex;
        }

        private void OnShouldEncryptPatientFilesOnSendCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.ShouldEncryptPatientFilesOnSend = this.shouldEncryptPatientFilesOnSendCheckBox.Checked;
        }

        private void OnShouldDeletePatientFilesOnCompletionCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.ShouldDeletePatientFilesOnCompletion = this.shouldDeletePatientFilesOnCompletionCheckBox.Checked;
        }

        private void OnSelectDentrixSystemPathButtonClick(object sender, EventArgs e)
        {
            // The three system-path buttons share one folder dialog, so SelectedPath is reset from
            // this system's setting each time rather than keeping the folder last picked for
            // another system.
            this.folderBrowserDialog.SelectedPath = this.Settings.DentrixSystemPath;

            if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.Settings.DentrixSystemPath = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void OnDentrixClipboardImportCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixImportDocsViaClipboard = this.dentrixClipboardImportCheckBox.Checked;
        }

        private void OnDentrixScannerConnectedCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixIsScannerConnected = this.dentrixScannerConnectedCheckBox.Checked;
        }

        private void OnDentrixUseDatabaseCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixUseDatabase = this.dentrixUseDatabaseCheckBox.Checked;
        }

        private void OnDentrixIsCanadianUserCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixIsCanadianUser = this.dentrixIsCanadianUserCheckBox.Checked;
        }

        private void OnDentrixBottomUpCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixBottomUp = this.dentrixBottomUpCheckBox.Checked;
        }

        private void OnSelectDentrixEnterpriseSystemPathButtonClick(object sender, EventArgs e)
        {
            this.folderBrowserDialog.SelectedPath = this.Settings.DentrixEnterpriseSystemPath;

            if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.Settings.DentrixEnterpriseSystemPath = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void OnDentrixEnterpriseUseDatabaseCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixEnterpriseUseDatabase = this.dentrixEnterpriseUseDatabaseCheckBox.Checked;
            // Keeps the two panels, which sit at the same spot inside
            // dentrixEnterpriseOptionsPanel, in step with the stored flag. When it is checked the
            // connection fields show; otherwise the alert and picture options show.
            dentrixEnterpriseDatabaseOptionsPanel.Visible = this.Settings.DentrixEnterpriseUseDatabase;
            dentrixEnterpriseNonDatabaseOptionsPanel.Visible = !this.Settings.DentrixEnterpriseUseDatabase;
        }

        private void OnDentrixEnterpriseServerAddressTextBoxTextChanged(object sender, EventArgs e)
        {
            // TextChanged fires on every keystroke, so the setting follows each edit, including
            // partly typed values.
            this.Settings.DentrixEnterpriseServerAddress = this.dentrixEnterpriseServerAddressTextBox.Text;
        }

        private void OnDentrixEnterpriseHostAddressTextBoxTextChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixEnterpriseHostAddress = this.dentrixEnterpriseHostAddressTextBox.Text;
        }

        private void OnDentrixEnterpriseDatabaseDriverComboBoxTextChanged(object sender, EventArgs e)
        {
            // TextChanged catches typed driver names as well as picks from the list.
            this.Settings.DentrixEnterpriseDatabaseDriver = this.dentrixEnterpriseDatabaseDriverComboBox.Text;
        }

        private void OnDentrixEnterpriseEnableDBMedicalAlertsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixEnterpriseEnableDBMedicalAlerts = this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.Checked;
        }

        private void OnDentrixEnterpriseEnableMedicalAlertsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixEnterpriseEnableMedicalAlerts = this.dentrixEnterpriseEnableMedicalAlertsCheckBox.Checked;
        }

        private void OnDentrixEnterpriseEnablePatientPictureCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixEnterpriseEnablePatientPicture = this.dentrixEnterpriseEnablePatientPictureCheckBox.Checked;
        }

        private void OnDentrixEnterpriseExitOnSSNMatchCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.Settings.DentrixEnterpriseExitOnSSNMatch = this.dentrixEnterpriseExitOnSSNMatchCheckBox.Checked;
        }

        private void OnSelectEaglesoftSystemPathButtonClick(object sender, EventArgs e)
        {
            this.folderBrowserDialog.SelectedPath = this.Settings.EaglesoftSystemPath;

            if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.Settings.EaglesoftSystemPath = this.folderBrowserDialog.SelectedPath;
            }
        }

        private void OnEaglesoftDBServerTextBoxTextChanged(object sender, EventArgs e)
        {
            this.Settings.EaglesoftDatabaseServer = this.eaglesoftDBServerTextBox.Text;
        }

        private void OnEaglesoftDBPortTextBoxTextChanged(object sender, EventArgs e)
        {
            this.Settings.EaglesoftDatabasePort = this.eaglesoftDBPortTextBox.Text;
        }

        private void OnOpenDentalHostAddressTextBoxTextChanged(object sender, EventArgs e)
        {
            this.Settings.OpenDentalHostAddress = this.openDentalHostAddressTextBox.Text;
        }

        private void OnOpenDentalHostPortTextBoxTextChanged(object sender, EventArgs e)
        {
            this.Settings.OpenDentalHostPort = this.openDentalHostPortTextBox.Text;
        }

        private void OnOpenDentalDatabaseTextBoxTextChanged(object sender, EventArgs e)
        {
            this.Settings.OpenDentalDatabase = this.openDentalDatabaseTextBox.Text;
        }

        private void OnOpenDentalUsernameTextBoxTextChanged(object sender, EventArgs e)
        {
            this.Settings.OpenDentalUsername = this.openDentalUsernameTextBox.Text;
        }

        private void OnOpenDentalPasswordTextBoxTextChanged(object sender, EventArgs e)
        {
            // The box only masks what is shown, and the text goes to Settings as typed.
            this.Settings.OpenDentalPassword = this.openDentalPasswordTextBox.Text;
        }

        private void OnSavedDocumentFileTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // The setting receives the item's ToString text, not the item object itself.
            this.Settings.SavedDocumentFileType = this.savedDocumentFileTypeComboBox.SelectedItem.ToString();
        }

        #endregion
    }
}
