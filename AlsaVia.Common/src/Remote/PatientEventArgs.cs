/*
 * Event data for received patient data, naming the patient and the local file path. Both are
 * required non-null.
 */
using System;

namespace AlsaVia.Common.Remote
{
    public sealed class PatientEventArgs : EventArgs
    {
        public PatientEventArgs(string patientName, string filePath)
        {
            PatientName = patientName ?? throw new ArgumentNullException(nameof(patientName));
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        public string PatientName { get; }

        public string FilePath { get; }
    }
}
