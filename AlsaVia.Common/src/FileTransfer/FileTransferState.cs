/*
 * Lifecycle of a transfer. A new transfer stays None until it starts Running.
 */
namespace AlsaVia.Common.FileTransfer
{
    public enum FileTransferState
    {
        None,
        Running,
        Finished,
        Cancelled,
        Failed
    }
}
