/*
 * Holds the server's automation settings for extracting patient files and importing them into one
 * of several practice-software targets, and turns those settings into the text configuration read
 * by the form-filler executable. Each public setter compares the new value with the stored field
 * and raises the inherited IsChanged flag only when the value really changes. The constructors
 * write fields directly and leave that flag alone. Persistence goes through ISerializable:
 * GetObjectData writes every field under a string key and the protected constructor reads the same
 * keys back, so the two key lists must stay in step. GenerateFormFillerConfigFileContent branches
 * on PracticeSoftware to one private builder per target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using VelnoRa.Common.Security;
using VelnoRa.Common.Serialization;
using VelnoRa.Common.Settings;
using Environment = System.Environment;

namespace VelnoRa.Common.ExtractAndImport
{
    /// <summary>
    /// Settings class for the extract and import settings at a server.
    /// </summary>
    [Serializable]
    public class ServerExtractAndImportSettings : SettingsBase
    {
        #region - Constants -

        /// <summary>
        /// Category for this setting on the server.
        /// </summary>
        public const string SettingsCategory = "Server";

        /// <summary>
        /// Name of this setting on the server.
        /// </summary>
        public const string SettingsName = "Automation";

        /// <summary>
        /// Default value for the <see cref="ShouldEncryptPatientFilesOnSend" /> property.
        /// </summary>
        private const bool DefaultShouldEncryptPatientFilesOnSend = false;

        /// <summary>
        /// Default value for the <see cref="ShouldDeletePatientFilesOnCompletion" /> property.
        /// </summary>
        private const bool DefaultShouldDeletePatientFilesOnCompletion = true;

        /// <summary>
        /// Default value of the automation timing.
        /// </summary>
        private const AutomationTiming DefaultAutomationTiming = AutomationTiming.Fast;

        /// <summary>
        /// Default value for the <see cref="DentrixUseDatabase " /> property.
        /// </summary>
        private const bool DefaultNewInstallDentrixUseDatabase = true;

        /// <summary>
        /// Default value for the <see cref="DentrixUseDatabase " /> property.
        /// </summary>
        private const bool DefaultUpgradeDentrixUseDatabase = false;

        /// <summary>
        /// Default value for the <see cref="DentrixIsCanadianUser" /> property.
        /// </summary>
        private const bool DefaultDentrixIsCanadianUser = false;

        /// <summary>
        /// Default value for the <see cref="DentrixBottomUp" /> property
        /// </summary>
        private const bool DefaultDentrixBottomUp = false;

        /// <summary>
        /// Default value for <see cref="DentrixEnterpriseSystemPath" />.
        /// </summary>
        private const string DefaultDentrixEnterpriseSystemPath = @"C:\DXONE";

        /// <summary>
        /// Default value for the <see cref="DentrixEnterpriseUseDatabase" /> property.
        /// </summary>
        private const bool DefaultDentrixEnterpriseUseDatabase = false;

        /// <summary>
        /// Default value for the <see cref="DentrixEnterpriseServerAddress" /> property.
        /// </summary>
        private const string DefaultDentrixEnterpriseServerAddress = @"localhost";

        /// <summary>
        /// Default value for the <see cref="DentrixEnterpriseHostAddress" /> property.
        /// </summary>
        private const string DefaultDentrixEnterpriseHostAddress = "localhost";

        /// <summary>
        /// Default value for the <see cref="DentrixEnterpriseDatabaseDriver " /> property.
        /// </summary>
        private const string DefaultDentrixEnterpriseDatabaseDriver = "SQL Server Native Client 10.0";

        /// <summary>
        /// Default value for the <see cref="DentrixEnterpriseEnableDBMedicalAlerts " /> property.
        /// </summary>
        private const bool DefaultDentrixEnterpriseEnableDBMedicalAlerts = false;

        /// <summary>
        /// Default value for the <see cref="DentrixEnterpriseEnableMedicalAlerts " /> property.
        /// </summary>
        private const bool DefaultDentrixEnterpriseEnableMedicalAlerts = false;

        /// <summary>
        /// Default value for the <see cref="DentrixEnterpriseEnablePatientPicture" /> property
        /// </summary>
        private const bool DefaultDentrixEnterpriseEnablePatientPicture = false;

        /// <summary>
        /// Default value for the <see cref="DentrixEnterpriseExitOnSSNMatch" /> property
        /// </summary>
        private const bool DefaultDentrixEnterpriseExitOnSSNMatch = false;

        /// <summary>
        /// File types available for the <see cref="SavedDocumentFileType" /> property; the first is the default.
        /// </summary>
        public static readonly IReadOnlyList<string> SavedDocumentFileTypes = new[]
        {
            "PDF",
            "JPEG",
            "JPG",
            "PNG",
            "TIFF"
        };
        /// <summary>
        /// Static fields initialize in textual order, so this must stay below
        /// SavedDocumentFileTypes. If it were moved above, the list would still be null here and
        /// the type initializer would throw. It is static readonly rather than const because its
        /// value comes from the list at run time; with the current list it is "PDF".
        /// </summary>
        private static readonly string DefaultSavedDocumentFileType = SavedDocumentFileTypes[0];

        /// <summary>
        /// Default for OpenDentalHostAddress, used by the parameterless constructor and as the
        /// fallback when serialized data has no OpenDentalHostAddress key.
        /// </summary>
        private const string DefaultOpenDentalHostAddress = @"localhost";
        
        /// <summary>
        /// The port is kept as a string, like EaglesoftDatabasePort. Neither the setter nor the
        /// configuration builder parses or range-checks it, so any text reaches the OD_port line
        /// exactly as given.
        /// </summary>
        private const string DefaultOpenDentalHostPort = @"3306";
        
        /// <summary>
        /// Default for OpenDentalDatabase, written to the OD_db line. Both the OpenDental and the
        /// PracticeWeb outputs use it, since they share one builder.
        /// </summary>
        private const string DefaultOpenDentalDatabase = @"opendental";

        /// <summary>
        /// Default for OpenDentalUsername, applied on construction and when the key is absent from
        /// serialized data.
        /// </summary>
        private const string DefaultOpenDentalUsername = "root";

        /// <summary>
        /// Used only by the parameterless constructor; the deserialization constructor reads the
        /// password through decryption and supplies its own literal when that yields null.
        /// </summary>
        private const string DefaultOpenDentalPassword = "";

        #endregion

        #region - Fields -

        /// <summary>
        /// Defaults to the AutoFormFiller executable under ApplicationInfo.Directory. It is read
        /// back with a required key, so serialized data without ExtractorPath cannot be loaded.
        /// </summary>
        private string extractorPath;

        /// <summary>
        /// No constructor assigns a default here, so new objects start with null. The
        /// deserialization fallback passes this still-null field, so data lacking the key also
        /// yields null.
        /// </summary>
        private string preImportSaveFolder;
        
        private bool shouldEncryptPatientFilesOnSend;

        private bool shouldDeletePatientFilesOnCompletion;

        /// <summary>
        /// Together with daysToKeepPatientFiles, this field is not set by the parameterless
        /// constructor and starts as false and 0. Those values match their deserialization
        /// fallbacks, so new and reloaded objects agree.
        /// </summary>
        private bool shouldDeleteOldPatientFiles;

        /// <summary>
        /// No range is enforced; the setter accepts zero or negative day counts as given.
        /// </summary>
        private int daysToKeepPatientFiles;

        /// <summary>
        /// Chooses which builder GenerateFormFillerConfigFileContent calls. A value not handled in
        /// its switch produces an empty configuration string.
        /// </summary>
        private PracticeSoftware practiceSoftware;

        private bool lockMouseDuringImport;

        /// <summary>
        /// Starts at 0 and is written unchanged to the timeout line of every configuration variant;
        /// nothing here converts units or checks bounds.
        /// </summary>
        private int importTimeoutSeconds;

        /// <summary>
        /// Written into every configuration as its lower-cased enum name; for example,
        /// AutomationTiming.Fast becomes "timings: fast".
        /// </summary>
        private AutomationTiming automationTiming;

        /// <summary>
        /// New objects get DentrixVersion.G5, and deserialization reads it with a required key.
        /// </summary>
        private DentrixVersion dentrixVersion;
                
        /// <summary>
        /// Shared by the Dentrix and DentrixEnterprise outputs: both builders write it as
        /// import_docs_via_clipboard. The same holds for dentrixIsScannerConnected as
        /// scanner_is_connected.
        /// </summary>
        private bool dentrixImportDocsViaClipboard;

        private bool dentrixIsScannerConnected;
        
        /// <summary>
        /// New objects get DefaultNewInstallDentrixUseDatabase (true), but data lacking the
        /// DentrixUseDatabase key gets DefaultUpgradeDentrixUseDatabase (false). The resulting
        /// value therefore depends on how the object was created.
        /// </summary>
        private bool dentrixUseDatabase;

        private bool dentrixIsCanadianUser;

        private string dentrixSystemPath;

        private bool dentrixBottomUp;
        
        /// <summary>
        /// The DentrixEnterprise fields from here to dentrixEnterpriseExitOnSSNMatch are all read
        /// with fallbacks, so data without any of their keys still loads with the constant
        /// defaults.
        /// </summary>
        private string dentrixEnterpriseSystemPath;

        private bool dentrixEnterpriseUseDatabase;
                
        private string dentrixEnterpriseServerAddress;

        private string dentrixEnterpriseHostAddress;
                
        private string dentrixEnterpriseDatabaseDriver;

        private bool dentrixEnterpriseEnableDBMedicalAlerts;

        private bool dentrixEnterpriseEnableMedicalAlerts;

        private bool dentrixEnterpriseEnablePatientPicture;

        private bool dentrixEnterpriseExitOnSSNMatch;

        /// <summary>
        /// Given V16 for new objects and read with a required key, like the other Eaglesoft fields
        /// below.
        /// </summary>
        private EaglesoftVersion eaglesoftVersion;
        
        /// <summary>
        /// Free-form host text written to db_host without parsing; the port below is likewise plain
        /// text written to db_port.
        /// </summary>
        private string eaglesoftDatabaseServer;
        
        private string eaglesoftDatabasePort;
        
        /// <summary>
        /// The default ends with a backslash and is passed to dental_system_path exactly as stored,
        /// trailing separator included.
        /// </summary>
        private string eaglesoftSystemPath;
        
        /// <summary>
        /// Shared by the OpenDental and PracticeWeb outputs, which differ only in the system name
        /// they write.
        /// </summary>
        private string openDentalHostAddress;

        private string openDentalHostPort;

        private string openDentalDatabase;

        private string openDentalUsername;

        /// <summary>
        /// Held in readable form in memory. Only GetObjectData encrypts it, and the deserialization
        /// constructor decrypts it back into this field.
        /// </summary>
        private string openDentalPassword;

        /// <summary>
        /// Read only by the EasyDental and Other builders, where any value other than "PDF"
        /// (ignoring case) adds a convert_pdf_to line.
        /// </summary>
        private string savedDocumentFileType;
        
        #endregion

        #region - Constructors -

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerExtractAndImportSettings()
        {
            // Path.Combine joins the application directory with a relative subpath. For example, a
            // directory of C:\App gives C:\App\AutoFormFiller\auto_form_filler.exe.
            this.extractorPath = Path.Combine(ApplicationInfo.Directory, @"AutoFormFiller\auto_form_filler.exe");
            // Encryption is off and deletion on completion is on, matching the fallbacks the
            // deserialization constructor uses for those keys.
            this.shouldEncryptPatientFilesOnSend = DefaultShouldEncryptPatientFilesOnSend;
            this.shouldDeletePatientFilesOnCompletion = DefaultShouldDeletePatientFilesOnCompletion;
            // Mouse locking starts off and the timeout at 0. Both keys are required when
            // deserializing, so they have no fallback there.
            this.lockMouseDuringImport = false;
            this.importTimeoutSeconds = 0;
            // New objects target PracticeSoftware.Dentrix, so GenerateFormFillerConfigFileContent
            // uses the Dentrix builder until this is changed.
            this.practiceSoftware = PracticeSoftware.Dentrix;
            this.automationTiming = DefaultAutomationTiming;
            this.dentrixVersion = DentrixVersion.G5;
            // Resolves the 32-bit Program Files folder on the machine running the code, so the
            // default can differ between machines. For example, C:\Program Files (x86) gives
            // C:\Program Files (x86)\Dentrix.
            this.dentrixSystemPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"Dentrix");
            // Clipboard import starts on and the scanner flag off; both are required keys when
            // reading serialized data.
            this.dentrixImportDocsViaClipboard = true;
            this.dentrixIsScannerConnected = false;
            // Uses the new-install default (true), unlike the deserialization path, which falls
            // back to false.
            this.dentrixUseDatabase = DefaultNewInstallDentrixUseDatabase;
            this.dentrixIsCanadianUser = DefaultDentrixIsCanadianUser;
            this.dentrixBottomUp = DefaultDentrixBottomUp;
            // DentrixEnterprise defaults come from the named constants that also serve as
            // deserialization fallbacks, so a new object and data lacking those keys end up with
            // the same values.
            this.dentrixEnterpriseSystemPath = DefaultDentrixEnterpriseSystemPath;
            this.dentrixEnterpriseUseDatabase = DefaultDentrixEnterpriseUseDatabase;
            this.dentrixEnterpriseServerAddress = DefaultDentrixEnterpriseServerAddress;
            this.dentrixEnterpriseHostAddress = DefaultDentrixEnterpriseHostAddress;
            this.dentrixEnterpriseDatabaseDriver = DefaultDentrixEnterpriseDatabaseDriver;
            this.dentrixEnterpriseEnableDBMedicalAlerts = DefaultDentrixEnterpriseEnableDBMedicalAlerts;
            this.dentrixEnterpriseEnableMedicalAlerts = DefaultDentrixEnterpriseEnableMedicalAlerts;
            this.dentrixEnterpriseEnablePatientPicture = DefaultDentrixEnterpriseEnablePatientPicture;
            this.dentrixEnterpriseExitOnSSNMatch = DefaultDentrixEnterpriseExitOnSSNMatch;
            // The Eaglesoft defaults are literals here rather than named constants, and the
            // deserialization constructor gives them no fallbacks.
            this.eaglesoftVersion = EaglesoftVersion.V16;
            this.eaglesoftSystemPath = @"C:\Eaglesoft\Shared Files\";
            this.eaglesoftDatabaseServer = "127.0.0.1";
            this.eaglesoftDatabasePort = "2638";
            // The OpenDental* defaults come from the constants above and match the fallbacks used
            // when deserializing.
            this.openDentalHostAddress = DefaultOpenDentalHostAddress;
            this.openDentalHostPort = DefaultOpenDentalHostPort;
            this.openDentalDatabase = DefaultOpenDentalDatabase;
            this.openDentalUsername = DefaultOpenDentalUsername;
            this.openDentalPassword = DefaultOpenDentalPassword;
            // Takes the first entry of SavedDocumentFileTypes, "PDF", so new objects add no
            // convert_pdf_to line.
            this.savedDocumentFileType = DefaultSavedDocumentFileType;
        }

        /// <summary>
        /// Protected constructor for deserialization.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization streaming context.</param>
        protected ServerExtractAndImportSettings(
            SerializationInfo info,
            StreamingContext context)
        {
            // Keys read with GetString, GetBoolean, GetInt32 or GetValue are required;
            // SerializationInfo throws a SerializationException when such a key is missing. The
            // OrDefault readers further down take their fallback value as the second argument.
            this.extractorPath = info.GetString("ExtractorPath");
            // The fallback passed is the field itself, which is still null at this point, so data
            // without the key leaves the folder null.
            this.preImportSaveFolder = info.GetStringOrDefault("PreImportSaveFolder", this.preImportSaveFolder);
            // GetObjectData stores enum values boxed, and they are read back with GetValue and a
            // cast to the same enum type. Changing the key string on only one side breaks loading.
            this.practiceSoftware = (PracticeSoftware)info.GetValue("PracticeSoftware", typeof(PracticeSoftware));
            this.lockMouseDuringImport = info.GetBoolean("LockMouseDuringImport");
            this.importTimeoutSeconds = info.GetInt32("ImportTimeoutSeconds");
            // Generic reader for the enum, falling back to DefaultAutomationTiming (Fast) when the
            // key is absent.
            this.automationTiming = info.GetValueOrDefault("AutomationTiming", DefaultAutomationTiming);
            this.dentrixVersion = (DentrixVersion)info.GetValue("DentrixVersion", typeof(DentrixVersion));
            this.dentrixImportDocsViaClipboard = info.GetBoolean("DentrixImportDocsViaClipboard");
            this.dentrixIsScannerConnected = info.GetBoolean("DentrixIsScannerConnected");
            this.dentrixSystemPath = info.GetString("DentrixSystemPath");
            // Falls back to DefaultUpgradeDentrixUseDatabase (false), not the new-install true,
            // when the key is absent.
            this.dentrixUseDatabase = info.GetBooleanOrDefault("DentrixUseDatabase", DefaultUpgradeDentrixUseDatabase);
            this.dentrixIsCanadianUser = info.GetBooleanOrDefault("DentrixIsCanadianUser", DefaultDentrixIsCanadianUser);
            this.dentrixBottomUp = info.GetBooleanOrDefault("DentrixBottomUp", DefaultDentrixBottomUp);
            this.eaglesoftVersion = (EaglesoftVersion)info.GetValue("EaglesoftVersion", typeof(EaglesoftVersion));
            this.eaglesoftDatabaseServer = info.GetString("EaglesoftDatabaseServer");
            this.eaglesoftDatabasePort = info.GetString("EaglesoftDatabasePort");
            this.eaglesoftSystemPath = info.GetString("EaglesoftSystemPath");
            // The file-handling keys are read with fallbacks. ShouldDeletePatientFilesOnCompletion
            // falls back to true, and the others fall back to false or 0.
            this.shouldEncryptPatientFilesOnSend = info.GetBooleanOrDefault("ShouldEncryptPatientFilesOnSend", DefaultShouldEncryptPatientFilesOnSend);
            this.shouldDeletePatientFilesOnCompletion = info.GetBooleanOrDefault("ShouldDeletePatientFilesOnCompletion", DefaultShouldDeletePatientFilesOnCompletion);
            this.shouldDeleteOldPatientFiles = info.GetBooleanOrDefault("ShouldDeleteOldPatientFiles", false);
            this.daysToKeepPatientFiles = info.GetInt32OrDefault("DaysToKeepPatientFiles", 0);
            this.dentrixEnterpriseSystemPath = info.GetStringOrDefault("DentrixEnterpriseSystemPath", DefaultDentrixEnterpriseSystemPath);
            this.dentrixEnterpriseUseDatabase = info.GetBooleanOrDefault("DentrixEnterpriseUseDatabase", DefaultDentrixEnterpriseUseDatabase);
            this.dentrixEnterpriseServerAddress = info.GetStringOrDefault("DentrixEnterpriseServerAddress", DefaultDentrixEnterpriseServerAddress);
            this.dentrixEnterpriseHostAddress = info.GetStringOrDefault("DentrixEnterpriseHostAddress", DefaultDentrixEnterpriseHostAddress);
            this.dentrixEnterpriseDatabaseDriver = info.GetStringOrDefault("DentrixEnterpriseDatabaseDriver", DefaultDentrixEnterpriseDatabaseDriver);
            this.dentrixEnterpriseEnableMedicalAlerts = info.GetBooleanOrDefault("DentrixEnterpriseEnableMedicalAlerts", DefaultDentrixEnterpriseEnableMedicalAlerts);
            this.dentrixEnterpriseEnablePatientPicture = info.GetBooleanOrDefault("DentrixEnterpriseEnablePatientPicture", DefaultDentrixEnterpriseEnablePatientPicture);
            // Read after the other medical-alert and picture flags, while GetObjectData writes
            // this key near the end. Order does not matter, because SerializationInfo looks values
            // up by name.
            this.dentrixEnterpriseEnableDBMedicalAlerts = info.GetBooleanOrDefault("DentrixEnterpriseEnableDBMedicalAlerts", DefaultDentrixEnterpriseEnableDBMedicalAlerts);
            this.dentrixEnterpriseExitOnSSNMatch = info.GetBooleanOrDefault("DentrixEnterpriseExitOnSSNMatch", DefaultDentrixEnterpriseExitOnSSNMatch);
            this.openDentalHostAddress = info.GetStringOrDefault("OpenDentalHostAddress", DefaultOpenDentalHostAddress);
            this.openDentalHostPort = info.GetStringOrDefault("OpenDentalHostPort", DefaultOpenDentalHostPort);
            this.openDentalDatabase = info.GetStringOrDefault("OpenDentalDatabase", DefaultOpenDentalDatabase);
            this.openDentalUsername = info.GetStringOrDefault("OpenDentalUsername", DefaultOpenDentalUsername);
            // The stored value is the StringEncryptor.Encrypt output from GetObjectData.
            // TryDecrypt returns a tuple whose Item1 is taken as the password, and a null Item1
            // becomes an empty string, so this line never leaves the field null.
            this.openDentalPassword = StringEncryptor.TryDecrypt(info.GetStringOrDefault("OpenDentalPassword", null)).Item1 ?? "";
            // Falls back to the "PDF" default; the stored text is not checked against
            // SavedDocumentFileTypes.
            this.savedDocumentFileType = info.GetStringOrDefault("SavedDocumentFileType", DefaultSavedDocumentFileType);
        }

        #endregion

        #region - Public Properties -

        /// <summary>
        /// Path of the auto form filler image extractor.
        /// </summary>
        public string ExtractorPath
        {
            get
            {
                return this.extractorPath;
            }

            set
            {
                // String == compares ordinally and case-sensitively, so changing only the letter
                // case of a path counts as a change and sets IsChanged.
                if (this.extractorPath == value)
                    return;

                this.extractorPath = value;
                // This class only ever sets IsChanged to true. Assigning an equal value leaves the
                // flag untouched, so a run of unchanged assignments keeps it as it was.
                IsChanged = true;
            }
        }
        
        /// <summary>
        /// Path of folder to which patient files should be saved before sending them to the server.  This is used to
        /// compare files saved before sending to files saved on the server for troubleshooting purposes.  If empty, it is
        /// not used.
        /// </summary>
        public string PreImportSaveFolder
        {
            get
            {
                return this.preImportSaveFolder;
            }

            set
            {
                // A null folder and an empty folder are unequal here, so switching between them
                // marks the settings as changed.
                if (this.preImportSaveFolder == value)
                    return;

                this.preImportSaveFolder = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether patient files should be encrypted before they are sent to the server.
        /// </summary>
        public bool ShouldEncryptPatientFilesOnSend
        {
            get
            {
                return this.shouldEncryptPatientFilesOnSend;
            }

            set
            {
                // Follows the compare-then-flag pattern of every setter in this class: the field
                // is written and IsChanged raised only when the value differs.
                if (this.shouldEncryptPatientFilesOnSend == value)
                    return;

                this.shouldEncryptPatientFilesOnSend = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether patient files should be deleted after the import is completed.
        /// </summary>
        public bool ShouldDeletePatientFilesOnCompletion
        {
            get
            {
                return this.shouldDeletePatientFilesOnCompletion;
            }

            set
            {
                if (this.shouldDeletePatientFilesOnCompletion == value)
                    return;

                this.shouldDeletePatientFilesOnCompletion = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether files in the extract folder older than <see cref="DaysToKeepPatientFiles" /> should be deleted.
        /// </summary>
        public bool ShouldDeleteOldPatientFiles
        {
            get
            {
                return this.shouldDeleteOldPatientFiles;
            }

            set
            {
                if (this.shouldDeleteOldPatientFiles == value)
                    return;

                this.shouldDeleteOldPatientFiles = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Number of days to keep patient (extract folder) files.
        /// </summary>
        public int DaysToKeepPatientFiles
        {
            get
            {
                return this.daysToKeepPatientFiles;
            }

            set
            {
                // Accepts any int, including zero or negative values.
                if (this.daysToKeepPatientFiles == value)
                    return;

                this.daysToKeepPatientFiles = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Configured practice software.
        /// </summary>
        public PracticeSoftware PracticeSoftware
        {
            get
            {
                return this.practiceSoftware;
            }

            set
            {
                // Changing the target changes which builder GenerateFormFillerConfigFileContent
                // calls. The other targets' fields keep their values and reappear if the target is
                // switched back.
                if (this.practiceSoftware == value)
                    return;

                this.practiceSoftware = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether to lock the mouse during the import.
        /// </summary>
        public bool LockMouseDuringImport
        {
            get
            {
                return this.lockMouseDuringImport;
            }

            set
            {
                if (this.lockMouseDuringImport == value)
                    return;

                this.lockMouseDuringImport = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Maximum amount of time in seconds to wait for the import to complete.
        /// </summary>
        public int ImportTimeoutSeconds
        {
            get
            {
                return this.importTimeoutSeconds;
            }

            set
            {
                // No bounds check: the integer goes straight to the timeout line of the generated
                // configuration.
                if (this.importTimeoutSeconds == value)
                    return;

                this.importTimeoutSeconds = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether to optimize automation timing for accuracy or speed.
        /// </summary>
        public AutomationTiming AutomationTiming
        {
            get
            {
                return this.automationTiming;
            }

            set
            {
                // Written into each configuration through ToString().ToLower(), so every enum name
                // appears as its lower-cased text.
                if (this.automationTiming == value)
                    return;

                this.automationTiming = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Version of Dentrix being used.
        /// </summary>
        public DentrixVersion DentrixVersion
        {
            get
            {
                return this.dentrixVersion;
            }

            set
            {
                if (this.dentrixVersion == value)
                    return;

                this.dentrixVersion = value;
                IsChanged = true;
            }
        }
                
        /// <summary>
        /// Whether to import images via the system clipboard.
        /// </summary>
        public bool DentrixImportDocsViaClipboard
        {
            get
            {
                return this.dentrixImportDocsViaClipboard;
            }

            set
            {
                // Shared with the DentrixEnterprise configuration, so changing it affects the
                // output for both targets.
                if (this.dentrixImportDocsViaClipboard == value)
                    return;

                this.dentrixImportDocsViaClipboard = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether a scanner is connected.
        /// </summary>
        public bool DentrixIsScannerConnected
        {
            get
            {
                return this.dentrixIsScannerConnected;
            }

            set
            {
                // Also shared between the Dentrix and DentrixEnterprise outputs as
                // scanner_is_connected.
                if (this.dentrixIsScannerConnected == value)
                    return;

                this.dentrixIsScannerConnected = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether to use the Dentrix database.
        /// </summary>
        public bool DentrixUseDatabase
        {
            get
            {
                return this.dentrixUseDatabase;
            }

            set
            {
                // Assigning explicitly overrides whichever default the object was created with,
                // new-install or deserialization fallback.
                if (this.dentrixUseDatabase == value)
                    return;

                this.dentrixUseDatabase = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether the dental practice is in Canada.
        /// </summary>
        public bool DentrixIsCanadianUser
        {
            get
            {
                return this.dentrixIsCanadianUser;
            }

            set
            {
                if (this.dentrixIsCanadianUser == value)
                    return;

                this.dentrixIsCanadianUser = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether Dentrix is installed BottomUp 
        /// </summary>
        public bool DentrixBottomUp
        {
            get
            {
                return this.dentrixBottomUp;
            }

            set
            {
                if (this.dentrixBottomUp == value)
                    return;

                this.dentrixBottomUp = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Path to the Dentrix system.
        /// </summary>
        public string DentrixSystemPath
        {
            get
            {
                return this.dentrixSystemPath;
            }

            set
            {
                // Emitted unquoted as dental_system_path, and only when the target is
                // PracticeSoftware.Dentrix.
                if (this.dentrixSystemPath == value)
                    return;

                this.dentrixSystemPath = value;
                IsChanged = true;
            }
        }
        
        /// <summary>
        /// Path to the Dentrix Enterprise system.
        /// </summary>
        public string DentrixEnterpriseSystemPath
        {
            get
            {
                return this.dentrixEnterpriseSystemPath;
            }

            set
            {
                // Used as dental_system_path only when PracticeSoftware is DentrixEnterprise;
                // DentrixSystemPath plays no part in that output.
                if (this.dentrixEnterpriseSystemPath == value)
                    return;

                this.dentrixEnterpriseSystemPath = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether to use the Dentrix Enterprise database.
        /// </summary>
        public bool DentrixEnterpriseUseDatabase
        {
            get
            {
                return this.dentrixEnterpriseUseDatabase;
            }

            set
            {
                if (this.dentrixEnterpriseUseDatabase == value)
                    return;

                this.dentrixEnterpriseUseDatabase = value;
                IsChanged = true;
            }
        }
        
        /// <summary>
        /// Host address of the Dentrix Enterprise database.
        /// </summary>
        public string DentrixEnterpriseServerAddress
        {
            get
            {
                return this.dentrixEnterpriseServerAddress;
            }

            set
            {
                // Written to DE_server, while DentrixEnterpriseHostAddress goes to DE_host; both
                // default to localhost.
                if (this.dentrixEnterpriseServerAddress == value)
                    return;

                this.dentrixEnterpriseServerAddress = value;
                IsChanged = true;
            }
        }
                
        /// <summary>
        /// Host address of the Dentrix Enterprise.
        /// </summary>
        public string DentrixEnterpriseHostAddress
        {
            get
            {
                return this.dentrixEnterpriseHostAddress;
            }

            set
            {
                if (this.dentrixEnterpriseHostAddress == value)
                    return;

                this.dentrixEnterpriseHostAddress = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Driver name of the Dentrix Enterprise database.
        /// </summary>
        public string DentrixEnterpriseDatabaseDriver
        {
            get
            {
                return this.dentrixEnterpriseDatabaseDriver;
            }

            set
            {
                // Free text passed to the DE_driver line as is.
                if (this.dentrixEnterpriseDatabaseDriver == value)
                    return;

                this.dentrixEnterpriseDatabaseDriver = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether to to enable alert windows when starting the Dentrix Enterprise database
        /// </summary>
        public bool DentrixEnterpriseEnableDBMedicalAlerts
        {
            get
            {
                return this.dentrixEnterpriseEnableDBMedicalAlerts;
            }

            set
            {
                // Maps to DE_DB_enable_med_alerts, while DentrixEnterpriseEnableMedicalAlerts maps
                // to DE_UI_enable_med_alerts.
                if (this.dentrixEnterpriseEnableDBMedicalAlerts == value)
                    return;

                this.dentrixEnterpriseEnableDBMedicalAlerts = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether to to enable alert windows when opening a patient
        /// </summary>
        public bool DentrixEnterpriseEnableMedicalAlerts
        {
            get
            {
                return this.dentrixEnterpriseEnableMedicalAlerts;
            }

            set
            {
                if (this.dentrixEnterpriseEnableMedicalAlerts == value)
                    return;

                this.dentrixEnterpriseEnableMedicalAlerts = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether to to enable the patient picture window
        /// </summary>
        public bool DentrixEnterpriseEnablePatientPicture
        {
            get
            {
                return this.dentrixEnterpriseEnablePatientPicture;
            }

            set
            {
                if (this.dentrixEnterpriseEnablePatientPicture == value)
                    return;

                this.dentrixEnterpriseEnablePatientPicture = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Whether to to exit the application if multiple SSN results are found
        /// </summary>
        public bool DentrixEnterpriseExitOnSSNMatch
        {
            get
            {
                return this.dentrixEnterpriseExitOnSSNMatch;
            }

            set
            {
                // Written as the ssn_exit line of the DentrixEnterprise output.
                if (this.dentrixEnterpriseExitOnSSNMatch == value)
                    return;

                this.dentrixEnterpriseExitOnSSNMatch = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Version of Eaglesoft being used.
        /// </summary>
        public EaglesoftVersion EaglesoftVersion
        {
            get
            {
                return this.eaglesoftVersion;
            }

            set
            {
                if (this.eaglesoftVersion == value)
                    return;

                this.eaglesoftVersion = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// IP address or host name that the Eaglesoft database server can be contacted at.
        /// </summary>
        public string EaglesoftDatabaseServer
        {
            get
            {
                return this.eaglesoftDatabaseServer;
            }

            set
            {
                // Written to db_host in the Eaglesoft output.
                if (this.eaglesoftDatabaseServer == value)
                    return;

                this.eaglesoftDatabaseServer = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Port number ot use to communicate with the Eaglesoft database.
        /// </summary>
        public string EaglesoftDatabasePort
        {
            get
            {
                return this.eaglesoftDatabasePort;
            }

            set
            {
                // Text rather than a number, written to db_port exactly as given.
                if (this.eaglesoftDatabasePort == value)
                    return;

                this.eaglesoftDatabasePort = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Path to the Eaglesoft system.
        /// </summary>
        public string EaglesoftSystemPath
        {
            get
            {
                return this.eaglesoftSystemPath;
            }

            set
            {
                if (this.eaglesoftSystemPath == value)
                    return;

                this.eaglesoftSystemPath = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// IP address or host name that the Open Dental database server can be contacted at.
        /// </summary>
        public string OpenDentalHostAddress
        {
            get
            {
                return this.openDentalHostAddress;
            }

            set
            {
                // Written to OD_host for both the OpenDental and PracticeWeb targets.
                if (this.openDentalHostAddress == value)
                    return;

                this.openDentalHostAddress = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Port on which to contact the Open Dental database server.
        /// </summary>
        public string OpenDentalHostPort
        {
            get
            {
                return this.openDentalHostPort;
            }

            set
            {
                if (this.openDentalHostPort == value)
                    return;

                this.openDentalHostPort = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Database to contact on the Open Dental database server.
        /// </summary>
        public string OpenDentalDatabase
        {
            get
            {
                return this.openDentalDatabase;
            }

            set
            {
                if (this.openDentalDatabase == value)
                    return;

                this.openDentalDatabase = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Username to use when connecting to the Open Dental database server.
        /// </summary>
        public string OpenDentalUsername
        {
            get
            {
                return this.openDentalUsername;
            }

            set
            {
                if (this.openDentalUsername == value)
                    return;

                this.openDentalUsername = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Password to use when connecting to the Open Dental database server.
        /// </summary>
        public string OpenDentalPassword
        {
            get
            {
                return this.openDentalPassword;
            }

            set
            {
                // Compared here as held in memory, not in the encrypted form that GetObjectData
                // writes.
                if (this.openDentalPassword == value)
                    return;

                this.openDentalPassword = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// File type of the saved images
        /// </summary>
        public string SavedDocumentFileType
        {
            get
            {
                return this.savedDocumentFileType;
            }

            set
            {
                // Any string is accepted, including ones not listed in SavedDocumentFileTypes.
                if (this.savedDocumentFileType == value)
                    return;

                this.savedDocumentFileType = value;
                IsChanged = true;
            }
        }

        #endregion
        
        #region - Public Methods -

        /// <summary>
        /// Implements the <see cref="ISerializable" /> interface to serialize the object.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the 36 keys that the deserialization constructor reads. A key added here
            // needs a matching read there, and using an OrDefault reader keeps data lacking the
            // key loadable.
            info.AddValue("ExtractorPath", this.ExtractorPath);
            // Values are taken through the public getters, so what is stored matches what callers
            // see.
            info.AddValue("PreImportSaveFolder", this.PreImportSaveFolder);
            info.AddValue("PracticeSoftware", this.PracticeSoftware);
            info.AddValue("LockMouseDuringImport", this.LockMouseDuringImport);
            info.AddValue("ImportTimeoutSeconds", this.ImportTimeoutSeconds);
            // Written as an enum but read with GetValueOrDefault, so data lacking this key still
            // loads with Fast.
            info.AddValue("AutomationTiming", this.AutomationTiming);
            info.AddValue("DentrixVersion", this.DentrixVersion);
            info.AddValue("DentrixImportDocsViaClipboard", this.DentrixImportDocsViaClipboard);
            info.AddValue("DentrixIsScannerConnected", this.DentrixIsScannerConnected);
            info.AddValue("DentrixSystemPath", this.DentrixSystemPath);
            // Written as currently held, so a reload restores this value rather than either
            // default.
            info.AddValue("DentrixUseDatabase", this.DentrixUseDatabase);
            info.AddValue("DentrixIsCanadianUser", this.DentrixIsCanadianUser);
            info.AddValue("DentrixBottomUp", this.DentrixBottomUp);
            info.AddValue("DentrixEnterpriseSystemPath", this.DentrixEnterpriseSystemPath);
            info.AddValue("DentrixEnterpriseUseDatabase", this.DentrixEnterpriseUseDatabase);
            info.AddValue("DentrixEnterpriseServerAddress", this.DentrixEnterpriseServerAddress);
            info.AddValue("DentrixEnterpriseHostAddress", this.DentrixEnterpriseHostAddress);
            info.AddValue("DentrixEnterpriseDatabaseDriver", this.DentrixEnterpriseDatabaseDriver);
            info.AddValue("DentrixEnterpriseEnableMedicalAlerts", this.DentrixEnterpriseEnableMedicalAlerts);
            info.AddValue("DentrixEnterpriseEnablePatientPicture", this.DentrixEnterpriseEnablePatientPicture);
            info.AddValue("DentrixEnterpriseExitOnSSNMatch", this.DentrixEnterpriseExitOnSSNMatch);
            info.AddValue("EaglesoftVersion", this.EaglesoftVersion);
            info.AddValue("EaglesoftDatabaseServer", this.EaglesoftDatabaseServer);
            info.AddValue("EaglesoftDatabasePort", this.EaglesoftDatabasePort);
            info.AddValue("EaglesoftSystemPath", this.EaglesoftSystemPath);
            info.AddValue("OpenDentalHostAddress", this.OpenDentalHostAddress);
            info.AddValue("OpenDentalHostPort", this.OpenDentalHostPort);
            info.AddValue("OpenDentalDatabase", this.OpenDentalDatabase);
            info.AddValue("OpenDentalUsername", this.OpenDentalUsername);
            // Only this key is transformed on write: the password goes through
            // StringEncryptor.Encrypt, and the deserialization constructor reverses it with
            // TryDecrypt.
            info.AddValue("OpenDentalPassword", StringEncryptor.Encrypt(this.OpenDentalPassword));
            info.AddValue("ShouldEncryptPatientFilesOnSend", this.ShouldEncryptPatientFilesOnSend);
            info.AddValue("ShouldDeletePatientFilesOnCompletion", this.ShouldDeletePatientFilesOnCompletion);
            info.AddValue("ShouldDeleteOldPatientFiles", this.ShouldDeleteOldPatientFiles);
            info.AddValue("DaysToKeepPatientFiles", this.DaysToKeepPatientFiles);
            // Placed near the end but looked up by name, so its position in this list does not
            // matter.
            info.AddValue("DentrixEnterpriseEnableDBMedicalAlerts", this.DentrixEnterpriseEnableDBMedicalAlerts);
            info.AddValue("SavedDocumentFileType", this.SavedDocumentFileType);
        }

        /// <summary>
        /// Copy values from another settings object.
        /// </summary>
        /// <param name="settings">Settings object to copy from.</param>
        public override void CopyFrom(SettingsBase settings)
        {
            // A direct cast, so passing another SettingsBase subtype throws InvalidCastException
            // before any value is copied.
            var newSettings = (ServerExtractAndImportSettings)settings;
            // Each assignment goes through the public setter, so IsChanged is raised only if at
            // least one value actually differs.
            this.ExtractorPath = newSettings.ExtractorPath;
            this.PreImportSaveFolder = newSettings.PreImportSaveFolder;
            this.ShouldEncryptPatientFilesOnSend = newSettings.ShouldEncryptPatientFilesOnSend;
            this.ShouldDeletePatientFilesOnCompletion = newSettings.ShouldDeletePatientFilesOnCompletion;
            this.ShouldDeleteOldPatientFiles = newSettings.ShouldDeleteOldPatientFiles;
            this.DaysToKeepPatientFiles = newSettings.DaysToKeepPatientFiles;
            this.PracticeSoftware = newSettings.PracticeSoftware;
            this.LockMouseDuringImport = newSettings.LockMouseDuringImport;
            this.ImportTimeoutSeconds = newSettings.ImportTimeoutSeconds;
            this.AutomationTiming = newSettings.AutomationTiming;
            this.DentrixVersion = newSettings.DentrixVersion;
            this.DentrixImportDocsViaClipboard = newSettings.DentrixImportDocsViaClipboard;
            this.DentrixIsScannerConnected = newSettings.DentrixIsScannerConnected;
            this.DentrixSystemPath = newSettings.DentrixSystemPath;
            this.DentrixUseDatabase = newSettings.DentrixUseDatabase;
            this.DentrixIsCanadianUser = newSettings.DentrixIsCanadianUser;
            this.DentrixBottomUp = newSettings.DentrixBottomUp;
            this.DentrixEnterpriseSystemPath = newSettings.DentrixEnterpriseSystemPath;
            this.DentrixEnterpriseUseDatabase = newSettings.DentrixEnterpriseUseDatabase;
            this.DentrixEnterpriseServerAddress = newSettings.DentrixEnterpriseServerAddress;
            this.DentrixEnterpriseHostAddress = newSettings.DentrixEnterpriseHostAddress;
            this.DentrixEnterpriseDatabaseDriver = newSettings.DentrixEnterpriseDatabaseDriver;
            this.DentrixEnterpriseEnableDBMedicalAlerts = newSettings.DentrixEnterpriseEnableDBMedicalAlerts;
            this.DentrixEnterpriseEnableMedicalAlerts = newSettings.DentrixEnterpriseEnableMedicalAlerts;
            this.DentrixEnterpriseEnablePatientPicture = newSettings.DentrixEnterpriseEnablePatientPicture;
            this.DentrixEnterpriseExitOnSSNMatch = newSettings.DentrixEnterpriseExitOnSSNMatch;
            this.EaglesoftVersion = newSettings.EaglesoftVersion;
            this.EaglesoftDatabaseServer = newSettings.EaglesoftDatabaseServer;
            this.EaglesoftDatabasePort = newSettings.EaglesoftDatabasePort;
            this.EaglesoftSystemPath = newSettings.EaglesoftSystemPath;
            this.OpenDentalHostAddress = newSettings.OpenDentalHostAddress;
            this.OpenDentalHostPort = newSettings.OpenDentalHostPort;
            this.OpenDentalDatabase = newSettings.OpenDentalDatabase;
            this.OpenDentalUsername = newSettings.OpenDentalUsername;
            // Copies the password in its readable in-memory form.
            this.OpenDentalPassword = newSettings.OpenDentalPassword;
            this.SavedDocumentFileType = newSettings.SavedDocumentFileType;

            // The base class copy is called last, after every property of this class has been
            // assigned.
            base.CopyFrom(settings);
        }

        /// <summary>
        /// Category of the setting in the server GUI.
        /// </summary>
        public override string Category
        {
            get
            {
                // Returns the public SettingsCategory constant, which callers can also read
                // without an instance.
                return SettingsCategory;
            }
        }

        /// <summary>
        /// Name of the setting in the server GUI.
        /// </summary>
        public override string Name
        {
            get
            {
                // Returns the public SettingsName constant, which is also usable without an
                // instance.
                return SettingsName;
            }
        }

        /// <summary>
        /// Type of editor to use in the server GUI.
        /// </summary>
        public override Type EditorType
        {
            get
            {
                // Returns the editor's Type rather than an instance; creating the editor is left
                // to the caller.
                return typeof(ExtractAndImportSettingsEditor);
            }
        }

        /// <summary>
        /// Whether this object is equal to the another one.
        /// </summary>
        /// <param name="other">Other object.</param>
        public bool Equals(ServerExtractAndImportSettings other)
        {
            // Compares all 36 fields directly, reading the other object's private fields. Static
            // string.Equals treats two nulls as equal and compares ordinally, so paths differing
            // only in case are unequal. A new field needs a line here and also in GetObjectData,
            // the deserialization constructor and CopyFrom.
            return
                string.Equals(this.extractorPath, other.extractorPath) &&
                string.Equals(this.preImportSaveFolder, other.preImportSaveFolder) &&
                this.shouldEncryptPatientFilesOnSend == other.shouldEncryptPatientFilesOnSend &&
                this.shouldDeletePatientFilesOnCompletion == other.shouldDeletePatientFilesOnCompletion &&
                this.shouldDeleteOldPatientFiles == other.shouldDeleteOldPatientFiles &&
                this.daysToKeepPatientFiles == other.daysToKeepPatientFiles &&
                this.practiceSoftware == other.practiceSoftware &&
                this.lockMouseDuringImport == other.lockMouseDuringImport &&
                this.importTimeoutSeconds == other.importTimeoutSeconds &&
                this.automationTiming == other.automationTiming &&
                this.dentrixVersion == other.dentrixVersion &&
                this.dentrixImportDocsViaClipboard == other.dentrixImportDocsViaClipboard &&
                this.dentrixIsScannerConnected == other.dentrixIsScannerConnected &&
                this.dentrixUseDatabase == other.dentrixUseDatabase &&
                this.dentrixIsCanadianUser == other.dentrixIsCanadianUser &&
                this.dentrixBottomUp == other.dentrixBottomUp &&
                string.Equals(this.dentrixSystemPath, other.dentrixSystemPath) &&
                string.Equals(this.dentrixEnterpriseSystemPath, other.dentrixEnterpriseSystemPath) &&
                this.dentrixEnterpriseUseDatabase == other.dentrixEnterpriseUseDatabase &&
                string.Equals(this.dentrixEnterpriseServerAddress, other.dentrixEnterpriseServerAddress) &&
                string.Equals(this.dentrixEnterpriseHostAddress, other.dentrixEnterpriseHostAddress) &&
                string.Equals(this.dentrixEnterpriseDatabaseDriver, other.dentrixEnterpriseDatabaseDriver) &&
                this.dentrixEnterpriseEnableDBMedicalAlerts == other.dentrixEnterpriseEnableDBMedicalAlerts &&
                this.dentrixEnterpriseEnableMedicalAlerts == other.dentrixEnterpriseEnableMedicalAlerts &&
                this.dentrixEnterpriseEnablePatientPicture == other.dentrixEnterpriseEnablePatientPicture &&
                this.dentrixEnterpriseExitOnSSNMatch == other.dentrixEnterpriseExitOnSSNMatch &&
                this.eaglesoftVersion == other.eaglesoftVersion &&
                string.Equals(this.eaglesoftDatabaseServer, other.eaglesoftDatabaseServer) &&
                string.Equals(this.eaglesoftDatabasePort, other.eaglesoftDatabasePort) &&
                string.Equals(this.eaglesoftSystemPath, other.eaglesoftSystemPath) &&
                string.Equals(this.savedDocumentFileType, other.savedDocumentFileType) &&
                string.Equals(this.openDentalHostAddress, other.openDentalHostAddress) &&
                string.Equals(this.openDentalHostPort, other.openDentalHostPort) &&
                string.Equals(this.openDentalDatabase, other.openDentalDatabase) &&
                string.Equals(this.openDentalUsername, other.openDentalUsername) &&
                string.Equals(this.openDentalPassword, other.openDentalPassword);
        }

        #endregion

        /// <summary>
        /// Generates the contents of the form filler configuration for the current settings.
        /// </summary>
        /// <returns>Contents of the form filler configuration file.</returns>
        public string GenerateFormFillerConfigFileContent()
        {
            // Only the builder for the selected target runs; settings for the other targets are
            // left out of the result.
            switch (this.PracticeSoftware)
            {
                case PracticeSoftware.Dentrix:
                    return this.GenerateFormFillerConfigFileContentForDentrix();

                case PracticeSoftware.DentrixEnterprise:
                    return this.GenerateFormFillerConfigFileContentForDentrixEnterprise();

                case PracticeSoftware.Eaglesoft:
                    return this.GenerateFormFillerConfigFileContentForEaglesoft();

                case PracticeSoftware.OpenDental:
                    // OpenDental and PracticeWeb share one builder and differ only in the
                    // dental_system_name value passed in.
                    return this.GenerateFormFillerConfigFileContentForOpenDental("open_dental");

                case PracticeSoftware.PracticeWeb:
                    return this.GenerateFormFillerConfigFileContentForOpenDental("practice_web");

                case PracticeSoftware.EasyDental:
                    return this.GenerateFormFillerConfigFileContentForEasyDental();

                case PracticeSoftware.Other:
                    return this.GenerateFormFillerConfigFileContentForOtherPracticeSoftware();

                default:
                    // Any PracticeSoftware value not listed yields an empty string rather than an
                    // exception.
                    return "";
            }
        }

        #region - Private Methods -

        /// <summary>
        /// Generates the contents of the form filler configuration for the current settings when the practice software
        /// is Dentrix.
        /// </summary>
        /// <returns>Contents of the form filler configuration file.</returns>
        private string GenerateFormFillerConfigFileContentForDentrix()
        {
            // Placeholders {0} to {10} map to the arguments in order. Bool values render as "True"
            // or "False" and the timing as lower-cased text, so defaults give "is_send_epat:
            // False", "delete_pat_on_completion: True", "timings: fast" and "use_db: True". Values
            // are inserted without quoting or escaping, and the literal's line breaks are those
            // stored in this source file.
            return string.Format(@"---

dental_system_name: dentrix
dental_system_path: {0}

is_send_epat: {1}
delete_pat_on_completion: {2}
lock_mouse: {3}
timeout: {4}
timings: {5}
import_docs_via_clipboard: {6}
scanner_is_connected: {7}
use_db: {8}
canadian_user: {9}
bottom_up: {10}",

            this.DentrixSystemPath,
            this.ShouldEncryptPatientFilesOnSend,
            this.ShouldDeletePatientFilesOnCompletion,
            this.LockMouseDuringImport,
            this.ImportTimeoutSeconds,
            this.AutomationTiming.ToString().ToLower(),
            this.DentrixImportDocsViaClipboard,
            this.DentrixIsScannerConnected,
            this.DentrixUseDatabase,
            this.DentrixIsCanadianUser,
            this.DentrixBottomUp
            );
        }

        /// <summary>
        /// Generates the contents of the form filler configuration for the current settings when the practice software
        /// is Dentrix Enterprise.
        /// </summary>
        /// <returns>Contents of the form filler configuration file.</returns>
        private string GenerateFormFillerConfigFileContentForDentrixEnterprise()
        {
            // Sixteen placeholders: indices 8 to 15 carry the DentrixEnterprise fields in the
            // order of the DE_ lines, and indices 6 and 7 reuse the shared clipboard and scanner
            // flags. The blank line before DE_use_db is part of the output.
            return string.Format(@"---

dental_system_name: dentrix_enterprise
dental_system_path: {0}

is_send_epat: {1}
delete_pat_on_completion: {2}
lock_mouse: {3}
timeout: {4}
timings: {5}
import_docs_via_clipboard: {6}
scanner_is_connected: {7}

DE_use_db: {8}
DE_server: {9}
DE_host: {10}
DE_driver: {11}
DE_DB_enable_med_alerts: {12}
DE_UI_enable_med_alerts: {13}
DE_UI_enable_pat_picture: {14}
ssn_exit: {15}",

DentrixEnterpriseSystemPath,
ShouldEncryptPatientFilesOnSend,
ShouldDeletePatientFilesOnCompletion,
LockMouseDuringImport,
ImportTimeoutSeconds,
AutomationTiming.ToString().ToLower(),
DentrixImportDocsViaClipboard,
DentrixIsScannerConnected,
DentrixEnterpriseUseDatabase,
DentrixEnterpriseServerAddress,
DentrixEnterpriseHostAddress,
DentrixEnterpriseDatabaseDriver,
DentrixEnterpriseEnableDBMedicalAlerts,
DentrixEnterpriseEnableMedicalAlerts,
DentrixEnterpriseEnablePatientPicture,
DentrixEnterpriseExitOnSSNMatch
);
        }

        /// <summary>
        /// Generates the contents of the form filler configuration for the current settings when the practice software
        /// is Eaglesoft.
        /// </summary>
        /// <returns>Contents of the form filler configuration file.</returns>
        private string GenerateFormFillerConfigFileContentForEaglesoft()
        {
            return string.Format(@"---

dental_system_name: eaglesoft
dental_system_path: {0}

is_send_epat: {1}
delete_pat_on_completion: {2}
lock_mouse: {3}
timeout: {4}
timings: {5}
db_host: {6}
db_port: {7}",

            this.EaglesoftSystemPath,
            this.ShouldEncryptPatientFilesOnSend,
            this.ShouldDeletePatientFilesOnCompletion,
            this.LockMouseDuringImport,
            this.ImportTimeoutSeconds,
            this.AutomationTiming.ToString().ToLower(),
            this.EaglesoftDatabaseServer,
            this.EaglesoftDatabasePort
            );
        }

        /// <summary>
        /// Generates the contents of the form filler configuration for the current settings when the practice software
        /// is Open Dental.
        /// </summary>
        /// <returns>Contents of the form filler configuration file.</returns>
        private string GenerateFormFillerConfigFileContentForOpenDental(string dentalSystemName)
        {
            // dentalSystemName, either "open_dental" or "practice_web", is the only
            // argument-dependent line. OD_password receives the password in its readable in-memory
            // form. With defaults the preceding lines read "OD_host: localhost", "OD_port: 3306",
            // "OD_db: opendental" and "OD_user: root".
            return string.Format(@"---

dental_system_name: {0}

is_send_epat: {1}
delete_pat_on_completion: {2}
lock_mouse: {3}
timeout: {4}
timings: {5}
OD_host: {6}
OD_port: {7}
OD_db: {8}
OD_user: {9}
OD_password: {10}",

            dentalSystemName,
            this.ShouldEncryptPatientFilesOnSend,
            this.ShouldDeletePatientFilesOnCompletion,
            this.LockMouseDuringImport,
            this.ImportTimeoutSeconds,
            this.AutomationTiming.ToString().ToLower(),
            this.OpenDentalHostAddress,
            this.OpenDentalHostPort,
            this.OpenDentalDatabase,
            this.OpenDentalUsername,
            this.OpenDentalPassword);
        }

        /// <summary>
        /// Generates the contents of the form filler configuration for the current settings when the practice software
        /// is Easy Dental.
        /// </summary>
        /// <returns>Contents of the form filler configuration file.</returns>
        private string GenerateFormFillerConfigFileContentForEasyDental()
        {
            // Interpolated verbatim string with the same common lines as the other builders but no
            // path line. It ends without a trailing newline, so the optional line below can be
            // appended directly.
            var content =
                $@"---

dental_system_name: easy_dental

is_send_epat: {this.ShouldEncryptPatientFilesOnSend}
delete_pat_on_completion: {this.ShouldDeletePatientFilesOnCompletion}
lock_mouse: {this.LockMouseDuringImport}
timeout: {this.ImportTimeoutSeconds}
timings: {this.AutomationTiming.ToString().ToLower()}";

            // The comparison ignores case, so "pdf" and "PDF" both add nothing, while "TIFF"
            // appends "convert_pdf_to: tiff". The appended line break is always \n, whatever the
            // literal's own line breaks are.
            if (!string.Equals(this.SavedDocumentFileType, "PDF", StringComparison.InvariantCultureIgnoreCase))
                content += "\nconvert_pdf_to: " + this.SavedDocumentFileType.ToLowerInvariant();

            return content;
        }

        /// <summary>
        /// Generates the contents of the form filler configuration for the current settings when the practice software
        /// is "other".
        /// </summary>
        /// <returns>Contents of the form filler configuration file.</returns>
        private string GenerateFormFillerConfigFileContentForOtherPracticeSoftware()
        {
            // Identical to the EasyDental builder except that dental_system_name is "other".
            var content =
                $@"---

dental_system_name: other

is_send_epat: {this.ShouldEncryptPatientFilesOnSend}
delete_pat_on_completion: {this.ShouldDeletePatientFilesOnCompletion}
lock_mouse: {this.LockMouseDuringImport}
timeout: {this.ImportTimeoutSeconds}
timings: {this.AutomationTiming.ToString().ToLower()}";

            // Same conversion rule: "JPG" yields "convert_pdf_to: jpg", while "Pdf" yields no
            // extra line.
            if (!string.Equals(this.SavedDocumentFileType, "PDF", StringComparison.InvariantCultureIgnoreCase))
                content += "\nconvert_pdf_to: " + this.SavedDocumentFileType.ToLowerInvariant();

            return content;
        }

        #endregion
    }
}
