using System;
using System.IO;
using System.Text;
using SharpExModule;
using Xunit;

// Byte arrays, text to numbers, GB2312 <-> UTF-8, encryption.
public class TextTests
{
    [Fact]
    public void ByteArrays()
    {
        byte[] data = { 1, 2, 0, 3, 4, 0, 5 };
        // Every zero is replaced, and the replacement is longer than the pattern, so the result
        // grows from 7 bytes to 9.
        Assert.Equal(new byte[] { 1, 2, 9, 9, 3, 4, 9, 9, 5 }, data.SubByteReplace(new byte[] { 0 }, new byte[] { 9, 9 }));
        Assert.Equal(new byte[] { 1, 2 }, data.GetByteArrayLeft(2));
        Assert.Equal(new byte[] { 0, 5 }, data.GetByteArrayRight(2));
        // Middle takes a start index and a length: from index 2, three bytes.
        Assert.Equal(new byte[] { 0, 3, 4 }, data.GetByteArrayMiddle(2, 3));
        // A count of 0 places no limit on the number of pieces.
        var pieces = data.SplitByteArray(new byte[] { 0 }, 0);
        Assert.Equal(3, pieces.Count);
        Assert.Equal(new byte[] { 1, 2 }, pieces[0]);
        Assert.Equal(new byte[] { 3, 4 }, pieces[1]);
        Assert.Equal(new byte[] { 5 }, pieces[2]);
        Assert.Equal("AB", new byte[] { 65, 66 }.ByteArrayToString());

        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try { Ex_Byte.ByteArrayOutConsole(new byte[] { 1, 2, 255 }); }
        finally { Console.SetOut(console); }
        // The console form prints decimal values in brackets, with no trailing newline.
        Assert.Equal("[1, 2, 255]", output.ToString());
    }

    [Fact]
    public void ReplaceHandlesAdjacentMatchesAndAMatchAtTheEnd()
    {
        byte[] data = { 7, 7, 1, 7, 7 };
        // Matches do not overlap, because the search resumes past each match; that is why {7,7,7}
        // gives {0,7}.
        Assert.Equal(new byte[] { 0, 1, 0 }, data.SubByteReplace(new byte[] { 7, 7 }, new byte[] { 0 }));
        Assert.Equal(data, data.SubByteReplace(new byte[] { 8 }, new byte[] { 0 }));
        Assert.Equal(new byte[] { 0, 7 }, new byte[] { 7, 7, 7 }.SubByteReplace(new byte[] { 7, 7 }, new byte[] { 0 }));
    }

    [Fact]
    public void SlicesOutOfRange()
    {
        byte[] data = { 1, 2, 3 };
        // Slices are clamped to the array instead of throwing.
        Assert.Equal(data, data.GetByteArrayRight(5));
        // A start equal to the length gives an empty array.
        Assert.Empty(data.GetByteArrayMiddle(3, 1));
        Assert.Empty(data.GetByteArrayMiddle(0, 0));
        Assert.Equal(new byte[] { 2, 3 }, data.GetByteArrayMiddle(1, 10));
    }

    [Fact]
    public void SplitOnLeadingSeparatorsMultiByteSeparatorsAndACount()
    {
        // A leading separator or two separators side by side produce empty pieces rather than
        // being skipped.
        var pieces = new byte[] { 0, 1, 0, 0, 2 }.SplitByteArray(new byte[] { 0 }, 0);
        Assert.Equal(4, pieces.Count);
        Assert.Empty(pieces[0]);
        Assert.Equal(new byte[] { 1 }, pieces[1]);
        Assert.Empty(pieces[2]);
        Assert.Equal(new byte[] { 2 }, pieces[3]);

        // A count of 2 stops after two pieces, and the remainder {4} is dropped rather than
        // appended to the last piece.
        pieces = new byte[] { 1, 13, 10, 2, 3, 13, 10, 4 }.SplitByteArray(new byte[] { 13, 10 }, 2);
        Assert.Equal(2, pieces.Count);
        Assert.Equal(new byte[] { 1 }, pieces[0]);
        Assert.Equal(new byte[] { 2, 3 }, pieces[1]);

        // When no separator is found, the result is one piece holding the whole array.
        Assert.Equal(new[] { new byte[] { 1, 2 } }, new byte[] { 1, 2 }.SplitByteArray(new byte[] { 0 }, 0));
        // The scan resumes after the first {0,0} match, so the third zero stays with the final
        // piece.
        Assert.Equal(new[] { new byte[] { 1 }, new byte[] { 0, 2 } }, new byte[] { 1, 0, 0, 0, 2 }.SplitByteArray(new byte[] { 0, 0 }, 0));
    }

