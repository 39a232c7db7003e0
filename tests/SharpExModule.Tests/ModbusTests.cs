using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SharpExModule;
using Xunit;

// The four Modbus masters against the slave stand-in (stubs/modbus_slave.c),
// served on TCP at 127.0.0.1 and as RTU on one end of a socat pty pair.
public class ModbusDevices : IDisposable
{
    /// <summary>
    /// Port 0 lets the OS pick a free port. The listener is stopped at once so the slave can bind
    /// that port.
    /// </summary>
    public readonly int TcpPort = FreePort();
    public readonly string SerialPort;
    readonly string folder = Path.Combine(Path.GetTempPath(), "sharpex-modbus-" + Guid.NewGuid().ToString("N"));
    readonly List<Process> processes = new List<Process>();

    public ModbusDevices()
    {
        string slave = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modbus-slave");
        Directory.CreateDirectory(folder);
        SerialPort = Path.Combine(folder, "master");
        string slaveEnd = Path.Combine(folder, "slave");
        Start(slave, "tcp " + TcpPort);
        // socat links two raw ptys: the masters open one end, and the RTU slave serves the other.
        Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", SerialPort, slaveEnd));
        // The RTU slave can only open its end once socat has made the link.
        WaitFor(() => File.Exists(SerialPort) && File.Exists(slaveEnd));
        Start(slave, "rtu " + slaveEnd);
        // The TCP slave is ready once it accepts a connection.
        WaitFor(() =>
        {
            try { using (var client = new TcpClient()) client.Connect(IPAddress.Loopback, TcpPort); return true; }
            catch (SocketException) { return false; }
        });
        Thread.Sleep(300);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    void Start(string file, string arguments)
    {
        processes.Add(Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }));
    }

    static void WaitFor(Func<bool> ready)
    {
        // Gives up after about 100 × 50 ms = 5 s without an error, and a later test then fails
        // instead.
        for (int i = 0; i < 100 && !ready(); i++)
            Thread.Sleep(50);
    }

    public void Dispose()
    {
        foreach (Process process in processes)
        {
            // Kill throws InvalidOperationException for a process that has already exited.
            try { process.Kill(); process.WaitForExit(); } catch (InvalidOperationException) { }
        }
        Directory.Delete(folder, true);
    }
}

/// <summary>
/// All "Modbus" tests share one slave pair and, being one collection, run one after another. Each
/// class uses its own addresses because the slave keeps its state across tests.
/// </summary>
[CollectionDefinition("Modbus")]
public class ModbusCollection : ICollectionFixture<ModbusDevices> { }

static class Slave
{
    /// <summary>
    /// Ten coils spill into a second byte, so packing across a byte boundary is covered.
    /// </summary>
    public static readonly bool[] Coils = { true, false, true, true, false, false, false, false, true, true };
    /// <summary>
    /// The slave reports discrete input i as on when i is divisible by 3.
    /// </summary>
    public static bool[] DiscreteInputs(int start, int count) { return Enumerable.Range(start, count).Select(i => i % 3 == 0).ToArray(); }

    // The first-version RTU and TCP masters share these calls, with long register values.
    public static void WriteAndReadEveryTable(dynamic master, ushort at)
    {
        Assert.True(master.Write0x0F(1, at, Coils), master.errorStatusMessage);
        // 0xABCD (43981) does not fit a short, which this long-valued API allows.
        Assert.True(master.Write0x10(1, (ushort)(at + 10), new long[] { 300, 0xABCD }), master.errorStatusMessage);
        Assert.True(master.Write0x05(1, (ushort)(at + 20), true), master.errorStatusMessage);
        // at+12 follows the two registers at at+10 and at+11, so reading three from at+10 gives
        // 300, 0xABCD, 7.
        Assert.True(master.Write0x06(1, (ushort)(at + 12), 7L), master.errorStatusMessage);

        // Arrays that still hold true values, as a polling caller reuses them.
        var coils = Enumerable.Repeat(true, 10).ToArray();
        Assert.True(master.Read0x01(1, at, ref coils), master.errorStatusMessage);
        Assert.Equal(Coils, coils);
        var coil = new bool[1];
        Assert.True(master.Read0x01(1, (ushort)(at + 20), ref coil), master.errorStatusMessage);
        Assert.True(coil[0]);
        var registers = new long[3];
        Assert.True(master.Read0x03(1, (ushort)(at + 10), ref registers), master.errorStatusMessage);
        Assert.Equal(new long[] { 300, 0xABCD, 7 }, registers);
        var inputs = Enumerable.Repeat(true, 7).ToArray();
        Assert.True(master.Read0x02(1, (ushort)2, ref inputs), master.errorStatusMessage);
        Assert.Equal(DiscreteInputs(2, 7), inputs);
        var inputRegisters = new long[3];
        Assert.True(master.Read0x04(1, (ushort)5, ref inputRegisters), master.errorStatusMessage);
        // Input register n on the slave reads as 1000 + n.
        Assert.Equal(new long[] { 1005, 1006, 1007 }, inputRegisters);
    }
}

