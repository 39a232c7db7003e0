using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SharpExModule
{
    /// <summary>
    /// Modbus TCP master. One background thread fills receiveBuffer from the socket. Each request
    /// clears that buffer, sends one frame and then takes a fixed number of bytes from it, so only
    /// one request may be in flight at a time.
    /// </summary>
    public class Ex_ModbusMasterTCP_V1
    {

        private ConnStatus status;

        private string slaveIp;

        private int slavePort;
        private Thread receiveThread;

        private List<byte> receiveBuffer;
        private object bufferLock;

        private Socket socket;
        /// <summary>
        /// MBAP header: bytes 0-1 are the transaction id, 2-3 the protocol id (0) and 4-5 the
        /// length. BuildRequest fills the length, and CheckResponse matches replies on bytes 0-1
        /// only.
        /// </summary>
        private byte[] requestHeader = new byte[] { 0x01, 0x01, 0, 0, 0, 0 };

        /// <summary>
        /// Milliseconds that ReadDate waits for a full reply in every Read/Write function code
        /// call.
        /// </summary>
        private int dataReadTimeout = 500;//=500mS

        private string lastErrorMessage = "";
        public string LastErrorMessage
        {
            get { return lastErrorMessage; }
        }
        public ConnStatus connStatus
        {
            get { return status; }
        }

        public Ex_ModbusMasterTCP_V1()
        {
            status = ConnStatus.Fail;
            receiveBuffer = new List<byte>();
            bufferLock = new object();
        }

        /// <summary>
        /// The two tag bytes become the transaction id that is sent in every request and expected
        /// back in every reply.
        /// </summary>
        public Ex_ModbusMasterTCP_V1(byte reqTagHi, byte reqTagLo)
        {
            status = ConnStatus.Fail;
            receiveBuffer = new List<byte>();
            bufferLock = new object();
            requestHeader[0] = reqTagHi;
            requestHeader[1] = reqTagLo;

        }

        public void SetDataReadTimeout(int Timeout)
        {
            dataReadTimeout = Timeout;
        }

        private void ReportError(string message)
        {
            lastErrorMessage = message;
            Trace.WriteLine(message);
        }

        public enum ConnStatus
        {
            Connecting,
            Success,
            Fail,
        }

        /// <summary>
        /// Connects on the calling thread. If already connected it only stores the endpoint and
        /// returns Success without reconnecting.
        /// </summary>
        public ConnStatus ConnSlaveSync(string ip, int port)
        {
            slaveIp = ip;
            slavePort = port;
            if (status == ConnStatus.Success)
            {
                return status;
            }

            Connect();
            return status;
        }
        public void ConnSlaveASync(string ip, int port)
        {
            slaveIp = ip;
            slavePort = port;
            if (status == ConnStatus.Success)
            {
                return;
            }

            // Status is set to Connecting before the thread starts, so a caller polling connStatus
            // right after this call sees Connecting rather than Fail.
            Thread thread = new Thread(Connect);
            status = ConnStatus.Connecting;
            thread.Start();
        }

        /// <summary>
        /// Runs on the caller's thread or on a worker thread. On any failure it ends with status
        /// Fail and the exception message in LastErrorMessage.
        /// </summary>
        private void Connect()
        {
            if (status == ConnStatus.Success)
            {
                return;
            }
            status = ConnStatus.Connecting;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(new IPEndPoint(IPAddress.Parse(slaveIp), slavePort));
                // Stops any receive thread left from an earlier connection. On the first connect
                // receiveThread is null, and the empty catch absorbs that exception.
                try
                {
                    receiveThread.Abort();
                }
                catch (Exception) { }

                receiveThread = new Thread(ReceiveLoop);
                lock (bufferLock)
                {
                    // Bytes left from an earlier connection must not be read as replies on the new
                    // one.
                    receiveBuffer.Clear();
                }
                receiveThread.IsBackground = true;
                // Success must be set before Start, because ReceiveLoop exits at once if it sees
                // any other status.
                status = ConnStatus.Success;
                receiveThread.Start();
                ReportError(StringResources.Lookup.wgHrXhKttG(2450));
            }
            catch (Exception ex)
            {
                try
                {
                    socket.Close();
                }
                catch (Exception) { }
                status = ConnStatus.Fail;

                ReportError(StringResources.Lookup.wgHrXhKttG(2466) + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when already closed, so calling it twice is harmless. Status is set to Fail
        /// first so that ReceiveLoop stops looping.
        /// </summary>
        public bool CloseSlave()
        {
            if (status == ConnStatus.Fail)
            {
                return true;
            }

            try
            {
                status = ConnStatus.Fail;
                socket.Close();
                receiveThread.Abort();
                lock (bufferLock)
                {
                    receiveBuffer.Clear();
                }
                ReportError(StringResources.Lookup.wgHrXhKttG(2510));
                return true;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// A 2 MB scratch buffer per connection. Each Receive appends only the bytes actually read
        /// to the shared list.
        /// </summary>
        private void ReceiveLoop()
        {
            byte[] buffer = new byte[1024 * 1024 * 2];
            int count = 0;
            while (status == ConnStatus.Success)
            {
                try
                {
                    count = socket.Receive(buffer);
                    // Receive returning 0 means the peer closed the connection gracefully, so the
                    // connection is torn down; CloseSlave sets the status to Fail.
                    if (count == 0)
                    {
                        CloseSlave();
                        break;
                    }
                    else
                    {
                        lock (bufferLock)
                        {
                            receiveBuffer.AddRange(Ex_Byte.GetByteArrayLeft(buffer, count));
                        }
                    }

                }
                catch (Exception)
                {
                    // A receive error means the connection failed or was closed, so it is torn
                    // down as well and the loop ends.
                    CloseSlave();
                    Thread.Sleep(15);
                }
            }
            ReportError(StringResources.Lookup.wgHrXhKttG(2526));
        }

        /// <summary>
        /// Splits a short into bytes through its hex text. The result holds one byte when the value
        /// fits in two hex digits and two otherwise. For example, 0x1234 gives { 0x12, 0x34 }, and
        /// 255 gives { 0xFF }. Callers must handle both lengths.
        /// </summary>
        private byte[] ToBytes(short values)
        {
            string hexText = "";
            List<byte> bytes = new List<byte>();
            try
            {
                hexText = Convert.ToString(values, 16);
            }
            catch (Exception) { }
            while (hexText.Length % 2 == 1)
            {
                hexText = StringResources.Lookup.wgHrXhKttG(94) + hexText;
                break;
            }
            for (int i = 0; i < hexText.Length / 2; i++)
            {
                bytes.Add((byte)Convert.ToInt32(hexText.Substring(i * 2, 2), 16));
            }
            return bytes.ToArray();
        }
        private string ToHexByte(int value)
        {
            string hexText = StringResources.Lookup.wgHrXhKttG(1178);
            try
            {
                hexText = Convert.ToString(value, 16);
                if (hexText.Length == 1)
                {
                    hexText = StringResources.Lookup.wgHrXhKttG(94) + hexText;
                }
            }
            catch (Exception) { }
            return hexText;
        }
        /// <summary>
        /// Fills the MBAP header and the fixed PDU fields. Callers allocate sendBuf at its final
        /// size first, because the length field is taken from it. For example, a 12-byte read frame
        /// gives a length of 6.
        /// </summary>
        private void BuildRequest(byte slave, byte func, ushort startAddress, ushort requestValues, ref byte[] sendBuf)
        {
            sendBuf[0] = requestHeader[0];
            sendBuf[1] = requestHeader[1];
            sendBuf[2] = requestHeader[2];
            sendBuf[3] = requestHeader[3];
            byte[] lengthBytes = ToBytes((short)(sendBuf.Length - requestHeader.Length));
            if (lengthBytes.Length == 1)
            {
                sendBuf[5] = lengthBytes[0];
            }
            if (lengthBytes.Length == 2)
            {
                sendBuf[4] = lengthBytes[0];
                sendBuf[5] = lengthBytes[1];
            }
            sendBuf[6] = slave;
            sendBuf[7] = func;
            sendBuf[8] = (byte)(startAddress >> 8);
            sendBuf[9] = (byte)startAddress;
            // Only these function codes carry a quantity in bytes 10-11. For 0x05 and 0x06, the
            // value the caller wrote there beforehand is kept.
            if (func == 16 || func == 3 || func == 1 || func == 2 || func == 15 || func == 4)
            {
                sendBuf[10] = (byte)(requestValues >> 8);
                sendBuf[11] = (byte)requestValues;
            }
        }
        /// <summary>
        /// A reply is accepted when it is longer than the header and echoes the transaction id. The
        /// function code and unit id are not compared.
        /// </summary>
        private bool CheckResponse(byte[] buf)
        {
            if (buf.Length <= 6)
            {
                return false;
            }
            if (buf[0] == requestHeader[0] && buf[1] == requestHeader[1])
            {
                return true;
            }
            return false;
        }
        public bool EmptyRecBuffer()
        {
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2546));
                return false;
            }
            try
            {
                lock (bufferLock)
                {
                    receiveBuffer.Clear();
                }
                return true;
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2602) + ex.Message);
            }
            return false;
        }
        public bool Write(string data)
        {
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2640));
                return false;
            }
            try
            {
                // Encoding.Default is the system ANSI code page, so the bytes sent depend on the
                // machine's locale.
                byte[] buf = Encoding.Default.GetBytes(data);
                if (socket.Send(buf) == buf.Length)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(962) + ex.Message);
            }
            return false;
        }

        public bool Write(byte[] buffer, int offset, int count)
        {
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2640));
                return false;
            }
            try
            {
                byte[] buf = Ex_Byte.GetByteArrayMiddle(buffer, offset, count);
                if (socket.Send(buf) == buf.Length)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(962) + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns and removes everything received so far without waiting. The result is empty if
        /// nothing arrived.
        /// </summary>
        public byte[] ReadDateToEnd()
        {
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2678));
                return new byte[0];
            }
            byte[] newBuffer = null;
            lock (bufferLock)
            {
                newBuffer = receiveBuffer.ToArray();
                receiveBuffer.Clear();
            }
            return newBuffer;
        }

        /// <summary>
        /// Moves bytes one at a time from receiveBuffer, polling without sleeping until byteCount
        /// bytes have arrived or timeOut ms have passed. On timeout it returns whatever arrived,
        /// which may be fewer bytes. Callers detect this by comparing lengths.
        /// </summary>
        public byte[] ReadDate(int byteCount, int timeOut)
        {
            List<byte> newBytes = new List<byte>();
            Stopwatch timeTest = new Stopwatch();
            timeTest.Start();
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2732));
                return new byte[0];
            }
            while (newBytes.Count < byteCount)
            {
                lock (bufferLock)
                {
                    if (receiveBuffer.Count > 0)
                    {
                        newBytes.Add(receiveBuffer[0]);
                        receiveBuffer.RemoveAt(0);
                    }
                }
                if (timeTest.Elapsed.TotalMilliseconds >= timeOut)
                {
                    ReportError(StringResources.Lookup.wgHrXhKttG(2776));
                    break;
                }
            }
            timeTest.Stop();
            return newBytes.ToArray();
        }

        #region 读写函数
        /// <summary>
        /// Reads values.Length coils starting at start. The array length sets the quantity
        /// requested.
        /// </summary>
        public bool Read0x01(byte address, ushort start, ref bool[] values)
        {
            ushort num = (ushort)values.Length;
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2830));
                return false;
            }

            // Stale bytes would shift the reply, so the buffer is cleared before sending.
            EmptyRecBuffer();
            byte[] sendBuf = new byte[requestHeader.Length + 6];
            byte[] recBuf = null;

            // Byte count rounded up. For example, 10 coils gives 10/8 = 1, plus 1 for the
            // remainder, so 2 data bytes.
            double recLength = values.Length / 8;
            if (values.Length % 8 == 0)
            {
                recLength = values.Length / 8;
            }
            else
            {
                recLength++;
            }


            BuildRequest(address, 0x01, start, num, ref sendBuf);
            try
            {
                Write(sendBuf, 0, sendBuf.Length);
                // The expected reply is 6 header bytes, then unit, function and byte count (3),
                // then the data. For 10 coils that is 6 + 3 + 2 = 11 bytes.
                recBuf = ReadDate(requestHeader.Length + 3 + (int)recLength, dataReadTimeout);
                if (recBuf.Length != requestHeader.Length + 3 + (int)recLength)
                {
                    ReportError(string.Format(StringResources.Lookup.wgHrXhKttG(2172), requestHeader.Length + 3 + (int)recLength, recBuf.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2228) + ex.Message);
                return false;
            }


            if (CheckResponse(recBuf) == true)
            {
                // Data starts at index 9. Bit j of data byte i, counted from the least significant
                // bit, maps to values[i * 8 + j]. The binary text is padded to eight digits and
                // read from its right end; the bound ignores padding bits in the last byte.
                for (int indexi = 0; indexi < recBuf.Length - 9; indexi++)
                {
                    string bits = Convert.ToString(recBuf[indexi + 9], 2).PadLeft(8, '0');
                    for (int indexj = 0; indexj < bits.Length && indexi * 8 + indexj < values.Length; indexj++)
                    {
                        try
                        {
                            if (bits.Substring(bits.Length - indexj - 1, 1) == StringResources.Lookup.wgHrXhKttG(88))
                            {
                                values[indexi * 8 + indexj] = true;
                            }
                            else
                            {
                                values[indexi * 8 + indexj] = false;
                            }
                        }
                        catch (Exception)
                        {
                            values[indexi * 8 + indexj] = false;
                        }
                    }
                }
                return true;
            }

            ReportError(StringResources.Lookup.wgHrXhKttG(2874));
            return false;

        }
        /// <summary>
        /// Same framing and bit unpacking as Read0x01, using function code 0x02 for discrete
        /// inputs.
        /// </summary>
        public bool Read0x02(byte address, ushort start, ref bool[] values)
        {
            ushort num = (ushort)values.Length;
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2916));
                return false;
            }

            EmptyRecBuffer();
            byte[] sendBuf = new byte[requestHeader.Length + 6];
            byte[] recBuf = null;

            // Byte count rounded up, as in Read0x01.
            double recLength = values.Length / 8;
            if (values.Length % 8 == 0)
            {
                recLength = values.Length / 8;
            }
            else
            {
                recLength++;
            }


            BuildRequest(address, 0x02, start, num, ref sendBuf);
            try
            {
                Write(sendBuf, 0, sendBuf.Length);
                recBuf = ReadDate(requestHeader.Length + 3 + (int)recLength, dataReadTimeout);
                if (recBuf.Length != requestHeader.Length + 3 + (int)recLength)
                {
                    ReportError(string.Format(StringResources.Lookup.wgHrXhKttG(2330), requestHeader.Length + 3 + (int)recLength, recBuf.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2386) + ex.Message);
                return false;
            }


            if (CheckResponse(recBuf) == true)
            {
                for (int indexi = 0; indexi < recBuf.Length - 9; indexi++)
                {
                    string bits = Convert.ToString(recBuf[indexi + 9], 2).PadLeft(8, '0');
                    for (int indexj = 0; indexj < bits.Length && indexi * 8 + indexj < values.Length; indexj++)
                    {
                        try
                        {
                            if (bits.Substring(bits.Length - indexj - 1, 1) == StringResources.Lookup.wgHrXhKttG(88))
                            {
                                values[indexi * 8 + indexj] = true;
                            }
                            else
                            {
                                values[indexi * 8 + indexj] = false;
                            }
                        }
                        catch (Exception)
                        {
                            values[indexi * 8 + indexj] = false;
                        }
                    }
                }
                return true;
            }

            ReportError(StringResources.Lookup.wgHrXhKttG(2960));
            return false;
        }
        /// <summary>
        /// Reads values.Length holding registers. The expected reply is 9 + 2 * num bytes, so 4
        /// registers give 17 bytes.
        /// </summary>
        public bool Read0x03(byte address, ushort start, ref short[] values)
        {
            ushort num = (ushort)values.Length;
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(3002));
                return false;
            }

            EmptyRecBuffer();
            byte[] sendBuf = new byte[requestHeader.Length + 6];
            byte[] recBuf = null;
            BuildRequest(address, 0x03, start, num, ref sendBuf);
            try
            {
                Write(sendBuf, 0, sendBuf.Length);
                recBuf = ReadDate(requestHeader.Length + 3 + 2 * num, dataReadTimeout);
                if (recBuf.Length != requestHeader.Length + 3 + 2 * num)
                {
                    ReportError(string.Format(StringResources.Lookup.wgHrXhKttG(1850), requestHeader.Length + 3 + 2 * num, recBuf.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(1906) + ex.Message);
                return false;
            }


            if (CheckResponse(recBuf) == true)
            {
                // Each register is big-endian at offset 9 + 2 * i. For example, 0x01, 0x2C gives
                // 300.
                for (int indexi = 0; indexi < (recBuf.Length - 9) / 2; indexi++)
                {
                    int word = Convert.ToInt32(ToHexByte(recBuf[2 * indexi + 9]) + ToHexByte(recBuf[2 * indexi + 10]), 16);
                    // Raw values of 32768 and above have the sign bit set and are converted
                    // through 65536 - word rather than by a plain shift.
                    if (word >= 32768)
                    {
                        values[indexi] = (short)Convert.ToInt32(StringResources.Lookup.wgHrXhKttG(1932) + Convert.ToString((65535 - word + 1)));
                    }
                    else
                    {
                        values[indexi] = recBuf[2 * indexi + 9];
                        values[indexi] <<= 8;
                        values[indexi] += recBuf[2 * indexi + 10];
                    }
                }
                return true;
            }
            ReportError(StringResources.Lookup.wgHrXhKttG(3046));
            return false;
        }
        /// <summary>
        /// Same as Read0x03, using function code 0x04 for input registers.
        /// </summary>
        public bool Read0x04(byte address, ushort start, ref short[] values)
        {
            ushort num = (ushort)values.Length;
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(3088));
                return false;
            }

            EmptyRecBuffer();
            byte[] sendBuf = new byte[requestHeader.Length + 6];
            byte[] recBuf = null;
            BuildRequest(address, 0x04, start, num, ref sendBuf);
            try
            {
                Write(sendBuf, 0, sendBuf.Length);
                recBuf = ReadDate(requestHeader.Length + 3 + 2 * num, dataReadTimeout);
                if (recBuf.Length != requestHeader.Length + 3 + 2 * num)
                {
                    ReportError(string.Format(StringResources.Lookup.wgHrXhKttG(2014), requestHeader.Length + 3 + 2 * num, recBuf.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(2070) + ex.Message);
                return false;
            }


            if (CheckResponse(recBuf) == true)
            {
                for (int indexi = 0; indexi < (recBuf.Length - 9) / 2; indexi++)
                {
                    int word = Convert.ToInt32(ToHexByte(recBuf[2 * indexi + 9]) + ToHexByte(recBuf[2 * indexi + 10]), 16);
                    if (word >= 32768)
                    {
                        values[indexi] = (short)Convert.ToInt32(StringResources.Lookup.wgHrXhKttG(1932) + Convert.ToString((65535 - word + 1)));
                    }
                    else
                    {
                        values[indexi] = recBuf[2 * indexi + 9];
                        values[indexi] <<= 8;
                        values[indexi] += recBuf[2 * indexi + 10];
                    }
                }
                return true;
            }
            ReportError(StringResources.Lookup.wgHrXhKttG(3132));
            return false;
        }
        /// <summary>
        /// Writes one coil. The reply to a single write echoes the 12-byte request, hence the
        /// expected length of requestHeader.Length + 6.
        /// </summary>
        public bool Write0x05(byte address, ushort start, bool values)
        {
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(3174));
                return false;
            }

            EmptyRecBuffer();
            byte[] sendBuf = new byte[requestHeader.Length + 6];
            byte[] recBuf = null;
            byte[] valueBytes = null;
            if (values)
            {
                // ToBytes(255) yields the single byte 0xFF. Byte 11 stays 0, so the value field is
                // 0xFF00, the Modbus encoding for ON.
                valueBytes = ToBytes(255);
            }
            else
            {
                valueBytes = ToBytes(0);
            }
            // This is written before BuildRequest because BuildRequest leaves bytes 10-11
            // untouched for function 0x05.
            sendBuf[10] = valueBytes[0];
            BuildRequest(address, 0x05, start, 0x0000, ref sendBuf);
            try
            {
                Write(sendBuf, 0, sendBuf.Length);
                recBuf = ReadDate(requestHeader.Length + 6, dataReadTimeout);
                if (recBuf.Length != requestHeader.Length + 6)
                {
                    ReportError(string.Format(StringResources.Lookup.wgHrXhKttG(1724), requestHeader.Length + 6, recBuf.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(1782) + ex.Message);
                return false;
            }


            if (CheckResponse(recBuf) == true)
            {
                return true;
            }
            ReportError(StringResources.Lookup.wgHrXhKttG(3220));
            return false;
        }
        /// <summary>
        /// Writes one holding register. The value goes into bytes 10-11 before BuildRequest, which
        /// does not overwrite them for function 0x06.
        /// </summary>
        public bool Write0x06(byte address, ushort start, short values)
        {
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(3264));
                return false;
            }

            EmptyRecBuffer();
            byte[] sendBuf = new byte[requestHeader.Length + 6];
            byte[] recBuf = null;
            byte[] valueBytes = ToBytes(values);
            // ToBytes returns one byte for small values. In that case the shift form still places
            // the high and low bytes correctly.
            if (valueBytes.Length == 2)
            {
                sendBuf[10] = valueBytes[0];
                sendBuf[11] = valueBytes[1];
            }
            else
            {
                sendBuf[10] = (byte)(values >> 8);
                sendBuf[11] = (byte)values;
            }


            BuildRequest(address, 0x06, start, 0x0000, ref sendBuf);
            try
            {
                Write(sendBuf, 0, sendBuf.Length);
                recBuf = ReadDate(requestHeader.Length + 6, dataReadTimeout);
                if (recBuf.Length != requestHeader.Length + 6)
                {
                    ReportError(string.Format(StringResources.Lookup.wgHrXhKttG(1226), requestHeader.Length + 6, recBuf.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(1284) + ex.Message);
                return false;
            }


            if (CheckResponse(recBuf) == true)
            {
                return true;
            }
            ReportError(StringResources.Lookup.wgHrXhKttG(3310));
            return false;
        }
        /// <summary>
        /// Writes values.Length coils. The frame is the 6-byte header plus unit, function,
        /// address(2), quantity(2) and byte count(1), then the packed bits. For 10 coils that is 6
        /// + 7 + 2 = 15 bytes.
        /// </summary>
        public bool Write0x0F(byte address, ushort start, bool[] values)
        {
            ushort num = (ushort)values.Length;
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(3354));
                return false;
            }
            EmptyRecBuffer();

            // Byte count rounded up. For example, 10 coils gives 2 bytes.
            double byteCount = values.Length / 8;
            if (values.Length % 8 == 0)
            {
                byteCount = values.Length / 8;
            }
            else
            {
                byteCount++;
            }

            byte[] sendBuf = new byte[requestHeader.Length + 7 + (int)byteCount];
            byte[] recBuf = null;

            byte[] countBytes = ToBytes((short)byteCount);
            sendBuf[12] = countBytes[0];
            string bits = "";
            int i = 13;
            // The loop runs one step past the end so that the last, partial byte is flushed. Each
            // bit is prepended, so values[0] ends up as the least significant bit of the first
            // data byte.
            for (int indexi = 0; indexi <= values.Length; indexi++)
            {
                // Every 8 bits, the collected binary text is turned into one data byte.
                if (indexi % 8 == 0 && bits != "")
                {
                    byte[] dataBytes = ToBytes((short)Convert.ToInt32(bits, 2));
                    sendBuf[i] = dataBytes[0];
                    i++;
                    bits = "";
                }
                if (indexi >= values.Length)
                {
                    if (bits == "")
                    {
                        bits = StringResources.Lookup.wgHrXhKttG(94);
                    }
                    // The guard keeps the flush from writing past the buffer when the coil count
                    // is an exact multiple of 8.
                    if (i < sendBuf.Length)
                    {
                        byte[] dataBytes = ToBytes((short)Convert.ToInt32(bits, 2));
                        sendBuf[i] = dataBytes[0];
                    }
                    break;
                }
                if (values[indexi])
                {
                    bits = StringResources.Lookup.wgHrXhKttG(88) + bits;
                }
                else
                {
                    bits = StringResources.Lookup.wgHrXhKttG(94) + bits;
                }
            }

            BuildRequest(address, 0x0F, start, num, ref sendBuf);
            try
            {
                Write(sendBuf, 0, sendBuf.Length);
                recBuf = ReadDate(requestHeader.Length + 6, dataReadTimeout);
                if (recBuf.Length != requestHeader.Length + 6)
                {
                    ReportError(string.Format(StringResources.Lookup.wgHrXhKttG(1558), requestHeader.Length + 6, recBuf.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(1616) + ex.Message);
                return false;
            }


            if (CheckResponse(recBuf) == true)
            {
                return true;
            }
            ReportError(StringResources.Lookup.wgHrXhKttG(3400));
            return false;
        }
        /// <summary>
        /// Writes values.Length holding registers. The frame is 13 bytes plus 2 per register, so 3
        /// registers give 19 bytes with a byte count of 6 and an MBAP length of 13.
        /// </summary>
        public bool Write0x10(byte address, ushort start, short[] values)
        {
            ushort num = (ushort)values.Length;
            if (status == ConnStatus.Fail)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(3444));
                return false;
            }

            EmptyRecBuffer();
            byte[] sendBuf = new byte[13 + 2 * num];
            byte[] recBuf = null;
            // A single byte, so num above 127 does not fit the byte count field.
            sendBuf[12] = (byte)(num * 2);
            for (int indexi = 0; indexi < num; indexi++)
            {
                byte[] valueBytes = ToBytes(values[indexi]);
                // Big-endian per register. The single-byte result from ToBytes is handled by
                // shifting, as in Write0x06.
                if (valueBytes.Length == 2)
                {
                    sendBuf[13 + 2 * indexi] = valueBytes[0];
                    sendBuf[14 + 2 * indexi] = valueBytes[1];
                }
                else
                {
                    sendBuf[13 + 2 * indexi] = (byte)(values[indexi] >> 8);
                    sendBuf[14 + 2 * indexi] = (byte)values[indexi];
                }
            }
            BuildRequest(address, 0x10, start, num, ref sendBuf);
            try
            {
                Write(sendBuf, 0, sendBuf.Length);
                recBuf = ReadDate(requestHeader.Length + 6, dataReadTimeout);
                if (recBuf.Length != requestHeader.Length + 6)
                {
                    ReportError(string.Format(StringResources.Lookup.wgHrXhKttG(1392), requestHeader.Length + 6, recBuf.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                ReportError(StringResources.Lookup.wgHrXhKttG(1450) + ex.Message);
                return false;
            }


            if (CheckResponse(recBuf) == true)
            {
                return true;
            }
            ReportError(StringResources.Lookup.wgHrXhKttG(3490));
            return false;
        }
        #endregion
    }
}
