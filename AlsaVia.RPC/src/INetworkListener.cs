/*
 * Defines a listener that must be started before it hands out incoming connections, one per accept
 * call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlsaVia.RPC
{
    public interface INetworkListener : IDisposable
    {
        int LocalPort { get; }

        Task StartAsync(CancellationToken cancellationToken);

        Task<IConnection> AcceptConnectionAsync();
    }
}
