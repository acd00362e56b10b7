/*
 * Tests the cache, the pooled memory manager, token tracking, the serializer cache, the path,
 * culture and model-family helpers, and registry access. The memory-manager tests share static
 * pools, so each one starts with ClearAllSegments. The registry test works on the key and folder
 * that TestRegistry's static constructor sets up. Prepare runs first so that this setup happens
 * before any RegistryAccess reads the key.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.Cache;
using Microsoft.Win32;
using Xunit;

public class InfrastructureTests
{
    [Fact]
    public void LruCacheEvictsLeastRecentlyUsed()
    {
        // There is room for two. Reading "a" makes "b" the least recently used, so adding "c"
        // evicts "b".
        var cache = new LruCache<string, int>(2);
        cache.Add("a", 1);
        cache.Add("b", 2);
        Assert.Equal(1, cache.Get("a"));
        cache.Add("c", 3);
        int value;
        Assert.False(cache.TryGetValue("b", out value));
        Assert.Equal(1, cache.Get("a"));

        // Adding a key already there keeps its value and only marks it used, so "c" goes next.
        cache.Add("a", 10);
        cache.Add("d", 4);
        Assert.Equal(1, cache.Get("a"));
        // Get on a missing key returns 0, the default for int, and does not throw.
        Assert.Equal(0, cache.Get("c"));

        cache.Clear();
        Assert.False(cache.TryGetValue("a", out value));
    }

    [Fact]
    public void MemoryManagerHandsOutAndTakesBackPooledRoom()
    {
        MemoryManager.ClearAllSegments();
        int total = MemoryManager.TotalLengthDouble;
        Assert.Equal(total, MemoryManager.RemainingLengthDouble);
        // The double pool holds 11,000,000 elements of 8 bytes: 88,000,000 / 1,048,576, about
        // 83.92 megabytes, while nothing is taken.
        Assert.Equal(11000000 * 8 / 1048576.0, MemoryManager.MegabytesAvailableDouble, 9);

        ArraySegmentEx<double> first = MemoryManager.GetSegmentDouble(100);
        ArraySegmentEx<double> second = MemoryManager.GetSegmentDouble(50);
        // Both segments come from the one pool array, do not overlap, and together take 150 of its
        // elements.
        Assert.Same(first.InnerArray(), second.InnerArray());
        Assert.True(first.InnerLowerBound + first.Length <= second.InnerLowerBound || second.InnerLowerBound + second.Length <= first.InnerLowerBound);
        Assert.Equal(total - 150, MemoryManager.RemainingLengthDouble);
        Assert.Equal(2, MemoryManager.SegmentsDouble.Count);

        // Cleared room is handed out again.
        MemoryManager.ClearSegment(first);
        // The manager frees the room and the thread's list drops it. The freed gap before the
        // second segment is exactly 100 long, so the first-fit search hands out the same start
        // again.
        MemoryManager.RemoveFromAllocationList(first);
        Assert.Equal(first.InnerLowerBound, MemoryManager.GetSegmentDouble(100).InnerLowerBound);

        // Releases every segment this thread took, so the pool is full again.
        MemoryManager.ClearAllThreadSegments();
        Assert.Equal(total, MemoryManager.RemainingLengthDouble);
        Assert.Empty(MemoryManager.SegmentsDouble);

        MemoryManager.GetSegmentFloat(3);
        MemoryManager.GetSegmentInt(4);
        MemoryManager.GetSegmentULong(5);
        MemoryManager.GetSegmentByte(6);
        Assert.Equal(new[] { 3, 4, 5, 6 }, new[]
        {
            MemoryManager.TotalLengthFloat - MemoryManager.RemainingLengthFloat,
            MemoryManager.TotalLengthInt - MemoryManager.RemainingLengthInt,
            MemoryManager.TotalLengthULong - MemoryManager.RemainingLengthULong,
            MemoryManager.TotalLengthByte - MemoryManager.RemainingLengthByte
        });
        // The byte pool holds 170,000 bytes, so 6 taken leaves (170,000 - 6) / 1,048,576 megabytes
        // free.
        Assert.Equal(170000 / 1048576.0 - 6 / 1048576.0, MemoryManager.MegabytesAvailableByte, 12);
        MemoryManager.ClearAllThreadSegments();
        Assert.Equal(MemoryManager.TotalLengthByte, MemoryManager.RemainingLengthByte);
        Assert.Empty(MemoryManager.SegmentsULong);
    }

    [Fact]
    public void MemoryManagerIndividualDisposableAndFailedSegments()
    {
        MemoryManager.ClearAllSegments();
        // Gets its own 10-element array starting at 0. It is listed, but there is no pool, so the
        // total length stays 0.
        ArraySegmentEx<double> own = MemoryManager.GetIndividualBackingSegmentDouble(10);
        Assert.Equal(10, own.InnerArray().Length);
        Assert.Equal(0, own.InnerLowerBound);
        Assert.Single(MemoryManager.SegmentsIndividualBackingDouble);
        Assert.Equal(0, MemoryManager.TotalLengthIndividualBackingDouble);

        int total = MemoryManager.TotalLengthFloat;
        // ClearAllThreadSegments does not release a disposable segment; only its Dispose returns
        // the 20 elements. The individual segment is released by that clear.
        DisposableArraySegmentEx<float> held = MemoryManager.GetDisposableSegmentFloat(20);
        Assert.Equal(total - 20, MemoryManager.RemainingLengthFloat);
        MemoryManager.ClearAllThreadSegments();
        Assert.Empty(MemoryManager.SegmentsIndividualBackingDouble);
        Assert.Equal(total - 20, MemoryManager.RemainingLengthFloat);
        held.Dispose();
        Assert.Equal(total, MemoryManager.RemainingLengthFloat);

        // A request larger than the pool throws and takes nothing.
        Assert.ThrowsAny<Exception>(() => MemoryManager.GetSegmentULong(MemoryManager.TotalLengthULong + 1));
        Assert.Empty(MemoryManager.SegmentsULong);

        // A segment taken straight from a manager is released with the thread once it is listed.
        ArraySegmentEx<int> direct = MemoryManager.ArrayManagerInt.GetSegment(7);
        MemoryManager.AddToAllocationList(direct);
        // A segment of string elements is refused.
        Assert.ThrowsAny<Exception>(() => MemoryManager.AddToAllocationList(new ArraySegmentEx<string>(new string[1], 0, 1)));
        MemoryManager.ClearAllThreadSegments();
        Assert.Empty(MemoryManager.SegmentsInt);

        // A disposable segment left undisposed is still freed by ClearAllSegments, unlike the
        // thread clear above.
        MemoryManager.GetDisposableSegmentByte(1);
        MemoryManager.ClearAllSegments();
        Assert.Empty(MemoryManager.SegmentsByte);
    }

    [Fact]
    public void TokenTrackerCountsOutstandingTokens()
    {
        var tracker = new TokenTracker();
        // TokensOutstanding is true while a token is undisposed and false once it is disposed.
        IDisposable token = tracker.GetToken();
        Assert.True(tracker.TokensOutstanding);
        token.Dispose();
        Assert.False(tracker.TokensOutstanding);

        var concurrent = new TokenTracker(true);
        IDisposable kept = concurrent.GetToken();
        concurrent.GetToken();
        Assert.True(concurrent.TokensOutstanding);
        // Disposing the tracker destroys its tokens, so their own dispose no longer reaches it.
        concurrent.Dispose();
        // Disposing a token after its tracker must not throw.
        kept.Dispose();
    }

    public class Sample
    {
        public int Value;
    }

    public class Renamed
    {
        public int Value;
    }

    [Fact]
    public void XmlSerializerCacheKeepsOneSerializerPerType()
    {
        XmlSerializer serializer = XmlSerializerCache.Current.GetSerializer(typeof(Sample));
        // The same type gives back the same serializer instance.
        Assert.Same(serializer, XmlSerializerCache.Current.GetSerializer(typeof(Sample)));
        var text = new StringWriter();
        serializer.Serialize(text, new Sample { Value = 42 });
        Assert.Contains("<Value>42</Value>", text.ToString());

        var overrides = new XmlAttributeOverrides();
        overrides.Add(typeof(Renamed), new XmlAttributes { XmlRoot = new XmlRootAttribute("Other") });
        // The cache keys on the type alone. The serializer built with overrides is returned for
        // the later plain call, and it still writes the Other root.
        XmlSerializer renamed = XmlSerializerCache.Current.GetSerializer(typeof(Renamed), overrides);
        Assert.Same(renamed, XmlSerializerCache.Current.GetSerializer(typeof(Renamed)));
        text = new StringWriter();
        renamed.Serialize(text, new Renamed());
        Assert.Contains("<Other", text.ToString());
    }

    [Fact]
    public void PathCultureAndModelFamily()
    {
        var path = new PhysicsPath();
        // Path accepts null and then one value. Setting it again throws, even with the same value.
        path.Path = null;
        path.Path = "/opt/physics";
        Assert.Equal("/opt/physics", path.Path);
        Assert.ThrowsAny<Exception>(() => path.Path = "/opt/physics");

        // CustomGeneralRequirementsHandler parses the verifier count with this culture.
        Assert.Equal("en-US", PhysicsCulture.DefaultCulture.Name);

        PhysicsModelFamilyConverter converter = PhysicsModelFamilyConverter.Instance;
        Assert.Equal("N9020A", converter.GetModelFromFamily("MXA"));
        // More than one model can map to a family, so only family to model to family is checked as
        // a round trip. Lookups are case sensitive and give null for null or unknown input.
        Assert.Equal("MXA", converter.GetFamilyFromModel("N9020B"));
        foreach (string family in new[] { "MXA", "EXA", "PXA", "UXA", "CXA", "CXA_m", "MXE", "EXT", "XA", "PXE" })
        {
            Assert.Equal(family, converter.GetFamilyFromModel(converter.GetModelFromFamily(family)));
        }
        Assert.Null(converter.GetModelFromFamily("mxa"));
        Assert.Null(converter.GetModelFromFamily(null));
        Assert.Null(converter.GetFamilyFromModel("N9999A"));
    }

    [Fact]
    public void RegistryAccessReadsThePhysicsKey()
    {
        // Calling Prepare runs TestRegistry's static constructor. Reading only its PhysicsKey
        // constant would not.
        TestRegistry.Prepare();
        // A key with no values at construction still caches a value set later.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TestRegistry.PhysicsKey))
        {
            // Deletes every value, HardwarePath included, so the RegistryAccess below starts from
            // an empty key.
            Array.ForEach(key.GetValueNames(), key.DeleteValue);
        }
        var empty = new RegistryAccess();
        // Restores HardwarePath, so the key holds it again for the rest of the test.
        Assert.True(empty.SetStringSAPhysicsRegistryValue("HardwarePath", TestRegistry.HardwarePath));
        Assert.Equal(TestRegistry.HardwarePath, empty.GetStringSAPhysicsRegistryValue("HardwarePath"));

        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TestRegistry.PhysicsKey))
        {
            key.SetValue("Count", 5);
            key.SetValue("Off", "0");
            key.SetValue("Capital", "False");
            key.SetValue("Label", "first");
        }

        // Count is stored as a number and reads back as the string "5". "0" reads as false and
        // "False" as true, and a missing name gives false or null.
        var access = new RegistryAccess();
        Assert.Equal(5, access.GetSAPhysicsRegistryValue("Count"));
        Assert.False(access.GetBoolSAPhysicsRegistryValue("Off"));
        Assert.True(access.GetBoolSAPhysicsRegistryValue("Capital"));
        Assert.False(access.GetBoolSAPhysicsRegistryValue("Missing"));
        Assert.Equal("5", access.GetStringSAPhysicsRegistryValue("Count"));
        Assert.Null(access.GetStringSAPhysicsRegistryValue("Missing"));

        // The cached copy keeps the value read at construction; GetRegistryValue reads live.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TestRegistry.PhysicsKey))
        {
            key.SetValue("Label", "second");
        }
        Assert.Equal("first", access.GetStringSAPhysicsRegistryValue("Label"));
        Assert.Equal("second", access.GetRegistryValue(TestRegistry.PhysicsKey, "Label"));
        // A key that does not exist gives null and does not throw.
        Assert.Null(access.GetRegistryValue(@"SOFTWARE\NoSuchKey", "Label"));

        // Setting through the access updates both the cached copy and the key.
        Assert.True(access.SetStringSAPhysicsRegistryValue("Label", "third"));
        Assert.Equal("third", access.GetStringSAPhysicsRegistryValue("Label"));
        Assert.Equal("third", access.GetRegistryValue(TestRegistry.PhysicsKey, "Label"));

        // Readers of the cache while values are set: each one leaves the lock it entered.
        bool setting = true;
        // Three tasks read Label until setting turns false. WaitAll fails the test if any of them
        // has not finished within 5 seconds.
        Task[] readers = Enumerable.Range(0, 3).Select(i => Task.Run(() => { while (setting) access.GetStringSAPhysicsRegistryValue("Label"); })).ToArray();
        for (int n = 0; n < 100; n++)
        {
            access.SetStringSAPhysicsRegistryValue("Label", "value " + n);
        }
        setting = false;
        Assert.True(Task.WaitAll(readers, 5000));
    }
}

/// <summary>
/// The physics key in Mono's registry, under the folder that test.runsettings names in
/// MONO_REGISTRY_PATH, with HardwarePath set to a fresh folder before anything reads the key.
/// </summary>
static class TestRegistry
{
    /// <summary>
    /// Being a const, this is compiled into each reader, so reading it does not run the static
    /// constructor.
    /// </summary>
    public const string PhysicsKey = @"SOFTWARE\AGILENT\SA\PHYSICS";
    public static readonly string HardwarePath;

    static TestRegistry()
    {
        // Each run gets a unique folder name that ends with the directory separator.
        HardwarePath = Path.Combine(Path.GetTempPath(), "physics-hw-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(HardwarePath);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PhysicsKey))
        {
            key.SetValue("HardwarePath", HardwarePath);
        }
    }

    /// <summary>
    /// Empty: calling any static method runs the static constructor first, which creates the folder
    /// and writes HardwarePath.
    /// </summary>
    public static void Prepare()
    {
    }
}
