/*
 * Checks band-noise corrections and auto-excursion thresholds against fixed values for each
 * detector mode, and checks how RemoteClientSideBufferHelper delivers client buffers. Correction
 * and the excursion lambda hold every setting fixed except a few, so each expected value depends
 * on those alone. The socket tests open a loopback listener, point buffers at it through SentTo,
 * and call Receive. Receive accepts one connection on a worker task while the helper sends, then
 * returns everything read until the sender closes. Buffers without an address go to their
 * MarshallerStream instead, and a refused connection is watched through TraceCollector.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Agilent.SAPhysics.DataMarshalling;
using Keysight.Physics;
using Xunit;

public class KeysightTests
{
    /// <summary>
    /// Only rbw, detector, averaging type and the sweep flag vary between calls. Vbw 1e3, Span 1e6,
    /// 1001 points, SweepTime 0.01 and an average count of 1 stay fixed, so every expected
    /// correction depends on those four alone.
    /// </summary>
    private static double Correction(DetectorMode detector, VBWAverageType average, bool isSweep, double rbw = 1e3)
    {
        return new BandNoise().CalcCorrection(new BandNoise.TraceInfo
        {
            Rbw = rbw, Vbw = 1e3, Span = 1e6, NumPoints = 1001, SweepTime = 0.01, AverCountNoLimit = 1,
            Detector = detector, AverageType = average, IsSweep = isSweep
        });
    }

    [Fact]
    public void BandNoiseCorrectionForEachDetector()
    {
        // Peak, negative peak and normal corrections, in dB, for Log, Voltage and Power averaging.
        var expected = new[]
        {
            new { Sweep = false, Values = new[] { -0.540882, 6.540641, 2.398917, -1.471259, 5.751696, 0.840023, -1.021125, 6.039318, 0.369691 } },
            new { Sweep = true, Values = new[] { 2.436787, 2.582885, 2.476905, -0.024611, 0.143407, 0.046696, 1.01025, 1.158715, 1.06441 } }
        };
        // Both rows list their nine values in loop order, averaging type outer and detector inner.
        // So index 4 of the first row, 5.751696, is Voltage averaging with NegativePeak and no
        // sweep.
        foreach (var row in expected)
        {
            int i = 0;
            foreach (VBWAverageType average in new[] { VBWAverageType.Log, VBWAverageType.Voltage, VBWAverageType.Power })
            {
                foreach (DetectorMode detector in new[] { DetectorMode.Peak, DetectorMode.NegativePeak, DetectorMode.NormalDetector })
                {
                    Assert.Equal(row.Values[i++], Correction(detector, average, row.Sweep), 1e-6);
                }
            }
        }

        // These calls pass no precision, so the results must equal these exact numbers. The
        // quasi-peak value depends on rbw, and it changes from -5.749 to -6.77 between 70700 and
        // 70701, which pins a boundary there.
        Assert.Equal(-2.858, Correction(DetectorMode.QuasiPeak, VBWAverageType.Log, false, 1409));
        Assert.Equal(-5.749, Correction(DetectorMode.QuasiPeak, VBWAverageType.Log, false, 70700));
        Assert.Equal(-6.77, Correction(DetectorMode.QuasiPeak, VBWAverageType.Log, false, 70701));
        // EmiAverage while sweeping and ZeroSpan with Voltage averaging both give 1.049, and
        // RmsAverage gives no correction.
        Assert.Equal(1.049, Correction(DetectorMode.EmiAverage, VBWAverageType.Log, true));
        Assert.Equal(0, Correction(DetectorMode.RmsAverage, VBWAverageType.Log, true));
        // Sample corrects by 2.506 with Log averaging while sweeping, but by nothing with Power
        // averaging and no sweep, where SampleBlank matches it.
        Assert.Equal(2.506, Correction(DetectorMode.Sample, VBWAverageType.Log, true));
        Assert.Equal(1.049, Correction(DetectorMode.ZeroSpan, VBWAverageType.Voltage, false));
        Assert.Equal(0, Correction(DetectorMode.Sample, VBWAverageType.Power, false));
        Assert.Equal(0, Correction(DetectorMode.SampleBlank, VBWAverageType.Power, false));
    }

    [Fact]
    public void AutoExcursionForEachDetector()
    {
        var threshold = new AutoExcursionThreshold();
        // Fixes every AutoExcursion argument except detector, sweep flag and trace mode. The
        // direct calls below repeat the same arguments with 1830 in place of the first 1e3 and
        // with no sweep.
        Func<DetectorMode, bool, ImageProtectedTraceMode, double> excursion = (detector, isSweep, mode) =>
            threshold.AutoExcursion(1e3, 1e3, 1e6, VBWAverageType.Log, 16, detector, 0.01, 1001, mode, isSweep);

        // Peak, RmsCispr and EmiPeak must share one excursion, both in the sweep case and in the
        // direct call.
        foreach (DetectorMode detector in new[] { DetectorMode.Peak, DetectorMode.RmsCispr, DetectorMode.EmiPeak })
        {
            Assert.Equal(8.989909, excursion(detector, true, ImageProtectedTraceMode.SampleAverage), 5);
            Assert.Equal(3.567621, threshold.AutoExcursion(1830, 1e3, 1e6, VBWAverageType.Log, 16, detector, 0.01, 1001, ImageProtectedTraceMode.SampleAverage, false), 5);
        }

        // Negative peak: how far the peak detector reads above it; normal: 1.5 times that.
        Assert.Equal(2.005862, excursion(DetectorMode.NegativePeak, true, ImageProtectedTraceMode.SampleAverage), 5);
        Assert.Equal(3.008794, excursion(DetectorMode.NormalDetector, true, ImageProtectedTraceMode.SampleAverage), 5);
        // The same ratio holds without a sweep and with 1830: 4.759380 × 1.5 = 7.139070.
        Assert.Equal(4.759380, threshold.AutoExcursion(1830, 1e3, 1e6, VBWAverageType.Log, 16, DetectorMode.NegativePeak, 0.01, 1001, ImageProtectedTraceMode.SampleAverage, false), 5);
        Assert.Equal(7.139070, threshold.AutoExcursion(1830, 1e3, 1e6, VBWAverageType.Log, 16, DetectorMode.NormalDetector, 0.01, 1001, ImageProtectedTraceMode.SampleAverage, false), 5);

        // Averaging divides sigma by sqrt(n), its square root, its fourth root, or not at all.
        double unaveraged = excursion(DetectorMode.Peak, true, ImageProtectedTraceMode.FIRmsThreeFourthSampleAverage);
        // The ratios 4, 2 and √2 are 16 raised to the powers 1/2, 1/4 and 1/8, matching the 16 the
        // lambda passes. FIRmsThreeFourthSampleAverage is the undivided baseline.
        Assert.Equal(new[] { 4.0, 2.0, Math.Sqrt(2) }, new[] { ImageProtectedTraceMode.SampleAverage, ImageProtectedTraceMode.SampleAverage2, ImageProtectedTraceMode.SampleAverage4 }
            .Select(mode => unaveraged / excursion(DetectorMode.Peak, true, mode)), new Tolerance(1e-9));

        // Sample reads 20.397597 without a sweep and 23.526819 with one. SampleBlank matches
        // Sample, and ZeroSpan while sweeping gives the non-sweep Sample value.
        Assert.Equal(20.397597, excursion(DetectorMode.Sample, false, ImageProtectedTraceMode.FIRmsThreeFourthSampleAverage), 5);
        Assert.Equal(excursion(DetectorMode.Sample, false, ImageProtectedTraceMode.SampleAverage), excursion(DetectorMode.SampleBlank, false, ImageProtectedTraceMode.SampleAverage));
        Assert.Equal(23.526819, excursion(DetectorMode.Sample, true, ImageProtectedTraceMode.FIRmsThreeFourthSampleAverage), 5);
        Assert.Equal(20.397597, excursion(DetectorMode.ZeroSpan, true, ImageProtectedTraceMode.FIRmsThreeFourthSampleAverage), 5);
        // QuasiPeak and RmsAverage get a flat excursion of 1.0, while EmiAverage is rejected with
        // ArgumentException.
        Assert.Equal(1.0, excursion(DetectorMode.QuasiPeak, true, ImageProtectedTraceMode.SampleAverage));
        Assert.Equal(1.0, excursion(DetectorMode.RmsAverage, false, ImageProtectedTraceMode.SampleAverage));
        Assert.Throws<ArgumentException>(() => excursion(DetectorMode.EmiAverage, true, ImageProtectedTraceMode.SampleAverage));
    }

    /// <summary>
    /// Points a buffer at the listener's loopback port. The offset is the index of the first
    /// element sent, and a fresh MemoryStream fills MarshallerStream so a test can clear it.
    /// </summary>
    private static ClientSideBuffer SentTo(TcpListener listener, object data, long offset = 0)
    {
        return new ClientSideBuffer
        {
            IPAddressValue = "127.0.0.1",
            SocketNumber = ((IPEndPoint)listener.LocalEndpoint).Port,
            ClientBuffer = data,
            ClientBufferOffset = offset,
            MarshallerStream = new MemoryStream()
        };
    }

    private static byte[] Receive(TcpListener listener, Action send)
    {
        // Accepting runs on a worker task so that send can run on this thread at the same time.
        // CopyTo returns only once the sender closes its end, so the array holds the whole
        // transmission.
        Task<byte[]> received = Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (var bytes = new MemoryStream())
            {
                client.GetStream().CopyTo(bytes);
                return bytes.ToArray();
            }
        });
        send();
        // The ten-second limit fails the test instead of blocking it if no connection arrives or
        // the sender never closes.
        Assert.True(received.Wait(10000));
        return received.Result;
    }

    [Fact]
    public void RemoteBuffersGoToTheirEndpointOrStream()
    {
        // Port 0 lets the system choose a free port, which SentTo reads back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var doubles = new DataMarshallingObject();
            doubles.ClientBuffers.Add(SentTo(listener, new double[] { 1, 2, 3 }, 1));
            byte[] sent = Receive(listener, () => RemoteClientSideBufferHelper.HandleRemoteClientBuffers(doubles));
            // Offset 1 skips the first double, leaving 2.0 and 3.0 as raw BitConverter bytes in
            // machine byte order.
            Assert.Equal(BitConverter.GetBytes(2.0).Concat(BitConverter.GetBytes(3.0)), sent);

            // An address and port are enough: no caller stream is needed.
            var floats = new DataMarshallingObject();
            floats.ClientBuffers.Add(SentTo(listener, new float[] { 1, 2, 3 }, 2));
            floats.ClientBuffers[0].MarshallerStream = null;
            sent = Receive(listener, () => RemoteClientSideBufferHelper.HandleRemoteClientBuffers(floats));
            Assert.Equal(BitConverter.GetBytes(3.0f), sent);

            // A Hashtable is not a numeric array, so it goes out as BinaryFormatter output and is
            // read back the same way.
            var table = new Hashtable { { "span", 1e6 } };
            var serializable = new DataMarshallingObject();
            serializable.ClientBuffers.Add(SentTo(listener, table));
            sent = Receive(listener, () => RemoteClientSideBufferHelper.HandleRemoteClientBuffers(serializable));
            Assert.Equal(1e6, ((Hashtable)new BinaryFormatter().Deserialize(new MemoryStream(sent)))["span"]);
        }
        finally
        {
            // Stopping the listener in finally frees the port even when an assertion fails.
            listener.Stop();
        }

        // Buffers without an address are written to their MarshallerStream. Both buffers share one
        // stream, so their bytes follow list order: 5.0 from offset 1, then 6.0f.
        var local = new DataMarshallingObject();
        var stream = new MemoryStream();
        local.ClientBuffers.Add(new ClientSideBuffer { ClientBuffer = new double[] { 4, 5 }, ClientBufferOffset = 1, MarshallerStream = stream });
        local.ClientBuffers.Add(new ClientSideBuffer { ClientBuffer = new float[] { 6 }, MarshallerStream = stream });
        RemoteClientSideBufferHelper.HandleRemoteClientBuffers(local);
        Assert.Equal(BitConverter.GetBytes(5.0).Concat(BitConverter.GetBytes(6.0f)), stream.ToArray());
    }

    [Fact]
    public void RefusedConnectionIsTracedAndEndsTheLoop()
    {
        // Starting and then stopping the listener yields a port with nothing behind it, so the
        // first buffer's connection is refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var marshaller = new DataMarshallingObject();
        marshaller.ClientBuffers.Add(SentTo(closed, new double[] { 1 }));
        closed.Stop();
        var after = new MemoryStream();
        marshaller.ClientBuffers.Add(new ClientSideBuffer { ClientBuffer = new double[] { 2 }, MarshallerStream = after });

        // Tracing is set to Critical inside this block and restored when the collector is
        // disposed.
        using (var collector = new TraceCollector(SourceLevels.Critical))
        {
            RemoteClientSideBufferHelper.HandleRemoteClientBuffers(marshaller);
            Assert.Contains(collector.Events, e => e.Key == TraceEventType.Critical && e.Value.Contains("HandleRemoteClientBuffers"));
        }
        // The second buffer's stream stays empty, so the refused connection stopped the buffers
        // after it.
        Assert.Equal(0, after.Length);
    }
}
