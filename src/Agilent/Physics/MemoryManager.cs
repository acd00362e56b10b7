/*
 * Keeps one large preallocated array each for double, float, int, ulong and byte, plus three
 * managers with no backing array, and hands out segments of them through ArrayManager objects
 * tagged "Physics". All state is static and set up once in the static constructor, so the first
 * touch of any member pays for about 185 million bytes of arrays. Segments taken with the
 * GetSegment methods are also recorded in per-thread allocation lists. ClearAllThreadSegments
 * later uses those lists to release everything the calling thread took. Disposable segments, and
 * segments taken straight from the exposed managers, are left out of those lists unless
 * AddToAllocationList is called for them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.Common.MemoryManager;

namespace Agilent.Physics
{
    public sealed class MemoryManager
    {
        /// <summary>
        /// Sizes are element counts, not bytes: 11,000,000 doubles × 8 bytes = 88,000,000 bytes,
        /// which is about 83.9 when divided by BYTES_IN_A_MEGABYTE.
        /// </summary>
        private const int DEFAULT_POOL_SIZE_DOUBLE = 11000000;      // 88 MB
        /// <summary>
        /// 8,000,000 floats × 4 bytes = 32,000,000 bytes, about 30.5 in the units used by the
        /// MegabytesAvailable properties.
        /// </summary>
        private const int DEFAULT_POOL_SIZE_FLOAT = 8000000;        // 32 MB
        /// <summary>
        /// 16,250,000 ints × 4 bytes = 65,000,000 bytes, about 62.0 in the units used by the
        /// MegabytesAvailable properties.
        /// </summary>
        private const int DEFAULT_POOL_SIZE_INT = 16250000;         // 65 MB
        /// <summary>
        /// 17,000 ulongs × 8 bytes = 136,000 bytes, so this pool is tiny next to the floating-point
        /// ones.
        /// </summary>
        private const int DEFAULT_POOL_SIZE_ULONG = 17000;
        /// <summary>
        /// One byte per element, so 170,000 bytes in all.
        /// </summary>
        private const int DEFAULT_POOL_SIZE_BYTE = 170000;

        /// <summary>
        /// Divisor shared by every MegabytesAvailable property; it equals 2^20.
        /// </summary>
        private const int BYTES_IN_A_MEGABYTE = 1048576;            // A "megabyte" is actually a "mebibyte" (shudder)

        /// <summary>
        /// volatile so a thread reading Instance outside the lock sees a fully published reference,
        /// which the double check in the getter relies on.
        /// </summary>
        private static volatile MemoryManager m_Instance;
        /// <summary>
        /// Taken only inside the Instance getter; none of the segment, clear or bookkeeping methods
        /// lock on it.
        /// </summary>
        private static object m_SyncRoot = new object();

        /// <summary>
        /// Pooled managers, each wrapping one of the arrays declared below; being static readonly,
        /// they are assigned only in the static constructor.
        /// </summary>
        private static readonly ArrayManager<double> m_ArrayManagerDouble;
        private static readonly ArrayManager<float> m_ArrayManagerFloat;
        private static readonly ArrayManager<int> m_ArrayManagerInt;
        private static readonly ArrayManager<ulong> m_ArrayManagerULong;
        private static readonly ArrayManager<byte> m_ArrayManagerByte;

        // The 'IndividualBacking' managers have no pool behind them; their segments are allocated
        // as individual arrays. They exist so that those segments are still trackable and can be
        // cleaned up like the pooled ones.
        private static readonly ArrayManager<double> m_ArrayManagerIndividualBackingDouble;
        /// <summary>
        /// Like the other two, this manager is built with a null array in the static constructor.
        /// </summary>
        private static readonly ArrayManager<float> m_ArrayManagerIndividualBackingFloat;
        private static readonly ArrayManager<int> m_ArrayManagerIndividualBackingInt;

        /// <summary>
        /// Backing stores created once in the static constructor and kept for the life of the type;
        /// every pooled segment is a slice of one of these.
        /// </summary>
        private static readonly double[] m_ArrayDouble;
        private static readonly float[] m_ArrayFloat;
        private static readonly int[] m_ArrayInt;
        private static readonly ulong[] m_ArrayULong;
        private static readonly byte[] m_ArrayByte;

        // Trackers for who allocated what.
        private static ThreadLocal<List<ArraySegmentEx<double>>> m_AllocationListDouble = new ThreadLocal<List<ArraySegmentEx<double>>>(() => new List<ArraySegmentEx<double>>());
        /// <summary>
        /// ThreadLocal gives every thread its own list, created by the factory on its first Value
        /// access. GetSegment calls and AddToAllocationList grow it. RemoveFromAllocationList,
        /// ClearAllSegments and ClearAllThreadSegments shrink it. A segment recorded on one thread
        /// is invisible to the lists of any other thread.
        /// </summary>
        private static ThreadLocal<List<ArraySegmentEx<float>>> m_AllocationListFloat = new ThreadLocal<List<ArraySegmentEx<float>>>(() => new List<ArraySegmentEx<float>>());
        private static ThreadLocal<List<ArraySegmentEx<int>>> m_AllocationListInt = new ThreadLocal<List<ArraySegmentEx<int>>>(() => new List<ArraySegmentEx<int>>());
        private static ThreadLocal<List<ArraySegmentEx<ulong>>> m_AllocationListULong = new ThreadLocal<List<ArraySegmentEx<ulong>>>(() => new List<ArraySegmentEx<ulong>>());
        private static ThreadLocal<List<ArraySegmentEx<byte>>> m_AllocationListByte = new ThreadLocal<List<ArraySegmentEx<byte>>>(() => new List<ArraySegmentEx<byte>>());

        // And individually-alloced-backed bookkeepers.
        private static ThreadLocal<List<ArraySegmentEx<double>>> m_AllocationListIndividualBackingDouble = new ThreadLocal<List<ArraySegmentEx<double>>>(() => new List<ArraySegmentEx<double>>());
        /// <summary>
        /// Filled only by the GetIndividualBackingSegment methods; AddToAllocationList and
        /// RemoveFromAllocationList never reach these three lists.
        /// </summary>
        private static ThreadLocal<List<ArraySegmentEx<float>>> m_AllocationListIndividualBackingFloat = new ThreadLocal<List<ArraySegmentEx<float>>>(() => new List<ArraySegmentEx<float>>());
        private static ThreadLocal<List<ArraySegmentEx<int>>> m_AllocationListIndividualBackingInt = new ThreadLocal<List<ArraySegmentEx<int>>>(() => new List<ArraySegmentEx<int>>());

        // Singleton ins and outs...

        public static MemoryManager Instance
        {
            // Lazily creates the single shared instance using double-checked locking; all other
            // members are static and work without it.
            get
            {
                // The unlocked check lets every call after creation skip the lock.
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        // Checked again under the lock, because another thread may have created
                        // the instance between the first check and acquiring the lock.
                        if (m_Instance == null)
                            m_Instance = new MemoryManager();
                    }
                }

                return m_Instance;
            }
        }

        // Static constructor. Now we set up the managers.

        static MemoryManager()
        {
            // Runs once, before the first access to any static member or to Instance. If one of
            // these allocations throws, type initialization fails, and the runtime reports a
            // TypeInitializationException on later uses of the type.
            m_ArrayDouble = new double[DEFAULT_POOL_SIZE_DOUBLE];
            m_ArrayFloat = new float[DEFAULT_POOL_SIZE_FLOAT];
            m_ArrayInt = new int[DEFAULT_POOL_SIZE_INT];
            m_ArrayULong = new ulong[DEFAULT_POOL_SIZE_ULONG];
            m_ArrayByte = new byte[DEFAULT_POOL_SIZE_BYTE];

            // The arrays must exist before the managers are built, since each pooled manager is
            // handed its array here.
            m_ArrayManagerDouble = new ArrayManager<double>(m_ArrayDouble);
            m_ArrayManagerFloat = new ArrayManager<float>(m_ArrayFloat);
            m_ArrayManagerInt = new ArrayManager<int>(m_ArrayInt);
            m_ArrayManagerULong = new ArrayManager<ulong>(m_ArrayULong);
            m_ArrayManagerByte = new ArrayManager<byte>(m_ArrayByte);

            // The cast gives null a static array type, so overload resolution picks the
            // constructor taking T[]; these managers are built without a backing array.
            m_ArrayManagerIndividualBackingDouble = new ArrayManager<double>((double[])null);
            m_ArrayManagerIndividualBackingFloat = new ArrayManager<float>((float[])null);
            m_ArrayManagerIndividualBackingInt = new ArrayManager<int>((int[])null);


            // All eight managers get the same "Physics" tag, including the three with no backing
            // array.
            m_ArrayManagerDouble.User = "Physics";
            m_ArrayManagerFloat.User = "Physics";
            m_ArrayManagerInt.User = "Physics";
            m_ArrayManagerULong.User = "Physics";
            m_ArrayManagerByte.User = "Physics";

            m_ArrayManagerIndividualBackingDouble.User = "Physics";
            m_ArrayManagerIndividualBackingFloat.User = "Physics";
            m_ArrayManagerIndividualBackingInt.User = "Physics";

        }
        #region Properties

        /// <summary>
        /// Exposes the pooled manager itself. A segment taken directly from it is not entered in
        /// any allocation list, so ClearAllThreadSegments won't release it unless
        /// AddToAllocationList is called.
        /// </summary>
        public static ArrayManager<double> ArrayManagerDouble
        {
            get { return m_ArrayManagerDouble; }
        }

        public static ArrayManager<float> ArrayManagerFloat
        {
            get { return m_ArrayManagerFloat; }
        }

        public static ArrayManager<int> ArrayManagerInt
        {
            get { return m_ArrayManagerInt; }
        }

        public static ArrayManager<ulong> ArrayManagerULong
        {
            get { return m_ArrayManagerULong; }
        }

        public static ArrayManager<byte> ArrayManagerByte
        {
            get { return m_ArrayManagerByte; }
        }

        /// <summary>
        /// Same as the pooled accessors, but for the manager that has no backing array.
        /// </summary>
        public static ArrayManager<double> ArrayManagerIndividualBackingDouble
        {
            get { return m_ArrayManagerIndividualBackingDouble; }
        }

        public static ArrayManager<float> ArrayManagerIndividualBackingFloat
        {
            get { return m_ArrayManagerIndividualBackingFloat; }
        }

        public static ArrayManager<int> ArrayManagerIndividualBackingInt
        {
            get { return m_ArrayManagerIndividualBackingInt; }
        }

        /// <summary>
        /// Returns whatever object the manager's Segments property returns, so it may be the
        /// manager's live list; treat it as read-only unless that property is known to copy.
        /// </summary>
        public static List<ArraySegmentEx<double>> SegmentsDouble
        {
            get
            {
                List<ArraySegmentEx<double>> segments = new List<ArraySegmentEx<double>>();

                // The managers are set in the static constructor, so this branch normally runs;
                // the fresh empty list above is returned only if the field is null.
                if (m_ArrayManagerDouble != null)
                {
                    segments = m_ArrayManagerDouble.Segments;
                }

                return segments;
            }
        }

        public static List<ArraySegmentEx<float>> SegmentsFloat
        {
            get
            {
                List<ArraySegmentEx<float>> segments = new List<ArraySegmentEx<float>>();

                if (m_ArrayManagerFloat != null)
                {
                    segments = m_ArrayManagerFloat.Segments;
                }

                return segments;
            }
        }

        public static List<ArraySegmentEx<int>> SegmentsInt
        {
            get
            {
                List<ArraySegmentEx<int>> segments = new List<ArraySegmentEx<int>>();

                if (m_ArrayManagerInt != null)
                {
                    segments = m_ArrayManagerInt.Segments;
                }

                return segments;
            }
        }

        public static List<ArraySegmentEx<ulong>> SegmentsULong
        {
            get
            {
                List<ArraySegmentEx<ulong>> segments = new List<ArraySegmentEx<ulong>>();

                if (m_ArrayManagerULong != null)
                {
                    segments = m_ArrayManagerULong.Segments;
                }

                return segments;
            }
        }

        public static List<ArraySegmentEx<byte>> SegmentsByte
        {
            get
            {
                List<ArraySegmentEx<byte>> segments = new List<ArraySegmentEx<byte>>();

                if (m_ArrayManagerByte != null)
                {
                    segments = m_ArrayManagerByte.Segments;
                }

                return segments;
            }
        }

        /// <summary>
        /// Same null fallback as the pooled Segments accessors, for the double manager without a
        /// backing array.
        /// </summary>
        public static List<ArraySegmentEx<double>> SegmentsIndividualBackingDouble
        {
            get
            {
                List<ArraySegmentEx<double>> segments = new List<ArraySegmentEx<double>>();

                if (m_ArrayManagerIndividualBackingDouble != null)
                {
                    segments = m_ArrayManagerIndividualBackingDouble.Segments;
                }

                return segments;
            }
        }

        public static List<ArraySegmentEx<float>> SegmentsIndividualBackingFloat
        {
            get
            {
                List<ArraySegmentEx<float>> segments = new List<ArraySegmentEx<float>>();

                if (m_ArrayManagerIndividualBackingFloat != null)
                {
                    segments = m_ArrayManagerIndividualBackingFloat.Segments;
                }

                return segments;
            }
        }

        public static List<ArraySegmentEx<int>> SegmentsIndividualBackingInt
        {
            get
            {
                List<ArraySegmentEx<int>> segments = new List<ArraySegmentEx<int>>();

                if (m_ArrayManagerIndividualBackingInt != null)
                {
                    segments = m_ArrayManagerIndividualBackingInt.Segments;
                }

                return segments;
            }
        }

        /// <summary>
        /// Reported in elements, not bytes; it is 0 only if the manager field is null.
        /// </summary>
        public static int TotalLengthDouble
        {
            get
            {
                int totalLength = 0;

                if (m_ArrayManagerDouble != null)
                {
                    // For a pooled manager this comes from the manager wrapping the
                    // 11,000,000-element array; what the manager counts is defined in
                    // ArrayManager.
                    totalLength = m_ArrayManagerDouble.TotalLength;
                }

                return totalLength;
            }
        }

        public static int TotalLengthFloat
        {
            get
            {
                int totalLength = 0;

                if (m_ArrayManagerFloat != null)
                {
                    totalLength = m_ArrayManagerFloat.TotalLength;
                }

                return totalLength;
            }
        }

        public static int TotalLengthInt
        {
            get
            {
                int totalLength = 0;

                if (m_ArrayManagerInt != null)
                {
                    totalLength = m_ArrayManagerInt.TotalLength;
                }

                return totalLength;
            }
        }

        public static int TotalLengthULong
        {
            get
            {
                int totalLength = 0;

                if (m_ArrayManagerULong != null)
                {
                    totalLength = m_ArrayManagerULong.TotalLength;
                }

                return totalLength;
            }
        }

        public static int TotalLengthByte
        {
            get
            {
                int totalLength = 0;

                if (m_ArrayManagerByte != null)
                {
                    totalLength = m_ArrayManagerByte.TotalLength;
                }

                return totalLength;
            }
        }

        /// <summary>
        /// Same null fallback for the double manager that has no backing array; the value comes
        /// entirely from that manager.
        /// </summary>
        public static int TotalLengthIndividualBackingDouble
        {
            get
            {
                int totalLength = 0;

                if (m_ArrayManagerIndividualBackingDouble != null)
                {
                    totalLength = m_ArrayManagerIndividualBackingDouble.TotalLength;
                }

                return totalLength;
            }
        }

        public static int TotalLengthIndividualBackingFloat
        {
            get
            {
                int totalLength = 0;

                if (m_ArrayManagerIndividualBackingFloat != null)
                {
                    totalLength = m_ArrayManagerIndividualBackingFloat.TotalLength;
                }

                return totalLength;
            }
        }

        public static int TotalLengthIndividualBackingInt
        {
            get
            {
                int totalLength = 0;

                if (m_ArrayManagerIndividualBackingInt != null)
                {
                    totalLength = m_ArrayManagerIndividualBackingInt.TotalLength;
                }

                return totalLength;
            }
        }

        /// <summary>
        /// Remaining capacity in elements, as reported by the manager; multiply by the element size
        /// for bytes, as the MegabytesAvailable properties do.
        /// </summary>
        public static int RemainingLengthDouble
        {
            get
            {
                int remainingLength = 0;

                if (m_ArrayManagerDouble != null)
                {
                    remainingLength = m_ArrayManagerDouble.RemainingLength;
                }

                return remainingLength;
            }
        }

        public static int RemainingLengthFloat
        {
            get
            {
                int remainingLength = 0;

                if (m_ArrayManagerFloat != null)
                {
                    remainingLength = m_ArrayManagerFloat.RemainingLength;
                }

                return remainingLength;
            }
        }

        public static int RemainingLengthInt
        {
            get
            {
                int remainingLength = 0;

                if (m_ArrayManagerInt != null)
                {
                    remainingLength = m_ArrayManagerInt.RemainingLength;
                }

                return remainingLength;
            }
        }

        public static int RemainingLengthULong
        {
            get
            {
                int remainingLength = 0;

                if (m_ArrayManagerULong != null)
                {
                    remainingLength = m_ArrayManagerULong.RemainingLength;
                }

                return remainingLength;
            }
        }

        public static int RemainingLengthByte
        {
            get
            {
                int remainingLength = 0;

                if (m_ArrayManagerByte != null)
                {
                    remainingLength = m_ArrayManagerByte.RemainingLength;
                }

                return remainingLength;
            }
        }

        /// <summary>
        /// Same pattern for the double manager without a backing array; it returns 0 when the field
        /// is null.
        /// </summary>
        public static int RemainingLengthIndividualBackingDouble
        {
            get
            {
                int remainingLength = 0;

                if (m_ArrayManagerIndividualBackingDouble != null)
                {
                    remainingLength = m_ArrayManagerIndividualBackingDouble.RemainingLength;
                }

                return remainingLength;
            }
        }

        public static int RemainingLengthIndividualBackingFloat
        {
            get
            {
                int remainingLength = 0;

                if (m_ArrayManagerIndividualBackingFloat != null)
                {
                    remainingLength = m_ArrayManagerIndividualBackingFloat.RemainingLength;
                }

                return remainingLength;
            }
        }

        public static int RemainingLengthIndividualBackingInt
        {
            get
            {
                int remainingLength = 0;

                if (m_ArrayManagerIndividualBackingInt != null)
                {
                    remainingLength = m_ArrayManagerIndividualBackingInt.RemainingLength;
                }

                return remainingLength;
            }
        }

        public static double MegabytesAvailableDouble
        {
            get
            {
                double megabytesAvailable = 0.0;

                if (m_ArrayManagerDouble != null)
                {
                    // Multiplication binds before division, so the element count is scaled to
                    // bytes first and then divided as a double. For example, 11,000,000 remaining
                    // gives 88,000,000 / 1,048,576 ≈ 83.92.
                    megabytesAvailable = m_ArrayManagerDouble.RemainingLength * 8 / (double)BYTES_IN_A_MEGABYTE;
                }

                return megabytesAvailable;
            }
        }

        public static double MegabytesAvailableFloat
        {
            get
            {
                double megabytesAvailable = 0.0;

                if (m_ArrayManagerFloat != null)
                {
                    // Floats are 4 bytes each, so 8,000,000 remaining gives 32,000,000 / 1,048,576
                    // ≈ 30.52.
                    megabytesAvailable = m_ArrayManagerFloat.RemainingLength * 4 / (double)BYTES_IN_A_MEGABYTE;
                }

                return megabytesAvailable;
            }
        }

        public static double MegabytesAvailableInt
        {
            get
            {
                double megabytesAvailable = 0.0;

                if (m_ArrayManagerInt != null)
                {
                    // Ints are 4 bytes each, so 16,250,000 remaining gives 65,000,000 / 1,048,576
                    // ≈ 61.99.
                    megabytesAvailable = m_ArrayManagerInt.RemainingLength * 4 / (double)BYTES_IN_A_MEGABYTE;
                }

                return megabytesAvailable;
            }
        }

        public static double MegabytesAvailableULong
        {
            get
            {
                double megabytesAvailable = 0.0;

                if (m_ArrayManagerULong != null)
                {
                    // Ulongs are 8 bytes each, so 17,000 remaining gives 136,000 / 1,048,576 ≈
                    // 0.13.
                    megabytesAvailable = m_ArrayManagerULong.RemainingLength * 8 / (double)BYTES_IN_A_MEGABYTE;
                }

                return megabytesAvailable;
            }
        }

        public static double MegabytesAvailableByte
        {
            get
            {
                double megabytesAvailable = 0.0;

                if (m_ArrayManagerByte != null)
                {
                    // No multiplier, since each element is one byte; 170,000 remaining gives about
                    // 0.162.
                    megabytesAvailable = m_ArrayManagerByte.RemainingLength / (double)BYTES_IN_A_MEGABYTE;
                }

                return megabytesAvailable;
            }
        }

        public static double MegabytesAvailableIndividualBackingDouble
        {
            get
            {
                double megabytesAvailable = 0.0;

                if (m_ArrayManagerIndividualBackingDouble != null)
                {
                    // Same 8-byte scaling as the pooled double figure, applied to whatever
                    // RemainingLength the manager without a backing array reports.
                    megabytesAvailable = m_ArrayManagerIndividualBackingDouble.RemainingLength * 8 / (double)BYTES_IN_A_MEGABYTE;
                }

                return megabytesAvailable;
            }
        }

        public static double MegabytesAvailableIndividualBackingFloat
        {
            get
            {
                double megabytesAvailable = 0.0;

                if (m_ArrayManagerIndividualBackingFloat != null)
                {
                    // Same 4-byte scaling as the pooled float figure.
                    megabytesAvailable = m_ArrayManagerIndividualBackingFloat.RemainingLength * 4 / (double)BYTES_IN_A_MEGABYTE;
                }

                return megabytesAvailable;
            }
        }

        public static double MegabytesAvailableIndividualBackingInt
        {
            get
            {
                double megabytesAvailable = 0.0;

                if (m_ArrayManagerIndividualBackingInt != null)
                {
                    // Same 4-byte scaling as the pooled int figure.
                    megabytesAvailable = m_ArrayManagerIndividualBackingInt.RemainingLength * 4 / (double)BYTES_IN_A_MEGABYTE;
                }

                return megabytesAvailable;
            }
        }

        #endregion

        #region Methods

        // We consider any segment request here to be a permanent part of the state
        // machine.  Hence, we need to remember these and ensure that we release them
        // later.  The allocation lists above handle this task.

        public static ArraySegmentEx<double> GetSegmentDouble(int size)
        {
            // The manager decides how a request of this size is met; this method adds nothing
            // beyond recording the result.
            ArraySegmentEx<double> segment = m_ArrayManagerDouble.GetSegment(size);
            // Recorded in the calling thread's list only, so ClearAllThreadSegments must run on
            // this same thread to release it.
            m_AllocationListDouble.Value.Add(segment);

            return segment;
        }

        public static DisposableArraySegmentEx<double> GetDisposableSegmentDouble(int size)
        {
            // Not recorded in any allocation list. The wrapper is given the manager the segment
            // came from, so its release is tied to the wrapper rather than to
            // ClearAllThreadSegments.
            DisposableArraySegmentEx<double> segment = new DisposableArraySegmentEx<double>(m_ArrayManagerDouble, m_ArrayManagerDouble.GetSegment(size));

            return segment;
        }

        // float
        public static ArraySegmentEx<float> GetSegmentFloat(int size)
        {
            // Same take-and-record pattern as GetSegmentDouble, using the float pool and the
            // calling thread's float list.
            ArraySegmentEx<float> segment = m_ArrayManagerFloat.GetSegment(size);
            m_AllocationListFloat.Value.Add(segment);

            return segment;
        }

        public static DisposableArraySegmentEx<float> GetDisposableSegmentFloat(int size)
        {
            // Like the double version, this skips the allocation list and pairs the segment with
            // its source manager.
            DisposableArraySegmentEx<float> segment = new DisposableArraySegmentEx<float>(m_ArrayManagerFloat, m_ArrayManagerFloat.GetSegment(size));

            return segment;
        }

        // int
        public static ArraySegmentEx<int> GetSegmentInt(int size)
        {
            // Taken from the int pool and recorded on the calling thread's int list.
            ArraySegmentEx<int> segment = m_ArrayManagerInt.GetSegment(size);
            m_AllocationListInt.Value.Add(segment);

            return segment;
        }

        public static DisposableArraySegmentEx<int> GetDisposableSegmentInt(int size)
        {
            DisposableArraySegmentEx<int> segment = new DisposableArraySegmentEx<int>(m_ArrayManagerInt, m_ArrayManagerInt.GetSegment(size));

            return segment;
        }

        // ULong
        public static ArraySegmentEx<ulong> GetSegmentULong(int size)
        {
            // Taken from the small ulong pool and recorded on the calling thread's ulong list.
            ArraySegmentEx<ulong> segment = m_ArrayManagerULong.GetSegment(size);
            m_AllocationListULong.Value.Add(segment);

            return segment;
        }

        public static DisposableArraySegmentEx<ulong> GetDisposableSegmentULong(int size)
        {
            DisposableArraySegmentEx<ulong> segment = new DisposableArraySegmentEx<ulong>(m_ArrayManagerULong, m_ArrayManagerULong.GetSegment(size));

            return segment;
        }

        // byte
        public static ArraySegmentEx<byte> GetSegmentByte(int size)
        {
            // Taken from the byte pool and recorded on the calling thread's byte list.
            ArraySegmentEx<byte> segment = m_ArrayManagerByte.GetSegment(size);
            m_AllocationListByte.Value.Add(segment);

            return segment;
        }

        public static DisposableArraySegmentEx<byte> GetDisposableSegmentByte(int size)
        {
            DisposableArraySegmentEx<byte> segment = new DisposableArraySegmentEx<byte>(m_ArrayManagerByte, m_ArrayManagerByte.GetSegment(size));

            return segment;
        }

        // Double
        public static ArraySegmentEx<double> GetIndividualBackingSegmentDouble(int size)
        {
            // Taken from the manager without a backing array and recorded on the matching
            // individual-backing list, which ClearAllThreadSegments later releases.
            ArraySegmentEx<double> segment = m_ArrayManagerIndividualBackingDouble.GetSegment(size);
            m_AllocationListIndividualBackingDouble.Value.Add(segment);

            return segment;
        }

        // float
        public static ArraySegmentEx<float> GetIndividualBackingSegmentFloat(int size)
        {
            // Same as the double version, for float.
            ArraySegmentEx<float> segment = m_ArrayManagerIndividualBackingFloat.GetSegment(size);
            m_AllocationListIndividualBackingFloat.Value.Add(segment);

            return segment;
        }

        // int
        public static ArraySegmentEx<int> GetIndividualBackingSegmentInt(int size)
        {
            // Same as the double version, for int.
            ArraySegmentEx<int> segment = m_ArrayManagerIndividualBackingInt.GetSegment(size);
            m_AllocationListIndividualBackingInt.Value.Add(segment);

            return segment;
        }

        //------------------------------------------------------------------------------
        // Clear specific segments
        //------------------------------------------------------------------------------

        public static void ClearSegment(ArraySegmentEx<double> segment)
        {
            // Releases through the manager only; the segment stays in any thread's allocation
            // list. Call RemoveFromAllocationList too, or ClearAllThreadSegments will pass it to
            // the manager again.
            m_ArrayManagerDouble.ClearSegment(segment);
        }

        public static void ClearSegment(ArraySegmentEx<float> segment)
        {
            m_ArrayManagerFloat.ClearSegment(segment);
        }

        public static void ClearSegment(ArraySegmentEx<int> segment)
        {
            m_ArrayManagerInt.ClearSegment(segment);
        }

        public static void ClearSegment(ArraySegmentEx<ulong> segment)
        {
            m_ArrayManagerULong.ClearSegment(segment);
        }

        public static void ClearSegment(ArraySegmentEx<byte> segment)
        {
            m_ArrayManagerByte.ClearSegment(segment);
        }

        /// <summary>
        /// Must be given a segment obtained from GetIndividualBackingSegmentDouble, since it is
        /// handed to that manager rather than to the pooled one.
        /// </summary>
        public static void ClearIndividualBackingSegment(ArraySegmentEx<double> segment)
        {
            m_ArrayManagerIndividualBackingDouble.ClearSegment(segment);
        }

        public static void ClearIndividualBackingSegment(ArraySegmentEx<float> segment)
        {
            m_ArrayManagerIndividualBackingFloat.ClearSegment(segment);
        }

        public static void ClearIndividualBackingSegment(ArraySegmentEx<int> segment)
        {
            m_ArrayManagerIndividualBackingInt.ClearSegment(segment);
        }
        //------------------------------------------------------------------------------
        // Clear specific list of segments
        //------------------------------------------------------------------------------
        
        public static void ClearSegments(List<ArraySegmentEx<double>> segments)
        {
            // Passes the caller's list straight to the manager and leaves the allocation lists
            // unchanged, just as ClearSegment does.
            m_ArrayManagerDouble.ClearSegments(segments);
        }

        public static void ClearSegments(List<ArraySegmentEx<float>> segments)
        {
            m_ArrayManagerFloat.ClearSegments(segments);
        }

        public static void ClearSegments(List<ArraySegmentEx<int>> segments)
        {
            m_ArrayManagerInt.ClearSegments(segments);
        }

        public static void ClearSegments(List<ArraySegmentEx<ulong>> segments)
        {
            m_ArrayManagerULong.ClearSegments(segments);
        }

        public static void ClearSegments(List<ArraySegmentEx<byte>> segments)
        {
            m_ArrayManagerByte.ClearSegments(segments);
        }

        /// <summary>
        /// Goes to the manager without a backing array; the individual-backing allocation list is
        /// not updated here.
        /// </summary>
        public static void ClearIndividualBackingSegments(List<ArraySegmentEx<double>> segments)
        {
            m_ArrayManagerIndividualBackingDouble.ClearSegments(segments);
        }

        public static void ClearIndividualBackingSegments(List<ArraySegmentEx<float>> segments)
        {
            m_ArrayManagerIndividualBackingFloat.ClearSegments(segments);
        }

        public static void ClearIndividualBackingSegments(List<ArraySegmentEx<int>> segments)
        {
            m_ArrayManagerIndividualBackingInt.ClearSegments(segments);
        }

        // Clear up everything!
        public static void ClearAllSegments()
        {
            // Uses each manager's parameterless ClearSegments overload, one call per manager, all
            // eight in turn.
            m_ArrayManagerDouble.ClearSegments();
            m_ArrayManagerFloat.ClearSegments();
            m_ArrayManagerInt.ClearSegments();
            m_ArrayManagerULong.ClearSegments();
            m_ArrayManagerByte.ClearSegments();
            m_ArrayManagerIndividualBackingDouble.ClearSegments();
            m_ArrayManagerIndividualBackingFloat.ClearSegments();
            m_ArrayManagerIndividualBackingInt.ClearSegments();

            // Value resolves to the calling thread's list, so only this thread's records are
            // emptied; lists owned by other threads keep their entries.
            m_AllocationListDouble.Value.Clear();
            m_AllocationListFloat.Value.Clear();
            m_AllocationListInt.Value.Clear();
            m_AllocationListULong.Value.Clear();
            m_AllocationListByte.Value.Clear();
            m_AllocationListIndividualBackingDouble.Value.Clear();
            m_AllocationListIndividualBackingFloat.Value.Clear();
            m_AllocationListIndividualBackingInt.Value.Clear();
        }

        // and everything for the thread..
        public static void ClearAllThreadSegments()
        {
            // Each list is handed to its manager before being emptied. Clearing first would pass
            // an empty list and release nothing.
            m_ArrayManagerDouble.ClearSegments(m_AllocationListDouble.Value);
            m_AllocationListDouble.Value.Clear();
            m_ArrayManagerFloat.ClearSegments(m_AllocationListFloat.Value);
            m_AllocationListFloat.Value.Clear();
            m_ArrayManagerInt.ClearSegments(m_AllocationListInt.Value);
            m_AllocationListInt.Value.Clear();
            m_ArrayManagerULong.ClearSegments(m_AllocationListULong.Value);
            m_AllocationListULong.Value.Clear();
            m_ArrayManagerByte.ClearSegments(m_AllocationListByte.Value);
            m_AllocationListByte.Value.Clear();
            // The three individual-backing lists are released the same way, so segments from the
            // GetIndividualBackingSegment methods are covered too.
            m_ArrayManagerIndividualBackingDouble.ClearSegments(m_AllocationListIndividualBackingDouble.Value);
            m_AllocationListIndividualBackingDouble.Value.Clear();
            m_ArrayManagerIndividualBackingFloat.ClearSegments(m_AllocationListIndividualBackingFloat.Value);
            m_AllocationListIndividualBackingFloat.Value.Clear();
            m_ArrayManagerIndividualBackingInt.ClearSegments(m_AllocationListIndividualBackingInt.Value);
            m_AllocationListIndividualBackingInt.Value.Clear();
        }


        // This is all strictly for bookkeeping purposes.  Nothing here affects array management.
        
        public static void AddToAllocationList<T>(ArraySegmentEx<T> segment)
        {
            // The typeof checks pick the list at run time. Once T is known to be double,
            // ArraySegmentEx<T> is ArraySegmentEx<double>, so this as-cast yields the same object.
            if(typeof(T) == typeof(double))
            {
                ArraySegmentEx<double> segmentDouble = segment as ArraySegmentEx<double>;
                // Adds to the calling thread's list. List.Add accepts duplicates, so adding the
                // same segment twice records it twice.
                m_AllocationListDouble.Value.Add(segmentDouble);
            }
            else if(typeof(T) == typeof(float))
            {
                ArraySegmentEx<float> segmentFloat = segment as ArraySegmentEx<float>;
                m_AllocationListFloat.Value.Add(segmentFloat);
            }
            else if(typeof(T) == typeof(int))
            {
                ArraySegmentEx<int> segmentInt = segment as ArraySegmentEx<int>;
                m_AllocationListInt.Value.Add(segmentInt);
            }
            else if(typeof(T) == typeof(ulong))
            {
                ArraySegmentEx<ulong> segmentULong = segment as ArraySegmentEx<ulong>;
                m_AllocationListULong.Value.Add(segmentULong);
            }
            else if(typeof(T) == typeof(byte))
            {
                ArraySegmentEx<byte> segmentByte = segment as ArraySegmentEx<byte>;
                m_AllocationListByte.Value.Add(segmentByte);
            }
            else
            {
                // Any T other than the five pooled types throws before any list is touched. The
                // individual-backing lists cannot be reached through this method.
                throw new Exception("MemoryManager.RemoveFromAllocationList() - Unknown data type.");
            }
        }

        /// <summary>
        /// Undoes AddToAllocationList for the calling thread's list, using the same type dispatch.
        /// It releases no memory; the segment still needs ClearSegment or ClearSegments for that.
        /// </summary>
        public static void RemoveFromAllocationList<T>(ArraySegmentEx<T> segment)
        {
            if(typeof(T) == typeof(double))
            {
                ArraySegmentEx<double> segmentDouble = segment as ArraySegmentEx<double>;
                // List.Remove drops only the first matching entry and silently does nothing when
                // there is no match; duplicates added earlier need one call each.
                m_AllocationListDouble.Value.Remove(segmentDouble);
            }
            else if(typeof(T) == typeof(float))
            {
                ArraySegmentEx<float> segmentFloat = segment as ArraySegmentEx<float>;
                m_AllocationListFloat.Value.Remove(segmentFloat);
            }
            else if(typeof(T) == typeof(int))
            {
                ArraySegmentEx<int> segmentInt = segment as ArraySegmentEx<int>;
                m_AllocationListInt.Value.Remove(segmentInt);
            }
            else if(typeof(T) == typeof(ulong))
            {
                ArraySegmentEx<ulong> segmentULong = segment as ArraySegmentEx<ulong>;
                m_AllocationListULong.Value.Remove(segmentULong);
            }
            else if(typeof(T) == typeof(byte))
            {
                ArraySegmentEx<byte> segmentByte = segment as ArraySegmentEx<byte>;
                m_AllocationListByte.Value.Remove(segmentByte);
            }
            else
            {
                // Unsupported element types throw here as well, leaving every list unchanged.
                throw new Exception("MemoryManager.RemoveFromAllocationList() - Unknown data type.");
            }
        }
        #endregion
    }
}
