using System;
using System.Diagnostics;
using System.Text;
namespace Agilent.Physics.Logging
{
    /// <summary>
    /// Supplies methods for writing debug text to PhysicsTraceListeners.
    /// This class cannot be inherited.
    /// </summary>
    public sealed class PhysicsTrace
    {
        /// <summary>
        /// Collection of TraceListeners.
        /// </summary>
        private static TraceSource m_PhysicsTraceSource;

        /// <summary>
        /// EventLog instance for accessing the default Event Log source.
        /// </summary>
        private static EventLog m_EventLog;

        public delegate void TraceLevelMonitor(SourceLevels level);
        public static event TraceLevelMonitor TraceLevelChanged;

        /// <summary>
        /// Static constructor for the PhysicsTrace class.
        /// </summary>
        static PhysicsTrace()
        {
            // The starting level is Critical, so only critical events pass until TraceLevel is
            // raised.
            m_PhysicsTraceSource = new TraceSource("PhysicsTrace", SourceLevels.Critical);

            // Create an instance of the EventLog using the default PhysicsLog Source
            m_EventLog = new EventLog();
            m_EventLog.Source = "Physics";
            // Messages go to the "SA" log under the "Physics" source. Creating a source needs
            // administrator rights.
            m_EventLog.Log = "SA";

            try
            { 
                // Create the Event Log if it does not exist.
                if ( !EventLog.SourceExists(m_EventLog.Source))
                {
                    EventLog.CreateEventSource(m_EventLog.Source, m_EventLog.Log);
                }
            }
            catch( Exception )
            {
                // Goes to the trace source only. The event log cannot be used for this message at
                // this point.
                Trace(TraceEventType.Critical, "Can't create event log source.  Run one time as Administrator to clear this problem.");
                // For reasons unknown the event source and event log don't exist and we cannot create them.
            }
        }

        //-----------------------------------------------------------------------------------------------
        public static SourceLevels TraceLevel
        {
            get
            {
                return m_PhysicsTraceSource.Switch.Level;
            }
            set
            {
                // The event fires only on an actual change, so setting the same level again raises
                // nothing.
                if (m_PhysicsTraceSource.Switch.Level != value)
                {
                    m_PhysicsTraceSource.Switch.Level = value;
                    if (TraceLevelChanged != null)
                    {
                        TraceLevelChanged(value);
                    }
                }
            }
        }


