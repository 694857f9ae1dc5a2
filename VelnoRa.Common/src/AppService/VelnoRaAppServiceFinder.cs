/*
 * Finds a per-user service by reading the port that the host wrote to a file, then builds the
 * host's address and binding and opens a WCF channel to it. A Ping confirms the service answers
 * before a consumer is returned. A communication, socket or timeout failure is logged and yields
 * null after the channel and factory are aborted. The consumer owns both the channel and the
 * factory and aborts them on Dispose.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using NLog;

namespace VelnoRa.Common.AppService
{
    /// <summary>
    /// Finds a service that VelnoRaAppServiceHost hosts for the current user.
    /// </summary>
    public sealed class VelnoRaAppServiceFinder
    {
        private readonly ILogger log;

        public VelnoRaAppServiceFinder(ILogger log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// A consumer connected to the named service, or null when none answers.
        /// </summary>
        public VelnoRaAppServiceConsumer<TService> FindForCurrentUser<TService>(string name)
            where TService : class, IVelnoRaAppService
        {
            var portFilePath = VelnoRaAppServiceHost.GetPortFilePath(name);
            // A missing port file means the service is not running.
            if (!File.Exists(portFilePath))
            {
                log.Debug("Service \"{0}\" is not running", name);
                return null;
            }
            // The file holds the port as text. This parse is outside the try, so a file without a
            // valid number throws instead of returning null.
            var address = VelnoRaAppServiceHost.GetAddress(int.Parse(File.ReadAllText(portFilePath)), name);
            var factory = new ChannelFactory<TService>(VelnoRaAppServiceHost.CreateBinding(), new EndpointAddress(address));
            VelnoRaAppServiceConsumer<TService> consumer = null;
            try
            {
                consumer = new VelnoRaAppServiceConsumer<TService>(factory);
                // Creating a channel does not contact the service; the Ping does, so a file left
                // behind by a host that has ended leads to null.
                consumer.Operations.Ping();
                return consumer;
            }
            catch (Exception ex) when (ex is CommunicationException || ex is SocketException || ex is TimeoutException)
            {
                log.Debug(ex, "Service \"{0}\" does not answer at {1}", name, address);
                // The consumer is null here if its constructor threw.
                consumer?.Dispose();
                factory.Abort();
                return null;
            }
        }
    }

    /// <summary>
    /// A channel to a found service; Dispose closes it.
    /// </summary>
    public sealed class VelnoRaAppServiceConsumer<TService> : IDisposable
        where TService : class
    {
        private readonly ChannelFactory<TService> factory;

        internal VelnoRaAppServiceConsumer(ChannelFactory<TService> factory)
        {
            this.factory = factory;
            // The channel comes from the factory and is aborted together with it on Dispose.
            Operations = factory.CreateChannel();
        }

        public TService Operations { get; }

        /// <summary>
        /// Abort ends the channel and factory at once, without a graceful close, and does not throw
        /// on a faulted channel.
        /// </summary>
        public void Dispose()
        {
            ((ICommunicationObject)Operations).Abort();
            factory.Abort();
        }
    }
}