    [Fact]
    public void TextToNumbers()
    {
        Assert.Equal(12, "12".ToInt32());
        Assert.Equal(-5000000000L, "-5000000000".ToInt64());
        Assert.Equal(2.5, "2.5".ToDouble());
        Assert.Equal(1.25m, "1.25".ToDecimal());
        Assert.Equal(0.5f, "0.5".ToSingle());
        Assert.Equal((sbyte)-8, "-8".ToSByte());
        Assert.Equal((ushort)65535, "65535".ToUInt16());
        Assert.Equal(4000000000u, "4000000000".ToUInt32());
        Assert.Equal(18000000000000000000ul, "18000000000000000000".ToUInt64());
        Assert.Equal((byte)65, 'A'.ToByte());
        // Hex pairs may be separated by spaces and written in either case.
        Assert.Equal(new byte[] { 0x01, 0x0A, 0xFF }, "01 0A ff".HexToByteArray());
        Assert.Equal(0x1F4L, "01F4".HexToLong());
    }

    [Fact]
    public void TextThatDoesNotConvertGivesZero()
    {
        // Failed conversions return zero instead of throwing, including empty, null and
        // overflowing input.
        Assert.Equal(0, "abc".ToInt32());
        Assert.Equal(0, "".ToInt64());
        Assert.Equal(0, ((string)null).ToDouble());
        // 65536 is one past the UInt16 maximum, so it counts as a failure.
        Assert.Equal((ushort)0, "65536".ToUInt16());
        Assert.Equal((sbyte)0, "128".ToSByte());
        Assert.Equal(0u, "-1".ToUInt32());
        // A char that does not fit in a byte gives 0.
        Assert.Equal((byte)0, '中'.ToByte());
        // A single bad hex digit empties the whole result.
        Assert.Empty("0G".HexToByteArray());
        Assert.Equal(0L, "xyz".HexToLong());
    }

    [Fact]
    public void Gb2312AndUtf8()
    {
        byte[] gb2312 = { 0xD6, 0xD0, 0xCE, 0xC4 };
        byte[] utf8 = Encoding.UTF8.GetBytes("中文");
        Assert.Equal(utf8, gb2312.GB2312ToUTF8());
        Assert.Equal(gb2312, utf8.UTF8ToGB2312());
        Assert.Equal("ok", "ok".GB2312ToUTF8());
        Assert.Equal("ok", "ok".UTF8ToGB2312());
        Assert.Equal("中文", "中文".GB2312ToUTF8());
        Assert.Equal("中文", "中文".UTF8ToGB2312());
    }

    [Fact]
    public void TripleDesAndSimpleEncryption()
    {
        string secret = "Set point 42".Encrypt3Des("key");
        Assert.NotEqual("Set point 42", secret);
        Assert.Equal("Set point 42", secret.Decrypt3Des("key"));

        string simple = "机器人 robot".EasyEncryptString("pass");
        Assert.Equal("机器人 robot", simple.EasyDecryptString("pass"));
    }

    [Fact]
    public void DecryptionWithTheWrongKeyOrPassword()
    {
        string secret = "Set point 42".Encrypt3Des("key");
        // Decryption failures come back as an empty string rather than an exception.
        Assert.Equal("", secret.Decrypt3Des("other"));
        Assert.Equal("", "not base64!".Decrypt3Des("key"));
        // A null key makes encryption return an empty string too.
        Assert.Equal("", "Set point 42".Encrypt3Des(null));
        Assert.Equal("", "abc".EasyEncryptString("pass").EasyDecryptString("other"));
    }
}
