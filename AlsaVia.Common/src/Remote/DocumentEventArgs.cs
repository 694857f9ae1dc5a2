/*
 * Event data for a received document, with its display name and local file path, both required
 * non-null.
 */
using System;

namespace AlsaVia.Common.Remote
{
    public sealed class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(string documentName, string filePath)
        {
            DocumentName = documentName ?? throw new ArgumentNullException(nameof(documentName));
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        public string DocumentName { get; }

        public string FilePath { get; }
    }
}
