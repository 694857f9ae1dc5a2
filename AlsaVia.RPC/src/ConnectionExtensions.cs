/*
 * Extension methods on IConnection that move fixed-size integers and GUIDs as raw bytes. Each read
 * asks ReadBytesAsync for exactly the value's size and converts the returned array with
 * BitConverter or the Guid constructor. Each write turns the value into bytes with
 * BitConverter.GetBytes or Guid.ToByteArray and passes them to WriteBytesAsync. BitConverter uses
 * the machine's byte order, so both ends of a connection must share it for a written value to read
 * back unchanged.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AlsaVia.RPC
{
    public static class ConnectionExtensions
    {
        public static async Task<Int32> ReadIntAsync(this IConnection connection, CancellationToken cancellationToken)
        {
            // BitConverter.ToInt32 reads the first four bytes from index 0 and throws if the array
            // is shorter.
            byte[] value = await connection.ReadBytesAsync(sizeof(Int32), cancellationToken).ConfigureAwait(false);
            return BitConverter.ToInt32(value, 0);
        }
        
        public static async Task<UInt32> ReadUIntAsync(this IConnection connection, CancellationToken cancellationToken)
        {
            byte[] value = await connection.ReadBytesAsync(sizeof(UInt32), cancellationToken).ConfigureAwait(false);
            return BitConverter.ToUInt32(value, 0);
        }
        
        public static async Task<Int64> ReadLongAsync(this IConnection connection, CancellationToken cancellationToken)
        {
            // sizeof(UInt64) and sizeof(Int64) are both 8, so the requested length matches what
            // ToInt64 consumes.
            byte[] value = await connection.ReadBytesAsync(sizeof(UInt64), cancellationToken).ConfigureAwait(false);
            return BitConverter.ToInt64(value, 0);
        }

        public static async Task<UInt64> ReadULongAsync(this IConnection connection, CancellationToken cancellationToken)
        {
            byte[] value = await connection.ReadBytesAsync(sizeof(UInt64), cancellationToken).ConfigureAwait(false);
            return BitConverter.ToUInt64(value, 0);
        }

        public static async Task<Guid> ReadGuidAsync(this IConnection connection, CancellationToken cancellationToken)
        {
            // A Guid is 16 bytes, and new Guid(byte[]) throws unless the array is exactly 16 long.
            byte[] data = await connection.ReadBytesAsync(16, cancellationToken).ConfigureAwait(false);
            return new Guid(data);
        }
        
        /// <summary>
        /// The task is returned without awaiting, so the caller observes any failure from
        /// WriteBytesAsync.
        /// </summary>
        public static Task WriteAsync(this IConnection connection, Int32 value, CancellationToken cancellationToken)
        {
            return connection.WriteBytesAsync(BitConverter.GetBytes(value), cancellationToken);
        }
        
        public static Task WriteAsync(this IConnection connection, UInt32 value, CancellationToken cancellationToken)
        {
            return connection.WriteBytesAsync(BitConverter.GetBytes(value), cancellationToken);
        }
        
        public static Task WriteAsync(this IConnection connection, Int64 value, CancellationToken cancellationToken)
        {
            return connection.WriteBytesAsync(BitConverter.GetBytes(value), cancellationToken);
        }
        
        public static Task WriteAsync(this IConnection connection, UInt64 value, CancellationToken cancellationToken)
        {
            return connection.WriteBytesAsync(BitConverter.GetBytes(value), cancellationToken);
        }
        
        public static Task WriteAsync(this IConnection connection, Guid value, CancellationToken cancellationToken)
        {
            // ToByteArray gives the same 16-byte layout that new Guid(byte[]) expects, so this
            // pairs with ReadGuidAsync.
            return connection.WriteBytesAsync(value.ToByteArray(), cancellationToken);
        }
    }
}
