/*
 * Lets callers send datagrams to a multicast group and receive datagrams from it without handling
 * the socket themselves.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlsaVia.RPC
{
    public interface IMulticastClient : IDisposable
    {
        string LocalAddress { get; }

        Task SendAsync(byte[] data, CancellationToken cancellationToken);

        Task<MulticastReceiveResult> ReceiveAsync(CancellationToken cancellationToken);
    }
}
