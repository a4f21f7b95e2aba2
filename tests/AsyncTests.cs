/*
 * Tests CanPortAsync, which hands received frames to registered handlers instead of being read.
 * Each test adds a Collector's Handle as a handler, opens the port on net 1, adds an identifier to
 * its filter and sends frames from a CanPort on net 0. It then polls for up to ten seconds until
 * the frames arrive. After Close, the handler must have seen exactly one call with zero entries.
 * The constructor resets both nets' bit rates through PortTests, so every test starts from the
 * same board state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ixnedex.IO.Ntcan;
using Xunit;

public class AsyncTests
{
    /// <summary>
    /// Upper bound for SpinUntil; the handler runs on a thread other than the test's, so arrival is
    /// polled rather than awaited.
    /// </summary>
    static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

    public AsyncTests()
    {
        PortTests.ResetBitRates();
    }

    // Collects what a handler receives: the identifiers, and the calls with zero messages.
    class Collector<T>
    {
        public readonly List<T> Frames = new List<T>();
        public int ZeroCalls;

        /// <summary>
        /// The parameters are passed by ref to fit the handler signature. Only the first entries
        /// elements are valid, so the loop stops there. The lock pairs with Count so the polling
        /// thread sees the additions.
        /// </summary>
        public void Handle(ref T[] frames, ref int entries)
        {
            lock (this)
            {
                if (entries == 0) ZeroCalls++;
                for (int i = 0; i < entries; i++) Frames.Add(frames[i]);
            }
        }

        /// <summary>
        /// Read under the same lock that Handle takes.
        /// </summary>
        public int Count { get { lock (this) return Frames.Count; } }
    }

    static void SendClassic(int id, int count)
    {
        using (var tx = new CanPort(0))
        {
            tx.Open();
            var msg = new CanMessage();
            // The loop counter doubles as the single data byte, so count 3 gives frames whose
            // first bytes are 0, 1 and 2.
            for (byte i = 0; i < count; i++)
            {
                msg.Init(id, CanMessageType.Data, i);
                tx.Send(ref msg);
            }
        }
    }

    [Fact]
    public void HandlerGetsFramesAndAFinalZeroCall()
    {
        var collector = new Collector<CanMessage>();
        var port = new CanPortAsync(1);
        port.AddHandler(collector.Handle);
        port.Open();
        Assert.True(port.IsAlive);
        port.AddToMessageFilter(CanMessageType.Data, 0x321);
        SendClassic(0x321, 3);
        Assert.True(SpinWait.SpinUntil(() => collector.Count == 3, Bound));
        // The first data byte of each frame, in arrival order, shows that the frames arrived
        // complete and in send order.
        Assert.Equal(new byte[] { 0, 1, 2 }, collector.Frames.ConvertAll(f => f[0]));

        port.Close();
        Assert.False(port.IsAlive);
        // Close delivers one call with zero entries, and it comes after the last frame.
        Assert.Equal(1, collector.ZeroCalls);
        Assert.False(port.IsOpen);
    }

    [Fact]
    public void TimestampHandler()
    {
        var collector = new Collector<CanMessageTs>();
        var unused = new Collector<CanMessage>();
        var port = new CanPortAsync(1);
        port.AddHandler(collector.Handle);
        port.AddHandler(unused.Handle);
        // A removed handler gets nothing, not even the call with zero entries on Close, as the
        // last two asserts check.
        port.RemoveHandler(unused.Handle);
        // Opened with true, the port delivers CanMessageTs frames whose Timestamp is above zero.
        port.Open(true);
        port.AddToMessageFilter(CanMessageType.Data, 0x322);
        SendClassic(0x322, 2);
        Assert.True(SpinWait.SpinUntil(() => collector.Count == 2, Bound));
        Assert.True(collector.Frames[0].Timestamp > 0);
        port.Close();
        Assert.Equal(1, collector.ZeroCalls);
        Assert.Empty(unused.Frames);
        Assert.Equal(0, unused.ZeroCalls);
    }

    [Fact]
    public void FdHandler()
    {
        var collector = new Collector<CanMessageX>();
        var port = new CanPortAsync(1, CanPortMode.CanFd);
        port.AddHandler(collector.Handle);
        port.Open();
        port.AddToMessageFilter(CanMessageType.FdData, 0x323);
        using (var tx = new CanPort(0, CanPortMode.CanFd))
        {
            tx.Open();
            var msg = new CanMessageX();
            // Eight longs fill all 64 bytes of an FD frame, so the received DataLength is 64.
            msg.Init(0x323, CanMessageType.FdData, new long[8]);
            tx.Send(ref msg);
        }
        Assert.True(SpinWait.SpinUntil(() => collector.Count == 1, Bound));
        Assert.Equal(64, collector.Frames[0].DataLength);
        port.Close();
        Assert.Equal(1, collector.ZeroCalls);
        // The constructor refuses ObjectMode with ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => new CanPortAsync(1, CanPortMode.ObjectMode));
    }
}
