using System;
using System.Collections.Generic;

namespace Agilent.Common.MemoryManager
{
    /// <summary>
    /// Hands out segments of one pool array and takes them back so that their room can be handed
    /// out again. Without a pool, each segment gets an array of its own and the manager only keeps
    /// track of it. Every member takes the lock, so one manager may be shared between threads.
    /// </summary>
    public class ArrayManager<T>
    {
        private readonly T[] m_Pool;
        private readonly object m_Lock = new object();
        private readonly List<ArraySegmentEx<T>> m_Segments = new List<ArraySegmentEx<T>>();

        public ArrayManager(T[] pool)
        {
            m_Pool = pool;
        }

        public string User { get; set; }

        /// <summary>
        /// The segments handed out and not yet cleared, as a copy.
        /// </summary>
        public List<ArraySegmentEx<T>> Segments
        {
            get { lock (m_Lock) { return new List<ArraySegmentEx<T>>(m_Segments); } }
        }

        /// <summary>
        /// The elements in the pool; 0 without one.
        /// </summary>
        public int TotalLength
        {
            get { return m_Pool == null ? 0 : m_Pool.Length; }
        }

        /// <summary>
        /// The elements of the pool that no segment holds.
        /// </summary>
        public int RemainingLength
        {
            get
            {
                lock (m_Lock)
                {
                    int remaining = TotalLength;
                    if (m_Pool != null)
                    {
                        foreach (ArraySegmentEx<T> segment in m_Segments)
                        {
                            remaining -= segment.Length;
                        }
                    }
                    return remaining;
                }
            }
        }

        /// <summary>
        /// Takes the first free stretch of the pool that holds size elements. Throws when there is
        /// none, and then hands out nothing.
        /// </summary>
        public ArraySegmentEx<T> GetSegment(int size)
        {
            lock (m_Lock)
            {
                ArraySegmentEx<T> segment = null;
                if (m_Pool == null)
                {
                    segment = new ArraySegmentEx<T>(new T[size], 0, size);
                }
                else
                {
                    // The segments out now, in pool order; the gaps between them are free.
                    List<ArraySegmentEx<T>> taken = new List<ArraySegmentEx<T>>(m_Segments);
                    taken.Sort((a, b) => a.InnerLowerBound.CompareTo(b.InnerLowerBound));

                    int start = 0;
                    foreach (ArraySegmentEx<T> used in taken)
                    {
                        if (used.InnerLowerBound - start >= size)
                        {
                            break;
                        }
                        start = Math.Max(start, used.InnerLowerBound + used.Length);
                    }

                    if (m_Pool.Length - start < size)
                    {
                        throw new Exception("ArrayManager.GetSegment() - " + User + " pool has no free stretch of " + size + " elements.");
                    }
                    segment = new ArraySegmentEx<T>(m_Pool, start, size);
                }

                m_Segments.Add(segment);
                return segment;
            }
        }

        public void ClearSegment(ArraySegmentEx<T> segment)
        {
            lock (m_Lock)
            {
                m_Segments.Remove(segment);
            }
        }

        public void ClearSegments(List<ArraySegmentEx<T>> segments)
        {
            lock (m_Lock)
            {
                foreach (ArraySegmentEx<T> segment in segments)
                {
                    m_Segments.Remove(segment);
                }
            }
        }

        public void ClearSegments()
        {
            lock (m_Lock)
            {
                m_Segments.Clear();
            }
        }
    }
}
