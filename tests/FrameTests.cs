/*
 * Exercises the three frame types in memory, with no port. CanMessage is the classic frame,
 * CanMessageTs adds a timestamp and CanMessageX carries up to 64 FD bytes. The tests cover how
 * Init packs typed data arguments little endian and in order, and how Type narrows the identifier.
 * They also cover the rules for the length, RTR and bit rate switch bits, what takes part in
 * equality, and the implicit array conversions. DataOf reaches the internal payload by reflection
 * to test its format strings.
 */
using System;
using System.Reflection;
using Ixnedex.IO.Ntcan;
using Xunit;

public class FrameTests
{
    // CanData and CanDataX are internal; their IFormattable formats are reached through the
    // message's data field, as a boxed IFormattable.
    static IFormattable DataOf(object message) =>
        (IFormattable)message.GetType().GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);

    [Fact]
    public void CanMessageInitWithDataBuildsTheFrame()
    {
        var msg = new CanMessage();
        // The arguments are packed in order, little endian: 01, then the short 0x0302 as 02 03,
        // then AB, giving length 4.
        msg.Init(0x123, CanMessageType.Data, (byte)0x01, (short)0x0302, (byte)0xAB);

        Assert.Equal(0x123, msg.Identifier);
        Assert.Equal(CanMessageType.Data, msg.Type);
        Assert.Equal(4, msg.DataLength);
        Assert.Equal(new byte[] { 1, 2, 3, 0xAB }, new[] { msg[0], msg[1], msg[2], msg[3] });
        Assert.False(msg.RemoteTransmissionRequest);
        // ToString prints the type tag, the identifier as eight hex digits, the length and then
        // only the bytes up to that length.
        Assert.Equal(" SD ID=0x00000123 len=4 01 02 03 AB", msg.ToString());
    }

    [Fact]
    public void IdentifierWidthFollowsTheType()
    {
        var msg = new CanMessage();
        msg.Init(0x1234567, CanMessageType.ExtendedData, (byte)0, false);
        Assert.Equal(0x1234567, msg.Identifier);
        // Changing Type masks the identifier to the new width: Data keeps 11 bits (0x1234567
        // becomes 0x567) and Status keeps 8 bits (0x567 becomes 0x67). A classic frame refuses an
        // FD type.
        msg.Type = CanMessageType.Data;
        Assert.Equal(0x567, msg.Identifier);
        msg.Type = CanMessageType.Status;
        Assert.Equal(0x67, msg.Identifier);
        Assert.Equal(CanMessageType.Status, msg.Type);
        Assert.Throws<ArgumentOutOfRangeException>(() => msg.Type = CanMessageType.FdData);
    }

    [Fact]
    public void RtrAndLengthRules()
    {
        var msg = new CanMessage();
        msg.Init(0x10, CanMessageType.ExtendedData, 3, true);
        Assert.True(msg.RemoteTransmissionRequest);
        Assert.Equal(3, msg.DataLength);
        // A remote request prints its length but no data bytes.
        Assert.Equal(" ER ID=0x00000010 len=3 ", msg.ToString());
        // The length setter keeps the RTR bit and only masks the nibble.
        msg.DataLength = 17;
        // 17 keeps only its low nibble, so the length becomes 1.
        Assert.Equal(1, msg.DataLength);
        Assert.True(msg.RemoteTransmissionRequest);

        var ts = new CanMessageTs();
        // For CanMessageTs, the timestamp comes after the type; here 2 is the length and true sets
        // RTR.
        ts.Init(0x20, CanMessageType.Data, 1234L, 2, true);
        Assert.Equal(1234L, ts.Timestamp);
        Assert.True(ts.RemoteTransmissionRequest);
        // Initializing with data clears RTR, and the ushort 0xBEEF is stored as EF BE with length
        // 2.
        ts.Init(0x20, CanMessageType.Data, 99L, (ushort)0xBEEF);
        Assert.False(ts.RemoteTransmissionRequest);
        Assert.Equal(" SD ID=0x00000020 len=2 EF BE", ts.ToString());
    }

    [Fact]
    public void DataOverCapacityIsRefused()
    {
        var msg = new CanMessage();
        // A long plus a byte is 9 bytes against 8, a string is not a data type, int[3] is 12 bytes
        // against 8 and long[9] is 72 bytes against 64; each is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => msg.Init(1, CanMessageType.Data, 1L, (byte)2));
        Assert.Throws<ArgumentException>(() => msg.Init(1, CanMessageType.Data, "text"));
        var ts = new CanMessageTs();
        Assert.Throws<ArgumentException>(() => ts.Init(1, CanMessageType.Data, 0L, new int[3]));
        var x = new CanMessageX();
        Assert.Throws<ArgumentException>(() => x.Init(1, CanMessageType.FdData, new long[9]));
        Assert.Throws<ArgumentException>(() => x.Update(60, new int[2]));
    }

    [Fact]
    public void EqualityComparesIdLengthRtrAndData()
    {
        var a = new CanMessage();
        var b = new CanMessage();
        a.Init(5, CanMessageType.Data, (byte)1, (byte)2);
        b.Init(5, CanMessageType.Data, (byte)1, (byte)2);
        // Equal identifier, length, RTR bit and data make the frames equal, and their hash codes
        // match.
        Assert.True(a == b);
        Assert.True(a.Equals(b));
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        b[1] = 3;
        Assert.True(a != b);
        b[1] = 2;
        b.RemoteTransmissionRequest = true;
        Assert.False(a == b);
        // Equals with an object that is not a frame throws instead of returning false. A classic
        // frame's index stops at 7.
        Assert.Throws<ArgumentException>(() => a.Equals("x"));
        Assert.Throws<ArgumentOutOfRangeException>(() => a[8]);

        var x1 = new CanMessageX();
        var x2 = new CanMessageX();
        // Each long fills eight bytes, so the second long sits at bytes 8 to 15. The frames differ
        // only at byte 8 (2 against 3), which is why setting x2[8] to 2 makes them equal.
        x1.Init(7, CanMessageType.FdData, (long)1, (long)2);
        x2.Init(7, CanMessageType.FdData, (long)1, (long)3);
        // All FD data bytes and the FD flag take part.
        Assert.False(x1 == x2);
        x2[8] = 2;
        Assert.True(x1 == x2);
        x2.Type = CanMessageType.Data;
        // Switching x2 to a classic type clears its FD flag, which makes it unequal again.
        Assert.False(x1 == x2);
    }

    [Fact]
    public void ArrayConversionsViewTheData()
    {
        var msg = new CanMessage();
        // The conversions view the same eight bytes little endian. The ints come back as given.
        // The shorts are the low halves first: 0x3344, 0x1122, 0xDDCC, 0xFFEE. The long has the
        // second int as its high half.
        msg.Init(1, CanMessageType.Data, (int)0x11223344, unchecked((int)0xFFEEDDCC));
        int[] ints = msg;
        short[] shorts = msg;
        long l = msg;
        Assert.Equal(new[] { 0x11223344, unchecked((int)0xFFEEDDCC) }, ints);
        Assert.Equal(new short[] { 0x3344, 0x1122, unchecked((short)0xDDCC), unchecked((short)0xFFEE) }, shorts);
        Assert.Equal(unchecked((long)0xFFEEDDCC11223344), l);

        var x = new CanMessageX();
        // FD conversions always span all 64 bytes, giving 8 longs or 16 ints with the unused ones
        // zero. xints[2] is the low half of the third long, which is 3, so it reads 3.
        x.Init(1, CanMessageType.FdData, new long[] { 1, 2, 3 });
        long[] longs = x;
        int[] xints = x;
        Assert.Equal(8, longs.Length);
        Assert.Equal(new long[] { 1, 2, 3, 0, 0, 0, 0, 0 }, longs);
        Assert.Equal(16, xints.Length);
        Assert.Equal(2, xints[2]);
    }

    [Fact]
    public void FdLengthCodesRoundUp()
    {
        var x = new CanMessageX();
        x.Init(0x100, CanMessageType.FdData, 0);
        // The length rounds up to the next valid FD size: 13 becomes 16, 33 becomes 48 and 64
        // stays. 65 is refused.
        x.DataLength = 13;
        Assert.Equal(16, x.DataLength);
        x.DataLength = 33;
        Assert.Equal(48, x.DataLength);
        x.DataLength = 64;
        Assert.Equal(64, x.DataLength);
        Assert.Throws<ArgumentOutOfRangeException>(() => x.DataLength = 65);
        // Classic frames clamp the length to 8 in Init.
        x.Init(0x100, CanMessageType.Data, 20);
        Assert.Equal(8, x.DataLength);
    }

    [Fact]
    public void FdFramesSwitchBitRateAndRefuseRtr()
    {
        var x = new CanMessageX();
        // An 11 bit value is used with the extended FD type. Twelve bytes is a valid FD size, so
        // the length stays 12. Init leaves BitRateSwitch on.
        x.Init(0x7FF, CanMessageType.FdExtendedData, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 });
        Assert.True(x.CanFdMessage);
        Assert.Equal(CanMessageType.FdExtendedData, x.Type);
        Assert.Equal(12, x.DataLength);
        Assert.Equal(12, x[11]);
        Assert.True(x.BitRateSwitch);
        Assert.Equal(" FEB ID=0x000007FF len=12 01 02 03 04 05 06 07 08 09 0A 0B 0C", x.ToString());
        // The third letter of the type tag follows BitRateSwitch, so ToString changes from FEB to
        // FEN.
        x.BitRateSwitch = false;
        Assert.False(x.BitRateSwitch);
        Assert.False(x.RemoteTransmissionRequest);
        Assert.StartsWith(" FEN ", x.ToString());
        // FD frames have no remote request, so setting RTR throws and index 64 is out of range.
        Assert.Throws<InvalidOperationException>(() => x.RemoteTransmissionRequest = true);
        Assert.Throws<ArgumentOutOfRangeException>(() => x[64]);

        // Back to classic, the NO_BRS bit does not turn the frame into a remote request.
        x.Type = CanMessageType.Data;
        Assert.False(x.RemoteTransmissionRequest);
        Assert.StartsWith(" CSD ID=0x000007FF ", x.ToString());
        // The bit rate switch belongs to FD frames only, so on a classic frame the setter throws.
        Assert.Throws<InvalidOperationException>(() => x.BitRateSwitch = true);
    }

    [Fact]
    public void DataFormats()
    {
        var msg = new CanMessage();
        msg.Init(1, CanMessageType.Data, new byte[] { 0x48, 0x69, 0x21, 0x35 });
        var data = DataOf(msg);
        // Without a format, all eight bytes are shown as two hex digits each, even though the
        // frame's length is 4.
        Assert.Equal("48 69 21 35 00 00 00 00", data.ToString());
        Assert.Equal("Hi.5", data.ToString("A4", null));
        // The number in the format limits how many bytes are shown. A plain X pads with spaces
        // instead of zeros, so the zero bytes show as " 0".
        Assert.Equal("48 69", data.ToString("X2", null));
        Assert.Equal("48 69 21 35  0  0  0  0", data.ToString("X", null));

        var x = new CanMessageX();
        x.Init(1, CanMessageType.FdData, new byte[] { 0xAB, 0x0C, (byte)'z', 0x31 });
        var xdata = DataOf(x);
        string all = xdata.ToString();
        // All 64 bytes take three characters each, minus the trailing space: 64 × 3 − 1 = 191.
        Assert.Equal(64 * 3 - 1, all.Length);
        Assert.StartsWith("AB 0C 7A 31 00", all);
        // A lowercase x gives lowercase digits, and the byte 0x0C pads to " c".
        Assert.Equal("ab  c 7a", xdata.ToString("x3", null));
        Assert.Equal("..z1", xdata.ToString("A4", null));
        // A null format is the same as the default ToString.
        Assert.Equal(all, xdata.ToString(null, null));
    }
}
