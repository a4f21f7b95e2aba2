/*
 * Integration tests of CanPort and CanPortInfo on a two net board, nets 0 and 1, whose rates,
 * counters and error state carry over from test to test. That is why parallel runs are off and the
 * constructor resets both nets' bit rates first. Each test opens its handles through Open, which
 * records them so that Dispose closes them even when an assert fails. Most tests send on net 0 and
 * read on net 1 after adding identifiers to the receiver's filter. Some assert baselines or deltas
 * because the bus statistic accumulates over the whole run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixnedex.IO.Ntcan;
using Xunit;

// The stand-in board's state is shared by the whole run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PortTests : IDisposable
{
    /// <summary>
    /// Every handle opened through Open, disposed in Dispose.
    /// </summary>
    readonly List<CanPort> ports = new List<CanPort>();

    public PortTests()
    {
        ResetBitRates();
    }

    // Every test on the board starts with both nets at 500 kBit/s, neither listen only.
    internal static void ResetBitRates()
    {
        // Each net gets a handle that is opened only to set the rate and is then closed by the
        // using block. The rate stays set on the net, which later tests rely on.
        for (int net = 0; net < 2; net++)
            using (var port = new CanPort(net))
            {
                port.Open();
                port.BitRate = new CanBitRate(CanBitRateTable.Cia500KBit);
            }
    }

    public void Dispose()
    {
        foreach (var port in ports) port.Dispose();
    }

    CanPort Open(int net, CanPortMode mode = CanPortMode.FifoMode, int receiveTimeout = 1000, int queue = 128)
    {
        // Besides the net and mode, the arguments are the receive timeout, a transmit timeout of
        // 1000 and the receive queue size; the overrun test passes 4 for that size. Handles that
        // are expected to time out get 50 ms, so Read returns -1 quickly.
        var port = new CanPort(net, mode, receiveTimeout, 1000, queue, 32);
        ports.Add(port);
        port.Open();
        return port;
    }

    static CanMessage Frame(int id, CanMessageType type, params object[] data)
    {
        var msg = new CanMessage();
        // The params array goes to Init as one data argument, so each element keeps its own width:
        // an int 7 gives length 4 and a short 8 gives length 2.
        msg.Init(id, type, data);
        return msg;
    }

    [Fact]
    public void OpenAndClose()
    {
        var port = new CanPort(0);
        port.Open();
        Assert.True(port.IsOpen);
        // One timestamp tick is one microsecond on this board, which the timestamp conversion test
        // depends on.
        Assert.Equal(1000000, port.TimestampFrequency);
        // While the port is open, a second Open and any change of Mode or NetNo throw.
        Assert.Throws<InvalidOperationException>(() => port.Open());
        Assert.Throws<InvalidOperationException>(() => port.Mode = CanPortMode.CanFd);
        Assert.Throws<InvalidOperationException>(() => port.NetNo = 1);
        port.Close();
        Assert.False(port.IsOpen);
        Assert.Throws<InvalidOperationException>(() => port.Close());
        // Closed, the port's calls reach the driver with an invalid handle.
        var msg = Frame(1, CanMessageType.Data);
        // Once closed, a second Close and any Send throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => port.Send(ref msg));
        // After Close, the net and mode may change and the same object opens again.
        port.NetNo = 1;
        port.Mode = CanPortMode.NoInteraction;
        port.Open();
        port.Dispose();
        Assert.False(port.IsOpen);

        // A missing net fails on Open with IOException, not in the constructor. An undefined mode
        // is refused in the constructor.
        Assert.Throws<IOException>(() => new CanPort(7).Open());
        Assert.Throws<ArgumentOutOfRangeException>(() => new CanPort(0, (CanPortMode)0x1));
    }

    [Fact]
    public void SendAndReceiveClassicFrames()
    {
        var tx = Open(0);
        var rx = Open(1);
        rx.AddToMessageFilter(CanMessageType.Data, 0x123);
        var msg = Frame(0x123, CanMessageType.Data, (byte)1, (byte)2);
        tx.Send(ref msg);
        var other = Frame(0x124, CanMessageType.Data, (byte)9);
        // 0x124 is not in rx's filter, so rx never receives it.
        tx.Write(ref other);
        var batch = new[] { Frame(0x123, CanMessageType.Data, 7), Frame(0x123, CanMessageType.Data, (short)8) };
        int count = 5;
        // count is both the request and the result: with 5 asked and a two element array, it comes
        // back as 2.
        tx.Write(ref batch, ref count);
        Assert.Equal(2, count);

        var got = new CanMessage();
        Assert.Equal(1, rx.Read(ref got));
        Assert.True(got == msg);
        var rest = new CanMessage[4];
        // Take returns what is queued without waiting: 2 here and 0 once the queue is empty. Read
        // returns -1 after its timeout.
        Assert.Equal(2, rx.Take(ref rest, 4));
        Assert.Equal(4, rest[0].DataLength);
        Assert.Equal(2, rest[1].DataLength);
        Assert.Equal(0, rx.Take(ref got));
    }

    [Fact]
    public void TimestampedFramesCarryTheBoardTime()
    {
        var tx = Open(0);
        var rx = Open(1);
        rx.AddToMessageFilter(CanMessageType.ExtendedData, 0x1ABCDEF);
        // Taken before sending, so every received timestamp must lie between this value and the
        // time read after the frames arrive.
        long before = rx.Timestamp;
        var msg = new CanMessageTs();
        msg.Init(0x1ABCDEF, CanMessageType.ExtendedData, 0L, (byte)5);
        tx.Send(ref msg);
        var batch = new[] { msg, msg };
        int count = 2;
        tx.Send(ref batch, ref count);

        var got = new CanMessageTs[3];
        // One single Send plus a batch of two makes three frames.
        Assert.Equal(3, rx.Read(ref got));
        Assert.Equal(CanMessageType.ExtendedData, got[0].Type);
        Assert.Equal(0x1ABCDEF, got[0].Identifier);
        Assert.InRange(got[0].Timestamp, before, rx.Timestamp);
        Assert.True(got[1].Timestamp >= got[0].Timestamp);
        // At 1 MHz, ToMicroseconds returns the value unchanged.
        Assert.Equal(got[0].Timestamp, rx.ToMicroseconds(got[0].Timestamp));
        // 200 days of board time convert without overflow.
        long days = 200L * 24 * 3600 * rx.TimestampFrequency;
        Assert.Equal(TimeSpan.FromDays(200).Ticks, rx.ToTicks(days));
        Assert.Equal(200L * 24 * 3600 * 1000000, rx.ToMicroseconds(days));
        Assert.Equal(days, rx.ToTimestamp(TimeSpan.FromDays(200)));
        var single = new CanMessageTs();
        Assert.Equal(0, rx.Take(ref single));
    }

    [Fact]
    public void FdFramesReachOnlyFdHandles()
    {
        var tx = Open(0, CanPortMode.CanFd);
        var fd = Open(1, CanPortMode.CanFd);
        // A second handle on net 1 in classic FIFO mode, with a 50 ms timeout.
        var classic = Open(1, CanPortMode.FifoMode, 50);
        fd.AddToMessageFilter(CanMessageType.FdData, 0x55);
        classic.AddToMessageFilter(CanMessageType.Data, 0x55);
        var msg = new CanMessageX();
        // 48 is a valid FD size, and the switch is cleared so the receiver can show it stayed off.
        msg.Init(0x55, CanMessageType.FdData, Enumerable.Range(1, 48).Select(i => (byte)i).ToArray());
        msg.BitRateSwitch = false;
        tx.Send(ref msg);
        var data = new CanMessageX();
        // A CanMessageX with a classic type sends a classic frame; one int makes length 4.
        data.Init(0x55, CanMessageType.Data, new[] { 42 });
        var arr = new[] { data };
        int count = 1;
        tx.Write(ref arr, ref count);

        var got = new CanMessageX[4];
        // The FD handle gets both frames in send order, the FD one and the classic one.
        Assert.Equal(2, fd.Read(ref got));
        Assert.True(got[0].CanFdMessage);
        Assert.False(got[0].BitRateSwitch);
        Assert.Equal(48, got[0].DataLength);
        Assert.Equal(48, got[0][47]);
        Assert.False(got[1].CanFdMessage);
        Assert.Equal(42, got[1][0]);
        // The classic handle gets the classic frame only.
        var c = new CanMessage[4];
        Assert.Equal(1, classic.Read(ref c));
        Assert.Equal(4, c[0].DataLength);
        // The FD frame never reaches the classic handle, so its second Read times out with -1.
        Assert.Equal(-1, classic.Read(ref c));
    }

    [Fact]
    public void InteractionOnTheSendersNet()
    {
        var tx = Open(0);
        // Three receiving handles on the sender's own net, differing only in mode.
        var plain = Open(0, CanPortMode.FifoMode, 50);
        var marked = Open(0, CanPortMode.MarkInteraction, 50);
        var none = Open(0, CanPortMode.NoInteraction, 50);
        plain.AddToMessageFilter(CanMessageType.Data, 0x10);
        none.AddToMessageFilter(CanMessageType.Data, 0x10);
        var msg = Frame(0x10, CanMessageType.Data, (byte)1);
        tx.Send(ref msg);

        var got = new CanMessage();
        Assert.Equal(1, plain.Read(ref got));
        Assert.False(got.InteractionMessage);
        // The MarkInteraction handle gets the frame with InteractionMessage set, although no
        // identifier was added to its filter.
        Assert.Equal(1, marked.Read(ref got));
        Assert.True(got.InteractionMessage);
        // The NoInteraction handle gets nothing even with the identifier in its filter.
        Assert.Equal(-1, none.Read(ref got));
        // The sender itself gets nothing.
        Assert.Equal(0, tx.MessagesToRead);
    }

    [Fact]
    public void FiltersAndTheExtendedMask()
    {
        var tx = Open(0);
        var rx = Open(1, CanPortMode.FifoMode, 50);
        rx.AddToMessageFilter(CanMessageType.ExtendedData, 0x1234500);
        rx.ExtendedFrameFilterMask = unchecked((int)0xFFFFF0FF);
        // The mask keeps only 29 bits, so 0xFFFFF0FF reads back as 0x1FFFF0FF.
        Assert.Equal(0x1FFFF0FF, rx.ExtendedFrameFilterMask);
        // Set mask bits are ignored in matching. With 0xFF, 0x12345AB matches the filter entry
        // 0x1234500, 0x12346AB differs in bit 8 and is dropped, and the standard 0x500 is not in
        // the filter.
        rx.ExtendedFrameFilterMask = 0xFF;
        foreach (int id in new[] { 0x12345AB, 0x12346AB, 0x500 })
        {
            var msg = Frame(id, id > 0x7FF ? CanMessageType.ExtendedData : CanMessageType.Data);
            tx.Send(ref msg);
        }
        var got = new CanMessage[4];
        Assert.Equal(1, rx.Read(ref got));
        Assert.Equal(0x12345AB, got[0].Identifier);

        rx.RemoveFromMessageFilter(CanMessageType.ExtendedData, 0x1234500);
        var again = Frame(0x1234500, CanMessageType.ExtendedData);
        tx.Send(ref again);
        // After removal even the exact identifier is dropped, so Read times out.
        Assert.Equal(-1, rx.Read(ref got));

        // Removing an identifier that was never added, adding 0x800 (outside 11 bits) for a
        // standard type, and adding Status 0 a second time each fail with their own error code.
        var notAdded = Assert.Throws<CanPortException>(() => rx.RemoveFromMessageFilter(CanMessageType.Data, 0x7));
        Assert.Equal(CanErrorCode.IdNotEnabled, notAdded.ErrorCode);
        var outOfRange = Assert.Throws<CanPortException>(() => rx.AddToMessageFilter(CanMessageType.Data, 0x800));
        Assert.Equal(CanErrorCode.InvalidParameter, outOfRange.ErrorCode);
        rx.AddToMessageFilter(CanMessageType.Status, 0);
        var twice = Assert.Throws<CanPortException>(() => rx.AddToMessageFilter(CanMessageType.Status, 0));
        Assert.Equal(CanErrorCode.IdAlreadyEnabled, twice.ErrorCode);
    }

    [Fact]
    public void ClassicBitRateAndDetails()
    {
        var port = Open(0);
        port.BitRate = new CanBitRate(CanBitRateTable.Cia250KBit);
        Assert.Equal(CanBitRateTable.Cia250KBit, port.BitRate.BitRateValue);
        // A rate set through BitRate also reads back through BitRateX.
        Assert.Equal(CanBitRateMode.IxnedexCiaTable, port.BitRateX.BitRateMode);
        CanBitRateDetails details = port.BitRateDetails;
        Assert.True(details.IsValid);
        Assert.Equal(250000, details.BitRate);
        Assert.Equal(0, details.BitRateData);
        // A classic rate reports no data phase rate; the controller clock is 80 MHz.
        Assert.Equal(80000000, details.Clock);
        Assert.Equal(CanControllerType.MCAN, details.CtrlType);
        Assert.Equal(0, details.Error);
        Assert.StartsWith("250.0 KBit/s with TSEG1 = ", details.ToString());

        // A rate that is not in the table is kept exactly, both in the value and in the details.
        port.BitRate = new CanBitRate { BitRateNumeric = 83333 };
        Assert.Equal(83333, port.BitRate.BitRateNumeric);
        Assert.Equal(83333, port.BitRateDetails.BitRate);

        var listen = new CanBitRate(CanBitRateTable.Cia125KBit) { OperationMode = CanControllerMode.ListenOnly };
        port.BitRate = listen;
        Assert.Equal(CanControllerMode.ListenOnly, port.BitRate.OperationMode);
        // Listen only shows in both views.
        Assert.Equal(CanControllerMode.ListenOnly, port.BitRateX.OperationMode);

        // A controller register value cannot be computed.
        port.BitRate = new CanBitRate(new CanBitRateRegister(0x011C));
        Assert.Equal(0x011C, port.BitRate.BitRateRegister.Btr);
        Assert.False(port.BitRateDetails.IsValid);
        // An empty CanBitRate disconnects the controller, and the details turn invalid.
        port.BitRate = new CanBitRate();
        Assert.Equal(CanControllerMode.Disconnected, port.BitRate.OperationMode);
        Assert.Equal("Bit rate details invalid", port.BitRateDetails.ToString());
    }

    [Fact]
    public void FdBitRateAndDetails()
    {
        var port = Open(1, CanPortMode.CanFd);
        // The first entry is the nominal rate and the second the data phase rate.
        port.BitRateX = new CanBitRateX(CanBitRateTable.Cia500KBit, CanBitRateTable.Cia2000KBit);
        Assert.Equal(CanBitRateMode.IxnedexCiaTable, port.BitRateX.BitRateMode);
        CanBitRateDetails details = port.BitRateDetails;
        Assert.Equal(500000, details.BitRate);
        Assert.Equal(2000000, details.BitRateData);
        Assert.Contains("Data Phase: 2000.0 KBit/s", details.ToString());

        // The asserted rates match the 80 MHz clock divided by 4 × (1 + 15 + 4) = 80, which gives
        // 1,000,000, and by 2 × (1 + 14 + 5) = 40, which gives 2,000,000.
        port.BitRateX = new CanBitRateX(new CanBtrCanonical(4, 15, 4, 2), new CanBtrCanonical(2, 14, 5, 3));
        details = port.BitRateDetails;
        Assert.Equal(1000000, details.BitRate);
        Assert.Equal(15, details.Tseg1);
        Assert.Equal(2000000, details.BitRateData);
        Assert.Equal(2, details.SjwData);

        var classic = new CanBitRateX();
        // A single numeric rate is classic: BitRate reads it back and there is no data phase rate.
        classic.Initialize(125000);
        port.BitRateX = classic;
        Assert.Equal(125000, port.BitRate.BitRateNumeric);
        Assert.Equal(0, port.BitRateDetails.BitRateData);

        var listen = new CanBitRateX();
        // The listen only flag of CanBitRateX appears as ListenOnly in the classic view, together
        // with the table value.
        listen.Initialize(CanBitRateTable.Cia1000KBit, CanBitRateFlags.ListenOnlyMode);
        port.BitRateX = listen;
        Assert.Equal(CanControllerMode.ListenOnly, port.BitRate.OperationMode);
        Assert.Equal(CanBitRateTable.Cia1000KBit, port.BitRate.BitRateValue);
    }

    [Fact]
    public void ListenOnlyNetSendsNothing()
    {
        var tx = Open(0);
        var rx = Open(1, CanPortMode.FifoMode, 50);
        rx.AddToMessageFilter(CanMessageType.Data, 1);
        // The transmitting net is set to listen only; no frame reaches rx.
        tx.BitRate = new CanBitRate(CanBitRateTable.Cia500KBit) { OperationMode = CanControllerMode.ListenOnly };
        var msg = Frame(1, CanMessageType.Data);
        tx.Send(ref msg);
        Assert.Equal(0, rx.MessagesToRead);
    }

    [Fact]
    public void TimeoutsQueueCountPurgeAndAbort()
    {
        var tx = Open(0);
        // A receive queue of 4 frames, so the overrun below is reached after six sends.
        var rx = Open(1, CanPortMode.FifoMode, 1000, 4);
        Assert.Equal(1000, rx.ReceiveTimeout);
        rx.ReceiveTimeout = 30;
        Assert.Equal(30, rx.ReceiveTimeout);
        rx.TransmitTimeout = 250;
        Assert.Equal(250, rx.TransmitTimeout);
        rx.TimestampedTxWindow = 7;
        Assert.Equal(7, rx.TimestampedTxWindow);
        rx.TimestampedTxTimeout = 9;
        Assert.Equal(9, rx.TimestampedTxTimeout);
        var closed = new CanPort(1);
        // Timeout setters and purge need an open port.
        Assert.Throws<InvalidOperationException>(() => closed.ReceiveTimeout = 5);
        Assert.Throws<InvalidOperationException>(() => closed.PurgeReceiveBuffer());

        var got = new CanMessage();
        // Nothing is in the filter yet, so Read gives up after the 30 ms timeout with -1.
        Assert.Equal(-1, rx.Read(ref got));

        // A full queue drops frames; the last queued frame counts them.
        rx.AddToMessageFilter(CanMessageType.Data, 0x42);
        // Baseline, because the overrun counter keeps growing across tests.
        int overrun = rx.BusStatistic.FifoOverrun;
        for (byte i = 0; i < 6; i++)
        {
            var msg = Frame(0x42, CanMessageType.Data, i);
            tx.Send(ref msg);
        }
        Assert.Equal(4, rx.MessagesToRead);
        // Six frames into a queue of 4 keep 4 and drop 2, which adds 2 to the overrun count.
        Assert.Equal(overrun + 2, rx.BusStatistic.FifoOverrun);
        var all = new CanMessage[4];
        Assert.Equal(4, rx.Take(ref all, 4));
        // Only the last queued frame carries the count of 2 lost frames, and its ToString starts
        // with "!". The frame before it reports 0.
        Assert.Equal(2, all[3].MessagesLost);
        Assert.StartsWith("!", all[3].ToString());
        Assert.Equal(0, all[2].MessagesLost);

        var again = Frame(0x42, CanMessageType.Data);
        tx.Send(ref again);
        Assert.Equal(1, rx.MessagesToRead);
        rx.PurgeReceiveBuffer();
        Assert.Equal(0, rx.MessagesToRead);

        // AbortReception wakes a read that waits for ever.
        rx.ReceiveTimeout = CanPort.InfiniteTimeout;
        // The read runs on a pool thread because, with an infinite timeout, it would block the
        // test forever.
        var reader = Task.Run(() => rx.Read(ref got));
        // Repeated until the reader has started waiting and is woken.
        Assert.True(SpinWait.SpinUntil(() => { rx.AbortReception(); Thread.Sleep(20); return reader.IsCompleted; }, TimeSpan.FromSeconds(10)));
        // The aborted read throws IOException, which the task wraps in an AggregateException.
        Assert.IsType<IOException>(reader.Exception.InnerException);
        // Called with nothing pending; the test fails if it throws.
        rx.AbortTransmission();
    }

    [Fact]
    public void BusStatisticCountsThePassedFrames()
    {
        var tx = Open(0, CanPortMode.CanFd);
        var rx = Open(1);
        // Baselines, because the statistic counters accumulate over the run.
        CanBusStatistic tx0 = tx.BusStatistic, rx0 = rx.BusStatistic;
        var std = Frame(0x1, CanMessageType.Data, (byte)1, (byte)2, (byte)3);
        tx.Send(ref std);
        var rtr = new CanMessage();
        rtr.Init(0x2, CanMessageType.ExtendedData, 4, true);
        tx.Send(ref rtr);
        var fd = new CanMessageX();
        fd.Init(0x3, CanMessageType.FdData, new byte[16]);
        tx.Send(ref fd);
        CanBusStatistic tx1 = tx.BusStatistic, rx1 = rx.BusStatistic;

        Assert.True(tx1.IsValid);
        Assert.Equal(2, tx1.TxFrameStdData - tx0.TxFrameStdData);
        Assert.Equal(1, tx1.TxFrameExtRtr - tx0.TxFrameExtRtr);
        Assert.Equal(1, tx1.TxFrameFd - tx0.TxFrameFd);
        Assert.Equal(2, tx1.TxFrameCc - tx0.TxFrameCc);
        // Bytes come only from data frames: 3 + 16 = 19. The remote request adds none despite its
        // length of 4.
        Assert.Equal(19, tx1.TxBytes - tx0.TxBytes);
        // Two classic frames, the standard one and the remote request, plus one FD frame arrive on
        // net 1.
        Assert.Equal(2, rx1.RxFrameCc - rx0.RxFrameCc);
        Assert.Equal(1, rx1.RxFrameFd - rx0.RxFrameFd);
        Assert.Equal(19, rx1.RxBytes - rx0.RxBytes);
        // The sender does not count its own frames as received.
        Assert.Equal(0, tx1.RxFrameCc - tx0.RxFrameCc);
        Assert.True(tx1.Timestamp >= tx0.Timestamp);
    }

    [Fact]
    public void ControllerStateFollowsTheTransmitErrorCounter()
    {
        var tx = Open(0);
        var msg = Frame(0x7, CanMessageType.Data);
        // Nobody on net 1 acknowledges: +8 a frame, at most 255.
        for (int i = 0; i < 32; i++) tx.Send(ref msg);
        CanControllerState state = tx.ControllerState;
        Assert.True(state.IsValid);
        Assert.Equal(255, state.TransmitErrorCounter);
        Assert.Equal(CanControllerStatus.ErrorPassive, state.ControllerState);

        // Acknowledged frames count down by one.
        Open(1);
        for (int i = 0; i < 130; i++) tx.Send(ref msg);
        // 255 − 130 = 125, still at the warning limit.
        Assert.Equal(125, tx.ControllerState.TransmitErrorCounter);
        Assert.Equal(CanControllerStatus.ErrorWarningLimit, tx.ControllerState.ControllerState);
        for (int i = 0; i < 30; i++) tx.Send(ref msg);
        // 30 more acknowledged frames bring the counter to 95, and the state is back to StatusOk.
        Assert.Equal(CanControllerStatus.StatusOk, tx.ControllerState.ControllerState);
        Assert.Equal("State: StatusOk, REC: 0, TEC: 95 ", tx.ControllerState.ToString());
    }

    [Fact]
    public void PortInfoDescribesTheBoard()
    {
        // Ports is not generic, hence Cast.
        var ports = CanPortInfo.Ports.Cast<CanPortInfo>().ToList();
        Assert.Equal(new[] { 0, 1 }, ports.Select(p => p.NetNo));
        CanPortInfo info = ports[1];
        Assert.True(info.IsValid);
        Assert.Equal(0, info.BaseNetNo);
        Assert.Equal(2, info.NumPorts);
        Assert.Equal("Virtual CAN", info.BoardId);
        Assert.Equal(CanControllerType.MCAN, info.ControllerType);
        Assert.True(info.IsSupported(CanPortFeatures.CanFd | CanPortFeatures.Scheduling));
        Assert.False(info.IsSupported(CanPortFeatures.Lin));
        Assert.Equal(1000000, info.TimestampFrequency);
        Assert.Equal(80000000, info.ControllerFrequency);
        Assert.Equal("AA000001", CanPortInfo.SerialString(info.Serial));
        Assert.Equal(new Version(1, 0, 1), info.HardwareVersion);
        Assert.StartsWith("Net 1 -- ID: Virtual CAN Drv: 1.0.03 Dll: 1.0.04", info.ToString());

        Assert.True(CanPortInfo.IsPresent(0));
        // Every requested feature must be supported: FD together with extended frames passes, LIN
        // fails, and net 2 is absent.
        Assert.True(CanPortInfo.IsPresent(1, CanPortFeatures.CanFd | CanPortFeatures.ExtendedFrames));
        Assert.False(CanPortInfo.IsPresent(1, CanPortFeatures.Lin));
        Assert.False(CanPortInfo.IsPresent(2));

        var fromPort = new CanPortInfo(Open(0));
        Assert.True(fromPort.IsValid);
        Assert.Equal(0, fromPort.NetNo);
        Assert.True(fromPort.IsSupported(CanPortFeatures.CanFd));
        // Info can be read from an open port only; a port that was never opened gives invalid
        // info.
        Assert.False(new CanPortInfo(new CanPort(0)).IsValid);
    }
}
