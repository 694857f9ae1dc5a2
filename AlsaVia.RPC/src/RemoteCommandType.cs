namespace AlsaVia.RPC
{
    /// <summary>
    /// The first byte of every command.
    /// </summary>
    public enum RemoteCommandType : byte
    {
        /// <summary>Asks for the objects registered on the other side.</summary>
        GetObjects = 1,
        /// <summary>Answers GetObjects: a count, then each object's ID and type name.</summary>
        Objects = 2,
        /// <summary>Calls a method: object ID, method name, then the parameters.</summary>
        Call = 3,
        /// <summary>Answers a call with its result data.</summary>
        Result = 4,
        /// <summary>Answers a call with the message of the error it raised.</summary>
        Error = 5
    }
}
