using System.Collections.Generic;

namespace Agilent.SAPhysics.DataMarshalling
{
    /// <summary>
    /// Carries the client buffers of one call to RemoteClientSideBufferHelper.
    /// </summary>
    public class DataMarshallingObject
    {
        public DataMarshallingObject()
        {
            ClientBuffers = new List<ClientSideBuffer>();
        }

        public List<ClientSideBuffer> ClientBuffers { get; private set; }
    }
}
