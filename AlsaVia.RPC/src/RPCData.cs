/*
 * Sequential serializer and deserializer over one MemoryStream. The parameterless constructor
 * makes a growable stream for Add calls, and the byte-array constructor wraps received data for
 * the Get methods. Values carry no tags, so they must be read in the same order and with the same
 * types in which they were written. IEnumerable exists only so collection-initializer syntax can
 * call Add; enumerating throws.
 */
using VelnoRa.Common.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace AlsaVia.RPC
{
    public sealed class RPCData : IEnumerable, IDisposable
    {
        private readonly MemoryStream stream;

        public RPCData()
        {
            this.stream = new MemoryStream();
        }
        
        public RPCData(byte[] data)
        {
            // With writable set to false, any Add on an instance built this way throws
            // NotSupportedException from MemoryStream.
            this.stream = new MemoryStream(data, writable: false);
        }

        /// <summary>
        /// ToArray returns the full contents from position zero, regardless of how far reading has
        /// advanced.
        /// </summary>
        public byte[] RawData => this.stream.ToArray();
        
        public void Add(Int32 value)
        {
            this.stream.Write(value);
        }
        
        public void Add(UInt32 value)
        {
            this.stream.Write(value);
        }
        
        public void Add(Guid value)
        {
            this.stream.Write(value);
        }
        
        public void Add(string value)
        {
            this.stream.Write(value);
        }

        public void Add(bool value)
        {
            this.stream.Write(value);
        }
        
        public void Add(byte[] value)
        {
            this.stream.Write(value);
        }


        /// <summary>
        /// Each Get reads at the current position and moves past the value, so calls must follow
        /// the written order.
        /// </summary>
        public Int32 GetInt()
        {
            return this.stream.ReadInt();
        }
        
        public UInt32 GetUInt()
        {
            return this.stream.ReadUInt();
        }

        public Guid GetGuid()
        {
            return this.stream.ReadGuid();
        }

        public string GetString()
        {
            return this.stream.ReadString();
        }

        public bool GetBoolean()
        {
            return this.stream.ReadBoolean();
        }

        /// <summary>
        /// The caller must already know the length, for example from a count read earlier with
        /// GetUInt.
        /// </summary>
        public byte[] GetBytes(UInt32 count)
        {
            return this.stream.ReadBytes(count);
        }

        public void Dispose()
        {
            this.stream.Dispose();
        }
        
        public IEnumerator GetEnumerator()
        {
            throw new NotImplementedException("IEnumerable is for using collection initializer only.");
        }
    }
}
