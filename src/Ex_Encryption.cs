/*
 * Provides two reversible string schemes as extension methods. Encrypt3Des and Decrypt3Des hash
 * the key text with MD5 into a TripleDES key and run ECB through a CryptoStream into memory. The
 * ciphertext travels as Base64, and both methods return "" on any exception. EasyEncryptString and
 * EasyDecryptString XOR every byte of the text and append a 9-character tag taken from the
 * password's MD5 hex; decryption checks that tag before undoing the XOR. The private MD5 and hex
 * helpers convert between bytes and lowercase hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace SharpExModule
{
    public static class Ex_Encryption
    {
        /// <summary>
        /// 3DES加密
        /// </summary>
        public static String Encrypt3Des(this String encryStr, String key)
        {
            try
            {
                byte[] keyArray;
                // Text and key both go through Encoding.Default, the machine's code page, so
                // Decrypt3Des must run under the same code page to give back the same text.
                byte[] toEncryptArray = Encoding.Default.GetBytes(encryStr);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // MD5 yields 16 bytes, which TripleDES accepts as a two-key key, so any key text
                // yields a usable key.
                keyArray = md5.ComputeHash(Encoding.Default.GetBytes(key));
                byte[] IV = keyArray;
                MemoryStream memoryStream = new MemoryStream();
                String strResult;
                using (TripleDESCryptoServiceProvider tDESalg = new TripleDESCryptoServiceProvider())
                {
                    // Padding stays at the PKCS7 default, so output is the input rounded up to a
                    // multiple of 8 bytes: 5 bytes give 8, and 8 bytes give 16.
                    tDESalg.Mode = CipherMode.ECB;
                    using (CryptoStream encryptStream = new CryptoStream(memoryStream, tDESalg.CreateEncryptor(keyArray, IV), CryptoStreamMode.Write))
                    {
                        encryptStream.Write(toEncryptArray, 0, toEncryptArray.Length);
                        // Closing the CryptoStream also closes memoryStream; ToArray still works
                        // on a closed MemoryStream, which the Base64 step below relies on.
                        encryptStream.FlushFinalBlock();
                        encryptStream.Close();
                    }
                }
                strResult = Convert.ToBase64String(memoryStream.ToArray());
                memoryStream.Close();

                return strResult;
            }
            catch (Exception)
            {
                // "" marks a failure: encrypting any text, even "", gives a non-empty result.
                return "";
            }

        }

        /// <summary>
        /// 3DES密文解密
        /// </summary>
        public static String Decrypt3Des(this String decryStr, String key)
        {
            try
            {
                byte[] keyArray;
                // Text that is not Base64 throws FormatException here, and the catch turns it into
                // "".
                byte[] toDecryptArray = Convert.FromBase64String(decryStr);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                keyArray = md5.ComputeHash(Encoding.Default.GetBytes(key));
                byte[] IV = keyArray;
                MemoryStream memoryStream = new MemoryStream();
                using (TripleDESCryptoServiceProvider tDESalg = new TripleDESCryptoServiceProvider())
                {
                    tDESalg.Mode = CipherMode.ECB;
                    using (CryptoStream decryptStream = new CryptoStream(memoryStream, tDESalg.CreateDecryptor(keyArray, IV), CryptoStreamMode.Write))
                    {
                        decryptStream.Write(toDecryptArray, 0, toDecryptArray.Length);
                        decryptStream.FlushFinalBlock();
                        decryptStream.Close();
                    }
                }
                // Decoded with Encoding.Default, matching the encoding Encrypt3Des used.
                string strResult = Encoding.Default.GetString(memoryStream.ToArray());
                memoryStream.Close();
                return strResult;
            }
            catch (Exception)
            {
                // As EasyDecryptString, a wrong key or broken ciphertext gives "".
                return "";
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes, unlike the 3DES key, and returns 32 lowercase hex digits.
        /// </summary>
        private static string Md5(string str)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(str);
            byte[] result = md5.ComputeHash(buff);
            string hex = "";
            for (int i = 0; i < result.Length; i++)
            {
                hex += result[i].ToString("x2");
            }
            return hex;
        }

        /// <summary>
        /// Gives the same lowercase two-digit-per-byte form, built with a StringBuilder.
        /// </summary>
        private static string Md5(byte[] inputBytes)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] buff = md5.ComputeHash(inputBytes, 0, inputBytes.Length);
            StringBuilder sb = new StringBuilder();
            foreach (var b in buff)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null array gives ""; {0x0A, 0xFF} gives "0aff".
        /// </summary>
        private static string BytesToHexString(byte[] bytes)
        {
            string hString = "";
            if (bytes != null)
                for (int i = 0; i < bytes.Length; i++)
                {
                    hString += bytes[i].ToString("x2");
                }
            return hString;
        }

        /// <summary>
        /// Dashes are removed first, so "0A-FF" and "0aff" both parse to {0x0A, 0xFF}; each pair of
        /// characters is read in base 16.
        /// </summary>
        private static byte[] HexStringToBytes(string str)
        {
            str = str.Replace("-", "");
            if (str.Length % 2 != 0)
            {
                str += "-";
            }

            byte[] returnBytes = new byte[str.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

        public static string EasyEncryptString(this string str, string pass, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }

            byte[] chars = encoding.GetBytes(str);
            List<byte> charsEncry = new List<byte>();

            for (int i = 0; i < chars.Length; i++)
            {
                // Casting to byte keeps the low 8 bits of the int XOR, so 3600 (0xE10) acts as
                // 0x10: 'A' (0x41) becomes 0x51. XOR with the same mask undoes it.
                byte b = (byte)(chars[i] ^ 3600);
                charsEncry.Add(b);
            }

            // Takes 9 characters, positions 2 to 10, of the 32-digit digest. The tag depends only
            // on the password, not on the text.
            string passmd5 = Md5(pass).Substring(2, 9);
            // For n input bytes the result has 2n+9 characters: lowercase hex body, then the
            // uppercase tag. "A" gives "51" followed by the tag.
            return BytesToHexString(charsEncry.ToArray()) + passmd5.ToUpper();
        }

        public static string EasyDecryptString(this string str, string pass, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }

            string passmd5 = Md5(pass).Substring(2, 9).ToUpper();
            // A different password gives a different tag, so the method returns "" without
            // decoding. Input shorter than the tag also ends here.
            if (!str.EndsWith(passmd5))
            {
                return "";
            }

            // Removes the 9-character tag and turns the remaining hex back into bytes.
            byte[] chars = HexStringToBytes(str.Substring(0, str.Length - 9));
            List<byte> charsDecry = new List<byte>();

            for (int i = 0; i < chars.Length; i++)
            {
                byte b = (byte)(chars[i] ^ 3600);
                charsDecry.Add(b);
            }
            // Needs the same encoding as EasyEncryptString to restore the text.
            return encoding.GetString(charsDecry.ToArray());
        }
    }
}
