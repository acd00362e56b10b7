/*
 * Keeps a process-wide list of fault, warning and information records. Each record is tagged with
 * the managed id of the thread that added it and with whether construction mode was on at that
 * moment. The table-based insert methods copy number, category and text from a fixed table keyed
 * by ReportEnumType and add the caller's optional text; the integer-id overloads take every field
 * from the caller. Readers then filter the shared list: each thread sees and clears only its own
 * non-construction records, while construction records are read and cleared for all threads at
 * once. Every access to the list goes through the one lock object, which also guards creation of
 * the single instance.
 */
using System;
using System.Collections;
using System.Threading;

namespace Agilent.Physics
{
  //! HadsFault Handler
  /*! This class is used to collect and create a list of HADS Faults that have occured within
   *  Physics.
   */
  public class HadsErrorBuilder
  {
    /// <summary>
    /// Fixed lookup from ReportEnumType to template records, filled once by the static constructor
    /// and only read afterwards. The Number stored in each template is its own value and does not
    /// follow the order of the entries.
    /// </summary>
    private static Hashtable m_reportTable;
    /// <summary>
    /// Shared list of HadsErrorContainer items from all threads. The clear methods replace it as a
    /// whole, so it is only read or swapped while m_lockObject is held.
    /// </summary>
    private ArrayList m_info;
    /// <summary>
    /// Copied into every record inserted while it is set. It belongs to the single instance, so
    /// turning it on marks inserts from every thread as construction records, not only those of the
    /// thread that set it.
    /// </summary>
    private bool m_constructionMode;
    /// <summary>
    /// Single shared instance, created on the first read of Instance and never replaced afterwards.
    /// </summary>
    private static volatile HadsErrorBuilder m_instance;
    /// <summary>
    /// One lock guards instance creation, the mode flag and the record list. The insertConstruction
    /// methods take it and then call other methods that take it again; this works because a C# lock
    /// can be re-entered by the thread that already holds it.
    /// </summary>
    private static object m_lockObject = new object();

