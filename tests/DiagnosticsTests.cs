/*
 * Tests the report builder, the trace and event-log helpers, and the MAT-file writer through their
 * public members. HadsErrorBuilder is one shared instance, so each builder test clears it first.
 * Reports are kept per thread, while construction faults are shared across threads and survive
 * Clear. The trace test changes the global PhysicsTrace level and hooks its static event, then
 * unhooks in a finally block. The MAT-file tests write a temporary file and read it back through
 * MatElement, comparing classes, dimensions, names and the parts of nested elements.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Xunit;

public class DiagnosticsTests
{
    [Fact]
    public void HadsErrorBuilderKeepsReportsPerThread()
    {
        HadsErrorBuilder builder = HadsErrorBuilder.Instance;
        // Reports left on this thread by another test would break the Single call below.
        builder.Clear();
        builder.insertReport(ReportEnumType.DmaTimeout, "channel 2");
        PhysicsInformation info = builder.PhysicsInformation.Single();
        // The number and text come from the catalogue entry for DmaTimeout. The optional text is
        // the caller's second argument, and insertReport keeps the entry's own severity.
        Assert.Equal(6, info.Number);
        Assert.Equal("DMA Timeout", info.Text);
        Assert.Equal("channel 2", info.OptionalText);
        Assert.Equal(InformationType.Error, info.Severity);

        PhysicsInformation[] seenElsewhere = null;
        // The other thread sees none of this thread's reports, and its Clear leaves them in place,
        // so the one report is still here afterwards.
        var other = new Thread(() => { seenElsewhere = builder.PhysicsInformation; builder.Clear(); });
        other.Start();
        other.Join();
        Assert.Empty(seenElsewhere);
        Assert.Single(builder.PhysicsInformation);

        // The catalogue's number and text stay; the severity is the one the call names.
        builder.insertWarning(ReportEnumType.XmlValidation, "schema");
        builder.insertInformation(ReportEnumType.AlignError, "");
        builder.insertError(ReportEnumType.I_O_Error, "");
        // These overloads take a number, type, text and optional text directly, for reports that
        // are not in the catalogue.
        builder.insertError(900, "Custom", "Own error", "x");
        builder.insertWarning(901, "Custom", "Own warning", "y");
        // Order is insertion order, starting with the DmaTimeout report that outlived the other
        // thread's Clear. XmlValidation yields the ConstInvalidXml entry's number.
        Assert.Equal(new[] { "6 Error", "34 Warning", "21 Information", "23 Error", "900 Error", "901 Warning" },
            builder.PhysicsInformation.Select(i => i.Number + " " + i.Severity));
        builder.Clear();
        Assert.Empty(builder.PhysicsInformation);
    }

    [Fact]
    public void HadsErrorBuilderConstructionFaults()
    {
        HadsErrorBuilder builder = HadsErrorBuilder.Instance;
        builder.Clear();
        // Clear leaves construction faults alone, so they are cleared separately to start from
        // none.
        builder.ClearConstructionErrors();
        builder.insertConstructionReport(ReportEnumType.ConstBindFailure, "LO");
        builder.insertConstructionError(700, "Construction", "Own", "");
        builder.insertConstructionWarning(701, "Construction", "Own", "");
        // ConstructionMode starts false. While it is true, plain reports and given
        // PhysicsInformation also go to the construction list, as the numbers 3 and 702 below
        // show.
        Assert.False(builder.ConstructionMode);
        builder.ConstructionMode = true;
        builder.insertReport(ReportEnumType.InvalidModel, "");
        builder.InsertPhysicsInformation(new[] { new PhysicsInformation(702, "Construction", "Given", "", InformationType.Information) });
        builder.ConstructionMode = false;

        // Construction faults are not the thread's reports, survive Clear and are seen from any thread.
        Assert.Empty(builder.PhysicsInformation);
        builder.Clear();
        PhysicsInformation[] seenElsewhere = null;
        var other = new Thread(() => seenElsewhere = builder.ConstructionErrors);
        other.Start();
        other.Join();
        // Insertion order across both routes: the three construction inserts, then the two added
        // while ConstructionMode was on.
        Assert.Equal(new[] { 14, 700, 701, 3, 702 }, seenElsewhere.Select(i => i.Number));
        // Index 2 is the report from insertConstructionWarning.
        Assert.Equal(InformationType.Warning, seenElsewhere[2].Severity);

        builder.ClearConstructionErrors();
        Assert.Empty(builder.ConstructionErrors);
    }

    [Fact]
    public void PhysicsTraceFiltersAndPostsToTheEventLog()
    {
        int changes = 0;
        // Counts TraceLevelChanged events. The finally block removes it from the static event so
        // it does not outlive this test.
        PhysicsTrace.TraceLevelMonitor monitor = level => changes++;
        PhysicsTrace.TraceLevelChanged += monitor;
        try
        {
            // The collector gathers the events at Warning and above as type and message pairs, in
            // the order they arrive.
            using (var collector = new TraceCollector(SourceLevels.Warning))
            {
                // Each set of TraceLevel raises the event once, so the count is 1 here and 2 after
                // the set to All.
                PhysicsTrace.TraceLevel = SourceLevels.Warning;
                Assert.Equal(1, changes);
                // Information is below Warning, so this must not reach the collector.
                PhysicsTrace.Trace(TraceEventType.Information, "hidden");
                PhysicsTrace.Trace(TraceEventType.Error, "shown {0}", 1);
                // With no arguments the message is kept as written, and its braces are not taken
                // as a format item.
                PhysicsTrace.Trace(TraceEventType.Warning, "braces {0} stay");
                PhysicsTrace.TraceLevel = SourceLevels.All;
                Assert.Equal(2, changes);

                // Each PostToLog is also traced one step up in severity: Error as Critical,
                // Warning as Error, Information as Warning, as the expected list shows.
                PhysicsTrace.PostToLog(EventLogEntryType.Error, "error {0}", 1);
                PhysicsTrace.PostToLog(EventLogEntryType.Warning, "warning {0}", 2);
                PhysicsTrace.PostToLog(EventLogEntryType.Information, "note {0}", 3);
                // Traced as Critical, with the context first, then a newline and the exception
                // text.
                PhysicsTrace.TraceException("context", new InvalidOperationException("broken"));

                Assert.Equal(new[] { "Error shown 1", "Warning braces {0} stay", "Critical error 1", "Error warning 2", "Warning note 3" },
                    collector.Events.Take(5).Select(e => e.Key + " " + e.Value));
                Assert.Equal(TraceEventType.Critical, collector.Events[5].Key);
                Assert.StartsWith("context" + Environment.NewLine + "Exception: broken", collector.Events[5].Value);
            }
        }
        finally
        {
            PhysicsTrace.TraceLevelChanged -= monitor;
        }

        // Reads the "SA" event log after the collector is gone. Its newest entry is the
        // Information post, under the Physics source.
        EventLogEntry last = new EventLog("SA").Entries.Cast<EventLogEntry>().Last();
        Assert.Equal("note 3", last.Message);
        Assert.Equal("Physics", last.Source);
    }

    [Fact]
    public void PhysicsTraceFormatsAndConvertsLevels()
    {
        var inner = new ArgumentException("inner");
        // With empty context, the text begins with the outer exception and names the inner one
        // under its own label.
        string text = PhysicsTrace.FormatEntryInfo("", new Exception("outer", inner)).ToString();
        Assert.StartsWith("Exception: outer", text);
        Assert.Contains("InnerException: inner", text);
        // Without an exception, the result is the context plus one newline.
        Assert.Equal("just context" + Environment.NewLine, PhysicsTrace.FormatEntryInfo("just context", null).ToString());

        // Levels -1 to 5 survive both conversions. An out-of-range 42 maps to Critical, and All
        // converts back to 5.
        for (int level = -1; level <= 5; level++)
        {
            Assert.Equal(level, PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.ConvertIntToTraceLevel(level)));
        }
        Assert.Equal(SourceLevels.Critical, PhysicsTrace.ConvertIntToTraceLevel(42));
        Assert.Equal(5, PhysicsTrace.ConvertTraceLevelToInt(SourceLevels.All));
    }

    [Fact]
    public void MatlabFileHoldsArraysAndScalars()
    {
        string path = Path.GetTempFileName();
        var maker = new MatlabFileMaker();
        // The header stays 124 bytes under a culture whose day and month names are not ASCII.
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // The culture is restored right after Open, so the later writes run under the usual
        // culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
        Assert.True(maker.Open(path));
        Thread.CurrentThread.CurrentCulture = culture;
        Assert.True(maker.WriteArrayDouble("trace", new double[] { 1, 2, 3 }));
        Assert.True(maker.WriteDouble("rbw", 4.5));
        maker.Close();

        Assert.StartsWith("MATLAB 5.0 MAT-file", File.ReadAllText(path));
        // Each top-level variable comes back as one miMATRIX element. A scalar is stored as a
        // one-value array, as the rbw check shows.
        var elements = MatElement.ReadFile(path);
        Assert.Equal(2, elements.Count);
        Assert.All(elements, e => Assert.Equal((int)MATFILE_DATATYPE.miMATRIX, e.Type));
        Assert.Equal(MATFILE_ARRAYTYPE.mxDOUBLE_CLASS, elements[0].Class);
        // N doubles are written as a 1-by-N row, so 3 values give {1, 3}.
        Assert.Equal(new[] { 1, 3 }, elements[0].Dimensions);
        Assert.Equal("trace", elements[0].Name);
        Assert.Equal(new double[] { 1, 2, 3 }, elements[0].Doubles());
        Assert.Equal("rbw", elements[1].Name);
        Assert.Equal(new[] { 4.5 }, elements[1].Doubles());
        File.Delete(path);
    }

    [Fact]
    public void MatlabFileInt32CellsAndMoreVariablesFollowEachOther()
    {
        string path = Path.GetTempFileName();
        var maker = new MatlabFileMaker();
        maker.Open(path);
        // Three int32 values fill 12 bytes, not a multiple of 8, and two fill exactly 8. The
        // double written after each checks that the next element is still found.
        Assert.True(maker.WriteArrayInt32("odd", new[] { 1, 2, 3 }));
        maker.WriteDouble("a", 1);
        Assert.True(maker.WriteArrayInt32("even", new[] { -4, 5 }));
        maker.WriteDouble("b", 2);
        // Opens a cell array of 2 entries. The next two writes, with empty names, fill it, and
        // EndMatlabCellArray closes it before the next named variable.
        maker.StartMatlabCellArray("cells", 2);
        maker.WriteArrayDouble("", new double[] { 7, 8 });
        maker.WriteInt32("", 9);
        maker.EndMatlabCellArray();
        maker.WriteDouble("c", 3);
        Assert.True(maker.WriteInt32("n", -6));
        Assert.True(maker.WriteArrayDoubleComplex("z", new double[] { 1, 2, 3, 4 }));
        // Dispose finishes the file just as Close does, and the read below depends on it.
        maker.Dispose();

        var e = MatElement.ReadFile(path);
        Assert.Equal(new[] { "odd", "a", "even", "b", "cells", "c", "n", "z" }, e.Select(x => x.Name));
        Assert.Equal(MATFILE_ARRAYTYPE.mxINT32_CLASS, e[0].Class);
        Assert.Equal(new[] { 1, 2, 3 }, e[0].Ints());
        Assert.Equal(new[] { -4, 5 }, e[2].Ints());
        Assert.Equal(new double[] { 1, 2, 3 }, new[] { e[1], e[3], e[5] }.Select(x => x.Doubles()[0]));

        Assert.Equal(MATFILE_ARRAYTYPE.mxCELL_CLASS, e[4].Class);
        Assert.Equal(new[] { 1, 2 }, e[4].Dimensions);
        // The cell's entries are its Parts at 3 and 4: the double pair and the int.
        Assert.Equal(new double[] { 7, 8 }, e[4].Parts[3].Doubles());
        Assert.Equal(new[] { 9 }, e[4].Parts[4].Ints());

        Assert.Equal(new[] { -6 }, e[6].Ints());
        // The complex array takes its four inputs as alternating real and imaginary values. The
        // parts at 3 and 4 therefore hold the reals {1, 3} and the imaginaries {2, 4}.
        Assert.True(e[7].IsComplex);
        Assert.Equal(MATFILE_ARRAYTYPE.mxDOUBLE_CLASS, e[7].Class);
        Assert.Equal(new double[] { 1, 3 }, e[7].Doubles(3));
        Assert.Equal(new double[] { 2, 4 }, e[7].Doubles(4));
        File.Delete(path);
    }

    /// <summary>
    /// Gives WriteStruct a property, an int array, a byte, a char and a string. The string field is
    /// left out of every struct written.
    /// </summary>
    public class Setting
    {
        public double Gain { get { return 2.5; } }
        public int[] Counts = { 1, 2 };
        public byte Code = 200;
        public char Letter = 'q';
        public string Skipped = "not numeric";
    }

    [Fact]
    public void MatlabFileStructsAndStructArrays()
    {
        string path = Path.GetTempFileName();
        var maker = new MatlabFileMaker();
        maker.Open(path);
        // With both flags, the property comes before the fields, as the name order below shows.
        Assert.True(maker.WriteStruct("setting", new Setting(), MatlabFileMaker.SerializeType.serialFields | MatlabFileMaker.SerializeType.serialProperties));
        // With serialFields alone, the property Gain is left out, so each struct in the array has
        // three fields.
        Assert.True(maker.WriteStruct("settings", new[] { new Setting(), new Setting { Code = 7 } }, MatlabFileMaker.SerializeType.serialFields));
        // A variable after the structs checks that the struct elements end where the next one
        // begins.
        maker.WriteDouble("after", 1);
        maker.Close();

        var e = MatElement.ReadFile(path);
        Assert.Equal(new[] { "setting", "settings", "after" }, e.Select(x => x.Name));
        MatElement single = e[0];
        Assert.Equal(MATFILE_ARRAYTYPE.mxSTRUCT_CLASS, single.Class);
        // Parts[3] holds the field name length, 32. Parts[4] holds the names, each in a
        // zero-padded slot of that length.
        Assert.Equal(32, BitConverter.ToInt32(single.Parts[3].Data, 0));
        string[] names = Enumerable.Range(0, 4).Select(i => System.Text.Encoding.ASCII.GetString(single.Parts[4].Data, 32 * i, 32).TrimEnd('\0')).ToArray();
        Assert.Equal(new[] { "Gain", "Counts", "Code", "Letter" }, names);
        Assert.Equal(new[] { 2.5 }, single.Parts[5].Doubles());
        Assert.Equal(new[] { 1, 2 }, single.Parts[6].Ints());
        // The byte and the char each become a nested element, and its data part holds one byte:
        // 200, and the letter's code.
        Assert.Equal(new byte[] { 200 }, single.Parts[7].Parts[3].Data);
        Assert.Equal(new byte[] { (byte)'q' }, single.Parts[8].Parts[3].Data);

        MatElement array = e[1];
        // Two structs are sized 2 by 1, and their fields follow struct by struct. The first
        // struct's Code is at Parts[6] and the second's is three parts later, at Parts[9].
        Assert.Equal(new[] { 2, 1 }, array.Dimensions);
        Assert.Equal(new byte[] { 200 }, array.Parts[6].Parts[3].Data);
        Assert.Equal(new byte[] { 7 }, array.Parts[9].Parts[3].Data);
        File.Delete(path);
    }
}
