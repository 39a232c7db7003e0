/*
 * Acts as a Modbus RTU master over one serial port: it opens and closes the port, sends raw text
 * or bytes, and issues read and write requests for coils, discrete inputs and registers. Each
 * request method checks that the port is open and clears both buffers. It then builds a frame of
 * slave id, function code and big-endian start address, and BuildFrame fills the last two bytes
 * with the CRC from CalculateCrc. The frame goes out through Write, ReadDate waits for a reply of
 * a fixed expected length, and CheckCrc checks it. Failures, and some successes, go through
 * SetLastError into LastErrorMessage while the methods return false. The single SerialPort and the
 * dataReadTimeout budget are shared by every call, so OpenPort must succeed first and a request
 * needs the port to itself until its reply is read.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Diagnostics;

namespace SharpExModule
{
    public class Ex_ModbusMasterRTU_V1
    {
        /// <summary>
        /// The one port every method uses; only OpenPort configures and opens it, so its 1000 ms
        /// read timeout is what bounds each ReadByte call in ReadDate.
        /// </summary>
        private SerialPort serialPort;

        /// <summary>
        /// Total wait in milliseconds that each request method passes to ReadDate for the slave's
        /// reply; it starts at 500 and changes only through SetDataReadTimeout.
        /// </summary>
        private int dataReadTimeout;

        private string lastErrorMessage;
        /// <summary>
        /// Holds the text of the most recent SetLastError call. OpenPort and ClosePort also report
        /// success through SetLastError, so a non-empty value does not by itself mean a failure;
        /// the bool results are what say whether a call worked.
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                return lastErrorMessage;
            }

        }

        public Ex_ModbusMasterRTU_V1()
        {
            serialPort = new SerialPort();
            dataReadTimeout = 500;
            lastErrorMessage = "";
        }
        /// <summary>
        /// The new value applies from the next request on and is not range-checked; a value of zero
        /// or less makes ReadDate stop after its first read attempt.
        /// </summary>
        public void SetDataReadTimeout(int Timeout) //Set the timeout of reading data from modbus port.
        {
            dataReadTimeout = Timeout;
        }

        /// <summary>
        /// Stores the message for LastErrorMessage and also writes it to the trace listeners, so
        /// both errors and the success notices of OpenPort and ClosePort end up in the trace
        /// output.
        /// </summary>
        private void SetLastError(string message) //输出log为String，输入
        {
            lastErrorMessage = message;

            Trace.WriteLine(message);
        }

        /// <summary>
        /// If the port is already open it returns true at once without applying the new settings,
        /// so the port must be closed before it can be reopened with different ones. Any exception
        /// from setting a property or opening is recorded and turned into false.
        /// </summary>
        public bool OpenPort(string portName, int baudRate, Parity parity, int databits, StopBits stopBits) //open modbus port
        {
            if (serialPort.IsOpen)
            {
                return true;
            }
            try
            {
                serialPort.PortName = portName;
                serialPort.BaudRate = baudRate;
                serialPort.Parity = parity;
                serialPort.DataBits = databits;
                serialPort.StopBits = stopBits;
                // This 1000 ms bounds each single ReadByte in ReadDate; the overall wait for a
                // reply is set separately by dataReadTimeout.
                serialPort.ReadTimeout = 1000;
                serialPort.WriteTimeout = 1000;
                serialPort.Open();

                SetLastError("打开端口成功");
                return true;
            }
            catch (Exception e)
            {
                SetLastError("打开端口失败：" + e.Message );
            }
            return false;
        }

        /// <summary>
        /// Returns true both when the port was closed here and when it was not open; it returns
        /// false only if Close throws, with the exception message recorded.
        /// </summary>
        public bool ClosePort() //close modbus port
        {
            if (serialPort.IsOpen)
            {
                try
                {
                    serialPort.Close();
                    SetLastError("关闭串口成功");

                    return true;
                }
                catch (Exception e)
                {
                    SetLastError("关闭端口失败：" + e.Message );
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the bytes already buffered at the moment of the call, without waiting; an empty
        /// array means nothing had arrived yet, or that the port was closed, which also records an
        /// error.
        /// </summary>
        public byte[] ReadDateToEnd() //input Received data of modbus port.
        {
            if(!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return new byte[0];
            }
            byte[] duXieRes = new byte[serialPort.BytesToRead];
            serialPort.Read(duXieRes, 0, duXieRes.Length);
            return duXieRes;
        }
        /// <summary>
        /// Gathers bytes one at a time until byteCount have arrived or timeOut milliseconds have
        /// passed, and returns what it has, so callers compare the length with what they asked for.
        /// A byteCount of zero or less returns an empty array without reading. Each ReadByte can
        /// block for the port's 1000 ms read timeout before the deadline is checked; with timeOut
        /// 500 and a silent slave, it returns an empty array after about one second.
        /// </summary>
        public byte[] ReadDate(int byteCount, int timeOut) //input Received data of modbus port.
        {
            List<byte> duXieRes = new List<byte>();
            Stopwatch timeoutChaoShi = new Stopwatch();
            timeoutChaoShi.Start();
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return new byte[0];
            }

            while (duXieRes.Count < byteCount)
            {
                // Exceptions from ReadByte, including its read timeout, are ignored here; the
                // elapsed-time check below is what ends the loop when bytes stop coming.
                try
                {
                    duXieRes.Add((byte)serialPort.ReadByte());
                }
                catch
                {

                }

                // Checked after every attempt, successful or not, so once the budget is spent the
                // loop stops even if more bytes are already waiting, and an error is recorded.
                if(timeoutChaoShi.Elapsed.TotalMilliseconds >= timeOut)
                {
                    SetLastError("读取数据已超时");
                    break;
                }
            }

            timeoutChaoShi.Stop();

            return duXieRes.ToArray();
        }

        /// <summary>
        /// Clears LastErrorMessage first, unlike the other send methods, then sends the text
        /// followed by the port's NewLine string.
        /// </summary>
        public bool WriteLine(string data) //输入字符串，发送字符串
        {
            lastErrorMessage = "";
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            try
            {
                serialPort.WriteLine(data);

                return true;
            }
            catch (Exception e)
            {
                SetLastError("发送数据失败：" + e.Message );
            }
            return false;
        }
        /// <summary>
        /// Sends the text as is, with no line ending; failures are recorded and give false instead
        /// of throwing.
        /// </summary>
        public bool Write(string data) //输入字符串，发送字符串
        {
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            try
            {
                serialPort.Write(data);

                return true;
            }
            catch (Exception e)
            {
                SetLastError("发送数据失败：" + e.Message );
            }
            return false;
        }
        /// <summary>
        /// The byte sender every request method uses. Exceptions, such as an offset or count
        /// outside the buffer, are caught and turned into false with the message recorded.
        /// </summary>
        public bool Write(byte[] buffer, int offset, int count) //输入字节数组，发送字节数据
        {
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            try
            {
                serialPort.Write(buffer, offset, count);

                return true;
            }
            catch (Exception e)
            {
                SetLastError("发送数据失败：" + e.Message );
            }
            return false;
        }

        /// <summary>
        /// Drops bytes received but not yet read; each request method calls this before sending so
        /// that leftovers from an earlier exchange are not taken as the start of the new reply.
        /// </summary>
        public bool EmptyInputBuffer()
        {
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            try
            {
                serialPort.DiscardInBuffer();
                return true;
            }
            catch (Exception e)
            {
                SetLastError("情况接收缓存失败：" + e.Message );
            }
            return false;
        }
        /// <summary>
        /// Drops bytes queued but not yet sent; each request method calls it together with
        /// EmptyInputBuffer before building its frame.
        /// </summary>
        public bool EmptyOutputBuffer()
        {
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            try
            {
                serialPort.DiscardOutBuffer();
                return true;
            }
            catch (Exception e)
            {
                SetLastError("清空发送缓存失败：" + e.Message );
            }
            return false;
        }

        /// <summary>
        /// Computes the Modbus CRC-16 (start 0xFFFF, reflected polynomial 0xA001) over every byte
        /// except the last two, which are the CRC slot. It writes the low byte to crc[0] and the
        /// high byte to crc[1], the order used on the wire. It returns false without touching crc
        /// when crc has fewer than 2 bytes or bytes has 2 or fewer.
        /// </summary>
        private bool CalculateCrc(byte[] bytes, ref byte[] crc)
        {
            //0XFFFF
            ushort s_xor = 0xFFFF;
            if(crc.Length <= 1)
            {
                return false;
            }
            if(bytes.Length - 2<=0)
            {
                return false;
            }
            for (int i = 0; i < bytes.Length - 2; i++)
            {
                s_xor = (ushort)(s_xor ^ bytes[i]);
                // Each of the eight steps shifts the register right one bit and XORs in 0xA001
                // when the bit shifted out was 1, so the byte is taken least significant bit
                // first.
                for (int j = 0; j < 8; j++)//再循环8次
                {
                    ushort s_flag = (ushort)(s_xor & 1);
                    s_xor = (ushort)(s_xor >> 1 & 0x7FFF);
                    if (s_flag == 1)
                    {
                        s_xor = (ushort)(s_xor ^ 0XA001);
                    }
                }
            }

            crc[1] = (byte)((s_xor >> 8) & 0xFF);
            crc[0] = (byte)(s_xor & 0xFF);

            return true;
        }
        /// <summary>
        /// Turns the value into big-endian bytes by way of its hex text: an odd-length text gets a
        /// leading zero, then each pair of digits becomes one byte. The length varies: 0x1234 gives
        /// 12 34, 0x123 becomes "0123" and gives 01 23, 5 gives only 05, and a negative value gives
        /// the four digits of its 16-bit two's-complement form, so -1 gives FF FF. Callers check
        /// the length before using the result.
        /// </summary>
        private byte[] ShortToBytes(Int16 i)
        {
            String value = "";
            List<byte> huanChongQu = new List<byte>();
            try
            {
                value = Convert.ToString(i, 16);
            }
            catch (Exception)
            {
            }
            // The break makes this loop run at most once, acting as an if; one added zero is
            // enough to make the length even.
            while ((value.Length % 2) == 1)
            {
                value = 0 + value;//为了确保存储两字节，凑足两个位。
                break; //一定会跳，只是下一次再判断的时候往往是偶数位了
            }
            for (int j = 0; j < value.Length / 2; j++)
            {
                huanChongQu.Add((byte)Convert.ToInt32(value.Substring(j * 2, 2), 16));
            }
            return huanChongQu.ToArray();
        }
        /// <summary>
        /// Gives the lowercase hex text of i, padded to two digits when it has only one; for
        /// example 10 gives "0a" and 171 gives "ab". Read0x03 and Read0x04 join two of these to
        /// rebuild a 16-bit word.
        /// </summary>
        private String ByteToHex(int i)
        {
            String value = "00";
            try
            {
                value = Convert.ToString(i, 16);
                if (value.Length == 1)
                {
                    value = 0 + value;//为了确保存储两字节，只有一个数就补0。
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>
        /// Fills the fixed parts of a request frame: slave id, function code and start address high
        /// byte first, then the CRC in the last two bytes. The caller sizes td to the full frame,
        /// at least 6 bytes, and must already have placed any payload after byte 5, since the CRC
        /// covers everything before the last two bytes.
        /// </summary>
        private void BuildFrame(byte id, byte func, UInt16 address, UInt16 value, ref byte[] td)
        {
            byte[] crcBytes = new byte[2];
            td[0] = id; td[1] = func; td[2] = (byte)(address >> 8); td[3] = (byte)address;
            // For these codes bytes 4 and 5 get a count of registers, coils or inputs, high byte
            // first. For 0x05 and 0x06 they are left as the caller set them, which is why
            // Write0x05 and Write0x06 fill them beforehand and pass 0 as value. Example: reading 2
            // holding registers from address 0x0010 on slave 1 gives 01 03 00 10 00 02 followed by
            // the CRC.
            if (func == 0x10 || func == 0x03 || func == 0x01 || func == 0x02 || func == 0x0F || func == 0x04)
            {
                td[4] = (byte)(value >> 8); td[5] = (byte)value;
            }
            CalculateCrc(td, ref crcBytes);
            // The CRC goes low byte first, the order in which CalculateCrc returns it.
            td[td.Length - 2] = crcBytes[0];
            td[td.Length - 1] = crcBytes[1];
        }
        /// <summary>
        /// Recomputes the CRC over all but the last two bytes of a received frame and compares it
        /// with those two bytes, low byte first; the slave id, function code and content of the
        /// reply are not compared with the request.
        /// </summary>
        private bool CheckCrc(byte[] data)
        {
            if (data.Length <= 1)
            {
                return false;
            }

            byte[] crc;
            crc = new byte[2];

            CalculateCrc(data, ref crc);
            if (crc[0] == data[data.Length - 2] && crc[1] == data[data.Length - 1])
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one holding register and waits for an 8-byte reply; success needs exactly 8 bytes
        /// and a matching CRC.
        /// </summary>
        public bool Write0x06(byte address, UInt16 start, Int16 values)//功能码：0x06写单个寄存器。例SF06(address,addr,value)。
        {
            //判断串口是否打开
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            EmptyInputBuffer();
            EmptyOutputBuffer();
            byte[] sendData = new byte[8];
            byte[] recData;
            byte[] tempValue;
            tempValue = ShortToBytes(values);
            // ShortToBytes gives two bytes only when the hex form has three or four digits,
            // negatives included; smaller values such as 5 come back as one byte and are split by
            // shifting instead, so bytes 4 and 5 hold the value high byte first, 00 05 in that
            // case.
            if (tempValue.Length == 2)
            {
                sendData[4] = tempValue[0];
                sendData[5] = tempValue[1];
            }
            else
            {
                sendData[4] = (byte)(values >> 8);
                sendData[5] = (byte)values;
            }

            // Passing 0 leaves bytes 4 and 5 alone, because BuildFrame does not write them for
            // function 0x06.
            BuildFrame(address, 06, start, 0, ref sendData);

            try
            {
                Write(sendData, 0, sendData.Length);
                //读取数据
                recData = ReadDate(8, dataReadTimeout);
                // A short reply, including none at all after ReadDate gave up, ends here with the
                // expected and received counts in the message.
                if (recData.Length != 8)
                {
                    SetLastError(string.Format("从机返回的数据量不对，需求{0}字节，读到{1}字节", 8, recData.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetLastError("读取失败：" + ex.Message );
                return false;
            }
            //CRC校验
            if (CheckCrc(recData))
            {
                return true;
            }

            SetLastError("读取数据校验失败");
            return false;
        }

        /// <summary>
        /// Writes values.Length consecutive holding registers from start. The frame is 9 + 2n
        /// bytes: id, code, address, register count, byte count, data high byte first, CRC. For
        /// example, values {0x0102, -1} give a 13-byte frame with byte 6 set to 4 and data 01 02 FF
        /// FF. The slave's 8-byte reply is only checked for length and CRC.
        /// </summary>
        public bool Write0x10(byte address, UInt16 start, Int16[] values)//功能码：0x10连续写多个寄存器。例：SF10(address.addr，values)
        {
            UInt16 len = (UInt16)values.Length;
            //判断串口是否打开
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            EmptyInputBuffer();
            EmptyOutputBuffer();
            byte[] sendData = new byte[9 + 2 * len];
            // Byte 6 carries the number of data bytes that follow, two per register.
            sendData[6] = (byte)(len * 2);
            byte[] recData;
            byte[] tempValue;
            for (int i = 0; i < len; i++)
            {
                tempValue = ShortToBytes(values[i]);
                if(tempValue.Length == 2)
                {
                    sendData[7 + 2 * i] = tempValue[0]; sendData[8 + 2 * i] = tempValue[1];
                }
                else
                {
                    sendData[7 + 2 * i] = (byte)(values[i] >> 8); sendData[8 + 2 * i] = (byte)values[i];
                }
            }
            // BuildFrame adds the register count in bytes 4 and 5 and the CRC last; the data is
            // already in place, so the CRC covers it.
            BuildFrame(address, 0x10, start, len, ref sendData);

            try
            {
                Write(sendData, 0, sendData.Length);
                //读取数据
                recData = ReadDate(8, dataReadTimeout);
                //判断是否读取正确
                if (recData.Length != 8)
                {
                    SetLastError(string.Format("从机返回的数据量不对，需求{0}字节，读到{1}字节", 8, recData.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetLastError("读取数据失败：" + ex.Message );
                return false;
            }
            if (CheckCrc(recData))
            {
                return true;
            }

            SetLastError("读取数据校验失败");
            return false;
        }

        /// <summary>
        /// Writes values.Length consecutive coils from start. The frame holds id, code, address,
        /// coil count, byte count, packed coil bytes and CRC; the reply must be 8 bytes with a
        /// matching CRC.
        /// </summary>
        public bool Write0x0F(byte address, UInt16 start, bool[] values) //功能码：0x0F连续写多个线圈。例：SF0F(address.addr，values)
        {
            UInt16 len = (UInt16)values.Length;

            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }

            EmptyInputBuffer();

            EmptyOutputBuffer();
            // The integer division happens before the value is stored, so this is the number of
            // whole bytes, and the else branch adds one for a partial byte: 10 coils give 1 and
            // then 2, while 16 give 2.
            double byteCount = values.Length / 8;
            if (values.Length % 8 == 0)
            {
                byteCount = values.Length / 8;
            }
            else
            {
                byteCount++;
            }

            byte[] sendData = new byte[7 + (int)byteCount + 2];
            byte[] recData;
            byte[] tempValue;
            // For counts below 256 ShortToBytes returns a single byte, which becomes byte 6.
            tempValue = ShortToBytes((Int16)byteCount);

            sendData[6] = tempValue[0];

            // Coil bits are gathered as binary text with each new coil prepended, so the first
            // coil of a group becomes the lowest bit; every eight coils the text is parsed and
            // stored as the next data byte from index 7. Coils true, false, true give "101", which
            // is 0x05.
            String str = "";
            int index = 7;
            // The loop runs one step past the last coil so the final group is stored by the branch
            // below. When the count is a multiple of eight, that branch writes an extra 0 just
            // after the data, into the first CRC byte, which BuildFrame then overwrites.
            for (int i = 0; i <= values.Length; i++)
            {
                if(i%8==0&& str != "")
                {
                    byte[] tempbytes = ShortToBytes((Int16)Convert.ToInt32(str, 2));
                    sendData[index] = tempbytes[0];
                    index++;
                    str = "";
                }
                if (i >= values.Length)
                {
                    if(str == "")
                    {
                        str = "0";
                    }
                    byte[] tempbytes = ShortToBytes((Int16)Convert.ToInt32(str, 2));
                    sendData[index] = tempbytes[0];
                    break;
                }
                str = ((values[i] == true) ? "1" : "0") + str;
            }
            // Bytes 4 and 5 receive the coil count, not the byte count.
            BuildFrame(address, 0x0F, start, len, ref sendData);
            try
            {
                Write(sendData, 0, sendData.Length);
                //读取数据
                recData = ReadDate(8, dataReadTimeout);
                if (recData.Length != 8)
                {
                    SetLastError(string.Format("从机返回的数据量不对，需求{0}字节，读到{1}字节", 8, recData.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetLastError("读取数据失败：" + ex.Message );
                return false;
            }
            if (CheckCrc(recData))
            {
                return true;
            }

            SetLastError("读取数据校验失败");
            return false;
        }

        /// <summary>
        /// Writes one coil: bytes 4 and 5 become FF 00 for true and 00 00 for false, since
        /// ShortToBytes(0x00FF) returns the single byte FF and byte 5 stays zero from the array's
        /// creation.
        /// </summary>
        public bool Write0x05(byte address, UInt16 start, bool values) //功能码：0x05 写单个线圈。例：SF05(address,addr,value)。
        {
            //判断串口是否打开
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            EmptyInputBuffer();
            EmptyOutputBuffer();
            byte[] sendData = new byte[8];
            byte[] recData;//自定义数据包

            byte[] tempValue;
            if (values == true)
            {
                tempValue = ShortToBytes(0x00FF);
            }
            else
            {
                tempValue = ShortToBytes(0x0000);
            }

            sendData[4] = tempValue[0];

            BuildFrame(address, 0x05, start, 0, ref sendData);
            try
            {
                Write(sendData, 0, sendData.Length);
                //读取数据
                recData = ReadDate(8, dataReadTimeout);
                if (recData.Length != 8)
                {
                    SetLastError(string.Format("从机返回的数据量不对，需求{0}字节，读到{1}字节", 8, recData.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetLastError("读取数据失败：" + ex.Message );
                return false;
            }
            if (CheckCrc(recData))
            {
                return true;
            }

            SetLastError("读取数据校验失败");
            return false;
        }

        /// <summary>
        /// Reads values.Length holding registers from start into values; the array's length sets
        /// the count, and its contents change only when the reply has the expected length and a
        /// matching CRC. The reply is 5 + 2n bytes: id, code, byte count, n big-endian words, CRC.
        /// </summary>
        public bool Read0x03(byte address, UInt16 start, ref Int16[] values)//功能码：0x03 读多个寄存器（保持寄存器）。例：SF03(address,star,read_value/返回值)
        {
            UInt16 len = (UInt16)values.Length;
            //判断串口是否打开
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            EmptyInputBuffer();
            EmptyOutputBuffer();
            byte[] sendData = new byte[8];//自定义数据包

            BuildFrame(address, 0x03, start, len, ref sendData); //发送数据包组建

            byte[] recData;
            try
            {
                Write(sendData, 0, sendData.Length);
                //读取数据
                recData = ReadDate(5 + 2 * len, dataReadTimeout);
                // Because the length must match exactly, a shorter reply, such as a 5-byte Modbus
                // exception response, fails here with the count message.
                if (recData.Length != 5 + 2 * len)
                {
                    SetLastError(string.Format("从机返回的数据量不对，需求{0}字节，读到{1}字节", 5 + 2 * len, recData.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetLastError("读取数据失败：" + ex.Message );
                return false;
            }
            if (CheckCrc(recData))
            {
                // Data words start at byte 3, after id, code and byte count.
                for (int i = 0; i < (recData.Length - 5) / 2; i++)
                {
                    int word = Convert.ToInt32(ByteToHex(recData[2 * i + 3]) + ByteToHex(recData[2 * i + 4]), 16);
                    // word is the unsigned 16-bit value, and words from 0x8000 up become negative
                    // through text: for 0xFFFE, 0xFFFF - 0xFFFE + 1 = 2, giving "-2" and so -2;
                    // 0x8000 gives -32768.
                    if (word >= 0x8000)
                    {
                        values[i] = (Int16)Convert.ToInt32("-" + Convert.ToString(0xFFFF - word + 1));
                    }
                    else
                    {
                        // Below 0x8000 the high byte is shifted up and the low byte added, so 01
                        // 2C gives 256 + 44 = 300.
                        values[i] = recData[2 * i + 3];
                        values[i] <<= 8;
                        values[i] += recData[2 * i + 4];
                    }
                }
                return true;
            }
            SetLastError("读取数据校验失败");
            return false;
        }

        /// <summary>
        /// Works as Read0x03 but with function 0x04 for input registers; the reply layout, length
        /// check and signed decoding are the same.
        /// </summary>
        public bool Read0x04(byte address, UInt16 start, ref Int16[] values) //功能码：0x04 读多个寄存器（输入寄存器）。例：SF04(address,star,read_value/返回值)
        {
            UInt16 len = (UInt16)values.Length;
            //判断串口是否打开
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            EmptyInputBuffer();
            EmptyOutputBuffer();
            byte[] sendData = new byte[8];//自定义数据包

            BuildFrame(address, 0x04, start, len, ref sendData); //发送数据包组建

            byte[] recData;
            try
            {
                Write(sendData, 0, sendData.Length);
                //读取数据
                recData = ReadDate(5 + 2 * len, dataReadTimeout);
                if (recData.Length != 5 + 2 * len)
                {
                    SetLastError(string.Format("从机返回的数据量不对，需求{0}字节，读到{1}字节", 5 + 2 * len, recData.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetLastError("读取数据失败：" + ex.Message );
                return false;
            }
            if (CheckCrc(recData))
            {
                for (int i = 0; i < (recData.Length - 5) / 2; i++)
                {
                    // Same signed conversion as in Read0x03: 0xFFFF gives "-1", and words below
                    // 0x8000 are rebuilt by shifting.
                    int word = Convert.ToInt32(ByteToHex(recData[2 * i + 3]) + ByteToHex(recData[2 * i + 4]), 16);
                    if (word >= 0x8000)
                    {
                        values[i] = (Int16)Convert.ToInt32("-" + Convert.ToString(0xFFFF - word + 1));
                    }
                    else
                    {
                        values[i] = recData[2 * i + 3];
                        values[i] <<= 8;
                        values[i] += recData[2 * i + 4];
                    }
                }
                return true;
            }
            SetLastError("读取数据校验失败");
            return false;
        }

        /// <summary>
        /// Reads values.Length coils from start into values. The request carries the coil count;
        /// the reply is 5 bytes plus one per started group of eight coils: id, code, byte count,
        /// packed coil bytes, CRC.
        /// </summary>
        public bool Read0x01(byte address, UInt16 start, ref bool[] values) //功能码：0x01 读多个线圈。例：SF01(address.addr，len/length)。
        {
            UInt16 len = (UInt16)values.Length;
            //判断串口是否打开
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            EmptyInputBuffer();
            EmptyOutputBuffer();
            byte[] sendData = new byte[8];//自定义数据包

            byte[] recData;
            // Same rounding as in Write0x0F: 10 coils give 2 data bytes, so a 7-byte reply is
            // expected.
            double byteCount = values.Length / 8;
            if (values.Length % 8 == 0)
            {
                byteCount = values.Length / 8;
            }
            else
            {
                byteCount++;
            }
            BuildFrame(address, 0x01, start, len, ref sendData); //发送数据包组建
            try
            {
                Write(sendData, 0, sendData.Length);
                //读取数据
                recData = ReadDate((Int32)(5 + byteCount), dataReadTimeout);
                if (recData.Length != 5 + (Int32)byteCount)
                {
                    SetLastError(string.Format("从机返回的数据量不对，需求{0}字节，读到{1}字节", 5 + (Int32)byteCount, recData.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetLastError("读取数据失败：" + ex.Message );
                return false;
            }
            if (CheckCrc(recData))
            {
                // Data byte i, taken from frame byte i + 3, supplies coils i·8 to i·8+7, lowest
                // bit first; a first byte of 0x05 sets coils 0 and 2 true and the other six of
                // that byte false.
                for (int i = 0; i < recData.Length - 5; i++)
                {

                    // The binary string is padded to eight digits, so every bit of each byte is
                    // assigned; the j bound ignores padding bits in the last byte.
                    String str = Convert.ToString(recData[i + 3], 2).PadLeft(8, '0');
                    for (int j = 0; j < str.Length && i * 8 + j < values.Length; j++)
                    {
                        try
                        {
                            // Position str.Length - j - 1 counts from the right end of the binary
                            // text, so it picks bit j of the byte.
                            if (str.Substring(str.Length - j - 1, 1) == "1")
                            {
                                values[i * 8 + j] = true;
                            }
                            else
                            {
                                values[i * 8 + j] = false;
                            }
                        }
                        catch (Exception)
                        {
                            values[i * 8 + j] = false;
                        }

                    }
                }
                return true;
            }
            SetLastError("读取数据校验失败");
            return false;
        }

        /// <summary>
        /// Works as Read0x01 but with function 0x02 for discrete inputs; the byte count, reply
        /// length and bit unpacking are the same.
        /// </summary>
        public bool Read0x02(byte address, UInt16 start, ref bool[] values)//功能码：0x02 读多个寄存器（离散输入）。例：SF02(address.addr,len/length)。
        {
            UInt16 len = (UInt16)values.Length;
            //判断串口是否打开
            if (!serialPort.IsOpen)
            {
                SetLastError("串口未打开");
                return false;
            }
            EmptyInputBuffer();
            EmptyOutputBuffer();
            byte[] sendData = new byte[8];//自定义数据包

            byte[] recData;
            double byteCount = values.Length / 8;
            if (values.Length % 8 == 0)
            {
                byteCount = values.Length / 8;
            }
            else
            {
                byteCount++;
            }
            BuildFrame(address, 0x02, start, len, ref sendData); //发送数据包组建
            try
            {
                Write(sendData, 0, sendData.Length);
                //读取数据
                recData = ReadDate((Int32)(5 + byteCount), dataReadTimeout);
                if (recData.Length != 5 + (Int32)byteCount)
                {
                    SetLastError(string.Format("从机返回的数据量不对，需求{0}字节，读到{1}字节", 5 + (Int32)byteCount, recData.Length));
                    return false;
                }
            }
            catch (Exception ex)
            {
                SetLastError("读取数据失败：" + ex.Message );
                return false;
            }
            if (CheckCrc(recData))
            {
                for (int i = 0; i < recData.Length - 5; i++)
                {

                    String str = Convert.ToString(recData[i + 3], 2).PadLeft(8, '0');
                    // Input i·8 + j takes bit j of data byte i; with 10 inputs the second byte
                    // supplies only its bits 0 and 1.
                    for (int j = 0; j < str.Length && i * 8 + j < values.Length; j++)
                    {
                        try
                        {
                            if (str.Substring(str.Length - j - 1, 1) == "1")
                            {
                                values[i * 8 + j] = true;
                            }
                            else
                            {
                                values[i * 8 + j] = false;
                            }
                        }
                        catch (Exception)
                        {
                            values[i * 8 + j] = false;
                        }

                    }
                }
                return true;
            }
            SetLastError("读取数据校验失败");
            return false;
        }
    }

}
