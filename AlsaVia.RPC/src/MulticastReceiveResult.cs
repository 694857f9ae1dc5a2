/*
 * Holds a sender address and the data received from it, both set once by the constructor.
 */
namespace AlsaVia.RPC
{
    public sealed class MulticastReceiveResult
    {
        public MulticastReceiveResult(string address, byte[] data)
        {
            this.Address = address;
            this.Data = data;
        }
        
        public string Address { get; }
        public byte[] Data { get; }
    }
}
