/*
 * Builds an outgoing command buffer. The constructor writes the type byte and the call ID, and
 * each Add appends a value after them in call order. Data returns the buffer prefixed with its own
 * length. Cancel only sets IsCancelled; nothing in this class reads the flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VelnoRa.Common.IO;

namespace AlsaVia.RPC
{
    public sealed class OutboundRemoteCommand : IDisposable
    {
        private readonly MemoryStream data;

        public OutboundRemoteCommand(RemoteCommandType type, Guid callID)
        {
            this.Type = type;
            this.CallID = callID;
            this.data = new MemoryStream();
            // The type byte followed by the ID is the order InboundRemoteCommand's constructor
            // reads them back.
            this.data.WriteByte((byte)type);
            this.data.Write(callID);
        }

        public RemoteCommandType Type { get; }
        public Guid CallID { get; }
        public bool IsCancelled { get; private set; }

        public byte[] Data
        {
            get
            {
                // The prefix counts only the body, not its own 4 bytes; for example, a 30-byte
                // body gives a 34-byte array whose first 4 bytes hold 30 in machine byte order.
                var length = (uint)this.data.Length;
                var raw = new byte[4 + length];
                BitConverter.GetBytes(length).CopyTo(raw, 0);
                // ToArray copies the whole stream regardless of its position, so Data can be read
                // repeatedly and does not consume the buffer.
                this.data.ToArray().CopyTo(raw, 4);
                return raw;
            }
        }

        public void Add(Int32 value)
        {
            this.data.Write(value);
        }
        
        public void Add(Guid value)
        {
            this.data.Write(value);
        }
        
        public void Add(string value)
        {
            this.data.Write(value);
        }

        public void Add(byte[] value)
        {
            this.data.Write(value);
        }
        
        public void Cancel()
        {
            this.IsCancelled = true;
        }
        
        public void Dispose()
        {
            this.data.Dispose();
        }
    }
}
