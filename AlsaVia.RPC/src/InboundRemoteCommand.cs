/*
 * Parses a received command buffer. The constructor reads a one-byte command type and then a GUID
 * from the front, which leaves the stream at the payload. The GetNext methods then consume that
 * payload in the order the sender wrote it.
 */
using System;
using System.IO;
using VelnoRa.Common.IO;

namespace AlsaVia.RPC
{
    public sealed class InboundRemoteCommand : IDisposable
    {
        private readonly MemoryStream data;
        
        public InboundRemoteCommand(byte[] data)
        {
            this.data = new MemoryStream(data);
            this.Type = (RemoteCommandType)this.data.ReadSingleByte();
            this.ID = this.data.ReadGuid();
        }

        public RemoteCommandType Type { get; }
        public Guid ID { get; }
        
        public void Dispose()
        {
            data.Dispose();
        }
        
        public Guid GetNextGuid()
        {
            return data.ReadGuid();
        }

        public string GetNextString()
        {
            return data.ReadString();
        }
        
        public byte[] GetNextBytes(long count = 0)
        {
            // A count of zero means the rest of the buffer; for example, a 40-byte buffer at
            // position 17 yields 23 bytes.
            count = count != 0 ? count : this.data.Length - this.data.Position;
            byte[] bytes = new byte[count];
            data.Read(bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
