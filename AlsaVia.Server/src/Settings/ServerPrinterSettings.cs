/*
 * Printer settings entry under the Server category with no state of its own. Serialization writes
 * PrinterSaveFolder as an empty string, and deserialization reads that key and discards its value.
 */
using System;
using System.Runtime.Serialization;

using VelnoRa.Common.Settings;

namespace AlsaVia.Server.Settings
{
    [Serializable]
    public class ServerPrinterSettings : SettingsBase
    {
        public ServerPrinterSettings()
        {
        }

        protected ServerPrinterSettings(SerializationInfo info, StreamingContext context)
        {
            // The value is dropped, but the read still throws a SerializationException if the
            // stored data lacks this key.
            info.GetString("PrinterSaveFolder");
        }

        public override string Category
        {
            get { return "Server"; }
        }

        public override string Name
        {
            get { return "Printer"; }
        }

        public override Type EditorType
        {
            get { return null; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Always writes an empty string, so the key exists for the constructor's read.
            info.AddValue("PrinterSaveFolder", "");
        }
    }
}
