/*
 * Mirrors IClient member for member, with each call returning a Task so the caller can await the
 * result instead of blocking.
 */
using System;
using System.Threading.Tasks;

namespace AlsaVia.Common.RPC
{
    public interface IClientProxy
    {
        Guid ID { get; }

        Task<string> GetName();

        Task<bool> SupportsSendingDocuments();

        Task SendDocument(string fileName, Guid fileID);

        Task ServerOffline();

        Task<byte[]> GetFile(Guid fileID);

        Task SendJson(string json);

        Task<bool> SupportsPrinting();

        Task<bool> CanPrintNow();

        Task<bool> Print(string fileName, Guid fileID);
    }
}