[Collection("Modbus")]
public class ModbusRtuTests
{
    readonly ModbusDevices devices;
    public ModbusRtuTests(ModbusDevices devices) { this.devices = devices; }

    Ex_ModbusMasterRTU Open()
    {
        var master = new Ex_ModbusMasterRTU();
        Assert.True(master.OpenPort(devices.SerialPort, 9600, Parity.None, 8, StopBits.One), master.errorStatusMessage);
        return master;
    }

    [Fact]
    public void WritesAndReadsEveryTable()
    {
        Ex_ModbusMasterRTU master = Open();
        try
        {
            Slave.WriteAndReadEveryTable(master, 0);
        }
        finally
        {
            Assert.True(master.ClosePort());
        }
    }

    [Fact]
    public void WritesAWholeByteOfCoils()
    {
        Ex_ModbusMasterRTU master = Open();
        try
        {
            bool[] eight = { false, true, true, false, true, false, false, true };
            // Exactly eight coils make one full data byte.
            Assert.True(master.Write0x0F(1, 40, eight), master.errorStatusMessage);
            var back = new bool[8];
            Assert.True(master.Read0x01(1, 40, ref back));
            Assert.Equal(eight, back);
        }
        finally { master.ClosePort(); }
    }

    [Fact]
    public void OutMessageReportsTheSentAndTheReceivedFrame()
    {
        Ex_ModbusMasterRTU master = Open();
        var frames = new Dictionary<byte, byte[]>();
        // Kind 0 is the sent frame and kind 1 the received one. They may arrive on another thread,
        // hence the lock.
        master.OutMessage += (kind, frame) => { lock (frames) frames[kind] = frame; };
        try
        {
            Assert.True(master.Write0x06(1, 30, 0x1234));
            for (int i = 0; i < 100 && frames.Count < 2; i++)
                Thread.Sleep(20);
            byte[] request = ("0106001E1234" + Ex_ModbusMasterRTU.caclCRC("0106001E1234")).HexToByteArray();
            lock (frames)
            {
                Assert.Equal(request, frames[0]);
                // A function 06 reply echoes the request, so both frames are equal.
                Assert.Equal(request, frames[1]);
            }
        }
        finally { master.ClosePort(); }
    }

    [Fact]
    public void FailuresReturnFalseWithTheirMessage()
    {
        var master = new Ex_ModbusMasterRTU();
        Assert.False(master.OpenPort(Path.Combine(Path.GetTempPath(), "no-such-port"), 9600, Parity.None, 8, StopBits.One));
        Assert.Contains("打开端口出错", master.errorStatusMessage);
        var registers = new long[1];
        Assert.False(master.Read0x03(1, 0, ref registers));
        Assert.Contains("端口未打开", master.errorStatusMessage);

        master = Open();
        try
        {
            registers = new long[5];
            // The slave serves addresses 0 to 99. Reading 2 from 98 works, but 5 from 98 and a
            // write at 100 fail.
            Assert.False(master.Read0x03(1, 98, ref registers));
            Assert.False(master.Write0x06(1, 100, 1));
        }
        finally { master.ClosePort(); }
    }

