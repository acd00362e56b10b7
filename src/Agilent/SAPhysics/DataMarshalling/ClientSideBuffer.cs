using System.IO;

namespace Agilent.SAPhysics.DataMarshalling
{
    /// <summary>
    /// A result buffer that a client wants: the data from ClientBufferOffset on, sent to
    /// IPAddressValue:SocketNumber when both are set, or else copied into MarshallerStream.
    /// </summary>
    public class ClientSideBuffer : IRemotableClientSideBuffer1
    {
        public string IPAddressValue { get; set; }
        public int SocketNumber { get; set; }
        public object ClientBuffer { get; set; }
        public long ClientBufferOffset { get; set; }
        public Stream MarshallerStream { get; set; }
    }
}
