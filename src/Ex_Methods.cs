namespace SharpExModule
{
    /// <summary>
    /// 这里我们定义一些扩展方法
    /// 通过扩展方法，将字符串转为数字
    /// </summary>
    public static class Ex_Methods
    {
        /// <summary>
        /// string 转 Int32
        /// </summary>
        public static int ToInt32(this string value)
        {
            // As an extension method this also runs on a null string. Null and bad text get
            // whatever handling Ex_Numerical gives them, unchanged.
            return Ex_Numerical.ToInt32(value);
        }

        /// <summary>
        /// string 转 Int64
        /// </summary>
        public static long ToInt64(this string value)
        {
            return Ex_Numerical.ToInt64(value);
        }

        /// <summary>
        /// string 转 double
        /// </summary>
        public static double ToDouble(this string value)
        {
            return Ex_Numerical.ToDouble(value);
        }

        /// <summary>
        /// string 转 decimal
        /// </summary>
        public static decimal ToDecimal(this string value)
        {
            return Ex_Numerical.ToDecimal(value);
        }

        /// <summary>
        /// string 转 float
        /// </summary>
        public static float ToSingle(this string value)
        {
            return Ex_Numerical.ToSingle(value);
        }

        /// <summary>
        /// string 转 Int8
        /// </summary>
        public static sbyte ToSByte(this string value)
        {
            return Ex_Numerical.ToSByte(value);
        }

        /// <summary>
        /// string 转 UInt16
        /// </summary>
        public static ushort ToUInt16(this string value)
        {
            return Ex_Numerical.ToUInt16(value);
        }

        /// <summary>
        /// string 转 UInt32
        /// </summary>
        public static uint ToUInt32(this string value)
        {
            return Ex_Numerical.ToUInt32(value);
        }

        /// <summary>
        /// string 转 UInt64
        /// </summary>
        public static ulong ToUInt64(this string value)
        {
            return Ex_Numerical.ToUInt64(value);
        }

        /// <summary>
        /// hex字符转byte[]
        /// </summary>
        /// <param name="value">hex字符串</param>
        public static byte[] HexToByteArray(this string value)
        {
            // Hex parsing and its errors belong to Ex_ModbusHelp; this method only lets it be
            // called as value.HexToByteArray().
            return Ex_ModbusHelp.HexToByteArray(value);
        }

        /// <summary>
        /// string 转 HEXTOLONG
        /// </summary>
        public static long HexToLong(this string value)
        {
            return Ex_ModbusHelp.HexToLong(value);
        }

        /// <summary>
        /// char 转 byte
        /// </summary>
        public static byte ToByte(this char value)
        {
            // This extends char, not string, so 'A'.ToByte() binds here and goes to
            // Ex_Numerical.ToByte.
            return Ex_Numerical.ToByte(value);
        }
    }
}
