/*
 * Records nested, named timing segments into a tree held in static state, so every caller shares
 * one current segment and one list of roots. StartSegment attaches a new segment under the current
 * one and makes it current. StopSegment records the segment's duration and returns to the parent
 * when the name matches. TimeSegment and the disposable CallStackSegment pair these calls.
 * PrintTimingTrace writes the tree, with an Other line for time outside the children, only once no
 * segment is open, and then clears everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace Agilent.Physics.Timing
{
    public class CallStackTimer
    {
        #region Private Members

        private class CodeSegment
        {
            public CodeSegment(string name)
            {
                Name = name;
                ChildSegments = new List<CodeSegment>();
                Timer = new CodeTimer();
                // Duration stays -1 until the segment is stopped.
                Duration = -1;
            }

            // Functions
            public CodeSegment GetChildSegment(string name)
            {
                // Returns the first child with the name, or null when none matches.
                return ChildSegments.Where(seg => seg.Name == name).FirstOrDefault();
            }

            public void AddChild(CodeSegment segment)
            {
                ChildSegments.Add(segment);
                segment.ParentSegment = this;
            }

            public void StartTiming()
            {
                Timer.Start();
            }

            public double StopTiming()
            {
                Duration = Timer.Stop();
                return Duration;
            }

            // Properties
            public string Name { get; protected set; }
            public CodeTimer Timer { get; protected set; }
            public CodeSegment ParentSegment { get; set; }
            public List<CodeSegment> ChildSegments { get; protected set; }
            public double Duration { get; set; }
        }

        /// <summary>
        /// The innermost open segment; it is null when none is open, so the next segment started
        /// becomes a root.
        /// </summary>
        private static CodeSegment m_CurrentSegment;
        private static List<CodeSegment> m_RootSegments;
        #endregion

        #region Constants
        private const int DefaultStackIndent = 2;
        private const char DefaultIndentCharacter = ' ';
        #endregion

        #region Public Properties
        public static bool Enabled { get; set; }
        public static bool IncludeOther { get; set; }

        public static bool PrintIndentHelper { get; set; }
        #endregion


        #region Constructors
        static CallStackTimer()
        {
            Enabled = false;
            IncludeOther = true;
            PrintIndentHelper = true;
            m_RootSegments = new List<CodeSegment>();
        }
        #endregion

        #region Public Static Functions

        public static void Reset()
        {
            m_CurrentSegment = null;
            m_RootSegments = new List<CodeSegment>();
        }

        public static void StartSegment(string name)
        {
            if (!Enabled) { return; }

            CodeSegment segment = new CodeSegment(name);
            if (m_CurrentSegment == null)
            {
                m_RootSegments.Add(segment);
            }
            else
            {
                m_CurrentSegment.AddChild(segment);
            }
            m_CurrentSegment = segment;
            m_CurrentSegment.StartTiming();
        }

        public static void StopSegment(string name)
        {
            // A segment started while timing was off has nothing to stop.
            if (!Enabled || m_CurrentSegment == null) { return; }

            // Stop timing the current segment.
            m_CurrentSegment.StopTiming();
            
            // Make sure this segment is the expected segment by name.
            if (!m_CurrentSegment.Name.Equals(name))
            {
                // A mismatched name leaves this segment current with the duration just recorded. A
                // later stop with the right name records again from the same start and replaces
                // that value.
                return;
            }

            m_CurrentSegment = m_CurrentSegment.ParentSegment;
        }

        public static void TimeSegment(string name, Action action)
        {
            if (Enabled){StartSegment(name);}
            // The segment is stopped even when action throws, so it does not stay current.
            try
            {
                action();
            }
            finally
            {
                if (Enabled) { StopSegment(name); }
            }
        }

        public static void PrintTimingTrace()
        {
            PrintTimingTrace(DefaultStackIndent, DefaultIndentCharacter);
        }

        public static void PrintTimingTrace(int indent, char indentCharacter)
        {
            // Nothing is printed while a segment is still open, and the recorded data is kept.
            if (m_CurrentSegment != null) { return; }

            foreach (CodeSegment segment in m_RootSegments)
            {
                PrintTimingTrace(indent, indentCharacter, 0, segment);
            }

            // Printing clears the tree, so GetSegmentDurations must be called before it.
            Reset();
        }
        #endregion

        #region Private Static Functions
        
        /// <summary>
        /// Prints the segment, then its children depth first at level + 1.
        /// </summary>
        private static void PrintTimingTrace(int indent, char indentCharacter, int level, CodeSegment segment)
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, TimingTraceLine(indent, indentCharacter, level, segment.Name, segment.Duration));
            double childDuration = 0;
            foreach (CodeSegment child in segment.ChildSegments)
            {
                childDuration += child.Duration;
                PrintTimingTrace(indent, indentCharacter, level + 1, child);
            }
            // Other is printed only for segments with children; for example, 10 ms with children
            // of 3 and 4 ms gives 3 ms.
            if (IncludeOther && (segment.ChildSegments.Count > 0))
            {
                // The time spent in the segment outside its children, as the last line under it.
                var otherDuration = segment.Duration - childDuration;
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, TimingTraceLine(indent, indentCharacter, level + 1, "Other", otherDuration, true));
            }    
        }

        private static string TimingTraceLine(int indent, char indentCharacter, int level, string name, double duration, bool lastLine=false)
        {

            char lineAccent = indentCharacter;
            char lineEnd = indentCharacter;

            if (PrintIndentHelper)
            {
                lineAccent = '│';
                lineEnd = '└';
            }

            string prefix;
            if (lastLine)
            {
                // The last line repeats the accent for level - 1 steps and ends in the corner.
                // This is only called with a level of 1 or more, and indent must be at least 1.
                prefix = String.Concat(Enumerable.Repeat(lineAccent.ToString() + new string(indentCharacter, indent - 1), level - 1)) + lineEnd.ToString() + new string(indentCharacter, indent - 1);
            }
            else
            {
                // Each level adds the accent and indent - 1 fill characters; with the defaults and
                // the helper on, level 2 gives two bar-and-space pairs.
                prefix = String.Concat(Enumerable.Repeat(lineAccent.ToString() + new string(indentCharacter, indent - 1), level));
            }

            String name_column = String.Format("{0}{1}", prefix, name);
            String duration_column = String.Format("{0}{1:F3} ms", prefix, duration * 1000.0);
            // The name column is left-aligned in 30 characters. The duration, stored in seconds,
            // is shown in milliseconds with three decimals, so 0.0125 prints as 12.500 ms.
            return String.Format("{0,-30} {1}", name_column, duration_column);
        }

        private static List<CodeSegment> FindSegments(string name)
        {
            List<CodeSegment> segments = new List<CodeSegment>();
            foreach (CodeSegment segment in m_RootSegments)
            {
                FindSegments(name, segment, segments);
            }

            return segments;
        }

        /// <summary>
        /// Searches depth first with the parent before its children, so matches come out in that
        /// order, roots included.
        /// </summary>
        private static void FindSegments(string name, CodeSegment parent, List<CodeSegment> segments)
        {
            if (parent.Name.Equals(name))
            {
                segments.Add(parent);
            }

            foreach (CodeSegment segment in parent.ChildSegments)
            {
                FindSegments(name, segment, segments);
            }
        }

        public static double[] GetSegmentDurations(string name)
        {
            // Unstopped segments report -1.
            return FindSegments(name).Select(s => s.Duration).ToArray();
        }

        #endregion
    }

    /// <summary>
    /// Starts a segment on construction and stops it on the first Dispose, for use in a using
    /// block; later Dispose calls do nothing.
    /// </summary>
    public class CallStackSegment:IDisposable
    {
        private string m_SegName = null;
        private bool m_Disposed = false;  

        public CallStackSegment(string name)
        {
            m_SegName = name;
            CallStackTimer.StartSegment(m_SegName);
        }
        public void Dispose()
        {
            if (!m_Disposed)
            {
                CallStackTimer.StopSegment(m_SegName);
                m_Disposed = true;
            } 
        }
    }
}
