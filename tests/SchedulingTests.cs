/*
 * Tests that a CanTxObjectCollection built on port 0 sends its objects on a schedule, answers
 * remote requests, steps counters and enforces membership rules. Each result is checked by reading
 * frames back on a second port, rx, opened in FIFO mode. xUnit builds a new instance per test, so
 * every test starts with freshly opened ports and an empty collection. Received drains rx into one
 * shared list, so counts add up across calls within a test. Timed checks poll with SpinWait up to
 * Bound instead of relying on fixed sleeps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ixnedex.IO.Ntcan;
using Xunit;

public class SchedulingTests : IDisposable
{
    static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);
    readonly CanPort port = new CanPort(0);
    readonly CanPort rx = new CanPort(1, CanPortMode.FifoMode, 50, 1000, 2000, 32);
    readonly CanTxObjectCollection collection;

    public SchedulingTests()
    {
        PortTests.ResetBitRates();
        port.Open();
        rx.Open();
        // The collection is created only after port is open and stays tied to it.
        collection = new CanTxObjectCollection(port);
    }

    public void Dispose()
    {
        // The collection is released before port, the port it was created on.
        collection.Dispose();
        port.Dispose();
        rx.Dispose();
    }

    static CanTxObject TxObject(int id, params object[] data)
    {
        var msg = new CanMessage();
        msg.Init(id, CanMessageType.Data, data);
        return new CanTxObject(msg);
    }

    /// <summary>
    /// Converts milliseconds to collection timestamp ticks, multiplying before dividing so
    /// fractions are not truncated; at a frequency of 1,000,000, Ticks(5) = 5,000,000 / 1000 =
    /// 5000.
    /// </summary>
    long Ticks(int ms) => collection.TimestampFrequency * ms / 1000;

    // Takes what has arrived on rx, counted by identifier.
    readonly List<CanMessage> received = new List<CanMessage>();
    /// <summary>
    /// Keeps calling Take until it returns 0, so rx is drained completely; every drained frame is
    /// kept, whatever its identifier, and the count covers all frames collected so far.
    /// </summary>
    int Received(int id)
    {
        var frames = new CanMessage[256];
        int n;
        while ((n = rx.Take(ref frames, frames.Length)) > 0) received.AddRange(frames.Take(n));
        return received.Count(f => f.Identifier == id);
    }

    [Fact]
    public void ScheduledObjectsGoOutUntilStopped()
    {
        Assert.True(collection.IsValid);
        rx.AddToMessageFilter(CanMessageType.Data, 0x301);
        rx.AddToMessageFilter(CanMessageType.Data, 0x302);
        var fast = TxObject(0x301, (byte)1);
        fast.ScheduleIntervalTick = Ticks(5);
        fast.ScheduleEnabled = true;
        var slow = TxObject(0x302, (byte)2);
        slow.ScheduleIntervalTick = Ticks(25);
        slow.ScheduleEnabled = true;
        collection.Add(fast);
        collection.Add(slow);
        Thread.Sleep(30);
        // Objects are added and enabled, but nothing may go out before StartScheduling.
        Assert.Equal(0, Received(0x301));

        collection.StartScheduling();
        Assert.True(collection.IsRunning);
        Assert.True(SpinWait.SpinUntil(() => { Received(0x301); return Received(0x302) >= 3; }, Bound));
        // With a 5 ms interval against 25 ms, the fast object has sent more frames by the time the
        // slow one reaches three.
        Assert.True(Received(0x301) > Received(0x302));

        fast[0] = 0x7F;
        // Changing the object's data is not enough by itself; Update hands the new payload to the
        // running schedule.
        collection.Update(fast);
        Assert.True(SpinWait.SpinUntil(() => { Received(0x301); return received.Any(f => f.Identifier == 0x301 && f[0] == 0x7F); }, Bound));

        collection.StopScheduling();
        Assert.False(collection.IsRunning);
        // Counts are taken after stopping, and 100 ms later they must not have grown.
        int fastCount = Received(0x301), slowCount = Received(0x302);
        Thread.Sleep(100);
        Assert.Equal(fastCount, Received(0x301));
        Assert.Equal(slowCount, Received(0x302));
    }

    [Fact]
    public void AutoRtrAnswersRemoteRequests()
    {
        var obj = TxObject(0x310, (byte)0xA5, (byte)0x5A);
        obj.AutoRtrEnabled = true;
        collection.Add(obj);
        rx.AddToMessageFilter(CanMessageType.Data, 0x310);
        var request = new CanMessage();
        // A remote request for 0x310 asking for two bytes, sent from rx to port.
        request.Init(0x310, CanMessageType.Data, 2, true);
        rx.Send(ref request);
        var answer = new CanMessage();
        Assert.Equal(1, rx.Read(ref answer));
        Assert.False(answer.RemoteTransmissionRequest);
        Assert.Equal(0xA5, answer[0]);
        Assert.Equal(0x5A, answer[1]);

        obj.AutoRtrEnabled = false;
        collection.Update(obj);
        rx.Send(ref request);
        // A return of -1 means no answer came once auto-reply was turned off.
        Assert.Equal(-1, rx.Read(ref answer));
    }

    [Fact]
    public void CounterStepsAndWraps()
    {
        rx.AddToMessageFilter(CanMessageType.Data, 0x320);
        var obj = TxObject(0x320, (byte)0xEE, (byte)0, (byte)0xEE);
        obj.ScheduleIntervalTick = Ticks(2);
        obj.ScheduleEnabled = true;
        // The counter occupies byte 1, starts at 1 and goes back to its start after reaching 3, so
        // frames read 1, 2, 3, 1, and byte 2 keeps 0xEE.
        obj.CounterType = CanCounterType.IncrementerUInt8;
        obj.CounterOffset = 1;
        obj.CounterStart = 1;
        obj.CounterWrap = 3;
        collection.Add(obj);
        collection.StartScheduling();
        Assert.True(SpinWait.SpinUntil(() => Received(0x320) >= 7, Bound));
        collection.StopScheduling();
        Assert.Equal(new byte[] { 1, 2, 3, 1, 2, 3, 1 }, received.Take(7).Select(f => f[1]));
        Assert.All(received, f => Assert.Equal(0xEE, f[2]));

        // A 16-bit decrementer whose wrap is below its start does not wrap: 1, 0, 0xFFFF, ...
        Received(0x320);
        // Draining before clearing keeps leftover frames from the first run out of the new
        // sequence.
        received.Clear();
        obj.CounterType = CanCounterType.DecementerUInt16;
        obj.CounterWrap = 0;
        collection.Update(obj);
        collection.StartScheduling();
        Assert.True(SpinWait.SpinUntil(() => Received(0x320) >= 4, Bound));
        collection.StopScheduling();
        // Bytes 1 and 2 hold the value low byte first; for example, 0xFE and 0xFF give 0xFFFE.
        Assert.Equal(new[] { 1, 0, 0xFFFF, 0xFFFE }, received.Take(4).Select(f => f[1] | f[2] << 8));

        // With no interval the object goes out once.
        Received(0x320);
        received.Clear();
        obj.ScheduleIntervalTick = 0;
        collection.Update(obj);
        collection.StartScheduling();
        Assert.True(SpinWait.SpinUntil(() => Received(0x320) >= 1, Bound));
        // The wait confirms that no second frame follows the first.
        Thread.Sleep(50);
        collection.StopScheduling();
        Assert.Equal(1, Received(0x320));
    }

    [Fact]
    public void CollectionRulesAndEnumeration()
    {
        var a = TxObject(0x330, (byte)1);
        var b = TxObject(0x331, (byte)2);
        collection.Add(a);
        collection.Add(b);
        // A second object with an identifier already in the collection is rejected.
        Assert.Throws<ArgumentException>(() => collection.Add(TxObject(0x330)));
        var items = new List<CanTxObject>();
        foreach (CanTxObject o in collection) items.Add(o);
        // Sorted by identifier because enumeration order is not relied on.
        Assert.Equal(new[] { a, b }, items.OrderBy(o => o.Identifier));
        Assert.Equal(2, ((ICollection)collection).Count);
        using (var e = collection.GetEnumerator())
        {
            Assert.True(e.MoveNext());
            Assert.True(e.MoveNext());
            Assert.False(e.MoveNext());
            e.Reset();
            Assert.True(e.MoveNext());
        }

        collection.StartScheduling();
        // Removal is refused while scheduling is running and allowed once it has stopped.
        Assert.Throws<InvalidOperationException>(() => collection.Remove(a));
        collection.StopScheduling();
        collection.Remove(a);
        Assert.Equal(new[] { b }, collection.Cast<CanTxObject>());
        // Removing an object that is not in the collection throws.
        Assert.Throws<ArgumentException>(() => collection.Remove(a));
        // Only data messages can become transmit objects; a status message is rejected.
        Assert.Throws<ArgumentException>(() => new CanTxObject(new CanMessage { Type = CanMessageType.Status }));

        // A copy has its own driver handle, so it schedules after the original is disposed.
        rx.AddToMessageFilter(CanMessageType.Data, 0x331);
        b.ScheduleEnabled = true;
        using (var copy = (CanTxObjectCollection)collection.Clone())
        {
            collection.Dispose();
            copy.StartScheduling();
            Assert.True(SpinWait.SpinUntil(() => Received(0x331) == 1, Bound));
        }
    }
}
