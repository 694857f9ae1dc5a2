namespace VelnoRa.Common.ExtractAndImport
{
    partial class ExtractAndImportSettingsEditor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.Windows.Forms.Label extractorPathLabel;
            this.extractorPathTextBox = new System.Windows.Forms.TextBox();
            this.selectExtractorButton = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.openExtractorFileDialog = new System.Windows.Forms.OpenFileDialog();
            System.Windows.Forms.GroupBox practiceSoftwareGroupBox;
            this.selectEaglesoftSystemPathButton = new System.Windows.Forms.Button();
            this.eaglesoftSystemPathTextBox = new System.Windows.Forms.TextBox();
            this.selectDentrixSystemPathButton = new System.Windows.Forms.Button();
            this.dentrixEnterpriseSystemPathTextBox = new System.Windows.Forms.TextBox();
            this.selectDentrixEnterpriseSystemPathButton = new System.Windows.Forms.Button();
            this.dentrixSystemPathTextBox = new System.Windows.Forms.TextBox();
            this.practiceSoftwarePathLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label practiceSoftwareSystemLabel;
            this.practiceSoftwareSystemComboBox = new System.Windows.Forms.ComboBox();
            this.dentrixOptionsPanel = new System.Windows.Forms.Panel();
            this.dentrixScannerConnectedCheckBox = new System.Windows.Forms.CheckBox();
            this.dentrixClipboardImportCheckBox = new System.Windows.Forms.CheckBox();
            this.eaglesoftOptionsPanel = new System.Windows.Forms.Panel();
            System.Windows.Forms.Label eaglesoftDBPortLabel;
            this.eaglesoftDBPortTextBox = new System.Windows.Forms.TextBox();
            this.eaglesoftDBServerTextBox = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label eaglesoftDBServerLabel;
            System.Windows.Forms.Label timeoutLabel;
            System.Windows.Forms.Label secondsLabel;
            this.lockMouseCheckBox = new System.Windows.Forms.CheckBox();
            this.importTimeoutNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.dentrixEnterpriseOptionsPanel = new System.Windows.Forms.Panel();
            this.dentrixEnterpriseUseDatabaseCheckBox = new System.Windows.Forms.CheckBox();
            this.dentrixEnterpriseDatabaseOptionsPanel = new System.Windows.Forms.Panel();
            this.dentrixEnterpriseExitOnSSNMatchCheckBox = new System.Windows.Forms.CheckBox();
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox = new System.Windows.Forms.CheckBox();
            this.dentrixEnterpriseServerAddressTextBox = new System.Windows.Forms.TextBox();
            this.dentrixEnterpriseServerAddressLabel = new System.Windows.Forms.Label();
            this.dentrixEnterpriseDatabaseDriverComboBox = new System.Windows.Forms.ComboBox();
            this.dentrixEnterpriseDatabaseDriverLabel = new System.Windows.Forms.Label();
            this.dentrixEnterpriseHostAddressLabel = new System.Windows.Forms.Label();
            this.dentrixEnterpriseHostAddressTextBox = new System.Windows.Forms.TextBox();
            this.dentrixEnterpriseNonDatabaseOptionsPanel = new System.Windows.Forms.Panel();
            this.dentrixEnterpriseEnablePatientPictureCheckBox = new System.Windows.Forms.CheckBox();
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox = new System.Windows.Forms.CheckBox();
            this.otherOptionsPanel = new System.Windows.Forms.Panel();
            this.savedDocumentFileTypeComboBox = new System.Windows.Forms.ComboBox();
            this.savedDocumentFileTypeLabel = new System.Windows.Forms.Label();
            this.shouldDeletePatientFilesOnCompletionCheckBox = new System.Windows.Forms.CheckBox();
            this.shouldEncryptPatientFilesOnSendCheckBox = new System.Windows.Forms.CheckBox();
            this.openDentalHostOptionsPanel = new System.Windows.Forms.Panel();
            System.Windows.Forms.Label openDentalHostPortLabel;
            this.openDentalHostPortTextBox = new System.Windows.Forms.TextBox();
            this.openDentalHostAddressTextBox = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label openDentalHostAddressLabel;
            this.openDentalDatabaseOptionsPanel = new System.Windows.Forms.Panel();
            this.openDentalPasswordTextBox = new System.Windows.Forms.TextBox();
            this.openDentalUsernameTextBox = new System.Windows.Forms.TextBox();
            this.openDentalDatabaseTextBox = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label openDentalPasswordLabel;
            System.Windows.Forms.Label openDentalUsernameLabel;
            System.Windows.Forms.Label openDentalDatabaseLabel;
            System.Windows.Forms.Label automationTimingLabel;
            this.automationTimingComboBox = new System.Windows.Forms.ComboBox();
            this.dentrixAdditionalOptionsPanel = new System.Windows.Forms.Panel();
            this.dentrixIsCanadianUserCheckBox = new System.Windows.Forms.CheckBox();
            this.dentrixUseDatabaseCheckBox = new System.Windows.Forms.CheckBox();
            this.dentrixBottomUpCheckBox = new System.Windows.Forms.CheckBox();
            extractorPathLabel = new System.Windows.Forms.Label();
            practiceSoftwareGroupBox = new System.Windows.Forms.GroupBox();
            practiceSoftwareSystemLabel = new System.Windows.Forms.Label();
            eaglesoftDBPortLabel = new System.Windows.Forms.Label();
            eaglesoftDBServerLabel = new System.Windows.Forms.Label();
            timeoutLabel = new System.Windows.Forms.Label();
            secondsLabel = new System.Windows.Forms.Label();
            openDentalHostPortLabel = new System.Windows.Forms.Label();
            openDentalHostAddressLabel = new System.Windows.Forms.Label();
            openDentalPasswordLabel = new System.Windows.Forms.Label();
            openDentalUsernameLabel = new System.Windows.Forms.Label();
            openDentalDatabaseLabel = new System.Windows.Forms.Label();
            automationTimingLabel = new System.Windows.Forms.Label();
            practiceSoftwareGroupBox.SuspendLayout();
            this.dentrixOptionsPanel.SuspendLayout();
            this.eaglesoftOptionsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.importTimeoutNumericUpDown)).BeginInit();
            this.dentrixEnterpriseOptionsPanel.SuspendLayout();
            this.dentrixEnterpriseDatabaseOptionsPanel.SuspendLayout();
            this.dentrixEnterpriseNonDatabaseOptionsPanel.SuspendLayout();
            this.otherOptionsPanel.SuspendLayout();
            this.openDentalHostOptionsPanel.SuspendLayout();
            this.openDentalDatabaseOptionsPanel.SuspendLayout();
            this.dentrixAdditionalOptionsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // extractorPathLabel
            // 
            extractorPathLabel.AutoSize = true;
            extractorPathLabel.Location = new System.Drawing.Point(3, 136);
            extractorPathLabel.Name = "extractorPathLabel";
            extractorPathLabel.Size = new System.Drawing.Size(78, 13);
            extractorPathLabel.TabIndex = 0;
            extractorPathLabel.Text = "Form filler path:";
            // 
            // extractorPathTextBox
            // 
            this.extractorPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.extractorPathTextBox.Location = new System.Drawing.Point(99, 133);
            this.extractorPathTextBox.Name = "extractorPathTextBox";
            this.extractorPathTextBox.ReadOnly = true;
            this.extractorPathTextBox.Size = new System.Drawing.Size(309, 20);
            this.extractorPathTextBox.TabIndex = 0;
            // 
            // selectExtractorButton
            // 
            this.selectExtractorButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.selectExtractorButton.Location = new System.Drawing.Point(411, 131);
            this.selectExtractorButton.Name = "selectExtractorButton";
            this.selectExtractorButton.Size = new System.Drawing.Size(25, 23);
            this.selectExtractorButton.TabIndex = 1;
            this.selectExtractorButton.Text = "...";
            this.selectExtractorButton.UseVisualStyleBackColor = true;
            this.selectExtractorButton.Click += new System.EventHandler(this.OnSelectExtractorButtonClick);
            // 
            // folderBrowserDialog
            // 
            // 
            // openExtractorFileDialog
            // 
            this.openExtractorFileDialog.DefaultExt = "exe";
            this.openExtractorFileDialog.Filter = "Programs (*.exe)|*.exe";
            this.openExtractorFileDialog.Title = "Select extractor program";
            // 
            // practiceSoftwareGroupBox
            // 
            practiceSoftwareGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            practiceSoftwareGroupBox.Controls.Add(this.selectEaglesoftSystemPathButton);
            practiceSoftwareGroupBox.Controls.Add(this.eaglesoftSystemPathTextBox);
            practiceSoftwareGroupBox.Controls.Add(this.selectDentrixSystemPathButton);
            practiceSoftwareGroupBox.Controls.Add(this.dentrixEnterpriseSystemPathTextBox);
            practiceSoftwareGroupBox.Controls.Add(this.selectDentrixEnterpriseSystemPathButton);
            practiceSoftwareGroupBox.Controls.Add(this.dentrixSystemPathTextBox);
            practiceSoftwareGroupBox.Controls.Add(this.practiceSoftwarePathLabel);
            practiceSoftwareGroupBox.Controls.Add(practiceSoftwareSystemLabel);
            practiceSoftwareGroupBox.Controls.Add(this.practiceSoftwareSystemComboBox);
            practiceSoftwareGroupBox.Location = new System.Drawing.Point(6, 3);
            practiceSoftwareGroupBox.Name = "practiceSoftwareGroupBox";
            practiceSoftwareGroupBox.Size = new System.Drawing.Size(491, 72);
            practiceSoftwareGroupBox.TabIndex = 0;
            practiceSoftwareGroupBox.TabStop = false;
            practiceSoftwareGroupBox.Text = "Practice Software";
            // 
            // selectEaglesoftSystemPathButton
            // 
            this.selectEaglesoftSystemPathButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.selectEaglesoftSystemPathButton.Location = new System.Drawing.Point(460, 44);
            this.selectEaglesoftSystemPathButton.Name = "selectEaglesoftSystemPathButton";
            this.selectEaglesoftSystemPathButton.Size = new System.Drawing.Size(25, 23);
            this.selectEaglesoftSystemPathButton.TabIndex = 2;
            this.selectEaglesoftSystemPathButton.Text = "...";
            this.selectEaglesoftSystemPathButton.UseVisualStyleBackColor = true;
            this.selectEaglesoftSystemPathButton.Visible = false;
            this.selectEaglesoftSystemPathButton.Click += new System.EventHandler(this.OnSelectEaglesoftSystemPathButtonClick);
            // 
            // eaglesoftSystemPathTextBox
            // 
            this.eaglesoftSystemPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eaglesoftSystemPathTextBox.Location = new System.Drawing.Point(56, 46);
            this.eaglesoftSystemPathTextBox.Name = "eaglesoftSystemPathTextBox";
            this.eaglesoftSystemPathTextBox.ReadOnly = true;
            this.eaglesoftSystemPathTextBox.Size = new System.Drawing.Size(398, 20);
            this.eaglesoftSystemPathTextBox.TabIndex = 1;
            this.eaglesoftSystemPathTextBox.Visible = false;
            // 
            // selectDentrixSystemPathButton
            // 
            this.selectDentrixSystemPathButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.selectDentrixSystemPathButton.Location = new System.Drawing.Point(460, 44);
            this.selectDentrixSystemPathButton.Name = "selectDentrixSystemPathButton";
            this.selectDentrixSystemPathButton.Size = new System.Drawing.Size(25, 23);
            this.selectDentrixSystemPathButton.TabIndex = 6;
            this.selectDentrixSystemPathButton.Text = "...";
            this.selectDentrixSystemPathButton.UseVisualStyleBackColor = true;
            this.selectDentrixSystemPathButton.Visible = false;
            this.selectDentrixSystemPathButton.Click += new System.EventHandler(this.OnSelectDentrixSystemPathButtonClick);
            // 
            // dentrixEnterpriseSystemPathTextBox
            // 
            this.dentrixEnterpriseSystemPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixEnterpriseSystemPathTextBox.Location = new System.Drawing.Point(56, 46);
            this.dentrixEnterpriseSystemPathTextBox.Name = "dentrixEnterpriseSystemPathTextBox";
            this.dentrixEnterpriseSystemPathTextBox.ReadOnly = true;
            this.dentrixEnterpriseSystemPathTextBox.Size = new System.Drawing.Size(398, 20);
            this.dentrixEnterpriseSystemPathTextBox.TabIndex = 5;
            this.dentrixEnterpriseSystemPathTextBox.Visible = false;
            // 
            // selectDentrixEnterpriseSystemPathButton
            // 
            this.selectDentrixEnterpriseSystemPathButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.selectDentrixEnterpriseSystemPathButton.Location = new System.Drawing.Point(460, 44);
            this.selectDentrixEnterpriseSystemPathButton.Name = "selectDentrixEnterpriseSystemPathButton";
            this.selectDentrixEnterpriseSystemPathButton.Size = new System.Drawing.Size(25, 23);
            this.selectDentrixEnterpriseSystemPathButton.TabIndex = 6;
            this.selectDentrixEnterpriseSystemPathButton.Text = "...";
            this.selectDentrixEnterpriseSystemPathButton.UseVisualStyleBackColor = true;
            this.selectDentrixEnterpriseSystemPathButton.Visible = false;
            this.selectDentrixEnterpriseSystemPathButton.Click += new System.EventHandler(this.OnSelectDentrixEnterpriseSystemPathButtonClick);
            // 
            // dentrixSystemPathTextBox
            // 
            this.dentrixSystemPathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixSystemPathTextBox.Location = new System.Drawing.Point(56, 46);
            this.dentrixSystemPathTextBox.Name = "dentrixSystemPathTextBox";
            this.dentrixSystemPathTextBox.ReadOnly = true;
            this.dentrixSystemPathTextBox.Size = new System.Drawing.Size(398, 20);
            this.dentrixSystemPathTextBox.TabIndex = 5;
            this.dentrixSystemPathTextBox.Visible = false;
            // 
            // practiceSoftwarePathLabel
            // 
            this.practiceSoftwarePathLabel.AutoSize = true;
            this.practiceSoftwarePathLabel.Location = new System.Drawing.Point(18, 49);
            this.practiceSoftwarePathLabel.Name = "practiceSoftwarePathLabel";
            this.practiceSoftwarePathLabel.Size = new System.Drawing.Size(32, 13);
            this.practiceSoftwarePathLabel.TabIndex = 4;
            this.practiceSoftwarePathLabel.Text = "Path:";
            // 
            // practiceSoftwareSystemLabel
            // 
            practiceSoftwareSystemLabel.AutoSize = true;
            practiceSoftwareSystemLabel.Location = new System.Drawing.Point(6, 22);
            practiceSoftwareSystemLabel.Name = "practiceSoftwareSystemLabel";
            practiceSoftwareSystemLabel.Size = new System.Drawing.Size(44, 13);
            practiceSoftwareSystemLabel.TabIndex = 1;
            practiceSoftwareSystemLabel.Text = "System:";
            // 
            // practiceSoftwareSystemComboBox
            // 
            this.practiceSoftwareSystemComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.practiceSoftwareSystemComboBox.FormattingEnabled = true;
            this.practiceSoftwareSystemComboBox.Location = new System.Drawing.Point(56, 19);
            this.practiceSoftwareSystemComboBox.Name = "practiceSoftwareSystemComboBox";
            this.practiceSoftwareSystemComboBox.Size = new System.Drawing.Size(121, 21);
            this.practiceSoftwareSystemComboBox.TabIndex = 0;
            this.practiceSoftwareSystemComboBox.SelectedIndexChanged += new System.EventHandler(this.OnPracticeSoftwareComboBoxSelectedIndexChanged);
            // 
            // dentrixOptionsPanel
            // 
            this.dentrixOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixOptionsPanel.Controls.Add(this.dentrixScannerConnectedCheckBox);
            this.dentrixOptionsPanel.Controls.Add(this.dentrixClipboardImportCheckBox);
            this.dentrixOptionsPanel.Location = new System.Drawing.Point(6, 81);
            this.dentrixOptionsPanel.Name = "dentrixOptionsPanel";
            this.dentrixOptionsPanel.Size = new System.Drawing.Size(491, 46);
            this.dentrixOptionsPanel.TabIndex = 1;
            this.dentrixOptionsPanel.Visible = false;
            // 
            // dentrixScannerConnectedCheckBox
            // 
            this.dentrixScannerConnectedCheckBox.AutoSize = true;
            this.dentrixScannerConnectedCheckBox.Location = new System.Drawing.Point(0, 23);
            this.dentrixScannerConnectedCheckBox.Name = "dentrixScannerConnectedCheckBox";
            this.dentrixScannerConnectedCheckBox.Size = new System.Drawing.Size(121, 17);
            this.dentrixScannerConnectedCheckBox.TabIndex = 1;
            this.dentrixScannerConnectedCheckBox.Text = "Scanner Connected";
            this.dentrixScannerConnectedCheckBox.UseVisualStyleBackColor = true;
            this.dentrixScannerConnectedCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixScannerConnectedCheckBoxCheckedChanged);
            // 
            // dentrixClipboardImportCheckBox
            // 
            this.dentrixClipboardImportCheckBox.AutoSize = true;
            this.dentrixClipboardImportCheckBox.Location = new System.Drawing.Point(0, 0);
            this.dentrixClipboardImportCheckBox.Name = "dentrixClipboardImportCheckBox";
            this.dentrixClipboardImportCheckBox.Size = new System.Drawing.Size(102, 17);
            this.dentrixClipboardImportCheckBox.TabIndex = 0;
            this.dentrixClipboardImportCheckBox.Text = "Clipboard Import";
            this.dentrixClipboardImportCheckBox.UseVisualStyleBackColor = true;
            this.dentrixClipboardImportCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixClipboardImportCheckBoxCheckedChanged);
            // 
            // eaglesoftOptionsPanel
            // 
            this.eaglesoftOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eaglesoftOptionsPanel.Controls.Add(eaglesoftDBPortLabel);
            this.eaglesoftOptionsPanel.Controls.Add(this.eaglesoftDBPortTextBox);
            this.eaglesoftOptionsPanel.Controls.Add(this.eaglesoftDBServerTextBox);
            this.eaglesoftOptionsPanel.Controls.Add(eaglesoftDBServerLabel);
            this.eaglesoftOptionsPanel.Location = new System.Drawing.Point(6, 81);
            this.eaglesoftOptionsPanel.Name = "eaglesoftOptionsPanel";
            this.eaglesoftOptionsPanel.Size = new System.Drawing.Size(491, 46);
            this.eaglesoftOptionsPanel.TabIndex = 2;
            this.eaglesoftOptionsPanel.Visible = false;
            // 
            // eaglesoftDBPortLabel
            // 
            eaglesoftDBPortLabel.AutoSize = true;
            eaglesoftDBPortLabel.Location = new System.Drawing.Point(-3, 29);
            eaglesoftDBPortLabel.Name = "eaglesoftDBPortLabel";
            eaglesoftDBPortLabel.Size = new System.Drawing.Size(78, 13);
            eaglesoftDBPortLabel.TabIndex = 3;
            eaglesoftDBPortLabel.Text = "Database Port:";
            // 
            // eaglesoftDBPortTextBox
            // 
            this.eaglesoftDBPortTextBox.Location = new System.Drawing.Point(93, 26);
            this.eaglesoftDBPortTextBox.Name = "eaglesoftDBPortTextBox";
            this.eaglesoftDBPortTextBox.Size = new System.Drawing.Size(50, 20);
            this.eaglesoftDBPortTextBox.TabIndex = 1;
            this.eaglesoftDBPortTextBox.TextChanged += new System.EventHandler(this.OnEaglesoftDBPortTextBoxTextChanged);
            // 
            // eaglesoftDBServerTextBox
            // 
            this.eaglesoftDBServerTextBox.Location = new System.Drawing.Point(93, 0);
            this.eaglesoftDBServerTextBox.Name = "eaglesoftDBServerTextBox";
            this.eaglesoftDBServerTextBox.Size = new System.Drawing.Size(200, 20);
            this.eaglesoftDBServerTextBox.TabIndex = 0;
            this.eaglesoftDBServerTextBox.TextChanged += new System.EventHandler(this.OnEaglesoftDBServerTextBoxTextChanged);
            // 
            // eaglesoftDBServerLabel
            // 
            eaglesoftDBServerLabel.AutoSize = true;
            eaglesoftDBServerLabel.Location = new System.Drawing.Point(-3, 3);
            eaglesoftDBServerLabel.Name = "eaglesoftDBServerLabel";
            eaglesoftDBServerLabel.Size = new System.Drawing.Size(90, 13);
            eaglesoftDBServerLabel.TabIndex = 0;
            eaglesoftDBServerLabel.Text = "Database Server:";
            // 
            // timeoutLabel
            // 
            timeoutLabel.AutoSize = true;
            timeoutLabel.Location = new System.Drawing.Point(3, 230);
            timeoutLabel.Name = "timeoutLabel";
            timeoutLabel.Size = new System.Drawing.Size(80, 13);
            timeoutLabel.TabIndex = 8;
            timeoutLabel.Text = "Import Timeout:";
            // 
            // secondsLabel
            // 
            secondsLabel.AutoSize = true;
            secondsLabel.Location = new System.Drawing.Point(150, 229);
            secondsLabel.Name = "secondsLabel";
            secondsLabel.Size = new System.Drawing.Size(47, 13);
            secondsLabel.TabIndex = 10;
            secondsLabel.Text = "seconds";
            // 
            // lockMouseCheckBox
            // 
            this.lockMouseCheckBox.AutoSize = true;
            this.lockMouseCheckBox.Location = new System.Drawing.Point(6, 205);
            this.lockMouseCheckBox.Name = "lockMouseCheckBox";
            this.lockMouseCheckBox.Size = new System.Drawing.Size(147, 17);
            this.lockMouseCheckBox.TabIndex = 9;
            this.lockMouseCheckBox.Text = "Lock mouse during import";
            this.lockMouseCheckBox.UseVisualStyleBackColor = true;
            this.lockMouseCheckBox.CheckedChanged += new System.EventHandler(this.OnLockMouseCheckBoxCheckedChanged);
            // 
            // importTimeoutNumericUpDown
            // 
            this.importTimeoutNumericUpDown.Location = new System.Drawing.Point(96, 228);
            this.importTimeoutNumericUpDown.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.importTimeoutNumericUpDown.Name = "importTimeoutNumericUpDown";
            this.importTimeoutNumericUpDown.Size = new System.Drawing.Size(50, 20);
            this.importTimeoutNumericUpDown.TabIndex = 10;
            this.importTimeoutNumericUpDown.ValueChanged += new System.EventHandler(this.OnImportTimeoutNumericUpDownValueChanged);
            // 
            // dentrixEnterpriseOptionsPanel
            // 
            this.dentrixEnterpriseOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixEnterpriseOptionsPanel.Controls.Add(this.dentrixEnterpriseUseDatabaseCheckBox);
            this.dentrixEnterpriseOptionsPanel.Controls.Add(this.dentrixEnterpriseDatabaseOptionsPanel);
            this.dentrixEnterpriseOptionsPanel.Controls.Add(this.dentrixEnterpriseNonDatabaseOptionsPanel);
            this.dentrixEnterpriseOptionsPanel.Location = new System.Drawing.Point(6, 281);
            this.dentrixEnterpriseOptionsPanel.Name = "dentrixEnterpriseOptionsPanel";
            this.dentrixEnterpriseOptionsPanel.Size = new System.Drawing.Size(491, 157);
            this.dentrixEnterpriseOptionsPanel.TabIndex = 15;
            // 
            // dentrixEnterpriseUseDatabaseCheckBox
            // 
            this.dentrixEnterpriseUseDatabaseCheckBox.AutoSize = true;
            this.dentrixEnterpriseUseDatabaseCheckBox.Location = new System.Drawing.Point(0, 4);
            this.dentrixEnterpriseUseDatabaseCheckBox.Name = "dentrixEnterpriseUseDatabaseCheckBox";
            this.dentrixEnterpriseUseDatabaseCheckBox.Size = new System.Drawing.Size(163, 17);
            this.dentrixEnterpriseUseDatabaseCheckBox.TabIndex = 0;
            this.dentrixEnterpriseUseDatabaseCheckBox.Text = "Use database to Read/Write";
            this.dentrixEnterpriseUseDatabaseCheckBox.UseVisualStyleBackColor = true;
            this.dentrixEnterpriseUseDatabaseCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixEnterpriseUseDatabaseCheckBoxCheckedChanged);
            // 
            // dentrixEnterpriseDatabaseOptionsPanel
            // 
            this.dentrixEnterpriseDatabaseOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixEnterpriseDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseExitOnSSNMatchCheckBox);
            this.dentrixEnterpriseDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox);
            this.dentrixEnterpriseDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseServerAddressTextBox);
            this.dentrixEnterpriseDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseServerAddressLabel);
            this.dentrixEnterpriseDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseDatabaseDriverComboBox);
            this.dentrixEnterpriseDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseDatabaseDriverLabel);
            this.dentrixEnterpriseDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseHostAddressLabel);
            this.dentrixEnterpriseDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseHostAddressTextBox);
            this.dentrixEnterpriseDatabaseOptionsPanel.Location = new System.Drawing.Point(0, 27);
            this.dentrixEnterpriseDatabaseOptionsPanel.Name = "dentrixEnterpriseDatabaseOptionsPanel";
            this.dentrixEnterpriseDatabaseOptionsPanel.Size = new System.Drawing.Size(491, 135);
            this.dentrixEnterpriseDatabaseOptionsPanel.TabIndex = 2;
            this.dentrixEnterpriseDatabaseOptionsPanel.Visible = false;
            // 
            // dentrixEnterpriseExitOnSSNMatchCheckBox
            // 
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.AutoSize = true;
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.Location = new System.Drawing.Point(0, 105);
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.Name = "dentrixEnterpriseExitOnSSNMatchCheckBox";
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.Size = new System.Drawing.Size(115, 17);
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.TabIndex = 5;
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.Text = "Exit on SSN match";
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.UseVisualStyleBackColor = true;
            this.dentrixEnterpriseExitOnSSNMatchCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixEnterpriseExitOnSSNMatchCheckBoxCheckedChanged);
            // 
            // dentrixEnterpriseEnableDBMedicalAlertsCheckBox
            // 
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.AutoSize = true;
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.Location = new System.Drawing.Point(0, 82);
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.Name = "dentrixEnterpriseEnableDBMedicalAlertsCheckBox";
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.Size = new System.Drawing.Size(146, 17);
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.TabIndex = 3;
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.Text = "Enable DB Medical Alerts";
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.UseVisualStyleBackColor = true;
            this.dentrixEnterpriseEnableDBMedicalAlertsCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixEnterpriseEnableDBMedicalAlertsCheckBoxCheckedChanged);
            // 
            // dentrixEnterpriseServerAddressTextBox
            // 
            this.dentrixEnterpriseServerAddressTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixEnterpriseServerAddressTextBox.Location = new System.Drawing.Point(93, 3);
            this.dentrixEnterpriseServerAddressTextBox.Name = "dentrixEnterpriseServerAddressTextBox";
            this.dentrixEnterpriseServerAddressTextBox.Size = new System.Drawing.Size(309, 20);
            this.dentrixEnterpriseServerAddressTextBox.TabIndex = 0;
            this.dentrixEnterpriseServerAddressTextBox.TextChanged += new System.EventHandler(this.OnDentrixEnterpriseServerAddressTextBoxTextChanged);
            // 
            // dentrixEnterpriseServerAddressLabel
            // 
            this.dentrixEnterpriseServerAddressLabel.AutoSize = true;
            this.dentrixEnterpriseServerAddressLabel.Location = new System.Drawing.Point(-3, 6);
            this.dentrixEnterpriseServerAddressLabel.Name = "dentrixEnterpriseServerAddressLabel";
            this.dentrixEnterpriseServerAddressLabel.Size = new System.Drawing.Size(87, 13);
            this.dentrixEnterpriseServerAddressLabel.TabIndex = 4;
            this.dentrixEnterpriseServerAddressLabel.Text = "Server Name/IP:";
            // 
            // dentrixEnterpriseDatabaseDriverComboBox
            // 
            this.dentrixEnterpriseDatabaseDriverComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixEnterpriseDatabaseDriverComboBox.FormattingEnabled = true;
            this.dentrixEnterpriseDatabaseDriverComboBox.Items.AddRange(new object[] {
            "SQL Server Native Client 10.0",
            "SQL Server"});
            this.dentrixEnterpriseDatabaseDriverComboBox.Location = new System.Drawing.Point(93, 55);
            this.dentrixEnterpriseDatabaseDriverComboBox.Name = "dentrixEnterpriseDatabaseDriverComboBox";
            this.dentrixEnterpriseDatabaseDriverComboBox.Size = new System.Drawing.Size(309, 21);
            this.dentrixEnterpriseDatabaseDriverComboBox.TabIndex = 2;
            this.dentrixEnterpriseDatabaseDriverComboBox.TextChanged += new System.EventHandler(this.OnDentrixEnterpriseDatabaseDriverComboBoxTextChanged);
            // 
            // dentrixEnterpriseDatabaseDriverLabel
            // 
            this.dentrixEnterpriseDatabaseDriverLabel.AutoSize = true;
            this.dentrixEnterpriseDatabaseDriverLabel.Location = new System.Drawing.Point(-3, 58);
            this.dentrixEnterpriseDatabaseDriverLabel.Name = "dentrixEnterpriseDatabaseDriverLabel";
            this.dentrixEnterpriseDatabaseDriverLabel.Size = new System.Drawing.Size(87, 13);
            this.dentrixEnterpriseDatabaseDriverLabel.TabIndex = 2;
            this.dentrixEnterpriseDatabaseDriverLabel.Text = "Database Driver:";
            // 
            // dentrixEnterpriseHostAddressLabel
            // 
            this.dentrixEnterpriseHostAddressLabel.AutoSize = true;
            this.dentrixEnterpriseHostAddressLabel.Location = new System.Drawing.Point(-3, 32);
            this.dentrixEnterpriseHostAddressLabel.Name = "dentrixEnterpriseHostAddressLabel";
            this.dentrixEnterpriseHostAddressLabel.Size = new System.Drawing.Size(73, 13);
            this.dentrixEnterpriseHostAddressLabel.TabIndex = 1;
            this.dentrixEnterpriseHostAddressLabel.Text = "Host Address:";
            // 
            // dentrixEnterpriseHostAddressTextBox
            // 
            this.dentrixEnterpriseHostAddressTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixEnterpriseHostAddressTextBox.Location = new System.Drawing.Point(93, 29);
            this.dentrixEnterpriseHostAddressTextBox.Name = "dentrixEnterpriseHostAddressTextBox";
            this.dentrixEnterpriseHostAddressTextBox.Size = new System.Drawing.Size(309, 20);
            this.dentrixEnterpriseHostAddressTextBox.TabIndex = 1;
            this.dentrixEnterpriseHostAddressTextBox.TextChanged += new System.EventHandler(this.OnDentrixEnterpriseHostAddressTextBoxTextChanged);
            // 
            // dentrixEnterpriseNonDatabaseOptionsPanel
            // 
            this.dentrixEnterpriseNonDatabaseOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dentrixEnterpriseNonDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseEnablePatientPictureCheckBox);
            this.dentrixEnterpriseNonDatabaseOptionsPanel.Controls.Add(this.dentrixEnterpriseEnableMedicalAlertsCheckBox);
            this.dentrixEnterpriseNonDatabaseOptionsPanel.Location = new System.Drawing.Point(0, 27);
            this.dentrixEnterpriseNonDatabaseOptionsPanel.Name = "dentrixEnterpriseNonDatabaseOptionsPanel";
            this.dentrixEnterpriseNonDatabaseOptionsPanel.Size = new System.Drawing.Size(491, 105);
            this.dentrixEnterpriseNonDatabaseOptionsPanel.TabIndex = 1;
            // 
            // dentrixEnterpriseEnablePatientPictureCheckBox
            // 
            this.dentrixEnterpriseEnablePatientPictureCheckBox.AutoSize = true;
            this.dentrixEnterpriseEnablePatientPictureCheckBox.Location = new System.Drawing.Point(0, 23);
            this.dentrixEnterpriseEnablePatientPictureCheckBox.Name = "dentrixEnterpriseEnablePatientPictureCheckBox";
            this.dentrixEnterpriseEnablePatientPictureCheckBox.Size = new System.Drawing.Size(131, 17);
            this.dentrixEnterpriseEnablePatientPictureCheckBox.TabIndex = 1;
            this.dentrixEnterpriseEnablePatientPictureCheckBox.Text = "Enable Patient Picture";
            this.dentrixEnterpriseEnablePatientPictureCheckBox.UseVisualStyleBackColor = true;
            this.dentrixEnterpriseEnablePatientPictureCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixEnterpriseEnablePatientPictureCheckBoxCheckedChanged);
            // 
            // dentrixEnterpriseEnableMedicalAlertsCheckBox
            // 
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.AutoSize = true;
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.Location = new System.Drawing.Point(0, 0);
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.Name = "dentrixEnterpriseEnableMedicalAlertsCheckBox";
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.Size = new System.Drawing.Size(128, 17);
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.TabIndex = 0;
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.Text = "Enable Medical Alerts";
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.UseVisualStyleBackColor = true;
            this.dentrixEnterpriseEnableMedicalAlertsCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixEnterpriseEnableMedicalAlertsCheckBoxCheckedChanged);
            // 
            // otherOptionsPanel
            // 
            this.otherOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.otherOptionsPanel.Controls.Add(this.savedDocumentFileTypeComboBox);
            this.otherOptionsPanel.Controls.Add(this.savedDocumentFileTypeLabel);
            this.otherOptionsPanel.Location = new System.Drawing.Point(6, 281);
            this.otherOptionsPanel.Name = "otherOptionsPanel";
            this.otherOptionsPanel.Size = new System.Drawing.Size(491, 157);
            this.otherOptionsPanel.TabIndex = 16;
            // 
            // savedDocumentFileTypeComboBox
            // 
            this.savedDocumentFileTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.savedDocumentFileTypeComboBox.FormattingEnabled = true;
            this.savedDocumentFileTypeComboBox.Location = new System.Drawing.Point(133, 0);
            this.savedDocumentFileTypeComboBox.Name = "savedDocumentFileTypeComboBox";
            this.savedDocumentFileTypeComboBox.Size = new System.Drawing.Size(80, 21);
            this.savedDocumentFileTypeComboBox.TabIndex = 1;
            this.savedDocumentFileTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnSavedDocumentFileTypeComboBoxSelectedIndexChanged);
            // 
            // savedDocumentFileTypeLabel
            // 
            this.savedDocumentFileTypeLabel.AutoSize = true;
            this.savedDocumentFileTypeLabel.Location = new System.Drawing.Point(-3, 5);
            this.savedDocumentFileTypeLabel.Name = "savedDocumentFileTypeLabel";
            this.savedDocumentFileTypeLabel.Size = new System.Drawing.Size(130, 13);
            this.savedDocumentFileTypeLabel.TabIndex = 0;
            this.savedDocumentFileTypeLabel.Text = "Saved document file type:";
            // 
            // shouldDeletePatientFilesOnCompletionCheckBox
            // 
            this.shouldDeletePatientFilesOnCompletionCheckBox.AutoSize = true;
            this.shouldDeletePatientFilesOnCompletionCheckBox.Location = new System.Drawing.Point(6, 182);
            this.shouldDeletePatientFilesOnCompletionCheckBox.Name = "shouldDeletePatientFilesOnCompletionCheckBox";
            this.shouldDeletePatientFilesOnCompletionCheckBox.Size = new System.Drawing.Size(217, 17);
            this.shouldDeletePatientFilesOnCompletionCheckBox.TabIndex = 6;
            this.shouldDeletePatientFilesOnCompletionCheckBox.Text = "Delete original PAT file after double-click";
            this.shouldDeletePatientFilesOnCompletionCheckBox.UseVisualStyleBackColor = true;
            this.shouldDeletePatientFilesOnCompletionCheckBox.CheckedChanged += new System.EventHandler(this.OnShouldDeletePatientFilesOnCompletionCheckBoxCheckedChanged);
            // 
            // shouldEncryptPatientFilesOnSendCheckBox
            // 
            this.shouldEncryptPatientFilesOnSendCheckBox.AutoSize = true;
            this.shouldEncryptPatientFilesOnSendCheckBox.Location = new System.Drawing.Point(6, 159);
            this.shouldEncryptPatientFilesOnSendCheckBox.Name = "shouldEncryptPatientFilesOnSendCheckBox";
            this.shouldEncryptPatientFilesOnSendCheckBox.Size = new System.Drawing.Size(148, 17);
            this.shouldEncryptPatientFilesOnSendCheckBox.TabIndex = 5;
            this.shouldEncryptPatientFilesOnSendCheckBox.Text = "Encrypt PAT files on send";
            this.shouldEncryptPatientFilesOnSendCheckBox.UseVisualStyleBackColor = true;
            this.shouldEncryptPatientFilesOnSendCheckBox.CheckedChanged += new System.EventHandler(this.OnShouldEncryptPatientFilesOnSendCheckBoxCheckedChanged);
            // 
            // openDentalHostOptionsPanel
            // 
            this.openDentalHostOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.openDentalHostOptionsPanel.Controls.Add(openDentalHostPortLabel);
            this.openDentalHostOptionsPanel.Controls.Add(this.openDentalHostPortTextBox);
            this.openDentalHostOptionsPanel.Controls.Add(this.openDentalHostAddressTextBox);
            this.openDentalHostOptionsPanel.Controls.Add(openDentalHostAddressLabel);
            this.openDentalHostOptionsPanel.Location = new System.Drawing.Point(6, 81);
            this.openDentalHostOptionsPanel.Name = "openDentalHostOptionsPanel";
            this.openDentalHostOptionsPanel.Size = new System.Drawing.Size(491, 46);
            this.openDentalHostOptionsPanel.TabIndex = 17;
            this.openDentalHostOptionsPanel.Visible = false;
            // 
            // openDentalHostPortLabel
            // 
            openDentalHostPortLabel.AutoSize = true;
            openDentalHostPortLabel.Location = new System.Drawing.Point(-3, 29);
            openDentalHostPortLabel.Name = "label1";
            openDentalHostPortLabel.Size = new System.Drawing.Size(54, 13);
            openDentalHostPortLabel.TabIndex = 3;
            openDentalHostPortLabel.Text = "Host Port:";
            // 
            // openDentalHostPortTextBox
            // 
            this.openDentalHostPortTextBox.Location = new System.Drawing.Point(108, 26);
            this.openDentalHostPortTextBox.Name = "openDentalHostPortTextBox";
            this.openDentalHostPortTextBox.Size = new System.Drawing.Size(50, 20);
            this.openDentalHostPortTextBox.TabIndex = 1;
            this.openDentalHostPortTextBox.TextChanged += new System.EventHandler(this.OnOpenDentalHostPortTextBoxTextChanged);
            // 
            // openDentalHostAddressTextBox
            // 
            this.openDentalHostAddressTextBox.Location = new System.Drawing.Point(108, 0);
            this.openDentalHostAddressTextBox.Name = "openDentalHostAddressTextBox";
            this.openDentalHostAddressTextBox.Size = new System.Drawing.Size(200, 20);
            this.openDentalHostAddressTextBox.TabIndex = 0;
            this.openDentalHostAddressTextBox.TextChanged += new System.EventHandler(this.OnOpenDentalHostAddressTextBoxTextChanged);
            // 
            // openDentalHostAddressLabel
            // 
            openDentalHostAddressLabel.AutoSize = true;
            openDentalHostAddressLabel.Location = new System.Drawing.Point(-3, 3);
            openDentalHostAddressLabel.Name = "label6";
            openDentalHostAddressLabel.Size = new System.Drawing.Size(106, 13);
            openDentalHostAddressLabel.TabIndex = 0;
            openDentalHostAddressLabel.Text = "Host Name/Address:";
            // 
            // openDentalDatabaseOptionsPanel
            // 
            this.openDentalDatabaseOptionsPanel.Controls.Add(openDentalPasswordLabel);
            this.openDentalDatabaseOptionsPanel.Controls.Add(openDentalUsernameLabel);
            this.openDentalDatabaseOptionsPanel.Controls.Add(this.openDentalPasswordTextBox);
            this.openDentalDatabaseOptionsPanel.Controls.Add(this.openDentalUsernameTextBox);
            this.openDentalDatabaseOptionsPanel.Controls.Add(this.openDentalDatabaseTextBox);
            this.openDentalDatabaseOptionsPanel.Controls.Add(openDentalDatabaseLabel);
            this.openDentalDatabaseOptionsPanel.Location = new System.Drawing.Point(6, 281);
            this.openDentalDatabaseOptionsPanel.Name = "openDentalDatabaseOptionsPanel";
            this.openDentalDatabaseOptionsPanel.Size = new System.Drawing.Size(491, 157);
            this.openDentalDatabaseOptionsPanel.TabIndex = 18;
            // 
            // openDentalPasswordTextBox
            // 
            this.openDentalPasswordTextBox.Location = new System.Drawing.Point(90, 52);
            this.openDentalPasswordTextBox.Name = "openDentalPasswordTextBox";
            this.openDentalPasswordTextBox.Size = new System.Drawing.Size(306, 20);
            this.openDentalPasswordTextBox.TabIndex = 3;
            this.openDentalPasswordTextBox.UseSystemPasswordChar = true;
            this.openDentalPasswordTextBox.TextChanged += new System.EventHandler(this.OnOpenDentalPasswordTextBoxTextChanged);
            // 
            // openDentalUsernameTextBox
            // 
            this.openDentalUsernameTextBox.Location = new System.Drawing.Point(90, 26);
            this.openDentalUsernameTextBox.Name = "openDentalUsernameTextBox";
            this.openDentalUsernameTextBox.Size = new System.Drawing.Size(306, 20);
            this.openDentalUsernameTextBox.TabIndex = 2;
            this.openDentalUsernameTextBox.TextChanged += new System.EventHandler(this.OnOpenDentalUsernameTextBoxTextChanged);
            // 
            // openDentalDatabaseTextBox
            // 
            this.openDentalDatabaseTextBox.Location = new System.Drawing.Point(90, 0);
            this.openDentalDatabaseTextBox.Name = "openDentalDatabaseTextBox";
            this.openDentalDatabaseTextBox.Size = new System.Drawing.Size(306, 20);
            this.openDentalDatabaseTextBox.TabIndex = 1;
            this.openDentalDatabaseTextBox.TextChanged += new System.EventHandler(this.OnOpenDentalDatabaseTextBoxTextChanged);
            // 
            // openDentalPasswordLabel
            // 
            openDentalPasswordLabel.AutoSize = true;
            openDentalPasswordLabel.Location = new System.Drawing.Point(-3, 55);
            openDentalPasswordLabel.Name = "label9";
            openDentalPasswordLabel.Size = new System.Drawing.Size(56, 13);
            openDentalPasswordLabel.TabIndex = 5;
            openDentalPasswordLabel.Text = "Password:";
            // 
            // openDentalUsernameLabel
            // 
            openDentalUsernameLabel.AutoSize = true;
            openDentalUsernameLabel.Location = new System.Drawing.Point(-3, 28);
            openDentalUsernameLabel.Name = "label8";
            openDentalUsernameLabel.Size = new System.Drawing.Size(58, 13);
            openDentalUsernameLabel.TabIndex = 4;
            openDentalUsernameLabel.Text = "Username:";
            // 
            // openDentalDatabaseLabel
            // 
            openDentalDatabaseLabel.AutoSize = true;
            openDentalDatabaseLabel.Location = new System.Drawing.Point(-3, 3);
            openDentalDatabaseLabel.Name = "label7";
            openDentalDatabaseLabel.Size = new System.Drawing.Size(56, 13);
            openDentalDatabaseLabel.TabIndex = 0;
            openDentalDatabaseLabel.Text = "Database:";
            // 
            // automationTimingLabel
            // 
            automationTimingLabel.AutoSize = true;
            automationTimingLabel.Location = new System.Drawing.Point(3, 257);
            automationTimingLabel.Name = "automationTimingLabel";
            automationTimingLabel.Size = new System.Drawing.Size(93, 13);
            automationTimingLabel.TabIndex = 19;
            automationTimingLabel.Text = "Automation timing:";
            // 
            // automationTimingComboBox
            // 
            this.automationTimingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.automationTimingComboBox.FormattingEnabled = true;
            this.automationTimingComboBox.Location = new System.Drawing.Point(96, 254);
            this.automationTimingComboBox.Name = "automationTimingComboBox";
            this.automationTimingComboBox.Size = new System.Drawing.Size(83, 21);
            this.automationTimingComboBox.TabIndex = 11;
            this.automationTimingComboBox.SelectedIndexChanged += new System.EventHandler(this.OnAutomationTimingComboBoxSelectedIndexChanged);
            // 
            // dentrixAdditionalOptionsPanel
            // 
            this.dentrixAdditionalOptionsPanel.Controls.Add(this.dentrixBottomUpCheckBox);
            this.dentrixAdditionalOptionsPanel.Controls.Add(this.dentrixIsCanadianUserCheckBox);
            this.dentrixAdditionalOptionsPanel.Controls.Add(this.dentrixUseDatabaseCheckBox);
            this.dentrixAdditionalOptionsPanel.Location = new System.Drawing.Point(6, 281);
            this.dentrixAdditionalOptionsPanel.Name = "dentrixAdditionalOptionsPanel";
            this.dentrixAdditionalOptionsPanel.Size = new System.Drawing.Size(491, 157);
            this.dentrixAdditionalOptionsPanel.TabIndex = 20;
            // 
            // dentrixIsCanadianUserCheckBox
            // 
            this.dentrixIsCanadianUserCheckBox.AutoSize = true;
            this.dentrixIsCanadianUserCheckBox.Location = new System.Drawing.Point(0, 27);
            this.dentrixIsCanadianUserCheckBox.Name = "dentrixIsCanadianUserCheckBox";
            this.dentrixIsCanadianUserCheckBox.Size = new System.Drawing.Size(94, 17);
            this.dentrixIsCanadianUserCheckBox.TabIndex = 2;
            this.dentrixIsCanadianUserCheckBox.Text = "Canadian user";
            this.dentrixIsCanadianUserCheckBox.UseVisualStyleBackColor = true;
            this.dentrixIsCanadianUserCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixIsCanadianUserCheckBoxCheckedChanged);
            // 
            // dentrixUseDatabaseCheckBox
            // 
            this.dentrixUseDatabaseCheckBox.AutoSize = true;
            this.dentrixUseDatabaseCheckBox.Location = new System.Drawing.Point(0, 4);
            this.dentrixUseDatabaseCheckBox.Name = "dentrixUseDatabaseCheckBox";
            this.dentrixUseDatabaseCheckBox.Size = new System.Drawing.Size(163, 17);
            this.dentrixUseDatabaseCheckBox.TabIndex = 1;
            this.dentrixUseDatabaseCheckBox.Text = "Use database to Read/Write";
            this.dentrixUseDatabaseCheckBox.UseVisualStyleBackColor = true;
            this.dentrixUseDatabaseCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixUseDatabaseCheckBoxCheckedChanged);
            // 
            // dentrixBottomUpCheckBox
            // 
            this.dentrixBottomUpCheckBox.AutoSize = true;
            this.dentrixBottomUpCheckBox.Location = new System.Drawing.Point(0, 50);
            this.dentrixBottomUpCheckBox.Name = "dentrixBottomUpCheckBox";
            this.dentrixBottomUpCheckBox.Size = new System.Drawing.Size(227, 17);
            this.dentrixBottomUpCheckBox.TabIndex = 3;
            this.dentrixBottomUpCheckBox.Text = "Read document note string from bottom up";
            this.dentrixBottomUpCheckBox.UseVisualStyleBackColor = true;
            this.dentrixBottomUpCheckBox.CheckedChanged += new System.EventHandler(this.OnDentrixBottomUpCheckBoxCheckedChanged);
            // 
            // ExtractAndImportSettingsEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.automationTimingComboBox);
            this.Controls.Add(automationTimingLabel);
            this.Controls.Add(this.openDentalHostOptionsPanel);
            this.Controls.Add(this.shouldEncryptPatientFilesOnSendCheckBox);
            this.Controls.Add(this.shouldDeletePatientFilesOnCompletionCheckBox);
            this.Controls.Add(secondsLabel);
            this.Controls.Add(this.importTimeoutNumericUpDown);
            this.Controls.Add(timeoutLabel);
            this.Controls.Add(this.lockMouseCheckBox);
            this.Controls.Add(practiceSoftwareGroupBox);
            this.Controls.Add(this.selectExtractorButton);
            this.Controls.Add(this.extractorPathTextBox);
            this.Controls.Add(extractorPathLabel);
            this.Controls.Add(this.eaglesoftOptionsPanel);
            this.Controls.Add(this.dentrixOptionsPanel);
            this.Controls.Add(this.dentrixAdditionalOptionsPanel);
            this.Controls.Add(this.openDentalDatabaseOptionsPanel);
            this.Controls.Add(this.otherOptionsPanel);
            this.Controls.Add(this.dentrixEnterpriseOptionsPanel);
            this.Name = "ExtractAndImportSettingsEditor";
            this.Size = new System.Drawing.Size(500, 464);
            practiceSoftwareGroupBox.ResumeLayout(false);
            practiceSoftwareGroupBox.PerformLayout();
            this.dentrixOptionsPanel.ResumeLayout(false);
            this.dentrixOptionsPanel.PerformLayout();
            this.eaglesoftOptionsPanel.ResumeLayout(false);
            this.eaglesoftOptionsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.importTimeoutNumericUpDown)).EndInit();
            this.dentrixEnterpriseOptionsPanel.ResumeLayout(false);
            this.dentrixEnterpriseOptionsPanel.PerformLayout();
            this.dentrixEnterpriseDatabaseOptionsPanel.ResumeLayout(false);
            this.dentrixEnterpriseDatabaseOptionsPanel.PerformLayout();
            this.dentrixEnterpriseNonDatabaseOptionsPanel.ResumeLayout(false);
            this.dentrixEnterpriseNonDatabaseOptionsPanel.PerformLayout();
            this.otherOptionsPanel.ResumeLayout(false);
            this.otherOptionsPanel.PerformLayout();
            this.openDentalHostOptionsPanel.ResumeLayout(false);
            this.openDentalHostOptionsPanel.PerformLayout();
            this.openDentalDatabaseOptionsPanel.ResumeLayout(false);
            this.openDentalDatabaseOptionsPanel.PerformLayout();
            this.dentrixAdditionalOptionsPanel.ResumeLayout(false);
            this.dentrixAdditionalOptionsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox extractorPathTextBox;
        private System.Windows.Forms.Button selectExtractorButton;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.OpenFileDialog openExtractorFileDialog;
        private System.Windows.Forms.ComboBox practiceSoftwareSystemComboBox;
        private System.Windows.Forms.TextBox dentrixSystemPathTextBox;
        private System.Windows.Forms.Button selectDentrixSystemPathButton;
        private System.Windows.Forms.Panel dentrixOptionsPanel;
        private System.Windows.Forms.CheckBox dentrixScannerConnectedCheckBox;
        private System.Windows.Forms.CheckBox dentrixClipboardImportCheckBox;
        private System.Windows.Forms.Panel eaglesoftOptionsPanel;
        private System.Windows.Forms.TextBox eaglesoftDBPortTextBox;
        private System.Windows.Forms.TextBox eaglesoftDBServerTextBox;
        private System.Windows.Forms.TextBox dentrixEnterpriseSystemPathTextBox;
        private System.Windows.Forms.Button selectDentrixEnterpriseSystemPathButton;
        private System.Windows.Forms.CheckBox lockMouseCheckBox;
        private System.Windows.Forms.NumericUpDown importTimeoutNumericUpDown;
        private System.Windows.Forms.Button selectEaglesoftSystemPathButton;
        private System.Windows.Forms.TextBox eaglesoftSystemPathTextBox;
        private System.Windows.Forms.Label practiceSoftwarePathLabel;
        private System.Windows.Forms.Panel dentrixEnterpriseOptionsPanel;
        private System.Windows.Forms.CheckBox dentrixEnterpriseUseDatabaseCheckBox;
        private System.Windows.Forms.Panel dentrixEnterpriseDatabaseOptionsPanel;
        private System.Windows.Forms.Panel dentrixEnterpriseNonDatabaseOptionsPanel;
        private System.Windows.Forms.ComboBox dentrixEnterpriseDatabaseDriverComboBox;
        private System.Windows.Forms.Label dentrixEnterpriseDatabaseDriverLabel;
        private System.Windows.Forms.Label dentrixEnterpriseHostAddressLabel;
        private System.Windows.Forms.TextBox dentrixEnterpriseHostAddressTextBox;
        private System.Windows.Forms.CheckBox dentrixEnterpriseEnablePatientPictureCheckBox;
        private System.Windows.Forms.CheckBox dentrixEnterpriseEnableMedicalAlertsCheckBox;
        private System.Windows.Forms.TextBox dentrixEnterpriseServerAddressTextBox;
        private System.Windows.Forms.Label dentrixEnterpriseServerAddressLabel;
        private System.Windows.Forms.CheckBox dentrixEnterpriseEnableDBMedicalAlertsCheckBox;
        private System.Windows.Forms.Panel otherOptionsPanel;
        private System.Windows.Forms.ComboBox savedDocumentFileTypeComboBox;
        private System.Windows.Forms.Label savedDocumentFileTypeLabel;
        private System.Windows.Forms.CheckBox shouldDeletePatientFilesOnCompletionCheckBox;
        private System.Windows.Forms.CheckBox shouldEncryptPatientFilesOnSendCheckBox;
        private System.Windows.Forms.Panel openDentalHostOptionsPanel;
        private System.Windows.Forms.TextBox openDentalHostPortTextBox;
        private System.Windows.Forms.TextBox openDentalHostAddressTextBox;
        private System.Windows.Forms.Panel openDentalDatabaseOptionsPanel;
        private System.Windows.Forms.TextBox openDentalPasswordTextBox;
        private System.Windows.Forms.TextBox openDentalUsernameTextBox;
        private System.Windows.Forms.TextBox openDentalDatabaseTextBox;
        private System.Windows.Forms.ComboBox automationTimingComboBox;
        private System.Windows.Forms.Panel dentrixAdditionalOptionsPanel;
        private System.Windows.Forms.CheckBox dentrixUseDatabaseCheckBox;
        private System.Windows.Forms.CheckBox dentrixIsCanadianUserCheckBox;
        private System.Windows.Forms.CheckBox dentrixEnterpriseExitOnSSNMatchCheckBox;
        private System.Windows.Forms.CheckBox dentrixBottomUpCheckBox;
    }
}
