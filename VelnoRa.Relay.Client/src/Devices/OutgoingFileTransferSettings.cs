/*
 * Immutable options for outgoing transfers. Only the encoding is null-checked; the numbers are not
 * validated. OutgoingFileTransfer multiplies ChunkSizeKilobytes by 1024 and
 * SendChunkTimeoutSeconds by 1000, and fails an upload after more than MaxFailures consecutive
 * timeouts.
 */
using System;

namespace VelnoRa.Relay.Client.Devices
{
    public sealed class OutgoingFileTransferSettings
    {
        public OutgoingFileTransferSettings(string dataEncoding, int chunkSizeKilobytes, int sendChunkTimeoutSeconds, int maxFailures, bool useCompression)
        {
            if (dataEncoding == null)
                throw new ArgumentNullException(nameof(dataEncoding));

            DataEncoding = dataEncoding;
            ChunkSizeKilobytes = chunkSizeKilobytes;
            SendChunkTimeoutSeconds = sendChunkTimeoutSeconds;
            MaxFailures = maxFailures;
            UseCompression = useCompression;
        }

        public string DataEncoding { get; }

        public int ChunkSizeKilobytes { get; }

        public int SendChunkTimeoutSeconds { get; }

        public int MaxFailures { get; }

        public bool UseCompression { get; }
    }
}
