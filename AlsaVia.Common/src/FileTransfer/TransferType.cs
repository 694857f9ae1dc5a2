/*
 * Direction of a transfer as seen from this machine.
 */
namespace AlsaVia.Common.FileTransfer
{
    public enum TransferType
    {
        Incoming,
        Outgoing
    }
}
