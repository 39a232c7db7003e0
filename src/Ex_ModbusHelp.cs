/*
 * Reads the serial port names that Windows lists in the registry under HKEY_LOCAL_MACHINE, and
 * converts between byte arrays, hex strings, longs and 16-bit signed values for register data. The
 * port lookup opens the key, enumerates each value's data into a list and closes the key in
 * finally. The hex helpers build on one another: byteToHex wraps byteArrayToHex, the fixed-width
 * longToHex pads the plain longToHex, and the single-value longToShort wraps the array version.
 * Failures are mostly swallowed and reported as null, zero or an empty result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpExModule
{
    public static class Ex_ModbusHelp
    {
        #region  读系统串口参数

        /// <summary>
        /// 该方法 只能读取本机注册到 windows 系统 的串口号
        /// </summary>
        public static String[] GetSerialPortNames()
        {
            String[] Names = null;
            List<String> _list = new List<String>();

            // The predefined root key value does not fit in int, so it is reinterpreted unchecked
            // as a negative int when the handle is built.
            const uint HKEY_LOCAL_MACHINE = 0x80000002;
            const String LS_PATH = "HARDWARE\\DEVICEMAP\\SERIALCOMM";
            IntPtr hKey = new IntPtr(-1);

            int ret = Ex_WinDllApi.RegOpenKey(new IntPtr(unchecked((int)HKEY_LOCAL_MACHINE)), LS_PATH, ref hKey);//尝试读取该路径下的相关注册信息，读取成功结果为 0

            try
            {
                if (ret == 0)
                {
                    int index = 0;
                    int MAX_VALBUF = 255;
                    int ERROR_NO_MORE_ITEMS = 259;
                    // The buffers are space-filled strings of MAX_VALBUF characters so the native
                    // call has room to write into; the lengths passed alongside say how much of
                    // them it may use.
                    String valueName = "".PadRight(MAX_VALBUF, ' ');
                    int lpcbValueName = MAX_VALBUF;
                    int lpcbData = MAX_VALBUF;
                    String valueBuf = "".PadRight(MAX_VALBUF, ' ');
                    // Enumeration stops only when RegEnumValue reports no more items (259); each
                    // pass reads the value at the current index.
                    while (Ex_WinDllApi.RegEnumValue(hKey, index, ref valueName, ref lpcbValueName, IntPtr.Zero, IntPtr.Zero, ref valueBuf, ref lpcbData) != ERROR_NO_MORE_ITEMS)
                    {
                        if (lpcbData > 0)
                        {
                            // The registry data length counts the terminating null, so it is
                            // dropped before taking the port name, also where the returned
                            // string already ends before it.
                            if (lpcbData > valueBuf.Length || valueBuf[(lpcbData - 1)] == '\0')
                            {
                                lpcbData--;
                            }
                            _list.Add(valueBuf.Substring(0, lpcbData));
                        }
                        ++index;
                        // Name, data and length buffers are reset each pass because RegEnumValue
                        // overwrites the lengths with the sizes it returned, and the strings
                        // may come back shorter than the lengths passed.
                        valueName = "".PadRight(MAX_VALBUF, ' ');
                        valueBuf = "".PadRight(MAX_VALBUF, ' ');
                        lpcbValueName = MAX_VALBUF;
                        lpcbData = MAX_VALBUF;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (ret == 0)
                {
                    Ex_WinDllApi.RegCloseKey(hKey);
                }
            }

            // An empty array, not null, is returned when the key could not be opened, had no
            // values or the enumeration threw.
            if (_list.Count == 0)
            {
                Names = new String[0];
            }
            else
            {
                Names = _list.ToArray();
            }
            return Names;
        }
        #endregion

        #region 用于 字节数组(之间) 类型转换

        public static String byteArrayToHex(this Byte[] arryByte)
        {
            String hex = null;
            try
            {
                foreach (byte b in arryByte)
                {
                    // Prefixing "00" and keeping the last two characters pads each byte to two
                    // digits, e.g. 10 gives "00a" and then "0a".
                    String hexOfByte = "00" + Convert.ToString(b, 16);
                    hex += hexOfByte.Substring(hexOfByte.Length - 2, 2);
                }
            }
            catch (Exception)
            {
                // A null array makes the foreach throw, which ends here as null; an empty array
                // leaves hex null and gives String.Empty below.
                return null;
            }

            if (hex == null) return String.Empty;
            return hex.ToUpper().Trim();
        }

        public static String byteToHex(this Byte pByte)
        {
            return byteArrayToHex(new Byte[] { pByte });
        }

        public static Byte[] HexToByteArray(String hexText)
        {
            // Spaces are removed first so "0A 1B" parses as two bytes; an odd trailing digit is
            // dropped by the integer halving, and any non-hex pair returns an empty array instead
            // of a partial one.
            hexText = hexText.Replace(" ", "");
            Byte[] arryByte = new Byte[hexText.Length / 2];
            try
            {
                for (int j = 0; j < arryByte.Length; j++)
                {
                    arryByte[j] = Convert.ToByte(hexText.Substring(j * 2, 2), 16);
                }
            }
            catch (Exception)
            {
                return new Byte[0];
            }
            return arryByte;
        }

        #endregion

        #region 用于 系统寄存器数据(16进制字符)相关 数据类型转换

        public static Int64 HexToLong(String hexText)
        {
            Int64 num;
            try
            {
                num = Convert.ToInt64(hexText, 16);
            }
            catch (Exception)
            {
                // Failure returns 0, which cannot be told apart from successfully parsing "0".
                return 0;
            }
            return num;
        }

        /// <summary>
        /// 获取 16进制字符串
        /// </summary>
        public static String longToHex(Int64 pLong)
        {
            String hex = null;
            try
            {
                hex = Convert.ToString(pLong, 16);
                // Negative values come back as 16 two's-complement digits, already even; odd
                // positive lengths get a leading zero, e.g. 0xABC becomes "0ABC".
                if ((hex.Length % 2) != 0) hex = "0" + hex;//奇偶性调整
            }
            catch (Exception)
            {
                return null;
            }
            return hex.Trim().ToUpper();
        }

        /// <summary>
        /// 获取指定长度 16进制字符串，未进行单个16进制的补码
        /// </summary>
        public static String longToHex(Int64 pLong, uint len)
        {
            String hex = null;
            for (int i = 0; i < len; i++)
            {
                hex += "0";
            }

            hex += longToHex(pLong);
            // Here len zeros are prepended and the last len characters kept, e.g. 255 with len 4:
            // "0000" + "FF" gives "00FF"; a longer hex keeps only its low-order digits.
            return hex.Substring((int)(hex.Length - len), (int)len);
        }


        /// <summary>
        /// 将 long 数字转换为 short 范围之内的 补码数据
        /// </summary>
        public static short[] longToShort(Int64[] values)
        {
            short[] objs = new short[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                try
                {
                    // For values above 32767, d - d*2 equals -d, that is value - 65536, mapping an
                    // unsigned 16-bit reading to its signed form, e.g. 65535 gives -1 and 40000
                    // gives -25536; values up to 32767 pass through unchanged.
                    long d = 65535 - values[i] + 1;
                    objs[i] = (short)(values[i] > 32767 ? (d - d * 2) : values[i]);
                }
                catch (Exception)
                {

                    // On this path any value above 32767 becomes 0 and the rest are cast directly.
                    objs[i] = (short)(values[i] > 32767 ? 0 : values[i]);
                }
            }
            return objs;
        }

        /// <summary>
        /// 将 long 数字转换为 short 范围之内的 补码数据
        /// </summary>
        public static short longToShort(long value)
        {
            // The single value is wrapped in a one-element array so the array version does the
            // conversion.
            return longToShort(new long[] { value })[0];
        }

        #endregion
    }
}