            //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Adds a TraceListener to the Listeners collection.
        /// </summary>
        /// <param name="traceListener">The TraceListener object to add.</param>
        public static void AddTraceListener( TraceListener traceListener )
        {
            m_PhysicsTraceSource.Listeners.Add( traceListener );
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Removes a TraceListener to the Listeners collection.
        /// </summary>
        /// <param name="traceListener">The TraceListener object to remove.</param>
        public static void RemoveTraceListener( TraceListener traceListener )
        {
            m_PhysicsTraceSource.Listeners.Remove( traceListener );
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Writes information about the PhysicsTrace to all of the Tracelisteners and EventLog
        /// subscribed to this PhysicsTrace's listener collection.
        /// </summary>
        /// <param name="traceData">A composite format string.</param>
        public static void Trace( TraceEventType traceEventType, string traceData )
        {
            // This overload does no filtering of its own. The TraceSource applies its switch, and
            // the text is never passed to String.Format, so braces are safe.
            PhysicsTrace.m_PhysicsTraceSource.TraceData(traceEventType, 0, traceData);
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Writes information about the PhysicsTrace to all of the Tracelisteners and EventLog
        /// subscribed to this PhysicsTrace's listener collection.
        /// </summary>
        public static void Trace( TraceEventType traceEventType, string formatStr, params object[] formatValues )
        {
            // Checked first so that String.Format is skipped when the event would be filtered out.
            if( PhysicsTrace.m_PhysicsTraceSource.Switch.ShouldTrace(traceEventType))
            {
                PhysicsTrace.m_PhysicsTraceSource.TraceData(traceEventType, 0, String.Format(formatStr, formatValues));
            }
        }

        //-----------------------------------------------------------------------------------------------
        public static void TraceException(string context, Exception exception)
        {
            StringBuilder stringBuilder = FormatEntryInfo(context, exception);
            Trace(TraceEventType.Critical, stringBuilder.ToString());
        }


        //-----------------------------------------------------------------------------------------------
        public static void PostToLog(EventLogEntryType entryType, string message, params object[] formatValues)
        {
            // The event-log entry types map one level more severe for the trace: Error becomes
            // Critical, Warning becomes Error, and everything else becomes Warning.
            TraceEventType traceEventType = TraceEventType.Information;

            switch( entryType )
            {         
                case( EventLogEntryType.Error ):        { traceEventType = TraceEventType.Critical; break; }
                case( EventLogEntryType.Warning ):      { traceEventType = TraceEventType.Error; break; }
                case( EventLogEntryType.Information ):
                default:                                { traceEventType = TraceEventType.Warning; break; }
            }

            // The message is a format string, so literal braces in it must be doubled or
            // String.Format throws.
            Trace(traceEventType, message, formatValues);

            try
            {
                // The event log gets the entry regardless of the trace level. A failure to write
                // it is swallowed.
                m_EventLog.WriteEntry( String.Format( message, formatValues), entryType );
            }
            catch( Exception )
            {
                // Unable to write event for unknown reason not worth keeping a critical section of code for
            }
        }

        //-----------------------------------------------------------------------------------------------
        public static void PostToLog(EventLogEntryType entryType, string context, Exception exception)
        {
            StringBuilder stringBuilder = FormatEntryInfo(context, exception);
            // Passed as a format argument, so braces in the exception text are not parsed as
            // placeholders.
            PostToLog(entryType, "{0}", stringBuilder.ToString());
        }

        //-----------------------------------------------------------------------------------------------
        public static StringBuilder FormatEntryInfo(string context, Exception exception)
        {
            StringBuilder stringBuilder = new StringBuilder();
                 
            // A null context throws here. An empty context adds no line.
            if (!context.Equals(""))
            {
                stringBuilder.Append(context);
                stringBuilder.Append(Environment.NewLine);
            }

            if (exception != null)
            {  
                stringBuilder.AppendLine("Exception: " + exception.Message);
                stringBuilder.AppendLine("Exception Stack Trace: " + exception.StackTrace);
                if (exception.InnerException != null)
                {
                    // Only one level of inner exception is reported.
                    stringBuilder.AppendLine("InnerException: " + exception.InnerException.Message);
                    stringBuilder.AppendLine("InnerException Stack Trace: " + exception.InnerException.StackTrace);
                }
            }

            return stringBuilder;
        }


        /// <summary>
        /// Converts an integer to a Trace Level.
        /// </summary>
        /// <param name="level">The integer to convert.</param>
        public static SourceLevels ConvertIntToTraceLevel( int level )
        {
            // -1 to 5 map to Off through ActivityTracing. Any other integer falls back to
            // Critical.
            SourceLevels newLevel = SourceLevels.Critical;

            switch( level )
            {
                case( -1 ):                                 { newLevel = SourceLevels.Off; break; }
                case( 0 ):                                  { newLevel = SourceLevels.Critical; break; }
                case( 1 ):                                  { newLevel = SourceLevels.Error; break; }
                case( 2 ):                                  { newLevel = SourceLevels.Warning; break; }
                case( 3 ):                                  { newLevel = SourceLevels.Information; break; }
                case( 4 ):                                  { newLevel = SourceLevels.Verbose; break; }
                case( 5 ):                                  { newLevel = SourceLevels.ActivityTracing; break; }
                default:                                    { newLevel = SourceLevels.Critical; break; }
            }

            return( newLevel );
        }

        /// <summary>
        /// Converts a Trace Level to an integer.
        /// </summary>
        /// <param name="level">The Trace Level to convert.</param>
        public static int ConvertTraceLevelToInt( SourceLevels level )
        {
            int newLevel = 0;

            switch( level )
            {
                case( SourceLevels.Off ):               { newLevel = -1; break; }
                case( SourceLevels.Critical ):          { newLevel = 0; break; }
                case( SourceLevels.Error ):             { newLevel = 1; break; }
                case( SourceLevels.Warning ):           { newLevel = 2; break; }
                case( SourceLevels.Information ):       { newLevel = 3; break; }
                case( SourceLevels.Verbose ):           { newLevel = 4; break; }
                // All and ActivityTracing both map to 5, so converting 5 back gives
                // ActivityTracing, not All.
                case( SourceLevels.All ):
                case SourceLevels.ActivityTracing:      { newLevel = 5; break; }
                default:                                { newLevel = 0; break; }
            }

            return( newLevel );
        }

    } // End of PhysicsTrace Class
}
