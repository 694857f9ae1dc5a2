/*
 * Adds the destination device ID to the base file transfer request, serialized as the required
 * JSON property "destination", and makes matching destinations part of equality.
 */
using System;
using Newtonsoft.Json;
using VelnoRa.Relay.Shared.Devices;

namespace VelnoRa.Relay.Client.Devices
{
    internal sealed class OutgoingFileTransferRequest : FileTransferRequest
    {
        [JsonProperty("destination", Required = Required.Always)]
        public DeviceID DestinationDevice { get; set; }

        public override bool Equals(FileTransferRequest otherRequest)
        {
            if (!base.Equals(otherRequest))
                return false;

            var request = (OutgoingFileTransferRequest)otherRequest;
            return DestinationDevice == request.DestinationDevice;
        }
    }
}
