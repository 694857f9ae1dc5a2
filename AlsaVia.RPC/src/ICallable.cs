using System;

namespace AlsaVia.RPC
{
    /// <summary>
    /// An object whose methods the other side of a session may call by name.
    /// </summary>
    public interface ICallable
    {
        Guid ID { get; }

        RPCData Call(string methodName, RPCData parameters);
    }
}
