/*
 * Exception type that carries only a message, passed to the base.
 */
using System;

namespace AlsaVia.RPC
{
    public class RemoteException : Exception
    {
        public RemoteException(string message) : base(message)
        {

        }
    }
}
