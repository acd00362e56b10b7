/*
 * Exposes the raw bytes of a slice of a primitive array as a forward-only, read-only stream. The
 * constructor converts the element offset and count into byte offsets. Read copies forward from
 * there with Buffer.BlockCopy, advancing the position until the slice's bytes run out. Seek,
 * SetLength, Write and setting Position all throw NotSupportedException.
 */
using System;
using System.IO;

namespace Agilent.Physics
{
    /// <summary>
    /// A read-only stream over count elements of a primitive array from offset on. It yields the
    /// elements' bytes in memory order, which on a little-endian machine are the bytes that
    /// BinaryWriter writes for them.
    /// </summary>
    public class PhysicsBufferStream<T> : Stream where T : struct
    {
        private readonly T[] m_Array;
        private readonly int m_ByteOffset;
        private readonly int m_ByteCount;
        private int m_Position;

        public PhysicsBufferStream(T[] array, int offset, int count)
        {
            // Element size is total bytes over element count: a double[4] holds 32 bytes, so 32 /
            // 4 = 8. Math.Max keeps an empty array from dividing by zero.
            int elementSize = Buffer.ByteLength(array) / Math.Max(1, array.Length);
            m_Array = array;
            m_ByteOffset = offset * elementSize;
            m_ByteCount = count * elementSize;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return m_ByteCount; } }

        public override long Position
        {
            get { return m_Position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Clamps to the bytes left, so with 8 left a request for 10 reads 8. Once the slice is
            // used up, Read returns 0, which marks end of stream.
            int read = Math.Min(count, m_ByteCount - m_Position);
            Buffer.BlockCopy(m_Array, m_ByteOffset + m_Position, buffer, offset, read);
            m_Position += read;
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
