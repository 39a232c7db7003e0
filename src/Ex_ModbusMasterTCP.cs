/*
 * Acts as a Modbus TCP client for one slave device. It opens a TCP socket, runs a background
 * receive thread, and offers one request method per supported function code (01, 02, 03, 04, 05,
 * 06, 0F, 10), plus raw send and read helpers. A connect call must come first, because every
 * request returns false while connStatus_ is Fail. Each request builds the whole frame as hex text
 * (reqTag, a length field, the unit address, the function code and the data), sends it through
 * ModbusWrite, and then has ReadDate pull the expected reply length from the list that the receive
 * thread fills under threadLock. The reply is checked for length and leading tag bytes before
 * values are decoded into the caller's array. Every request first empties that shared list, so two
 * requests running at the same time would take bytes from each other's replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.Diagnostics;

namespace SharpExModule
{
    /// <summary>
    /// Modbus TCP master over a single socket. A background thread appends every received byte to
    /// recDataByteArray. Each request method clears that buffer, sends one frame, then pulls back
    /// exactly the reply length it expects. Status and error text go to errorStatusMessage rather
    /// than being thrown.
    /// </summary>
    public class Ex_ModbusMasterTCP
    {
        /// <summary>
        /// Only Fail makes the request and send methods refuse; Connecting and Success both let
        /// them go ahead.
        /// </summary>
        public enum ConnStatus
        {
            Connecting,
            Success,
            Fail
        }

        /// <summary>
        /// Starts at Fail, so nothing can be sent before a connect call succeeds.
        /// </summary>
        private ConnStatus connStatus_ = ConnStatus.Fail;

        public ConnStatus connStatus
        {
            get
            {
                return this.connStatus_;
            }
        }

        /// <summary>
        /// Set by both connect methods and parsed by connBody with IPAddress.Parse into an endpoint
        /// for an IPv4 socket, so it must be a numeric IPv4 address; a host name makes Parse throw
        /// and the connection ends as Fail.
        /// </summary>
        private string slaveIp = "";

        private int slavePort = 0;

        /// <summary>
        /// The current receive thread; it is replaced on each successful connect and aborted by
        /// CloseSlave.
        /// </summary>
        private Thread threadRecData = null;

        /// <summary>
        /// Bytes received but not yet consumed. The receive thread appends to it, ReadDate takes
        /// from its front, and it is cleared before each request; every access holds threadLock.
        /// </summary>
        private List<byte> recDataByteArray = new List<byte>();

        private object threadLock = new object();

        private Socket connectSocket = null;

        /// <summary>
        /// The first four bytes of every request frame. Only the first two are compared against
        /// each reply by checkRecHead, and the last two stay zero. Its Length (4) also enters every
        /// expected reply length, e.g. reqTag.Length + 8 = 12 for the single and multiple writes.
        /// </summary>
        private byte[] reqTag = { 0x01, 0x01, 0x00, 0x00 };  //requestTag

        /// <summary>
        /// Milliseconds each request method lets ReadDate wait for its reply.
        /// </summary>
        private int dataReadTimeout = 500;

        /// <summary>
        /// Holds only the latest status text. Every call that sets it overwrites the previous text,
        /// success messages included, so read it right after the call of interest.
        /// </summary>
        public string errorStatusMessage = "";


        /// <summary>
        /// Keeps the default tag bytes 01 01 00 00.
        /// </summary>
        public Ex_ModbusMasterTCP()
        {

        }

        /// <summary>
        /// Only the first two tag bytes can be set, and they are the ones every reply must echo to
        /// pass checkRecHead.
        /// </summary>
        public Ex_ModbusMasterTCP(byte reqTagHi, byte reqTagLo)  //set requestTag
        {
            reqTag[0] = reqTagHi;
            reqTag[1] = reqTagLo;
        }

        /// <summary>
        /// Applies to later requests. With zero or less, ReadDate's elapsed-time check is true on
        /// the first pass, so it returns after taking at most one byte.
        /// </summary>
        public void SetDataReadTimeout(int Timeout)
        {
            this.dataReadTimeout = Timeout;
        }

        private void SetErrorStatus(string mess)
        {
            this.errorStatusMessage = mess;
        }

        /// <summary>
        /// ConnSlaveSync
        /// </summary>
        public ConnStatus ConnSlaveSync(string ip, int port)
        {
            // Address and port are stored even when already connected, but an existing Success
            // connection is returned unchanged, so a new address only takes effect after
            // CloseSlave. Otherwise connBody runs on the calling thread and blocks until Connect
            // succeeds or throws.
            slaveIp = ip;
            slavePort = port;
            if (connStatus_ == ConnStatus.Success)
            {
                return connStatus_;
            }

            connBody();
            return connStatus_;
        }

        /// <summary>
        /// ConnSlaveASync
        /// </summary>
        public void ConnSlaveASync(string ip, int port)
        {
            // Stores address and port under the same rule as ConnSlaveSync, but returns without
            // waiting for the connection.
            slaveIp = ip;
            slavePort = port;
            if (connStatus_ == ConnStatus.Success)
            {
                return;
            }
            // The result is only visible later, through connStatus and errorStatusMessage.
            Thread thr = new Thread(connBody);
            // Set before the thread starts, so a caller polling connStatus right after this call
            // sees Connecting rather than the earlier Fail.
            connStatus_ = ConnStatus.Connecting;
            thr.Start();
        }

        /// <summary>
        /// Both connect methods use this. It creates a fresh IPv4 TCP socket each time and, on
        /// success, replaces the receive thread. Any exception on that path, such as a bad address
        /// text or a refused connection, lands in the catch, which sets Fail and records the
        /// message.
        /// </summary>
        private void connBody()
        {
            if (connStatus_ == ConnStatus.Success)
            {
                return;
            }
            connStatus_ = ConnStatus.Connecting;
            try
            {
                connectSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                connectSocket.Connect(new IPEndPoint(IPAddress.Parse(slaveIp), slavePort));

                try
                {
                    // On the first connection threadRecData is still null, so this call throws and
                    // the empty catch ignores it.
                    threadRecData.Abort();  //abort the receive thread 
                }
                catch (Exception)
                {
                }

                threadRecData = new Thread(readRecDataThreadFun);
                // Dropping bytes left from an earlier connection keeps them from being read as the
                // first reply on this one.
                lock (threadLock)                      //important,prevent data reading interference
                {
                    recDataByteArray.Clear();
                }
                // A background thread does not keep the process running once the foreground
                // threads end.
                threadRecData.IsBackground = true;

                // Success must be set before Start. The receive loop only runs while connStatus_
                // is Success, so a thread started first could see Connecting and exit at once.
                connStatus_ = ConnStatus.Success;
                threadRecData.Start();

                this.SetErrorStatus("slave connection success.");
            }
            catch (Exception ex)
            {
                try
                {
                    // connectSocket may be null here if the Socket constructor threw on a first
                    // attempt, so the close sits in its own try.
                    connectSocket.Close();
                }
                catch (Exception)
                {
                }
                connStatus_ = ConnStatus.Fail;
                this.SetErrorStatus("slave connection failed.Error info:" + ex.Message);
            }
        }

        /// <summary>
        /// CloseSlave
        /// </summary>
        public bool CloseSlave()
        {
            // Fail already counts as closed and returns true without touching the socket; a
            // Connecting state goes through the full close.
            if (connStatus_ == ConnStatus.Fail)
            {
                return true;
            }
            try
            {
                // Fail is set before the socket is closed, so the receive loop stops on its next
                // status check. Closing also makes a blocked Receive throw, and that thread's call
                // back into this method then returns at the Fail check above.
                connStatus_ = ConnStatus.Fail;
                connectSocket.Close();
                threadRecData.Abort();

                lock (threadLock)
                {
                    recDataByteArray.Clear();
                }
                this.SetErrorStatus("slave was closed");
                return true;
            }
            catch (Exception)
            {
            }
            // Reached only when a step in the try threw. connStatus_ is already Fail by then, but
            // the buffer may not have been cleared.
            return false;
        }

        /// <summary>
        /// Receive loop. Runs until the status leaves Success. Receive returning 0 means the peer
        /// closed the connection, and a receive exception means the connection failed or was
        /// closed: either way CloseSlave closes the socket and sets the status to Fail.
        /// </summary>
        private void readRecDataThreadFun()
        {
            // A 2 MiB scratch array reused for every Receive; data larger than one Receive returns
            // arrives over several passes.
            byte[] recBufferArray = new byte[1024 * 1024 * 2];
            int recLength = 0;
            while (connStatus_ == ConnStatus.Success)
            {
                try
                {
                    // Blocks until data arrives or the socket is closed.
                    recLength = connectSocket.Receive(recBufferArray);
                    if (recLength == 0)       //the connection has been closed
                    {
                        this.CloseSlave();
                        break;
                    }
                    lock (threadLock)         //to prevent reading interference
                    {
                        // recLength, the count this Receive wrote, is passed with the buffer
                        // because the rest of the reused array holds bytes from earlier passes.
                        recDataByteArray.AddRange(Ex_Byte.GetByteArrayLeft(recBufferArray, recLength));
                    }
                }
                catch (Exception)
                {
                    this.CloseSlave();
                    // CloseSlave has set Fail, so the loop ends after this pause.
                    Thread.Sleep(15);
                }
            }
            // Runs on every exit from the loop, so it replaces the "slave was closed" text that
            // CloseSlave set.
            this.SetErrorStatus("slave connection has been closed");
        }

        /// <summary>
        /// Only a reply of exactly 9 bytes is interpreted; any other length returns without
        /// touching the status. Bytes 7 and 8 are each turned into hex text by
        /// Ex_ModbusHelp.longToHex and matched against fixed single-character cases, and a value
        /// with no case leaves its part of the message empty. Each caller then sets its own length
        /// message right after this, which replaces the text set here.
        /// </summary>
        private void readError(byte requestNumber, byte[] errorStateBuffer)
        {
            if (errorStateBuffer.Length != 9)
                return;

            string errorStay = "";
            // Byte 6 follows the four tag bytes and two length bytes, and it is compared with the
            // unit address the request used.
            if (errorStateBuffer[6] != requestNumber)
            {
                this.SetErrorStatus("slave mismatch in the request is found.");
            }
            if (errorStateBuffer.Length > 7)              //the error code.
            {
                string errorCode = Ex_ModbusHelp.longToHex(errorStateBuffer[7]);
                switch (errorCode)
                {
                    case "1":
                        errorStay = "the slave does not support the localized function code.";
                        break;
                    case "2":
                        errorStay = "the address exceeds the data range supported by the slave.";
                        break;
                    case "3":
                        errorStay = "the slave for the function supports or cannot complete the request.";
                        break;
                    case "4":
                        errorStay = "some errors occur while the slave performs the request.";
                        break;
                    case "5":
                        errorStay = "read from slave timeout.";
                        break;
                    case "6":
                        errorStay = "slave device is busy.";
                        break;
                    case "7":
                        errorStay = "negative response.";
                        break;
                    case "8":
                        errorStay = "slave memory valid.";
                        break;
                }
            }
            string errorLen = "";
            if (errorStateBuffer.Length > 8)              //the error length.
            {
                string errorCode = Ex_ModbusHelp.longToHex(errorStateBuffer[8]);
                switch (errorCode)
                {
                    case "1":
                        errorLen = "the function code is not legal.";
                        break;
                    case "2":
                        errorLen = "sending a slave address is not legal";
                        break;
                    case "3":
                        errorLen = "send data is not legal.";
                        break;
                    case "A":
                        errorLen = "wrong Ethernet protocol format.";
                        break;
                    case "B":
                        errorLen = "data length is beyond the size of the internal data buffer.";
                        break;
                    case "C":
                        errorLen = "parsing error.";
                        break;
                    case "D":
                        errorLen = "no available networking resources.";
                        break;
                    case "E":
                        errorLen = "IP module's network interface abnormal.";
                        break;
                    case "F":
                        errorLen = "IP module TCP connection setup failed.";
                        break;
                }
            }
            this.SetErrorStatus("an error was receive from slave,error type:" + errorStay + ".  Error length:" + errorLen);
        }

        /// <summary>
        /// Passes only replies longer than six bytes whose first two bytes equal reqTag[0] and
        /// reqTag[1]. Tag bytes 2 and 3 and the function code are not compared, so with the default
        /// tag any reply starting 01 01 passes.
        /// </summary>
        private bool checkRecHead(byte[] recData)
        {
            if (recData.Length <= 6)
                return false;
            if (recData[0] != this.reqTag[0] || recData[1] != this.reqTag[1])   //reqTag：requestTag
                return false;
            return true;
        }

        /// <summary>
        /// Returns false only when the status is Fail or Clear throws. Every request calls it
        /// first, so bytes from earlier replies or unrequested data are not taken as its reply.
        /// </summary>
        public bool EmptyRecBuffer()
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("empty receive buffer error,modbus unconnect.");
                return false;
            }
            try
            {
                lock (threadLock)
                {
                    recDataByteArray.Clear();
                }
                return true;
            }
            catch (Exception ex)
            {
                this.SetErrorStatus("empty receive buffer error,error info:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// data must be hex text with two characters per byte, as the request methods build it, and
        /// HexToByteArray turns it into the bytes sent. Returns true only when Send reports the
        /// whole frame sent; the status text becomes the frame hex before that check, whether it
        /// passes or not.
        /// </summary>
        public bool ModbusWrite(string data)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("modbus-Write error,modbus unconnect.");
                return false;
            }
            try
            {
                byte[] cmdBuffer = Ex_ModbusHelp.HexToByteArray(data);
                int length = this.connectSocket.Send(cmdBuffer);
                this.SetErrorStatus("modbus-Write:" + data);
                if (length == cmdBuffer.Length)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.SetErrorStatus("modbus-Write error,error info:" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Sends the text itself, encoded with Encoding.Default (whose code page depends on the
        /// platform), not parsed as hex. No reply is read here; ReadDateToEnd or ReadDate can
        /// collect one.
        /// </summary>
        public bool Write(string data)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Write0x01 error,modbus unconnect.");
                return false;
            }
            try
            {
                byte[] cmdBuffer = System.Text.Encoding.Default.GetBytes(data);
                int length = this.connectSocket.Send(cmdBuffer);
                return length == cmdBuffer.Length;
            }
            catch (Exception ex)
            {
                this.SetErrorStatus("modbus-sendCmd error,error info:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Copies and empties the list in one locked step, so no byte is both returned and kept. It
        /// returns an empty array without waiting when nothing has arrived.
        /// </summary>
        public byte[] ReadDateToEnd()
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("read error,modbus unconnect.");
                return new byte[0];
            }
            byte[] recData;
            lock (threadLock)
            {
                recData = recDataByteArray.ToArray();
                recDataByteArray.Clear();
            }
            return recData;
        }

        /// <summary>
        /// Moves bytes one at a time from the front of the shared list until byteCount are
        /// collected or timeOut ms have passed, taking the lock again on each pass and not sleeping
        /// between passes. Returns whatever it collected, which may be fewer than byteCount;
        /// callers detect that by comparing lengths. With byteCount 0 the loop never runs and the
        /// result is empty.
        /// </summary>
        public byte[] ReadDate(int byteCount, int timeOut)
        {
            List<byte> tmpArray = new List<byte>();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("read error,modbus unconnect.");
                return new byte[0];
            }
            while (tmpArray.Count < byteCount)
            {
                lock (threadLock)
                {
                    if (recDataByteArray.Count > 0)
                    {
                        tmpArray.Add(recDataByteArray[0]);
                        recDataByteArray.RemoveAt(0);
                    }
                }
                // The time limit counts from the start of the call, not from the last byte
                // received.
                if (sw.Elapsed.TotalMilliseconds >= timeOut) //delayTime setting
                {
                    this.SetErrorStatus("read time out.");
                    break;
                }
            }
            sw.Stop();
            return tmpArray.ToArray();
        }

        /// <summary>
        /// Requests values.Length coils from start. The caller must create the array with the
        /// wanted count, and it is filled in place.
        /// </summary>
        public bool Read0x01(byte address, ushort start, ref bool[] values)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Read0x01 error,modbus unconnect.");
                return false;
            }
            this.EmptyRecBuffer();
            string cmd;
            cmd = Ex_ModbusHelp.byteArrayToHex(this.reqTag) + "0006"; //lenght:6
            cmd += Ex_ModbusHelp.byteToHex(address) + "01" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            // Rounds up to whole bytes: 10 coils gives 10 % 8 = 2, so 10 / 8 + 1 = 2 data bytes,
            // while 16 coils gives exactly 2.
            uint byteCount = (uint)(values.Length % 8 == 0 ? values.Length / 8 : values.Length / 8 + 1);
            this.ModbusWrite(cmd);

            // The 5 covers the two length bytes, the unit, the function code and the byte-count
            // byte. For 10 coils that is 4 + 5 + 2 = 11, the same value as the 9 + byteCount test
            // below.
            byte[] recData = this.ReadDate(this.reqTag.Length + 5 + (int)byteCount, this.dataReadTimeout);
            // A short read after a timeout and a 9-byte exception reply both fail here, and
            // readError only looks at the second.
            if (recData.Length != 9 + (int)byteCount)
            {
                this.readError(address, recData);
                this.SetErrorStatus("read error,the desired length" + string.Format("0x{0:X4}", (this.reqTag.Length + 5 + (int)byteCount)) + " but actual store:" + string.Format("0x{0:X4}", recData.Length));
                return false;
            }
            if (this.checkRecHead(recData) == false)
            {
                this.SetErrorStatus("read error,modbus return data head error.");
                return false;
            }

            // Data starts at byte 9. Each byte becomes an 8-character binary string, and bit j is
            // read from the end of that string, so the lowest bit maps to the lowest coil: byte
            // 0x05 = "00000101" sets values[0] and values[2] true and values[1] false. The bound
            // on j stops at values.Length, so padding bits in the last byte are ignored.
            for (int i = 0; i < recData.Length - 9; i++)
            {
                string tmpBit = Convert.ToString(recData[i + 9], 2).PadLeft(8, '0');
                for (int j = 0; j < tmpBit.Length && i * 8 + j < values.Length; j++)
                {
                    try
                    {
                        if (tmpBit.Substring(tmpBit.Length - j - 1, 1) == "1")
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
        /// <summary>
        /// Same frame, reply length and bit unpacking as Read0x01, with function code 02.
        /// </summary>
        public bool Read0x02(byte address, ushort start, ref bool[] values)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Read0x02 error,modbus unconnect.");
                return false;
            }
            this.EmptyRecBuffer();
            string cmd;
            cmd = Ex_ModbusHelp.byteArrayToHex(this.reqTag) + "0006"; //length:6
            cmd += Ex_ModbusHelp.byteToHex(address) + "02" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            uint byteCount = (uint)(values.Length % 8 == 0 ? values.Length / 8 : values.Length / 8 + 1);
            this.ModbusWrite(cmd);

            byte[] recData = this.ReadDate(this.reqTag.Length + 5 + (int)byteCount, this.dataReadTimeout);
            if (recData.Length != 9 + (int)byteCount)
            {
                this.readError(address, recData);
                this.SetErrorStatus("read error,the desired length" + string.Format("0x{0:X4}", (this.reqTag.Length + 5 + (int)byteCount)) + " but actual store:" + string.Format("0x{0:X4}", recData.Length));
                return false;
            }
            if (this.checkRecHead(recData) == false)
            {
                this.SetErrorStatus("read error,modbus return data head error.");
                return false;
            }

            for (int i = 0; i < recData.Length - 9; i++)
            {
                string tmpBit = Convert.ToString(recData[i + 9], 2).PadLeft(8, '0');
                for (int j = 0; j < tmpBit.Length && i * 8 + j < values.Length; j++)
                {
                    try
                    {
                        if (tmpBit.Substring(tmpBit.Length - j - 1, 1) == "1")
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
        /// <summary>
        /// Asks for values.Length registers. Each register comes back as two bytes, so the expected
        /// reply is 9 + 2 × count, e.g. 3 registers gives 15 bytes.
        /// </summary>
        public bool Read0x03(byte address, ushort start, ref long[] values)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Read0x03 error,modbus unconnect.");
                return false;
            }
            this.EmptyRecBuffer();
            string cmd;
            cmd = Ex_ModbusHelp.byteArrayToHex(this.reqTag) + "0006"; //length:6
            cmd += Ex_ModbusHelp.byteToHex(address) + "03" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            this.ModbusWrite(cmd);

            byte[] recData = this.ReadDate(this.reqTag.Length + 5 + 2 * values.Length, this.dataReadTimeout);
            if (recData.Length != 9 + 2 * values.Length)
            {
                this.readError(address, recData);
                this.SetErrorStatus("read error,the desired length" + string.Format("0x{0:X4}", (this.reqTag.Length + 5 + 2 * values.Length)) + " but actual store:" + string.Format("0x{0:X4}", recData.Length));
                return false;
            }
            if (this.checkRecHead(recData) == false)
            {
                this.SetErrorStatus("read error,modbus return data head error.");
                return false;
            }

            for (int i = 0; i < (recData.Length - 9) / 2; i++)
            {
                // Register i sits at bytes 9 + 2i and 10 + 2i. The two bytes are passed in reply
                // order to byteArrayToHex, and HexToLong converts the hex text.
                values[i] = Ex_ModbusHelp.HexToLong(Ex_ModbusHelp.byteArrayToHex(new byte[] { recData[2 * i + 9], recData[2 * i + 10] }));
            }
            return true;
        }
        /// <summary>
        /// Identical to Read0x03 except for function code 04.
        /// </summary>
        public bool Read0x04(byte address, ushort start, ref long[] values)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Read0x04 error,modbus unconnect.");
                return false;
            }
            this.EmptyRecBuffer();
            string cmd;
            cmd = Ex_ModbusHelp.byteArrayToHex(this.reqTag) + "0006"; //length:6
            cmd += Ex_ModbusHelp.byteToHex(address) + "04" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            this.ModbusWrite(cmd);

            byte[] recData = this.ReadDate(this.reqTag.Length + 5 + 2 * values.Length, this.dataReadTimeout);
            if (recData.Length != 9 + 2 * values.Length)
            {
                this.readError(address, recData);
                this.SetErrorStatus("read error,the desired length" + string.Format("0x{0:X4}", (this.reqTag.Length + 5 + 2 * values.Length)) + " but actual store:" + string.Format("0x{0:X4}", recData.Length));
                return false;
            }
            if (this.checkRecHead(recData) == false)
            {
                this.SetErrorStatus("read error,modbus return data head error.");
                return false;
            }

            for (int i = 0; i < (recData.Length - 9) / 2; i++)
            {
                values[i] = Ex_ModbusHelp.HexToLong(Ex_ModbusHelp.byteArrayToHex(new byte[] { recData[2 * i + 9], recData[2 * i + 10] }));
            }
            return true;
        }

        /// <summary>
        /// true is sent as 0xFF00 and false as 0x0000 in the value field. The reply must be 12
        /// bytes: 7 header bytes, the function code, 2 address bytes and 2 value bytes. Only its
        /// length and first two bytes are checked, not the echoed address or value.
        /// </summary>
        public bool Write0x05(byte address, ushort start, bool value)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Write0x05 error,modbus unconnect.");
                return false;
            }
            this.EmptyRecBuffer();
            string cmd;
            cmd = Ex_ModbusHelp.byteArrayToHex(this.reqTag) + "0006"; //length:6
            cmd += Ex_ModbusHelp.byteToHex(address) + "05" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(value ? 0xFF00 : 0x0000, 4);
            this.ModbusWrite(cmd);

            byte[] recData = this.ReadDate(this.reqTag.Length + 8, this.dataReadTimeout);
            if (recData.Length != this.reqTag.Length + 8)
            {
                this.readError(address, recData);
                this.SetErrorStatus("read error，the desired length" + string.Format("0x{0:X4}", (this.reqTag.Length + 8)) + " but actual store:" + string.Format("0x{0:X4}", recData.Length));
                return false;
            }
            if (this.checkRecHead(recData) == false)
            {
                this.SetErrorStatus("read error,modbus return data head error.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes one register, with value carried in the frame as four hex digits (two bytes). The
        /// reply goes through the same 12-byte check as Write0x05.
        /// </summary>
        public bool Write0x06(byte address, ushort start, long value)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Write0x06 error,modbus unconnect.");
                return false;
            }
            this.EmptyRecBuffer();
            string cmd;
            cmd = Ex_ModbusHelp.byteArrayToHex(this.reqTag) + "0006"; //lenght:6
            cmd += Ex_ModbusHelp.byteToHex(address) + "06" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(value, 4);
            this.ModbusWrite(cmd);

            byte[] recData = this.ReadDate(this.reqTag.Length + 8, this.dataReadTimeout);
            if (recData.Length != this.reqTag.Length + 8)
            {
                this.readError(address, recData);
                this.SetErrorStatus("read error，the desired length" + string.Format("0x{0:X4}", (this.reqTag.Length + 8)) + " but actual store:" + string.Format("0x{0:X4}", recData.Length));
                return false;
            }
            if (this.checkRecHead(recData) == false)
            {
                this.SetErrorStatus("read error,modbus return data head error.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The PDU is built before the header because its size feeds the length field.
        /// </summary>
        public bool Write0x0F(byte address, ushort start, bool[] values)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Write0x0F error,modbus unconnect.");
                return false;
            }
            this.EmptyRecBuffer();
            string cmd;

            cmd = Ex_ModbusHelp.byteToHex(address) + "0F" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            uint byteCount = (uint)(values.Length % 8 == 0 ? values.Length / 8 : values.Length / 8 + 1);
            cmd += Ex_ModbusHelp.longToHex(byteCount, 2);

            // The length field counts the unit, the function code, 2 start bytes, 2 count bytes
            // and the byte-count byte (7), plus the packed data bytes; 10 coils gives 7 + 2 = 9.
            cmd = Ex_ModbusHelp.byteArrayToHex(this.reqTag) + Ex_ModbusHelp.longToHex(7 + byteCount, 4) + cmd;

            string tmpStr = "";
            // Packs bits eight per byte, putting each new value in front of tmpStr so that
            // values[0] ends up as the lowest bit. The loop runs to values.Length inclusive so the
            // last partial byte is written: {true, false, true} builds "1", "01", "101", and at i
            // = 3 writes "101" = 5. When the count is a multiple of 8 the final flush finds tmpStr
            // empty and adds nothing.
            for (int i = 0; i <= values.Length; i++)
            {
                if (i % 8 == 0 && tmpStr != "")
                {
                    cmd += Ex_ModbusHelp.longToHex(Convert.ToInt32(tmpStr, 2), 2);
                    tmpStr = "";
                }
                if (i >= values.Length)
                {
                    if (tmpStr != "")
                    {
                        cmd += Ex_ModbusHelp.longToHex(Convert.ToInt32(tmpStr, 2), 2);
                    }
                    break;
                }
                tmpStr = (values[i] ? "1" : "0") + tmpStr;
            }
            this.ModbusWrite(cmd);

            byte[] recData = this.ReadDate(this.reqTag.Length + 8, this.dataReadTimeout);
            if (recData.Length != this.reqTag.Length + 8)
            {
                this.readError(address, recData);
                this.SetErrorStatus("read error，the desired length" + string.Format("0x{0:X4}", (this.reqTag.Length + 8)) + " but actual store:" + string.Format("0x{0:X4}", recData.Length));
                return false;
            }
            if (this.checkRecHead(recData) == false)
            {
                this.SetErrorStatus("read error,modbus return data head error.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// The byte-count field is values.Length × 2, and each value is appended as four hex
        /// digits.
        /// </summary>
        public bool Write0x10(byte address, ushort start, long[] values)
        {
            if (this.connStatus_ == ConnStatus.Fail)
            {
                this.SetErrorStatus("Write0x10 error,modbus unconnect.");
                return false;
            }
            this.EmptyRecBuffer();
            string cmd;
            cmd = Ex_ModbusHelp.byteToHex(address) + "10" + Ex_ModbusHelp.longToHex(start, 4) + Ex_ModbusHelp.longToHex(values.Length, 4);
            cmd += Ex_ModbusHelp.longToHex(values.Length * 2, 2);
            for (int i = 0; i < values.Length; i++)
            {
                cmd += Ex_ModbusHelp.longToHex(values[i], 4);
            }
            // The hex text has two characters per byte, so cmd.Length / 2 is the PDU byte count
            // for the length field; 2 registers gives 1 + 1 + 2 + 2 + 1 + 4 = 11.
            cmd = Ex_ModbusHelp.byteArrayToHex(this.reqTag) + Ex_ModbusHelp.longToHex(cmd.Length / 2, 4) + cmd;
            this.ModbusWrite(cmd);

            // The reply goes through the same 12-byte length and tag check as the other writes.
            byte[] recData = this.ReadDate(this.reqTag.Length + 8, this.dataReadTimeout);
            if (recData.Length != this.reqTag.Length + 8)
            {
                this.readError(address, recData);
                this.SetErrorStatus("read error，the desired length" + string.Format("0x{0:X4}", (this.reqTag.Length + 8)) + " but actual store:" + string.Format("0x{0:X4}", recData.Length));
                return false;
            }
            if (this.checkRecHead(recData) == false)
            {
                this.SetErrorStatus("read error,modbus return data head error.");
                return false;
            }
            return true;
        }
    }
}
