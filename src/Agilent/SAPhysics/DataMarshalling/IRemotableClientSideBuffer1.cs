using System.IO;

namespace Agilent.SAPhysics.DataMarshalling
{
    /// <summary>
    /// A client buffer that can be handed on: the stream that receives its data when it has no
    /// address to be sent to.
    /// </summary>
    public interface IRemotableClientSideBuffer1
    {
        Stream MarshallerStream { get; set; }
    }
}
