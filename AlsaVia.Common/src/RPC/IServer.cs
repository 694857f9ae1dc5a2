/*
 * Synchronous operations exposed by the server side: identity, file exchange by ID and edited JSON
 * results.
 */
using System;

namespace AlsaVia.Common.RPC
{
    public interface IServer
    {
        Guid ID { get; }

        string GetName();

        void ClientOffline();

        byte[] GetFile(Guid fileID);

        void SendFile(string fileName, Guid fileID);

        void EditJsonCompleted(string patientName, string json);
    }
}
