/*
 * Holds the server's document-handling settings: storage directory, auto-open and auto-import
 * flags, importer type and printer name. Each setter compares with the current value and sets
 * IsChanged only on a real change, so assigning an equal value leaves the flag alone. The values
 * persist through the serialization constructor and GetObjectData, which must use the same keys.
 * CopyFrom assigns through those setters, so IsChanged ends up true only where the source differs,
 * and then defers to the base class.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using VelnoRa.Common;
using VelnoRa.Common.Settings;

namespace AlsaVia.Server.Settings
{
    [Serializable]
    public class ServerDocumentsSettings : SettingsBase
    {
        /// <summary>
        /// Also used as the default importer type in the parameterless constructor.
        /// </summary>
        public const string PrinterImporterType = "printer";

        /// <summary>
        /// Computed once when the type is first used, from the user data directory at that moment.
        /// </summary>
        public static readonly string DefaultDocumentsStorageDirectory = Path.Combine(ApplicationInfo.UserDataDirectory, "documents");

        private string documentsStorageDirectory;
        private bool autoOpenDocuments;
        private bool autoImportDocuments;
        private string importerType;
        private string printerName;

        /// <summary>
        /// Defaults for a fresh settings object: documents under the default directory, both auto
        /// flags on, the printer importer and a preset printer name.
        /// </summary>
        public ServerDocumentsSettings()
        {
            this.documentsStorageDirectory = DefaultDocumentsStorageDirectory;
            this.autoOpenDocuments = true;
            this.autoImportDocuments = true;
            this.importerType = PrinterImporterType;
            this.printerName = "Send to Dentrix Document Center";
        }

        /// <summary>
        /// Every key must be present; SerializationInfo throws a SerializationException for a
        /// missing name. The printer name is stored under the key ImporterOptions, matching
        /// GetObjectData.
        /// </summary>
        protected ServerDocumentsSettings(SerializationInfo info, StreamingContext context)
        {
            this.documentsStorageDirectory = info.GetString("DocumentsStorageDirectory");
            this.autoOpenDocuments = info.GetBoolean("AutoOpenDocuments");
            this.autoImportDocuments = info.GetBoolean("AutoImportDocuments");
            this.importerType = info.GetString("ImporterType");
            this.printerName = info.GetString("ImporterOptions");
        }

        public string DocumentsStorageDirectory
        {
            get { return this.documentsStorageDirectory; }
            set
            {
                // String == compares ordinally by value, so reassigning the same path, or null
                // over null, does not mark the settings changed.
                if (this.documentsStorageDirectory == value)
                    return;
                this.documentsStorageDirectory = value;
                this.IsChanged = true;
            }
        }

        public bool AutoOpenDocuments
        {
            get { return this.autoOpenDocuments; }
            set
            {
                if (this.autoOpenDocuments == value)
                    return;
                this.autoOpenDocuments = value;
                this.IsChanged = true;
            }
        }

        public bool AutoImportDocuments
        {
            get { return this.autoImportDocuments; }
            set
            {
                if (this.autoImportDocuments == value)
                    return;
                this.autoImportDocuments = value;
                this.IsChanged = true;
            }
        }

        public string ImporterType
        {
            get { return this.importerType; }
            set
            {
                if (this.importerType == value)
                    return;
                this.importerType = value;
                this.IsChanged = true;
            }
        }

        public string PrinterName
        {
            get { return this.printerName; }
            set
            {
                if (this.printerName == value)
                    return;
                this.printerName = value;
                this.IsChanged = true;
            }
        }

        public override string Category
        {
            get { return "Server"; }
        }

        public override string Name
        {
            get { return "Documents"; }
        }

        public override Type EditorType
        {
            get { return null; }
        }

        /// <summary>
        /// Keys here must stay identical to those read by the serialization constructor, including
        /// ImporterOptions for the printer name.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DocumentsStorageDirectory", this.DocumentsStorageDirectory);
            info.AddValue("AutoOpenDocuments", this.AutoOpenDocuments);
            info.AddValue("AutoImportDocuments", this.AutoImportDocuments);
            info.AddValue("ImporterType", this.ImporterType);
            info.AddValue("ImporterOptions", this.PrinterName);
        }

        public override void CopyFrom(SettingsBase settings)
        {
            // A settings object of another type throws InvalidCastException here; a null argument
            // passes the cast and fails on the next line.
            var typedSettings = (ServerDocumentsSettings)settings;
            this.DocumentsStorageDirectory = typedSettings.DocumentsStorageDirectory;
            this.AutoOpenDocuments = typedSettings.AutoOpenDocuments;
            this.AutoImportDocuments = typedSettings.AutoImportDocuments;
            this.ImporterType = typedSettings.ImporterType;
            this.PrinterName = typedSettings.PrinterName;
            base.CopyFrom(settings);
        }
    }
}
