// Example: two nets of the board, one sends, the other receives through a filter.
using System;
using Ixnedex.IO.Ntcan;

class Program
{
    static void Main()
    {
        foreach (CanPortInfo info in CanPortInfo.Ports)
            Console.WriteLine(info);

        using (var sender = new CanPort(0))
        using (var receiver = new CanPort(1))
        {
            // The ports are opened before the bit rates are set on them.
            sender.Open();
            receiver.Open();
            sender.BitRate = new CanBitRate(CanBitRateTable.Cia500KBit);
            receiver.BitRate = new CanBitRate(CanBitRateTable.Cia500KBit);
            // Without this filter entry net 1 takes no data frame with identifier 0x100.
            receiver.AddToMessageFilter(CanMessageType.Data, 0x100);

            var msg = new CanMessage();
            for (byte i = 1; i <= 3; i++)
            {
                // Data bytes follow the argument order, each value little endian. For i = 2 the
                // frame is 02 04 34 12, length 4.
                msg.Init(0x100, CanMessageType.Data, i, (byte)(i * 2), (short)0x1234);
                sender.Send(ref msg);
            }

            var received = new CanMessage[8];
            // Read returns -1 when the receive timeout passes with nothing queued, and the loop
            // then prints nothing.
            int count = receiver.Read(ref received);
            Console.WriteLine("Net 1 received {0} frame(s):", count);
            for (int i = 0; i < count; i++)
                Console.WriteLine(received[i].ToString());

            Console.WriteLine("Bit rate: " + receiver.BitRateDetails);
            CanBusStatistic stat = receiver.BusStatistic;
            Console.WriteLine("Bus statistic of net 1: {0} frames, {1} bytes received", stat.RxFrameCc, stat.RxBytes);
            Console.WriteLine("Controller of net 0: " + sender.ControllerState);

            sender.Close();
            receiver.Close();
        }
    }
}
