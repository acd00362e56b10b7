namespace Agilent.Common.MemoryManager
{
    /// <summary>
    /// A stretch of Length elements of an array, starting at InnerLowerBound. The array is shared
    /// with the pool it came from, so only the stretch belongs to the holder.
    /// </summary>
    public class ArraySegmentEx<T>
    {
        private readonly T[] m_Array;

        public ArraySegmentEx(T[] array, int lowerBound, int length)
        {
            m_Array = array;
            InnerLowerBound = lowerBound;
            Length = length;
        }

        public T[] InnerArray()
        {
            return m_Array;
        }

        public int InnerLowerBound { get; private set; }
        public int Length { get; private set; }
    }
}