    [Fact]
    public void RawFramesGoOutAndComeBack()
    {
        Ex_ModbusMasterRTU master = Open();
        try
        {
            string request = "010400000001";
            // Reads one input register at address 0, with the CRC appended.
            byte[] frame = (request + Ex_ModbusMasterRTU.caclCRC(request)).HexToByteArray();
            Assert.True(master.Write(frame, 0, frame.Length));
            // 7 bytes = address, function, byte count, two data bytes and two CRC bytes. 03E8 is
            // 1000, which is input register 0.
            byte[] reply = master.ReadDate(7, 1000);
            Assert.Equal("01040203E8", reply.byteArrayToHex().Substring(0, 10));
            Assert.True(Ex_ModbusMasterRTU.checkCRC(reply.byteArrayToHex()));
            Assert.True(master.Write(frame, 0, frame.Length));
            // The sleep lets the whole reply arrive before ReadDateToEnd collects it.
            Thread.Sleep(300);
            Assert.Equal(reply, master.ReadDateToEnd());
        }
        finally { master.ClosePort(); }
    }

    [Fact]
    public void CrcOfAKnownFrame()
    {
        Assert.Equal("840A", Ex_ModbusMasterRTU.caclCRC("010300000001"));
        // Spaces and lower-case hex are accepted.
        Assert.True(Ex_ModbusMasterRTU.checkCRC("01 03 00 00 00 01 84 0a"));
        Assert.False(Ex_ModbusMasterRTU.checkCRC("01 03 00 00 00 02 84 0A"));
        // Two bytes alone are not a valid frame.
        Assert.False(Ex_ModbusMasterRTU.checkCRC("840A"));
        Assert.Null(Ex_ModbusMasterRTU.caclCRC(""));
    }
}

[Collection("Modbus")]
public class ModbusRtuV1Tests
{
    readonly ModbusDevices devices;
    public ModbusRtuV1Tests(ModbusDevices devices) { this.devices = devices; }

    [Fact]
    public void WritesAndReadsEveryTableWithInt16Values()
    {
        var master = new Ex_ModbusMasterRTU_V1();
        Assert.True(master.OpenPort(devices.SerialPort, 9600, Parity.None, 8, StopBits.One), master.LastErrorMessage);
        try
        {
            Assert.True(master.Write0x0F(1, 50, Slave.Coils), master.LastErrorMessage);
            Assert.True(master.Write0x10(1, 50, new short[] { 300, -2 }), master.LastErrorMessage);
            Assert.True(master.Write0x05(1, 60, true), master.LastErrorMessage);
            // -21555 is 0xABCD as a signed short (43981 − 65536).
            Assert.True(master.Write0x06(1, 52, -21555), master.LastErrorMessage);

            var coils = Enumerable.Repeat(true, 10).ToArray();
            Assert.True(master.Read0x01(1, 50, ref coils), master.LastErrorMessage);
            Assert.Equal(Slave.Coils, coils);
            var registers = new short[3];
            Assert.True(master.Read0x03(1, 50, ref registers), master.LastErrorMessage);
            Assert.Equal(new short[] { 300, -2, -21555 }, registers);
            var inputs = Enumerable.Repeat(true, 7).ToArray();
            Assert.True(master.Read0x02(1, 2, ref inputs), master.LastErrorMessage);
            Assert.Equal(Slave.DiscreteInputs(2, 7), inputs);
            var inputRegisters = new short[2];
            Assert.True(master.Read0x04(1, 98, ref inputRegisters), master.LastErrorMessage);
            Assert.Equal(new short[] { 1098, 1099 }, inputRegisters);
        }
        finally
        {
            Assert.True(master.ClosePort());
        }
    }

    [Fact]
    public void FailuresReturnFalseWithTheirMessage()
    {
        var master = new Ex_ModbusMasterRTU_V1();
        Assert.False(master.OpenPort(Path.Combine(Path.GetTempPath(), "no-such-port"), 9600, Parity.None, 8, StopBits.One));
        var registers = new short[1];
        Assert.False(master.Read0x03(1, 0, ref registers));
        // This version's message differs from the newer RTU master's.
        Assert.Equal("串口未打开", master.LastErrorMessage);

        Assert.True(master.OpenPort(devices.SerialPort, 9600, Parity.None, 8, StopBits.One));
        try
        {
            registers = new short[5];
            Assert.False(master.Read0x03(1, 98, ref registers));
        }
        finally { master.ClosePort(); }
    }
}

[Collection("Modbus")]
public class ModbusTcpTests
{
    readonly ModbusDevices devices;
    public ModbusTcpTests(ModbusDevices devices) { this.devices = devices; }

