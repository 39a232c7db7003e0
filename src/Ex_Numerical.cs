using System;
using System.Linq;

namespace SharpExModule
{
    /// <summary>
    /// 数值转换与整数数组辅助方法
    /// </summary>
    public static class Ex_Numerical
    {
        /// <summary>
        /// 从大到小排序，返回新数组
        /// </summary>
        public static int[] SortingBigToSmall(int[] array)
        {
            // Returns a new array and leaves the input as it was; a null array throws
            // ArgumentNullException.
            return array.OrderByDescending(x => x).ToArray();
        }

        /// <summary>
        /// 取数组中大于 value 的最小值，没有时返回 -1
        /// </summary>
        public static int GetIntArrayBigCount(int[] array, int value)
        {
            // Keeps the smallest item above value. For example, {5, 9, 7} with value 6 gives 7,
            // and with value 9 gives -1.
            int result = -1;
            foreach (int item in array)
            {
                if (item > value && (result == -1 || item < result))
                    result = item;
            }
            return result;
        }

        /// <summary>
        /// Failed conversions give 0 here: for example "abc", or "3000000000", which overflows an
        /// int. A null string also gives 0, because Convert treats null as zero.
        /// </summary>
        public static int ToInt32(string value) { return Parse(() => Convert.ToInt32(value)); }

        public static long ToInt64(string value) { return Parse(() => Convert.ToInt64(value)); }

        /// <summary>
        /// Convert parses with the current culture, so the decimal separator follows the machine's
        /// settings.
        /// </summary>
        public static double ToDouble(string value) { return Parse(() => Convert.ToDouble(value)); }

        public static decimal ToDecimal(string value) { return Parse(() => Convert.ToDecimal(value)); }

        public static float ToSingle(string value) { return Parse(() => Convert.ToSingle(value)); }

        public static sbyte ToSByte(string value) { return Parse(() => Convert.ToSByte(value)); }

        public static ushort ToUInt16(string value) { return Parse(() => Convert.ToUInt16(value)); }

        public static uint ToUInt32(string value) { return Parse(() => Convert.ToUInt32(value)); }

        public static ulong ToUInt64(string value) { return Parse(() => Convert.ToUInt64(value)); }

        /// <summary>
        /// 字符转 byte：字符的编码值，超出 byte 范围时为 0
        /// </summary>
        public static byte ToByte(char value) { return Parse(() => Convert.ToByte(value)); }

        // Text that does not convert gives 0, as Ex_ModbusHelp.HexToLong does.
        private static T Parse<T>(Func<T> convert)
        {
            // Any exception from the conversion is swallowed, so callers cannot tell bad text from
            // a real zero.
            try
            {
                return convert();
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
