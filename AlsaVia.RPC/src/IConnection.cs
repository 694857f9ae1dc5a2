using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlsaVia.RPC
{
    /// <summary>
    /// A stream connection to a remote host. ReadBytesAsync returns exactly the count asked for,
    /// or throws when the connection ends first.
    /// </summary>
    public interface IConnection : IDisposable
    {
        string Address { get; }

        int Port { get; }

        Task<byte[]> ReadBytesAsync(int count, CancellationToken cancellationToken);

        Task WriteBytesAsync(byte[] bytes, CancellationToken cancellationToken);
    }
}
