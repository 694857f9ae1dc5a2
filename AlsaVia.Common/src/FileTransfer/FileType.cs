/*
 * Kinds of file a transfer can carry.
 */
namespace AlsaVia.Common.FileTransfer
{
    public enum FileType
    {
        Print,
        Patient,
        Document
    }
}
