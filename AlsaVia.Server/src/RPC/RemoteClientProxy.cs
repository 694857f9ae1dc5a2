/*
 * Gives the server typed access to methods on the remote client object with the given ID, by
 * turning each method into a remote call over the shared RPC session. Every method sends its own
 * name through nameof, with any arguments packed into an RPCData, and reads the typed reply. Each
 * call runs inside TaskEx.RunWithRetry with the same attempt limit and logger. Reply and parameter
 * objects are disposed once the value has been read.
 */
using System;
using System.Threading.Tasks;
using VelnoRa.Common.Tasks;
using AlsaVia.Common.RPC;
using AlsaVia.RPC;
using NLog;

namespace AlsaVia.Server.RPC
{
    internal class RemoteClientProxy : IClientProxy
    {
        /// <summary>
        /// The id names the remote object that every call is routed to within the session; a null
        /// session or logger is rejected at once.
        /// </summary>
        public RemoteClientProxy(Guid id, RPCSession session, ILogger log)
        {
            ID = id;
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public Guid ID { get; }

        public Task<string> GetName()
        {
            return TaskEx.RunWithRetry(async () =>
            {
                // The wire method name comes from nameof, so renaming this method also changes
                // which remote method is called.
                using (var result = await session.CallRemoteMethod(ID, nameof(GetName)).ConfigureAwait(false))
                    return result.GetString();
            }, maxRetryAttempts, log);
        }

        public Task<bool> SupportsSendingDocuments()
        {
            return TaskEx.RunWithRetry(async () =>
            {
                using (var result = await session.CallRemoteMethod(ID, nameof(SupportsSendingDocuments)).ConfigureAwait(false))
                    return result.GetBoolean();
            }, maxRetryAttempts, log);
        }

        public Task SendDocument(string fileName, Guid fileID)
        {
            return TaskEx.RunWithRetry(async () =>
            {
                // The payload holds the file name first and the ID second; the empty block means
                // only completion, or a thrown error, matters to the caller.
                using (var parameters = new RPCData { fileName, fileID })
                    using (var result = await session.CallRemoteMethod(ID, nameof(SendDocument), parameters).ConfigureAwait(false)) { }
            }, maxRetryAttempts, log);
        }

        public Task ServerOffline()
        {
            return TaskEx.RunWithRetry(async () =>
            {
                using (var result = await session.CallRemoteMethod(ID, nameof(ServerOffline)).ConfigureAwait(false)) { }
            }, maxRetryAttempts, log);
        }

        public Task<byte[]> GetFile(Guid fileID)
        {
            return TaskEx.RunWithRetry(async () =>
            {
                using (var parameters = new RPCData { fileID })
                    using (var result = await session.CallRemoteMethod(ID, nameof(GetFile), parameters).ConfigureAwait(false))
                {
                    // The reply is a length followed by that many bytes, the layout Server.GetFile
                    // writes; for a 3-byte file the reply is 3 and then the three bytes, and an
                    // unknown ID gives 0 and an empty array.
                    uint fileSize = result.GetUInt();
                    return result.GetBytes(fileSize);
                }
            }, maxRetryAttempts, log);
        }

        public Task SendJson(string json)
        {
            return TaskEx.RunWithRetry(async () =>
            {
                using (var parameters = new RPCData { json })
                    using (var result = await session.CallRemoteMethod(ID, nameof(SendJson), parameters).ConfigureAwait(false)) { }
            }, maxRetryAttempts, log);
        }

        public Task<bool> SupportsPrinting()
        {
            return TaskEx.RunWithRetry(async () =>
            {
                using (var result = await session.CallRemoteMethod(ID, nameof(SupportsPrinting)).ConfigureAwait(false))
                    return result.GetBoolean();
            }, maxRetryAttempts, log);
        }

        public Task<bool> CanPrintNow()
        {
            return TaskEx.RunWithRetry(async () =>
            {
                using (var result = await session.CallRemoteMethod(ID, nameof(CanPrintNow)).ConfigureAwait(false))
                    return result.GetBoolean();
            }, maxRetryAttempts, log);
        }

        public Task<bool> Print(string fileName, Guid fileID)
        {
            return TaskEx.RunWithRetry(async () =>
            {
                // The remote side's boolean answer is passed straight back, so false means the
                // client reported that printing did not succeed.
                using (var parameters = new RPCData { fileName, fileID })
                    using (var result = await session.CallRemoteMethod(ID, nameof(Print), parameters).ConfigureAwait(false))
                    return result.GetBoolean();
            }, maxRetryAttempts, log);
        }

        /// <summary>
        /// The attempt limit that every call in this class hands to TaskEx.RunWithRetry.
        /// </summary>
        private const int maxRetryAttempts = 5;

        private readonly RPCSession session;
        private readonly ILogger log;
    }
}
