using System;
using System.Text;

namespace SharpExModule
{
    public static class Ex_Coding
    {
        /// <summary>
        /// GB2312 -&gt; UTF8
        /// </summary>
        public static string GB2312ToUTF8(this string lpString)
        {
            // The string is turned into GB2312 bytes before conversion and the UTF-8 bytes are read
            // back as UTF-8, so text GB2312 holds comes back unchanged.
            byte[] TempByte = Encoding.Convert(Encoding.GetEncoding("GB2312"), Encoding.GetEncoding("UTF-8"), Encoding.GetEncoding("GB2312").GetBytes(lpString));
            return Encoding.GetEncoding("UTF-8").GetString(TempByte);
        }

        /// <summary>
        /// GB2312 -&gt; UTF8
        /// </summary>
        public static byte[] GB2312ToUTF8(this byte[] lpByte)
        {
            // Encoding.Convert decodes the bytes as GB2312 and encodes them as UTF-8.
            return Encoding.Convert(Encoding.GetEncoding("GB2312"), Encoding.GetEncoding("UTF-8"), lpByte);
        }

        /// <summary>
        /// UTF8 -&gt; GB2312
        /// </summary>
        public static string UTF8ToGB2312(this string lpString)
        {
            // As in GB2312ToUTF8, the bytes going in are UTF-8 and the bytes coming out are read
            // as GB2312.
            byte[] TempByte = Encoding.Convert(Encoding.GetEncoding("UTF-8"), Encoding.GetEncoding("GB2312"), Encoding.GetEncoding("UTF-8").GetBytes(lpString));
            return Encoding.GetEncoding("GB2312").GetString(TempByte);
        }

        /// <summary>
        /// UTF8 -&gt; GB2312
        /// </summary>
        public static byte[] UTF8ToGB2312(this byte[] lpByte)
        {
            return Encoding.Convert(Encoding.GetEncoding("UTF-8"), Encoding.GetEncoding("GB2312"), lpByte);
        }
    }
}
