/*
 * Carries the RPCSession an event refers to, for handlers of session events.
 */
using System;

namespace AlsaVia.RPC
{
    public sealed class SessionEventArgs : EventArgs
    {
        public SessionEventArgs(RPCSession session)
        {
            Session = session;
        }

        public RPCSession Session { get; }
    }
}
