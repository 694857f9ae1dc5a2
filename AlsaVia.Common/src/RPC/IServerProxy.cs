/*
 * Task-returning counterpart of IServer with the same members, for awaiting calls to the server.
 */
using System;
using System.Threading.Tasks;

namespace AlsaVia.Common.RPC
{
    public interface IServerProxy
    {
        Guid ID { get; }

        Task<string> GetName();

        Task ClientOffline();

        Task<byte[]> GetFile(Guid fileID);

        Task SendFile(string fileName, Guid fileID);

        Task EditJsonCompleted(string patientName, string json);
    }
}