    [Fact]
    public void WritesAndReadsEveryTable()
    {
        var master = new Ex_ModbusMasterTCP();
        Assert.Equal(Ex_ModbusMasterTCP.ConnStatus.Success, master.ConnSlaveSync("127.0.0.1", devices.TcpPort));
        try
        {
            Slave.WriteAndReadEveryTable(master, 70);
        }
        finally
        {
            Assert.True(master.CloseSlave());
        }
    }

    [Fact]
    public void RawFramesGoOutAndComeBack()
    {
        var master = new Ex_ModbusMasterTCP(0x12, 0x34);
        Assert.Equal(Ex_ModbusMasterTCP.ConnStatus.Success, master.ConnSlaveSync("127.0.0.1", devices.TcpPort));
        try
        {
            // MBAP header: transaction 1234, protocol 0, length 6, then unit 1 and function 04.
            Assert.True(master.ModbusWrite("1234 0000 0006 01 04 0000 0001"));
            // The reply echoes transaction 1234 with length 5 (unit, function, count and two data
            // bytes): 11 bytes in total.
            Assert.Equal("12340000000501040203E8", master.ReadDate(11, 1000).byteArrayToHex());
            // Nothing is left after the exact-length read.
            Assert.Empty(master.ReadDateToEnd());
        }
        finally { master.CloseSlave(); }
    }

    [Fact]
    public void ConnectionFailuresAndClosedConnections()
    {
        var master = new Ex_ModbusMasterTCP();
        // Nothing listens on a fresh free port, so the connection fails.
        Assert.Equal(Ex_ModbusMasterTCP.ConnStatus.Fail, master.ConnSlaveSync("127.0.0.1", ModbusDevices.FreePort()));
        Assert.StartsWith("slave connection failed", master.errorStatusMessage);
        var registers = new long[1];
        Assert.False(master.Read0x03(1, 0, ref registers));
        Assert.Equal("Read0x03 error,modbus unconnect.", master.errorStatusMessage);

        master.ConnSlaveASync("127.0.0.1", devices.TcpPort);
        // The asynchronous connect returns before it finishes; the status must not be Fail
        // straight away.
        Assert.NotEqual(Ex_ModbusMasterTCP.ConnStatus.Fail, master.connStatus);
        // Polls for up to about 2 s while the status stays Connecting.
        for (int i = 0; i < 100 && master.connStatus == Ex_ModbusMasterTCP.ConnStatus.Connecting; i++)
            Thread.Sleep(20);
        Assert.Equal(Ex_ModbusMasterTCP.ConnStatus.Success, master.connStatus);
        registers = new long[5];
        Assert.False(master.Read0x03(1, 98, ref registers));
        Assert.True(master.CloseSlave());
        // Once closed, calls fail with the "unconnect" message.
        Assert.False(master.Write0x06(1, 0, 1));
        Assert.Equal("Write0x06 error,modbus unconnect.", master.errorStatusMessage);
    }
}

[Collection("Modbus")]
public class ModbusTcpV1Tests
{
    readonly ModbusDevices devices;
    public ModbusTcpV1Tests(ModbusDevices devices) { this.devices = devices; }

    // Its bit reads, Write0x05 false, Write0x0F and negative registers rest on hidden strings
    // that stay undecoded, so they are not tested.
    [Fact]
    public void WritesAndReadsRegisters()
    {
        var master = new Ex_ModbusMasterTCP_V1();
        Assert.Equal(Ex_ModbusMasterTCP_V1.ConnStatus.Success, master.ConnSlaveSync("127.0.0.1", devices.TcpPort));
        try
        {
            // 0x7FFF is the largest short value.
            Assert.True(master.Write0x10(1, 90, new short[] { 300, 0x7FFF }));
            Assert.True(master.Write0x06(1, 92, 7));
            Assert.True(master.Write0x05(1, 90, true));
            var registers = new short[3];
            Assert.True(master.Read0x03(1, 90, ref registers));
            Assert.Equal(new short[] { 300, 0x7FFF, 7 }, registers);
            var inputRegisters = new short[2];
            Assert.True(master.Read0x04(1, 10, ref inputRegisters));
            Assert.Equal(new short[] { 1010, 1011 }, inputRegisters);
        }
        finally
        {
            Assert.True(master.CloseSlave());
        }
        // After CloseSlave, connStatus reads as Fail.
        Assert.Equal(Ex_ModbusMasterTCP_V1.ConnStatus.Fail, master.connStatus);
    }
}
