using System;

namespace Agilent.Common.MemoryManager
{
    /// <summary>
    /// Holds a segment for a using block and hands it back to the manager it came from on Dispose.
    /// </summary>
    public class DisposableArraySegmentEx<T> : IDisposable
    {
        private readonly ArrayManager<T> m_Manager;
        private bool m_Disposed;

        public DisposableArraySegmentEx(ArrayManager<T> manager, ArraySegmentEx<T> segment)
        {
            m_Manager = manager;
            Segment = segment;
        }

        public ArraySegmentEx<T> Segment { get; private set; }

        public void Dispose()
        {
            if (!m_Disposed)
            {
                m_Manager.ClearSegment(Segment);
                m_Disposed = true;
            }
        }
    }
}
