/*
 * Drives a Modbus RTU master over a serial port. The public Read0x01–Write0x10 methods each check
 * that the port is open and discard both serial buffers. Each then builds its request as hex text
 * (slave address, function code, fields, then the CRC from caclCRC), sends it through WriteData,
 * and reads a reply of a fixed expected length through ReadData and ReadDate. A reply of the wrong
 * length goes to ErrorCodeParse; a reply of the right length must pass checkCRC before its data
 * bytes are unpacked into the caller's array. Steps record their outcome in errorStatusMessage,
 * which holds only the latest message, and OpenPort must succeed before any exchange.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading.Tasks;

namespace SharpExModule
{
    /// <summary>
    /// 主站RTU
    /// </summary>
    public class Ex_ModbusMasterRTU
    {
        /// <summary>
        /// 数据接收事件
        /// </summary>
        public event Action<byte, byte[]> OutMessage;

        /// <summary>
        /// 串口通讯
        /// </summary>
        SerialPort Com;

        /// <summary>
        /// 数据读取超时
        /// </summary>
        int DataReadTimeout = 500;

        /// <summary>
        /// 错误状态信息
        /// </summary>
        public string errorStatusMessage = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public Ex_ModbusMasterRTU()
        {
            // The port is created unconfigured here; name, speed, framing and timeouts are applied
            // only by OpenPort.
            Com = new SerialPort();
            DataReadTimeout = 500;  //数据读取超时，可以通过SetDataReadTimeout方法进行设置
            errorStatusMessage = "";//错误信息
        }

        /// <summary>
        /// 设置数据读取超时
        /// </summary>
        public void SetDataReadTimeout(int Timeout)
        {
            // Value in milliseconds used as the timeOut of every ReadData call in the
            // function-code methods; it does not change the port's own 1000 ms ReadTimeout, which
            // bounds each single byte read.
            DataReadTimeout = Timeout;
        }

        /// <summary>
        /// 设置错误信息
        /// </summary>
        /// <param name="str">错误信息</param>
        void SetErrorStatusMessage(string str)
        {
            // Overwrites rather than appends, so after a multi-step call only the last message set
            // remains.
            errorStatusMessage = str;
        }

        /// <summary>
        /// 打开端口
        /// </summary>
        public bool OpenPort(string portName, int baudRate, Parity parity, int databits, StopBits stopBits)
        {
            // An already open port is reported as success without applying the new settings;
            // ClosePort has to run first for them to take effect.
            if (Com.IsOpen) return true;
            try
            {
                Com.PortName = portName;        //串口名称
                Com.BaudRate = baudRate;        //波特率
                Com.Parity = parity;            //检验位
                Com.DataBits = databits;        //数据位
                Com.StopBits = stopBits;        //停止位
                // Fixed 1000 ms limits per port operation; ReadDate relies on ReadByte throwing
                // after this wait when no byte arrives.
                Com.ReadTimeout = 1000;    //读数据超时
                Com.WriteTimeout = 1000;   //写数据超时
                Com.Open();                     //打开端口

                SetErrorStatusMessage("客户端(串口)->打开端口");
            }
            catch (Exception e)
            {
                SetErrorStatusMessage("客户端(串口)->打开端口出错->" + e.Message);
                // On failure the port stays closed and the exception text is kept in
                // errorStatusMessage, so the return value must be checked before any exchange.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 关闭端口
        /// </summary>
        /// <returns></returns>
        public bool ClosePort()
        {
            // Closing an already closed port returns true and leaves the message unchanged.
            if (Com.IsOpen)
            {
                try
                {
                    Com.Close();
                    SetErrorStatusMessage("客户端(串口)->关闭端口");
                }
                catch (Exception e)
                {
                    SetErrorStatusMessage("客户端(串口)->关闭端口出错->" + e.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 读取数据（字节）
        /// </summary>
        public byte[] ReadDateToEnd()
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->读取数据出错->端口未打开");
                return new byte[0];
            }
            // Takes a snapshot of the bytes the driver has already buffered and does not wait, so
            // a reply still arriving is cut short and an idle port gives a zero-length array.
            byte[] buffer = new byte[Com.BytesToRead];      //读取全部缓冲区
            Com.Read(buffer, 0, buffer.Length);
            return buffer;             //读取通讯的所有字节
        }

        /// <summary>
        /// 读取数据（字节）
        /// </summary>
        /// <param name="byteCount">字节数量</param>
        /// <param name="timeOut">超时</param>
        public byte[] ReadDate(int byteCount, int timeOut)
        {
            // Collects bytes one at a time until byteCount is reached or timeOut milliseconds have
            // passed, and returns whatever arrived, so callers must compare the length themselves.
            List<byte> buffer = new List<byte>();

            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->读取数据出错->端口未打开");
                return new byte[0];
            }
            while (buffer.Count < byteCount)   //数据不足时继续读取
            {
                try
                {
                    // ReadByte blocks for up to the port ReadTimeout (1000 ms from OpenPort) and
                    // then throws; the exception is swallowed and the elapsed check below decides
                    // whether to keep waiting.
                    buffer.Add((byte)Com.ReadByte());
                }
                catch (Exception)
                {
                }

                // The check runs only after a byte read returns or times out, so the wait can
                // exceed timeOut: with timeOut 500 and a silent slave, the first ReadByte blocks
                // about 1000 ms, the check then sees more than 500 ms and an empty array is
                // returned.
                if (sw.Elapsed.TotalMilliseconds >= timeOut)
                {
                    SetErrorStatusMessage("客户端(串口)->读取数据出错->超时");
                    break; //超时直接退出
                }
            }
            sw.Stop();

            return buffer.ToArray();   //读取通讯的所有字节
        }

        /// <summary>
        /// 读取数据（文本）
        /// </summary>
        /// <param name="byteCount">读取字节数</param>
        /// <param name="timeOut">超时[ms]</param>
        public string ReadDateText(int byteCount, int timeOut)
        {
            // The success message is set regardless of how many bytes ReadDate returned, replacing
            // any timeout message it set.
            var hexText = Ex_ModbusHelp.byteArrayToHex(ReadDate(byteCount, timeOut));
            SetErrorStatusMessage("客户端(串口)->读取数据成功->" + hexText);
            return hexText;
        }

        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="data">数据</param>
        public bool WriteLine(string data)
        {
            // Unlike the Write overloads, this clears the last message first, so after a true
            // result errorStatusMessage is empty.
            errorStatusMessage = "";
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->写数据出错->端口未打开");
                return false;
            }
            try
            {
                // SerialPort.WriteLine encodes the text with the port's Encoding and appends its
                // NewLine string.
                Com.WriteLine(data);   //写数据
                return true;
            }
            catch (Exception e)
            {
                SetErrorStatusMessage("客户端(串口)->写数据出错->" + e.Message);
            }
            return false;
        }



        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="data">数据</param>
        public bool Write(string data)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->写数据出错->端口未打开");
                return false;
            }
            try
            {
                // The string is encoded with the port's Encoding and written without a line
                // ending.
                Com.Write(data);   //写数据
                return true;
            }
            catch (Exception e)
            {
                SetErrorStatusMessage("客户端(串口)->写数据出错->" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="buffer">数据</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">长度</param>
        /// <returns></returns>
        public bool Write(byte[] buffer, int offset, int count)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->写数据出错->端口未打开");
                return false;
            }
            try
            {
                // Sends count bytes starting at offset exactly as given; no CRC or framing is
                // added here.
                Com.Write(buffer, offset, count);   //写数据
                return true;
            }
            catch (Exception e)
            {
                SetErrorStatusMessage("客户端(串口)->写数据出错->" + e.Message);
            }
            return false;
        }


        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data">数据</param>
        private bool WriteData(string data)
        {
            // Used by every function-code method to send a request given as hex text, which
            // Ex_ModbusHelp.HexToByteArray turns into bytes before writing.
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->发送数据出错->端口未打开");
                return false;
            }

            try
            {
                var sendData = Ex_ModbusHelp.HexToByteArray(data);   //取得要发送的数据
                Com.Write(sendData, 0, sendData.Length);     //数据写入串口

                // The event fires on a thread-pool task with direction 0 for sent data, so
                // handlers run off the caller's thread and may run after this method has returned.
                Task.Factory.StartNew(() =>
                {
                    //发送数据已完成，相关界面可做相应的反映
                    if (OutMessage != null)
                        OutMessage(0, sendData);
                });

                SetErrorStatusMessage("客户端(串口)->发送数据->发送数据" + data);

                return true;
            }
            catch (Exception e)
            {
                SetErrorStatusMessage("客户端(串口)->发送数据出错->" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="byteCount">数据字节数</param>
        /// <param name="timeOut">超时[ms]</param>
        private byte[] ReadData(int byteCount, int timeOut)
        {
            // Returns exactly what ReadDate collected, short or empty on timeout; the same array
            // goes to OutMessage with direction 1 on a background task, so a handler sees the
            // caller's array.
            var str = ReadDate(byteCount, timeOut);

            //数据接收完成，相关界面可做相应的反映
            Task.Factory.StartNew(() =>
            {
                //触发消息显示事件
                if (OutMessage != null)
                    OutMessage(1, str);
            });

            return str;
        }

        /// <summary>
        /// 清空输入缓冲区
        /// </summary>
        public bool EmptyInputBuffer()
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->清空缓冲区出错->端口未打开");
                return false;
            }
            try
            {
                // Discarding bytes left from an earlier exchange keeps them from being read as the
                // start of the next reply, where they would break the length and CRC checks.
                Com.DiscardInBuffer();
                return true;
            }
            catch (Exception e)
            {
                SetErrorStatusMessage("客户端(串口)->清空缓冲区失败->" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 清空输出缓冲区
        /// </summary>
        /// <returns></returns>
        public bool EmptyOutputBuffer()
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->清空缓冲区出错->端口未打开");
                return false;
            }

            try
            {
                // Drops bytes queued but not yet sent, so leftover output cannot go out ahead of
                // the new request.
                Com.DiscardOutBuffer();
                return true;
            }
            catch (Exception e)
            {
                SetErrorStatusMessage("客户端(串口)->清空缓冲区失败->" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 异常代码解析
        /// </summary>
        /// <param name="Address">地址</param>
        /// <param name="buffer">读取到的字符串</param>
        private void ErrorCodeParse(byte Address, byte[] buffer)
        {
            // A Modbus exception reply is five bytes: address, function code with the high bit
            // set, exception code and two CRC bytes; any other length is ignored here.
            if (buffer.Length != 5) return;
            string errorMess = "";
            // A reply from a different slave address is noted, but parsing continues and the
            // message is replaced at the end.
            if (buffer.Length != 0 && buffer[0] != Address)
            {
                SetErrorStatusMessage("客户端(串口)->数据地址->错误响应的地址");
            }

            if (buffer.Length > 2)
            {
                // Byte 2 is the exception code; a code not listed, such as 07, leaves the reason
                // empty. Example: reply 01 83 02 plus CRC picks the illegal data address text.
                switch (Ex_ModbusHelp.longToHex(buffer[2]))
                {
                    case "01": errorMess = "非法的功能码"; break;
                    case "02": errorMess = "非法的数据地址"; break;
                    case "03": errorMess = "非法的数据值"; break;
                    case "04": errorMess = "从机设备故障"; break;
                    case "05": errorMess = "确认（从机已经接受请求，但处理需要一段时间）"; break;
                    case "06": errorMess = "从机设备忙"; break;
                    case "08": errorMess = "存储奇偶性差错"; break;
                    case "0A": errorMess = "不可用网关路径"; break;
                    case "0B": errorMess = "网关目标设备响应失败"; break;
                }
            }

            string errorcode = "";
            if (buffer.Length > 1)
            {
                // Byte 1 is the request function code plus 0x80, so 0x83 answers a 0x03 read and
                // 0x90 a 0x10 write.
                switch (Ex_ModbusHelp.longToHex(buffer[1]))
                {
                    case "81": errorcode = "读线圈、离散量异常码(功能码为81)"; break;
                    case "82": errorcode = "读线圈、离散量异常码(功能码为82)"; break;
                    case "83": errorcode = "读保持寄存器、读输入寄存器异常码(功能码为83)"; break;
                    case "84": errorcode = "读保持寄存器、读输入寄存器异常码(功能码为84)"; break;
                    case "85": errorcode = "写线圈异常码"; break;
                    case "86": errorcode = "写保持寄存器异常码"; break;
                    case "8F": errorcode = "写多个线圈异常码"; break;
                    case "90": errorcode = "写多个寄存器异常码"; break;
                }
            }

            SetErrorStatusMessage("客户端(串口)->返回异常->" + errorcode + " 异常原因：" + errorMess);
        }

        /// <summary>
        /// 计算CRC ModbusRTU
        /// </summary>
        /// <param name="data">数据</param>
        public static string caclCRC(string data)
        {
            // Modbus CRC-16: start at 0xFFFF, XOR each byte into the low bits, then shift right
            // eight times, XORing in 0xA001 whenever the bit shifted out was 1.
            ushort crcResult = 0xFFFF;
            byte[] result = new byte[2];

            byte[] pDataArry = Ex_ModbusHelp.HexToByteArray(data);
            // Empty input gives null rather than hex text.
            if (pDataArry.Length == 0)
                return null;

            for (int i = 0; i < pDataArry.Length; i++)
            {
                crcResult = (ushort)(crcResult ^ pDataArry[i]);
                for (int j = 0; j < 8; j++)
                {
                    ushort lsb = (ushort)(crcResult & 0x0001);    //LSB抑或
                    crcResult = (ushort)((crcResult >> 1) & 0x7FFF);
                    if (lsb == 1)
                    {
                        crcResult = (ushort)(crcResult ^ 0xA001);
                    }
                }
            }
            // The low byte goes first, as RTU frames carry it: for bytes 01 03 00 00 00 01 the CRC
            // is 0x0A84, so result holds 84 then 0A.
            result[1] = (byte)((crcResult >> 8) & 0x00FF);
            result[0] = (byte)(crcResult & 0x00FF);

            return Ex_ModbusHelp.byteArrayToHex(result);
        }

        /// <summary>
        /// 校验CRC ModbusRTU
        /// </summary>
        /// <param name="data">数据</param>
        public static bool checkCRC(string data)
        {
            // Spaces are removed so spaced and unspaced hex text both work; the whole frame
            // including its CRC is expected.
            string newdata = data.Replace(" ", "").Trim();
            // Fewer than five characters cannot hold the four CRC characters plus any data.
            if (newdata.Length < 5) return false;
            // The last four characters are the two received CRC bytes, upper-cased and compared as
            // text with the CRC recomputed over everything before them.
            string checkCRCReceive = newdata.Substring(newdata.Length - 4, 4).ToUpper();
            string checkCRCCalc = caclCRC(newdata.Substring(0, newdata.Length - 4));
            if (checkCRCReceive == checkCRCCalc)
                return true;
            return false;
        }

        /// <summary>
        /// 读输出线圈 0x01
        /// </summary>
        /// <param name="address">从站地址</param>
        /// <param name="start">寄存器起始地址</param>
        /// <param name="values">寄存器数组</param>
        public bool Read0x01(byte address, ushort start, ref bool[] values)
        {
            // values.Length sets how many coils are requested, and the array is filled in place.
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->读输出线圈出错->端口未打开");
                return false;
            }

            EmptyInputBuffer();  //清空输入缓冲区
            EmptyOutputBuffer();  //清空输出缓冲区   

            // Request: slave address, 01, start address as four hex digits (two bytes), coil count
            // as four hex digits, then the CRC.
            string Data = Ex_ModbusHelp.byteToHex(address) + "01" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            // Coils are packed eight per byte, so byteCount is the count rounded up: 10 coils need
            // 2 bytes.
            uint byteCount = (uint)(values.Length % 8 == 0 ? values.Length / 8 : (values.Length / 8) + 1);

            Data += caclCRC(Data);
            WriteData(Data);
            // Expected reply: address, function, byte count, byteCount data bytes and two CRC
            // bytes, so 10 coils expect 7 bytes.
            byte[] buffer = ReadData(5 + (int)byteCount, DataReadTimeout);
            if (buffer.Length != 5 + byteCount)
            {
                // A five-byte reply has the shape of an exception response, which ErrorCodeParse
                // decodes before the length message is set.
                ErrorCodeParse(address, buffer);
                SetErrorStatusMessage("客户端(串口)->读输出线圈出错->错误数据长度" + (5 + (int)byteCount).ToString() + "!=" + buffer.Length);
                return false;
            }

            // The CRC is checked over the whole reply, with its own two CRC bytes at the end.
            if (!checkCRC(Ex_ModbusHelp.byteArrayToHex(buffer)))
            {
                SetErrorStatusMessage("客户端(串口)->读输出线圈出错->校验错误");
                return false;
            }

            // Data bytes start at index 3; p always equals i and counts data bytes.
            int p = 0;
            for (int i = 0; i < buffer.Length - 5; i++)
            {
                // Padded to eight digits, so the high zero bits are written too; the t bound ignores
                // padding bits in the last byte.
                string bits = Convert.ToString(buffer[i + 3], 2).PadLeft(8, '0');
                for (int t = 0; t < bits.Length && p * 8 + t < values.Length; t++)
                {
                    try
                    {
                        // Character t from the right is bit t of the byte, so the first value
                        // takes the least significant bit: byte 0x05 gives true, false, true, then
                        // false for the rest.
                        if (bits.Substring(bits.Length - t - 1, 1) == "1")
                        {
                            values[p * 8 + t] = true;
                        }
                        else
                        {
                            values[p * 8 + t] = false;
                        }
                    }
                    catch (Exception)
                    {
                        values[p * 8 + t] = false;
                    }
                }
                p++;
            }

            return true;
        }

        /// <summary>
        /// 读离散量输入 0x02
        /// </summary>
        public bool Read0x02(byte address, ushort start, ref bool[] values)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->读离散量输入出错->端口未打开");
                return false;
            }

            EmptyInputBuffer();  //清空输入缓冲区
            EmptyOutputBuffer();  //清空输出缓冲区    

            // Same exchange and bit unpacking as Read0x01, with function code 02 for discrete
            // inputs.
            string Data = Ex_ModbusHelp.byteToHex(address) + "02" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            uint byteCount = (uint)(values.Length % 8 == 0 ? values.Length / 8 : (values.Length / 8) + 1);

            Data += caclCRC(Data);
            WriteData(Data);
            byte[] buffer = ReadData(5 + (int)byteCount, DataReadTimeout);
            if (buffer.Length != 5 + byteCount)
            {
                ErrorCodeParse(address, buffer);
                SetErrorStatusMessage("客户端(串口)->读离散量输入出错->错误数据长度" + (5 + (int)byteCount).ToString() + "!=" + buffer.Length);
                return false;
            }

            if (!checkCRC(Ex_ModbusHelp.byteArrayToHex(buffer)))
            {
                SetErrorStatusMessage("客户端(串口)->读离散量输入出错->校验错误");
                return false;
            }

            int p = 0;
            for (int i = 0; i < buffer.Length - 5; i++)
            {
                string bits = Convert.ToString(buffer[i + 3], 2).PadLeft(8, '0');
                for (int t = 0; t < bits.Length && p * 8 + t < values.Length; t++)
                {
                    try
                    {
                        if (bits.Substring(bits.Length - t - 1, 1) == "1")
                        {
                            values[p * 8 + t] = true;
                        }
                        else
                        {
                            values[p * 8 + t] = false;
                        }
                    }
                    catch (Exception)
                    {
                        values[p * 8 + t] = false;
                    }
                }
                p++;
            }
            return true;
        }

        /// <summary>
        /// 读保持寄存器 0x03
        /// </summary>
        public bool Read0x03(byte address, ushort start, ref long[] values)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->读保持寄存器出错->端口未打开");
                return false;
            }

            EmptyInputBuffer();  //清空输入缓冲区
            EmptyOutputBuffer();  //清空输出缓冲区   

            // Request layout as in Read0x01 with function 03; each register comes back as two
            // bytes, so n registers expect 5 + 2n bytes, e.g. 3 registers expect 11.
            string Data = Ex_ModbusHelp.byteToHex(address) + "03" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);

            Data += caclCRC(Data);
            WriteData(Data);
            byte[] buffer = ReadData(5 + 2 * values.Length, DataReadTimeout);
            if (buffer.Length != 5 + 2 * values.Length)
            {
                ErrorCodeParse(address, buffer);
                SetErrorStatusMessage("客户端(串口)->读保持寄存器出错->错误数据长度" + (5 + 2 * values.Length).ToString() + "!=" + buffer.Length);
                return false;
            }

            if (!checkCRC(Ex_ModbusHelp.byteArrayToHex(buffer)))
            {
                SetErrorStatusMessage("客户端(串口)->读保持寄存器出错->校验错误");
                return false;
            }

            for (int i = 0; i < (buffer.Length - 5) / 2; i++)
            {
                // Register i is data bytes 3+2i and 4+2i joined high byte first through hex text,
                // so register 1 comes from buffer[5] and buffer[6].
                values[i] = Ex_ModbusHelp.HexToLong(Ex_ModbusHelp.byteArrayToHex(new byte[] { buffer[2 * i + 3], buffer[2 * i + 4] }));
            }
            return true;
        }

        /// <summary>
        /// 读输入寄存器 0x04
        /// </summary>
        public bool Read0x04(byte address, ushort start, ref long[] values)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->读输入寄存器出错->端口未打开");
                return false;
            }

            EmptyInputBuffer();  //清空输入缓冲区
            EmptyOutputBuffer();  //清空输出缓冲区   

            // Same as Read0x03 except function code 04 for input registers.
            string Data = Ex_ModbusHelp.byteToHex(address) + "04" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);

            Data += caclCRC(Data);
            WriteData(Data);
            byte[] buffer = ReadData(5 + 2 * values.Length, DataReadTimeout);
            if (buffer.Length != 5 + 2 * values.Length)
            {
                ErrorCodeParse(address, buffer);
                SetErrorStatusMessage("客户端(串口)->读输入寄存器出错->错误数据长度" + (5 + 2 * values.Length).ToString() + "!=" + buffer.Length);
                return false;
            }

            if (!checkCRC(Ex_ModbusHelp.byteArrayToHex(buffer)))
            {
                SetErrorStatusMessage("客户端(串口)->读输入寄存器出错->校验错误");
                return false;
            }

            for (int i = 0; i < (buffer.Length - 5) / 2; i++)
            {
                values[i] = Ex_ModbusHelp.HexToLong(Ex_ModbusHelp.byteArrayToHex(new byte[] { buffer[2 * i + 3], buffer[2 * i + 4] }));
            }
            return true;
        }

        /// <summary>
        /// 写输出线圈 0x05
        /// </summary>
        public bool Write0x05(byte address, ushort start, bool value)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->写输出线圈出错->端口未打开");
                return false;
            }

            EmptyInputBuffer();  //清空输入缓冲区
            EmptyOutputBuffer();  //清空输出缓冲区   

            // A single coil is written as FF00 for on and 0000 for off; the slave answers by
            // echoing the eight-byte request.
            string Data = Ex_ModbusHelp.byteToHex(address) + "05" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(value ? 0xFF00 : 0, 4);
            Data += caclCRC(Data);
            WriteData(Data);
            byte[] buffer = ReadData(8, DataReadTimeout);
            if (buffer.Length != 8)
            {
                ErrorCodeParse(address, buffer);
                SetErrorStatusMessage("客户端(串口)->写输出线圈出错->错误数据长度" + (8).ToString() + "!=" + buffer.Length);
                return false;
            }

            if (!checkCRC(Ex_ModbusHelp.byteArrayToHex(buffer)))
            {
                SetErrorStatusMessage("客户端(串口)->写输出线圈出错->校验错误");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 写保持寄存器 0x06
        /// </summary>
        public bool Write0x06(byte address, ushort start, long value)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->写保持寄存器出错->端口未打开");
                return false;
            }

            EmptyInputBuffer();  //清空输入缓冲区
            EmptyOutputBuffer();  //清空输出缓冲区   

            // The value is written as four hex digits; the reply is again an eight-byte echo of
            // address, function, register address and value.
            string Data = Ex_ModbusHelp.byteToHex(address) + "06" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(value, 4);

            Data += caclCRC(Data);
            WriteData(Data);
            byte[] buffer = ReadData(8, DataReadTimeout);
            if (buffer.Length != 8)
            {
                ErrorCodeParse(address, buffer);
                SetErrorStatusMessage("客户端(串口)->写保持寄存器出错->错误数据长度" + (8).ToString() + "!=" + buffer.Length);
                return false;
            }

            if (!checkCRC(Ex_ModbusHelp.byteArrayToHex(buffer)))
            {
                SetErrorStatusMessage("客户端(串口)->写保持寄存器出错->校验错误");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 写多个线圈 0x0F
        /// </summary>
        public bool Write0x0F(byte address, ushort start, bool[] values)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->写多个线圈出错->端口未打开");
                return false;
            }

            EmptyInputBuffer();  //清空输入缓冲区
            EmptyOutputBuffer();  //清空输出缓冲区   

            string Data = Ex_ModbusHelp.byteToHex(address) + "0F" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            // Byte count as in Read0x01: 10 coils need 2 bytes, written as one hex byte after the
            // coil count.
            uint byteCount = (uint)(values.Length % 8 == 0 ? values.Length / 8 : (values.Length / 8) + 1);
            Data += Ex_ModbusHelp.longToHex(byteCount, 2);

            String str = "";
            // Runs one step past the end so the last group is flushed; each value is prepended to
            // str, so the first coil lands in the lowest bit: true, false, true builds "101",
            // written as 05.
            for (int i = 0; i <= values.Length; i++)
            {
                // A full group of 8 bits is emitted before the next bit is added. The last group,
                // full or not, is left to the final step below, so it is emitted only once.
                if (i % 8 == 0 && str != "" && i < values.Length)
                {
                    Data += Ex_ModbusHelp.longToHex(Convert.ToInt32(str, 2), 2);
                    str = "";
                }
                if (i >= values.Length)
                {
                    // str is empty here only when values is empty; a single zero byte is then
                    // written.
                    if (str == "")
                    {
                        str = "0";
                    }
                    Data += Ex_ModbusHelp.longToHex(Convert.ToInt32(str, 2), 2);
                    break;
                }
                str = (values[i] ? "1" : "0") + str;
            }
            Data += caclCRC(Data);
            WriteData(Data);
            byte[] buffer = ReadData(8, DataReadTimeout);
            if (buffer.Length != 8)
            {
                ErrorCodeParse(address, buffer);
                SetErrorStatusMessage("客户端(串口)->写多个线圈出错->错误数据长度" + (8).ToString() + "!=" + buffer.Length);
                return false;
            }

            if (!checkCRC(Ex_ModbusHelp.byteArrayToHex(buffer)))
            {
                SetErrorStatusMessage("客户端(串口)->写多个线圈出错->校验错误");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 写多个寄存器 0x10
        /// </summary>
        public bool Write0x10(byte address, ushort start, long[] values)
        {
            if (!Com.IsOpen)
            {
                SetErrorStatusMessage("客户端(串口)->写多个寄存器出错->端口未打开");
                return false;
            }

            EmptyInputBuffer();  //清空输入缓冲区
            EmptyOutputBuffer();  //清空输出缓冲区   

            string Data = Ex_ModbusHelp.byteToHex(address) + "10" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            // Byte count is two per register: 3 registers give 06, followed by each value as four
            // hex digits.
            Data += Ex_ModbusHelp.longToHex(values.Length * 2, 2);
            for (int i = 0; i < values.Length; i++)
            {
                Data += Ex_ModbusHelp.longToHex(values[i], 4);
            }
            Data += caclCRC(Data);
            WriteData(Data);
            // The reply to a multiple write is eight bytes: address, function, start address,
            // quantity and CRC.
            byte[] buffer = ReadData(8, DataReadTimeout);
            if (buffer.Length != 8)
            {
                ErrorCodeParse(address, buffer);
                SetErrorStatusMessage("客户端(串口)->写多个寄存器出错->错误数据长度" + (8).ToString() + "!=" + buffer.Length);
                return false;
            }

            if (!checkCRC(Ex_ModbusHelp.byteArrayToHex(buffer)))
            {
                SetErrorStatusMessage("客户端(串口)->写多个寄存器出错->校验错误");
                return false;
            }
            return true;
        }
    }
}
