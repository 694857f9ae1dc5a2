/*
 * Synchronous operations one side exposes as a client: its identity and name, capability queries,
 * and document, file, JSON and print requests by file ID.
 */
using System;

namespace AlsaVia.Common.RPC
{
    public interface IClient
    {
        Guid ID { get; }

        string GetName();

        bool SupportsSendingDocuments();

        void SendDocument(string fileName, Guid fileID);

        void ServerOffline();

        byte[] GetFile(Guid fileID);

        void SendJson(string json);

        bool SupportsPrinting();

        bool CanPrintNow();

        bool Print(string fileName, Guid fileID);
    }
}
