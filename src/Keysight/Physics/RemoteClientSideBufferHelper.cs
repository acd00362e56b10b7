/*
 * Sends each client-side buffer of a marshalling object on to its destination. Only buffers that
 * implement IRemotableClientSideBuffer1 are handled. A buffer that has an IP address and socket
 * number gets its own new TCP connection. A buffer without them is written to the stream in its
 * MarshallerStream property. double and float arrays are streamed from their offset to the end
 * through PhysicsBufferStream. Other serializable data is written to the socket with
 * BinaryFormatter.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace Keysight.Physics
{
    using System;
    using Agilent.Physics;
    using Agilent.Physics.Logging;
    using Agilent.SAPhysics.DataMarshalling;

    public class RemoteClientSideBufferHelper
    {
        public static void HandleRemoteClientBuffers(DataMarshallingObject marshaller)
        {
            // The try surrounds the whole loop, so the first exception ends processing, and every
            // later buffer is left unsent.
            try
            {
                foreach (ClientSideBuffer buffer in marshaller.ClientBuffers)
                {
                    // if this algorithm is post processing for some remote unmanaged app, then data stream would not be null and not be remote socket needs
                    // just copy direclty from physics buffer stream to data stream provided from the unmanaged call.
                    var remotable = buffer as IRemotableClientSideBuffer1;
                    // Buffers that do not implement IRemotableClientSideBuffer1 are skipped, and so
                    // are buffers with neither an address nor a MarshallerStream.
                    if (remotable != null)
                    {
                        var ipAdd = buffer.IPAddressValue;
                        // A null or empty address, or socket number 0, means there is no remote
                        // endpoint, and the buffer goes on to the MarshallerStream branch.
                        if (ipAdd != null && !ipAdd.Equals("") && buffer.SocketNumber != 0)
                        {
                            // IPAddress.Parse throws FormatException for text that is not an
                            // address, and that exception lands in the catch below.
                            IPAddress remoteAddress = IPAddress.Parse(ipAdd);
                            IPEndPoint remoteEp = new IPEndPoint(remoteAddress, buffer.SocketNumber);
                            // This compares the exact runtime type, so arrays of other element
                            // types go on to the ISerializable test. A null ClientBuffer throws
                            // here and is caught below.
                            if ((buffer.ClientBuffer).GetType().Equals(typeof(double[])))
                            {
                                var buf = (double[])buffer.ClientBuffer;
                                // The stream covers buf.Length - offset elements. For example, a
                                // 1000-element array at offset 200 sends elements 200 through 999.
                                var offset = (int)buffer.ClientBufferOffset;
                                using (var rbs = new PhysicsBufferStream<double>(buf, offset, buf.Length - offset))
                                {
                                    // transfer pyhsics buffers to the remote client
                                    using (var socket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                                    {
                                        // Setting NoDelay to false leaves Nagle's algorithm on, so
                                        // the socket may combine small writes into fewer packets.
                                        socket.NoDelay = false;
                                        socket.Connect(remoteEp);
                                        using (var stream = new NetworkStream(socket))
                                        {
                                            // Leaving the using blocks disposes the network stream
                                            // and the socket after the copy, so each buffer gets a
                                            // connection of its own.
                                            rbs.CopyTo(stream);
                                        }
                                    }
                                }
                            }
                            else if ((buffer.ClientBuffer).GetType().Equals(typeof(float[])))
                            {
                                var buf = (float[])buffer.ClientBuffer;
                                var offset = (int)buffer.ClientBufferOffset;
                                // Same as the double branch, but for float elements.
                                using (var rbs = new PhysicsBufferStream<float>(buf, offset, buf.Length - offset))
                                {
                                    // transfer pyhsics buffers to the remote client
                                    using (var socket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                                    {
                                        socket.NoDelay = false;
                                        socket.Connect(remoteEp);
                                        using (var stream = new NetworkStream(socket))
                                        {
                                            rbs.CopyTo(stream);
                                        }
                                    }
                                }
                            }
                            else if (buffer.ClientBuffer is ISerializable || buffer.ClientBuffer is ISerializable[])
                            {
                                // transfer Serializable data to the remote client
                                using (var socket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                                {
                                    socket.NoDelay = false;
                                    socket.Connect(remoteEp);
                                    using (var ns = new NetworkStream(socket))
                                    {
                                        // ClientBufferOffset is not used here. The whole
                                        // ClientBuffer object goes out as a single BinaryFormatter
                                        // payload.
                                        var bf = new BinaryFormatter();
                                        bf.Serialize(ns, buffer.ClientBuffer);
                                    }
                                }
                            }
                        }
                        else if (remotable.MarshallerStream != null)
                        {
                            // Here the data goes into a stream the caller supplied. Only double[]
                            // and float[] are written, so other buffer types send nothing on this
                            // path.
                            var marshallerStream = remotable.MarshallerStream;
                            if ((buffer.ClientBuffer).GetType().Equals(typeof(double[])))
                            {
                                var buf = (double[])buffer.ClientBuffer;
                                var rbs = new PhysicsBufferStream<double>(buf, (int)buffer.ClientBufferOffset, buf.Length - (int)buffer.ClientBufferOffset);
                                // The marshaller stream is left open after the copy, so its owner
                                // can still read from it or close it.
                                rbs.CopyTo(marshallerStream);
                            }
                            else if ((buffer.ClientBuffer).GetType().Equals(typeof(float[])))
                            {
                                var buf = (float[])buffer.ClientBuffer;
                                var rbs = new PhysicsBufferStream<float>(buf, (int)buffer.ClientBufferOffset, buf.Length - (int)buffer.ClientBufferOffset);
                                rbs.CopyTo(marshallerStream);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so the caller gets no signal that a
                // transfer failed.
                PhysicsTrace.TraceException("IQPairsAlgorithm.HandleRemoteClientBuffers()", e);
            }
        }

    }
}