    /// <summary>
    /// Private, so the only instance is the one Instance creates. It starts with an empty list and
    /// construction mode off.
    /// </summary>
    private HadsErrorBuilder()
    {
      m_info = new ArrayList();
      m_constructionMode = false;
    }
    
    
    /// <summary>
    /// Runs once before the type is first used, so the table is complete before any insert reads
    /// it. Hashtable.Add throws ArgumentException on a repeated key, so listing the same
    /// ReportEnumType twice here would make the type fail to initialize.
    /// </summary>
    static HadsErrorBuilder()
    {
      m_reportTable = new Hashtable();

      // Each entry holds number, category, text, an empty optional text and the default severity.
      // insertReport keeps that severity; insertError, insertWarning and insertInformation replace
      // only the severity.
      m_reportTable.Add(ReportEnumType.RequiredBoardNotDetected, new PhysicsInformation(1, "Construction", "RequiredBoardNotDetected", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.InvalidOption, new PhysicsInformation(2, "Construction", "Invalid Option", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.InvalidModel, new PhysicsInformation(3, "Construction", "Invalid Model", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.SequenceError, new PhysicsInformation(4, "Process Flow", "Process Flow Error", "", InformationType.Error));
      // Entries need not be in number order: this one has number 22 between 4 and 5. Lookup is by
      // key, so order here has no effect.
      m_reportTable.Add(ReportEnumType.SacqStatusUnknown, new PhysicsInformation(22, "Sequence", "Sacq Status Unknown", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.RequiredHardwareUnavailable, new PhysicsInformation(5, "Process Flow", "Required Hardware unavailable", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.DmaTimeout, new PhysicsInformation(6, "Timeout", "DMA Timeout", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.ValueOutOfRange, new PhysicsInformation(7, "Parameter", "Value Out Of Range", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.I_O_Error, new PhysicsInformation(23, " Hardware"," I/O Error", "", InformationType.Warning));
      m_reportTable.Add(ReportEnumType.InvalidParam, new PhysicsInformation(8, "Parameter", "Invalid Parameter", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.FifoOverload, new PhysicsInformation(9, "Sequence", "FIFO Overload", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.EarlySweepEnd, new PhysicsInformation(10, "Sequence", "Early Sweep End", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.AdcOverload, new PhysicsInformation(11, "Hardware", "ADC Overload", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.LoUnlock, new PhysicsInformation(12, "Hardware", "LO Unlock", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.ConstReqAssembFound, new PhysicsInformation(13, "Construction", "Required Assembly not Found", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.ConstBindFailure, new PhysicsInformation(14, "Construction", "Bind Failure", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.ConstInitError, new PhysicsInformation(15, "Construction", "Init Error", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.ShutdownError, new PhysicsInformation(16, "Hardware", "Shutdown Error", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.AlignLowInOverload, new PhysicsInformation(17, "Alignment", "Low band input interference", "", InformationType.Warning));
      m_reportTable.Add(ReportEnumType.AlignHighInOverload, new PhysicsInformation(18, "Alignment", "High band input interference", "", InformationType.Warning));
      m_reportTable.Add(ReportEnumType.AlignInfo, new PhysicsInformation(19, "Alignment", "Align info", "", InformationType.Information));
      m_reportTable.Add(ReportEnumType.AlignWarning, new PhysicsInformation(20, "Alignment", "Align warning", "", InformationType.Warning));
      m_reportTable.Add(ReportEnumType.AlignError, new PhysicsInformation(21, "Alignment", "Align error", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.RequiredLockNotAcquired, new PhysicsInformation(24, "Process Flow", "Required Lock on Resource Not Acquired", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.NumPointsExceedsLimit, new PhysicsInformation(25, "Parameter", "Number of Points Exceeds Limit", "", InformationType.Warning));
      m_reportTable.Add(ReportEnumType.OperationAborted, new PhysicsInformation(26, "Process Flow", "Algorithm was aborted", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.ArbSizeLimit, new PhysicsInformation(27, "Process Flow", "Not enough ARB memory available to store the ARB waveform", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.MechAttenAttrition, new PhysicsInformation(28, "Hardware", "Setup will cause excessive wear on the source's mechanical attenuator", "", InformationType.Warning));
      m_reportTable.Add(ReportEnumType.PreInitError, new PhysicsInformation(29, "Construction", "PreInit Error", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.AmplitudeCorrectionExceeded, new PhysicsInformation(30, "Parameter", "External amplitude correction limited to legal range", "", InformationType.Warning));
      m_reportTable.Add(ReportEnumType.UnexpectedFpgaVersion, new PhysicsInformation(31, "Parameter", "Unexpected FPGA Version","",InformationType.Error));
      m_reportTable.Add(ReportEnumType.DataAccess, new PhysicsInformation(32, "Parameter", "Data Access Error", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.ConstUnlicensedResource, new PhysicsInformation(33, "Construction", "Unlicensed hardware found", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.ConstInvalidXml, new PhysicsInformation(34, "Construction", "Invalid XML", "", InformationType.Warning));
      m_reportTable.Add(ReportEnumType.UnavailableDueToReceiver, new PhysicsInformation(35, "Process Flow", "Source port is unavailable due to Receiver usage", "", InformationType.Error));
      m_reportTable.Add(ReportEnumType.UnavailableDueToSource, new PhysicsInformation(36, "Process Flow", "Receiver Port is unavailable due to Source usage", "", InformationType.Error));
    }
    
    /*! Singleton access
     *  Guaranteed to be lazily instantiated and thread safe
     */
    public static HadsErrorBuilder Instance
    {
      get
      {
        // The null check and the creation both happen under the lock, so two threads reading
        // Instance for the first time at once still get the same object.
        lock (m_lockObject) // lock for instantiation
        {
          if (m_instance == null)
          {
            m_instance = new HadsErrorBuilder();
          }
        }
        return m_instance;
      }
    }

    /*! Construction mode reporting protection
     *  */
    public bool ConstructionMode
    {
      get
      {
        return m_constructionMode;
      }
      set
      {
        // Taking the lock means the flag cannot change while an insert is running. That includes
        // an insertConstruction method, which sets and restores the flag under the lock.
        lock (m_lockObject)
        {
          m_constructionMode = value;
        }
      }
    }
    public PhysicsInformation[] PhysicsInformation
    {
      // Returns a new array holding only records that the calling thread inserted outside
      // construction mode. Records from other threads and construction records are left out; the
      // array is empty when nothing matches.
      get
      {
        ArrayList list = new ArrayList();
        lock (m_lockObject)
        {
          foreach (HadsErrorContainer c in m_info)
          {
            if (c.Owner == Thread.CurrentThread.ManagedThreadId
              && c.IsConstruction == false)
            {
              list.Add(c.Info);
            }
          }
        }

        // ToArray with the element type produces a real PhysicsInformation[] rather than object[],
        // which is what makes the cast valid.
        PhysicsInformation[] array = (PhysicsInformation[])list.ToArray(typeof(PhysicsInformation));

        return array;
      }
    }

    public PhysicsInformation[] ConstructionErrors
    {
      // Returns the construction records of every thread, whatever their severity, so warnings and
      // information inserted in construction mode appear here as well.
      get
      {
        ArrayList list = new ArrayList();
        lock (m_lockObject)
        {
          foreach (HadsErrorContainer c in m_info)
          {
            if (c.IsConstruction == true)
            {
              list.Add(c.Info);
            }
          }
        }

        PhysicsInformation[] array = (PhysicsInformation[])list.ToArray(typeof(PhysicsInformation));

        return array;
      }
    }

    /// <summary>
    /// Adds the given records as they are, each tagged with the calling thread and the current
    /// construction mode. An empty array adds nothing; a null array makes the foreach throw
    /// NullReferenceException before anything is added.
    /// </summary>
    public void InsertPhysicsInformation(PhysicsInformation[] physicsInformations)
    {
      lock (m_lockObject)
      {
        foreach (PhysicsInformation pi in physicsInformations)
        {
          m_info.Add(new HadsErrorContainer(Thread.CurrentThread.ManagedThreadId, m_constructionMode, pi));
        }
      }
    }

    public void insertReport(ReportEnumType whichReport, string optionalText)
    {
      lock (m_lockObject)
      {
        // Hashtable returns null for a key it does not hold, so a ReportEnumType with no table
        // entry makes the next statement throw NullReferenceException on info.Number.
        PhysicsInformation info = (PhysicsInformation)m_reportTable[whichReport];

        // Builds a new record instead of storing the template, so the shared table entry itself is
        // never placed in the list. Example: AdcOverload with "ch 2" stores number 11, category
        // Hardware, text ADC Overload, optional text "ch 2" and severity Error.
        m_info.Add(new HadsErrorContainer(Thread.CurrentThread.ManagedThreadId,
																					m_constructionMode,
																				  new PhysicsInformation(info.Number,
																						                     info.Type,
																						                     info.Text,
																						                     optionalText,
                                                                 info.Severity)));
      }
    }
    /// <summary>
    /// Same lookup as insertReport, but the severity is forced to Error. For example, AlignInfo,
    /// whose table severity is Information, is recorded as number 19 "Align info" with severity
    /// Error.
    /// </summary>
    public void insertError(ReportEnumType whichReport, string optionalText)
    {
      lock (m_lockObject)
      {
        PhysicsInformation info = (PhysicsInformation)m_reportTable[whichReport];

        m_info.Add(new HadsErrorContainer(Thread.CurrentThread.ManagedThreadId,
                                          m_constructionMode,
                                          new PhysicsInformation(info.Number,
                                                                 info.Type,
                                                                 info.Text,
                                                                 optionalText,
                                                                 InformationType.Error)));
      }
    }
    /// <summary>
    /// Forces severity Warning on the table entry. DmaTimeout, normally Error, is stored as number
    /// 6 "DMA Timeout" with severity Warning.
    /// </summary>
    public void insertWarning(ReportEnumType whichReport, string optionalText)
    {
      lock (m_lockObject)
      {
        PhysicsInformation info = (PhysicsInformation)m_reportTable[whichReport];

        m_info.Add(new HadsErrorContainer(Thread.CurrentThread.ManagedThreadId,
                                          m_constructionMode,
                                          new PhysicsInformation(info.Number,
                                                                 info.Type,
                                                                 info.Text,
                                                                 optionalText,
                                                                 InformationType.Warning)));
      }
    }
    /// <summary>
    /// Forces severity Information on the table entry, whatever severity the table holds.
    /// </summary>
    public void insertInformation(ReportEnumType whichReport, string optionalText)
    {
      lock (m_lockObject)
      {
        PhysicsInformation info = (PhysicsInformation)m_reportTable[whichReport];

        m_info.Add(new HadsErrorContainer(Thread.CurrentThread.ManagedThreadId,
                                          m_constructionMode,
                                          new PhysicsInformation(info.Number,
                                                                 info.Type,
                                                                 info.Text,
                                                                 optionalText,
                                                                 InformationType.Information)));
      }
    }

    /// <summary>
    /// Marks the record as a construction record without changing ConstructionMode for later calls.
    /// The flag is saved, set, used by insertReport and restored, all inside the lock, so no other
    /// thread inserts while it is temporarily true.
    /// </summary>
    public void insertConstructionReport(ReportEnumType whichReport, string optionalText)
    {
      lock (m_lockObject)
      {
        bool originalConstMode = m_constructionMode;
        m_constructionMode = true;

        insertReport(whichReport, optionalText);

        m_constructionMode = originalConstMode;
      }
    }
    public void insertConstructionError(int eId, string type, string text, string optionalText)
    {
      lock (m_lockObject)
      {
        bool originalConstMode = m_constructionMode;
        m_constructionMode = true;

        // Resolves to the integer-id overload below, which reads m_constructionMode, now true,
        // when it builds the container.
        insertError(eId, type, text, optionalText);

        m_constructionMode = originalConstMode;
      }
    }

    /// <summary>
    /// Builds the record only from the caller's arguments, with no table lookup, so eId and the
    /// strings are not checked against the table numbers.
    /// </summary>
    public void insertError(int eId, string type, string text, string optionalText)
    {
      lock (m_lockObject)
      {
        m_info.Add(new HadsErrorContainer(Thread.CurrentThread.ManagedThreadId,
                                          m_constructionMode,
                                          new PhysicsInformation(eId, 
                                                                 type, 
                                                                 text, 
                                                                 optionalText,
                                                                 InformationType.Error)));
      }
    }

    /// <summary>
    /// Same save, set and restore of the construction flag as insertConstructionError, but the
    /// record is stored with severity Warning.
    /// </summary>
    public void insertConstructionWarning(int eId, string type, string text, string optionalText)
    {
      lock (m_lockObject)
      {
        bool originalConstMode = m_constructionMode;
        m_constructionMode = true;

        insertWarning(eId, type, text, optionalText);

        m_constructionMode = originalConstMode;
      }
    }

    /// <summary>
    /// Caller-supplied record with severity Warning, tagged with the current construction mode.
    /// </summary>
    public void insertWarning(int eId, string type, string text, string optionalText)
    {
      lock (m_lockObject)
      {
        m_info.Add(new HadsErrorContainer(Thread.CurrentThread.ManagedThreadId,
                                          m_constructionMode,
                                          new PhysicsInformation(eId, 
                                                                 type,
                                                                 text, 
                                                                 optionalText, 
                                                                 InformationType.Warning)));
      }
    }

    /// <summary>
    /// Removes the calling thread's non-construction records and keeps everything else: other
    /// threads' records and all construction records, including the caller's own.
    /// </summary>
    public void Clear()
    {
      lock (m_lockObject)
      {
        // A new list is built instead of removing items inside the foreach, because changing an
        // ArrayList while enumerating it throws InvalidOperationException.
        ArrayList newInfo = new ArrayList();

        foreach (HadsErrorContainer c in m_info)
        {
          // A record is kept if it belongs to another thread or is a construction record. This is
          // the exact opposite of the test in the PhysicsInformation getter, so Clear removes
          // exactly what that getter returns.
          if (c.Owner != Thread.CurrentThread.ManagedThreadId
            || c.IsConstruction == true)
          {
            newInfo.Add(c);
          }
        }

        m_info = newInfo;
      }
    }
    /// <summary>
    /// Drops the construction records of every thread and keeps all non-construction records; it is
    /// the counterpart of ConstructionErrors.
    /// </summary>
    public void ClearConstructionErrors()
    {
      lock (m_lockObject)
      {
        ArrayList newInfo = new ArrayList();

        foreach (HadsErrorContainer c in m_info)
        {
          if (c.IsConstruction == false)
          {
            newInfo.Add(c);
          }
        }

        m_info = newInfo;
      }
    }
  }
}
