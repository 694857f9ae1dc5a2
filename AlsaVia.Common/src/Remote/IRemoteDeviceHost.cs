/*
 * Source of remote devices and of events for incoming transfer requests, received documents and
 * received patient data.
 */
using System;
using System.Collections.Generic;

namespace AlsaVia.Common.Remote
{
    public interface IRemoteDeviceHost
    {
        event EventHandler<TransferRequestEventArgs> TransferRequest;

        event EventHandler<DocumentEventArgs> DocumentReceived;

        event EventHandler<PatientEventArgs> PatientDataReceived;

        IReadOnlyList<IRemoteDevice> GetDevices();
    }
}
