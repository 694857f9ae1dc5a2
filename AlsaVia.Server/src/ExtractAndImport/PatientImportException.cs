using System;

namespace AlsaVia.Server.ExtractAndImport
{
    /// <summary>
    /// A received patient file could not be imported; the message says why, for the user.
    /// </summary>
    public sealed class PatientImportException : Exception
    {
        public PatientImportException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
