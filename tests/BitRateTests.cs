/*
 * Checks the bit rate value types without a board: which BitRateMode and OperationMode each
 * constructor, setter or Initialize call yields, and which values the setters refuse. CanBitRate
 * holds one rate, as a table entry, a number or a register value. CanBitRateX adds a data phase
 * rate and flags. The listen only test shows that the operation mode survives a change of rate
 * while the previous rate mode is replaced.
 */
using System;
using Ixnedex.IO.Ntcan;
using Xunit;

public class BitRateTests
{
    [Fact]
    public void CanBitRateModes()
    {
        // A default CanBitRate has no rate and reports the controller as disconnected, the same as
        // the None table entry.
        var none = new CanBitRate();
        Assert.Equal(CanBitRateMode.None, none.BitRateMode);
        Assert.Equal(CanControllerMode.Disconnected, none.OperationMode);
        Assert.Equal(CanBitRateMode.None, new CanBitRate(CanBitRateTable.None).BitRateMode);

        var table = new CanBitRate(CanBitRateTable.Cia500KBit);
        Assert.Equal(CanBitRateMode.IxnedexCiaTable, table.BitRateMode);
        Assert.Equal(CanBitRateTable.Cia500KBit, table.BitRateValue);
        // Choosing a table entry also sets the controller mode to Connected.
        Assert.Equal(CanControllerMode.Connected, table.OperationMode);

        var numeric = new CanBitRate { BitRateNumeric = 250000 };
        Assert.Equal(CanBitRateMode.NumericalValue, numeric.BitRateMode);
        Assert.Equal(250000, numeric.BitRateNumeric);
        numeric.BitRateNumeric = 1000000;
        Assert.Equal(1000000, numeric.BitRateNumeric);
        // 1000000 is accepted and 1000001 is refused, and the refusal comes as
        // ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => numeric.BitRateNumeric = 1000001);

        var register = new CanBitRate(new CanBitRateRegister(0x011C));
        Assert.Equal(CanBitRateMode.DirectBtr, register.BitRateMode);
        Assert.Equal(0x011C, register.BitRateRegister.Btr);
        // In register mode there is no table value, and a null register is refused.
        Assert.Equal(CanBitRateTable.None, register.BitRateValue);
        Assert.Throws<ArgumentNullException>(() => register.BitRateRegister = null);
    }

    [Fact]
    public void ListenOnlyKeepsTheRate()
    {
        var rate = new CanBitRate(CanBitRateTable.Cia125KBit);
        // Changing the operation mode leaves the table value untouched.
        rate.OperationMode = CanControllerMode.ListenOnly;
        Assert.Equal(CanControllerMode.ListenOnly, rate.OperationMode);
        Assert.Equal(CanBitRateTable.Cia125KBit, rate.BitRateValue);
        // A new rate keeps the listen only bit and drops the previous mode.
        rate.BitRateNumeric = 100000;
        Assert.Equal(CanControllerMode.ListenOnly, rate.OperationMode);
        Assert.Equal(CanBitRateMode.NumericalValue, rate.BitRateMode);
        rate.OperationMode = CanControllerMode.Connected;
        Assert.Equal(CanControllerMode.Connected, rate.OperationMode);
        rate.OperationMode = CanControllerMode.AutoBaudrate;
        Assert.Equal(CanControllerMode.AutoBaudrate, rate.OperationMode);
        // The four named modes are accepted; the value 5 is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => rate.OperationMode = (CanControllerMode)5);
    }

    [Fact]
    public void CanBitRateXForms()
    {
        var empty = new CanBitRateX();
        Assert.Equal(CanBitRateMode.None, empty.BitRateMode);
        Assert.Equal(CanControllerMode.Disconnected, empty.OperationMode);

        var fd = new CanBitRateX(CanBitRateTable.Cia500KBit, CanBitRateTable.Cia2000KBit);
        Assert.Equal(CanBitRateMode.IxnedexCiaTable, fd.BitRateMode);
        Assert.Equal(CanControllerMode.Connected, fd.OperationMode);

        // The flag argument carries listen only, so OperationMode reads ListenOnly even though two
        // numeric rates are given.
        var numeric = new CanBitRateX(1000000, 4000000, CanBitRateFlags.ListenOnlyMode);
        Assert.Equal(CanBitRateMode.NumericalValue, numeric.BitRateMode);
        Assert.Equal(CanControllerMode.ListenOnly, numeric.OperationMode);
        // With a data rate of zero the mode falls back to None. Initialize with -1 then leaves the
        // controller disconnected.
        numeric.Initialize(500000, 0);
        Assert.Equal(CanBitRateMode.None, numeric.BitRateMode);
        numeric.Initialize(-1);
        Assert.Equal(CanControllerMode.Disconnected, numeric.OperationMode);

        // A nominal and a data phase timing, each given as a CanBtrCanonical, select CanonicalBtr
        // mode.
        var canonical = new CanBitRateX(new CanBtrCanonical(1, 13, 2, 1), new CanBtrCanonical(1, 5, 2, 1));
        Assert.Equal(CanBitRateMode.CanonicalBtr, canonical.BitRateMode);
        // InitializeController replaces the canonical timings with a register value, so the mode
        // becomes DirectBtr. The listen only flag still wins over the FD flag for OperationMode.
        canonical.InitializeController(0x1C, CanBitRateFlags.ListenOnlyMode | CanBitRateFlags.CanFdMode);
        Assert.Equal(CanBitRateMode.DirectBtr, canonical.BitRateMode);
        Assert.Equal(CanControllerMode.ListenOnly, canonical.OperationMode);
    }

    [Fact]
    public void CanBitRateRegisterMasksTheFlagBits()
    {
        // Btr keeps only the low 28 bits: 0xF0001234 reads back as 0x1234, and -1 reads back as
        // 0x0FFFFFFF.
        var reg = new CanBitRateRegister(unchecked((int)0xF0001234));
        Assert.Equal(0x1234, reg.Btr);
        reg.Btr = -1;
        Assert.Equal(0x0FFFFFFF, reg.Btr);
#pragma warning disable CS0618
        // The two byte form puts Btr0 in the high byte and Btr1 in the low byte: 0x01 and 0x1C
        // give 0x011C. Setting Btr0 to 0x05 then gives 0x051C and leaves Btr1 at 0x1C.
        var old = new CanBitRateRegister(0x01, 0x1C);
        Assert.Equal(0x011C, old.Btr);
        old.Btr0 = 0x05;
        Assert.Equal(0x051C, old.Btr);
        Assert.Equal(0x1C, old.Btr1);
#pragma warning restore CS0618
    }
}
