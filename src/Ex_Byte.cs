/*
 * Byte-array helpers: replace a byte pattern, cut slices, print an array, split on a separator and
 * decode to a string. SubByteReplace and SplitByteArray use the same scan. It slides a window of
 * the pattern's length along the array and records non-overlapping match starts. Replace then
 * edits a copy at those starts, and Split cuts pieces between them. Left and Right delegate to
 * GetByteArrayMiddle, which also cuts every split piece. Its clamping sets how out-of-range or
 * zero counts behave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace SharpExModule
{
    public static class Ex_Byte
    {
        /// <summary>
        /// Returns a new array, and lpByte itself is never changed. An empty lpSubByte matches at
        /// every index, so lpReplaceByte is inserted once per index.
        /// </summary>
        public static byte[] SubByteReplace(this byte[] lpByte, byte[] lpSubByte, byte[] lpReplaceByte)
        {
            List<int> IndexArray = new List<int>();
            for (int i = 0; i < lpByte.Length; i++)
            {
                bool boolEqual = true;
                List<byte> TempList = new List<byte>();
                for (int j = i; j < (i + lpSubByte.Length); j++)
                {
                    if (j >= lpByte.Length)
                        break;

                    TempList.Add(lpByte[j]);
                }
                byte[] TempArray = TempList.ToArray();

                // The inner loop above stops at the array's end, so a window near the end comes
                // out shorter than the pattern and can never match.
                if (TempArray.Length != lpSubByte.Length)
                {
                    boolEqual = false;
                }
                else
                {
                    for (int j = 0; j < TempArray.Length; j++)
                    {
                        if (TempArray[j] != lpSubByte[j])
                        {
                            boolEqual = false;
                            break;
                        }
                    }
                }

                // A match is skipped past, so matches never overlap and no edit below takes
                // bytes of a replacement already inserted.
                if (boolEqual)
                {
                    IndexArray.Add(i);
                    // Example: lpByte [1,2,1,2,1] with pattern [1,2,1] matches at 0 and jumps to
                    // i=3. The windows there are too short, so only index 0 is kept and replacing
                    // with [7] gives [7,2,1].
                    i += Math.Max(lpSubByte.Length - 1, 0);
                }
            }

            int[] IntIndexArraySorting = Ex_Numerical.SortingBigToSmall(IndexArray.ToArray());

            List<byte> NewList = new List<byte> { };
            NewList.AddRange(lpByte);

            // Edits go in the order this sort returns. Removing and inserting shift only bytes
            // after the edit point, so editing a higher index first leaves lower recorded indexes
            // valid.
            foreach (int i in IntIndexArraySorting)
            {
                // Each RemoveAt(i) pulls the next byte down to i, so lpSubByte.Length removals
                // delete the whole match.
                for (int j = 0; j < lpSubByte.Length; j++)
                    NewList.RemoveAt(i);

                NewList.InsertRange(i, lpReplaceByte);
            }

            return NewList.ToArray();
        }

        public static byte[] GetByteArrayLeft(this byte[] lpByte, int lpCount)
        {
            return GetByteArrayMiddle(lpByte, 0, lpCount);
        }

        public static byte[] GetByteArrayRight(this byte[] lpByte, int lpCount)
        {
            // A count larger than the array makes the start negative, which is clamped to 0. For
            // example, Right([1,2,3], 5) returns [1,2,3].
            return GetByteArrayMiddle(lpByte, lpByte.Length - lpCount, lpCount);
        }

        public static byte[] GetByteArrayMiddle(this byte[] lpByte, int lpStartIndex, int lpCount)
        {
            List<byte> TempList = new List<byte> { };
            // A start equal to the length also yields an empty array, because the loop never runs.
            // A count that runs past the end is cut short, so Middle([1,2,3], 1, 5) gives [2,3].
            if (lpStartIndex > lpByte.Length || lpCount < 1)
                return new byte[0];

            if (lpStartIndex < 0)
                lpStartIndex = 0;

            for (int i = lpStartIndex; i < lpByte.Length; i++)
            {
                if (i - lpStartIndex == lpCount)
                    break;
                TempList.Add(lpByte[i]);
            }
            return TempList.ToArray();
        }

        /// <summary>
        /// Writes the bytes as decimal numbers, comma-separated inside brackets with no newline. An
        /// empty array prints "[]", and the result is always true.
        /// </summary>
        public static bool ByteArrayOutConsole(byte[] lpByte)
        {
            Console.Write("[");
            for (int i = 0; i < lpByte.Length; i++)
            {
                Console.Write((int)lpByte[i]);
                if (i == lpByte.Length - 1)
                    break;

                Console.Write(", ");
            }
            Console.Write("]");

            return true;
        }

        /// <summary>
        /// Same format as the console version, but written through Trace, so it appears only where
        /// trace listeners send it.
        /// </summary>
        public static bool ByteArrayOutDebug(byte[] lpByte)
        {
            Trace.Write("[");
            for (int i = 0; i < lpByte.Length; i++)
            {
                Trace.Write(lpByte[i]);
                if (i == lpByte.Length - 1)
                    break;

                Trace.Write(", ");
            }
            Trace.Write("]");

            return true;
        }

        /// <summary>
        /// A positive lpCount stops the list at that many pieces, and the rest of the array is
        /// dropped rather than merged into the last piece. Zero or less means no limit.
        /// </summary>
        public static List<byte[]> SplitByteArray(this byte[] lpByte, byte[] lpSeparatorByte, int lpCount)
        {
            List<byte[]> NewList = new List<byte[]> { };
            List<int> IndexArray = new List<int>();
            for (int i = 0; i < lpByte.Length; i++)
            {
                bool boolEqual = true;
                List<byte> TempList = new List<byte> { };
                for (int j = i; j < (i + lpSeparatorByte.Length); j++)
                {
                    if (j >= lpByte.Length)
                        break;

                    TempList.Add(lpByte[j]);
                }
                byte[] TempArray = TempList.ToArray();

                if (TempArray.Length != lpSeparatorByte.Length)
                {
                    boolEqual = false;
                }
                else
                {
                    for (int j = 0; j < TempArray.Length; j++)
                    {
                        if (TempArray[j] != lpSeparatorByte[j])
                        {
                            boolEqual = false;
                            break;
                        }
                    }
                }

                // As in SubByteReplace, a separator is skipped past, so separators never overlap.
                if (boolEqual)
                {
                    IndexArray.Add(i);
                    i += Math.Max(lpSeparatorByte.Length - 1, 0);
                }
            }
            int[] IntIndexArray = IndexArray.ToArray();
            // With no separator at all, the whole array is the one piece.
            if (IntIndexArray.Length == 0)
                NewList.Add(lpByte.GetByteArrayMiddle(0, lpByte.Length));
            // IsFirst makes sure the piece before the first separator is added once, before that
            // separator's own piece.
            bool IsFirst = false;
            foreach (int i in IntIndexArray)
            {
                int NextSeparatorLength = 0;
                int TempCount = 0;
                if (!IsFirst)
                {
                    // A separator at index 0 gives an empty leading piece.
                    if (i == 0)
                    {
                        NewList.Add(new byte[0]);
                        if (lpCount > 0 & NewList.Count >= lpCount)
                            break;

                        IsFirst = true;
                    }

                    if (!IsFirst)
                    {
                        NextSeparatorLength = Ex_Numerical.GetIntArrayBigCount(IntIndexArray, 0);
                        if (NextSeparatorLength == -1)
                            NextSeparatorLength = lpByte.Length;

                        NewList.Add(lpByte.GetByteArrayMiddle(0, NextSeparatorLength));
                        if (lpCount > 0 & NewList.Count >= lpCount)
                            break;

                        IsFirst = true;
                    }
                }

                NextSeparatorLength = Ex_Numerical.GetIntArrayBigCount(IntIndexArray, i);
                if (NextSeparatorLength == -1)
                    NextSeparatorLength = lpByte.Length;

                // Example: a separator of length 1 at i=3 in a 5-byte array with no later position
                // (-1, so the end is 5) gives TempCount 1, which is byte 4. A trailing separator
                // gives TempCount 0 and so an empty last piece.
                TempCount = NextSeparatorLength - i - lpSeparatorByte.Length;
                NewList.Add(lpByte.GetByteArrayMiddle(i + lpSeparatorByte.Length, TempCount));
                if (lpCount > 0 & NewList.Count >= lpCount)
                    break;
            }

            return NewList;
        }

        /// <summary>
        /// The result depends on the platform's default encoding.
        /// </summary>
        public static string ByteArrayToString(this byte[] lpByte)
        {
            return Encoding.Default.GetString(lpByte);
        }
    }
}
