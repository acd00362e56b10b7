/*
 * Provides a trace listener for PhysicsTrace and a reader for level-5 MAT-file bytes.
 * TraceCollector sets the trace level and attaches itself when built, then undoes both in Dispose,
 * so it belongs in a using block. ReadFile asserts the header and passes the rest to ReadTags.
 * ReadTags walks the tags and recurses into matrix elements, asserting that every element ends
 * within its parent and that the last ends exactly at the parent's end. The matrix accessors then
 * read flags, dimensions, name and data from the first parts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Agilent.Physics.Logging;
using Xunit;

/// <summary>
/// Collects what PhysicsTrace hands its listeners while it is attached.
/// </summary>
sealed class TraceCollector : TraceListener
{
    /// <summary>
    /// Each recorded event pairs its type with the data's text, in arrival order.
    /// </summary>
    public readonly List<KeyValuePair<TraceEventType, string>> Events = new List<KeyValuePair<TraceEventType, string>>();
    private readonly SourceLevels m_Level;

    public TraceCollector(SourceLevels level)
    {
        // The previous level is kept so that Dispose can put it back.
        m_Level = PhysicsTrace.TraceLevel;
        PhysicsTrace.TraceLevel = level;
        PhysicsTrace.AddTraceListener(this);
    }

    public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
    {
        Events.Add(new KeyValuePair<TraceEventType, string>(eventType, data.ToString()));
    }

    /// <summary>
    /// Only TraceData records events; text sent through Write or WriteLine is dropped.
    /// </summary>
    public override void Write(string message) { }
    public override void WriteLine(string message) { }

    protected override void Dispose(bool disposing)
    {
        PhysicsTrace.RemoveTraceListener(this);
        PhysicsTrace.TraceLevel = m_Level;
        base.Dispose(disposing);
    }
}

/// <summary>
/// A level-5 MAT-file element: its tag's type and its data. Reading checks that each tag's
/// length, padded to 8 bytes, leads exactly to the next tag.
/// </summary>
sealed class MatElement
{
    public int Type;
    public byte[] Data;
    public List<MatElement> Parts;

    public static List<MatElement> ReadFile(string path)
    {
        byte[] file = File.ReadAllBytes(path);
        // Fixed header bytes at 124 and 126 are asserted, and elements start at 128, after the
        // header.
        Assert.Equal(0x0100, BitConverter.ToInt16(file, 124));
        Assert.Equal("IM", System.Text.Encoding.ASCII.GetString(file, 126, 2));
        return ReadTags(file, 128, file.Length);
    }

    public static List<MatElement> ReadTags(byte[] bytes, int position, int end)
    {
        var elements = new List<MatElement>();
        while (position < end)
        {
            int type = BitConverter.ToInt32(bytes, position);
            int length;
            var element = new MatElement();
            if ((type >> 16) != 0)
            {
                // The small form: the length is in the high half and the data in the next 4 bytes.
                length = type >> 16;
                element.Type = type & 0xFFFF;
                element.Data = Slice(bytes, position + 4, length);
                // A small element takes eight bytes in all, tag and data together.
                position += 8;
            }
            else
            {
                length = BitConverter.ToInt32(bytes, position + 4);
                element.Type = type;
                element.Data = Slice(bytes, position + 8, length);
                // The data is padded to a multiple of 8: a length of 13 moves the position by 8 +
                // 16 = 24.
                position += 8 + ((length + 7) & ~7);
                if (type == (int)MATFILE_DATATYPE.miMATRIX)
                {
                    // A matrix's padded body is read again as its own list of tags, which must end
                    // exactly at its padded end.
                    element.Parts = ReadTags(bytes, position - ((length + 7) & ~7), position);
                }
            }
            Assert.True(position <= end, "element runs past its parent");
            elements.Add(element);
        }
        // The last element must end exactly at end, not short of it.
        Assert.Equal(end, position);
        return elements;
    }

    private static byte[] Slice(byte[] bytes, int start, int length)
    {
        var slice = new byte[length];
        Array.Copy(bytes, start, slice, 0, length);
        return slice;
    }

    /// <summary>
    /// These accessors assume a matrix. Part 0 holds the flags, whose low byte is the class; part 1
    /// holds the dimensions, of which only the first two are read; part 2 holds the name.
    /// </summary>
    public int Class { get { return BitConverter.ToInt32(Parts[0].Data, 0) & 0xFF; } }
    public bool IsComplex { get { return (BitConverter.ToInt32(Parts[0].Data, 0) & MATFILE_ARRAYTYPE.mxCOMPLEX) != 0; } }
    public int[] Dimensions { get { return new[] { BitConverter.ToInt32(Parts[1].Data, 0), BitConverter.ToInt32(Parts[1].Data, 4) }; } }
    public string Name { get { return System.Text.Encoding.ASCII.GetString(Parts[2].Data); } }

    /// <summary>
    /// Reads part 3 by default, and the value count is the byte length divided by the element size.
    /// </summary>
    public double[] Doubles(int part = 3)
    {
        var values = new double[Parts[part].Data.Length / 8];
        Buffer.BlockCopy(Parts[part].Data, 0, values, 0, Parts[part].Data.Length);
        return values;
    }

    public int[] Ints(int part = 3)
    {
        var values = new int[Parts[part].Data.Length / 4];
        Buffer.BlockCopy(Parts[part].Data, 0, values, 0, Parts[part].Data.Length);
        return values;
    }
}
