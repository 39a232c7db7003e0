using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SharpExModule;
using Xunit;

// Modbus helpers, and serial port names from the registry stand-in.
public class ModbusHelpTests
{
    [Fact]
    public void HexAndTwosComplement()
    {
        Assert.Equal("010AFF", new byte[] { 1, 10, 255 }.byteArrayToHex());
        Assert.Equal("", new byte[0].byteArrayToHex());
        // Without a width, 0xABC still comes back as four digits.
        Assert.Equal("0ABC", Ex_ModbusHelp.longToHex(0xABC));
        // The second argument sets the digit count, padding with zeros when the value is short.
        Assert.Equal("00FF", Ex_ModbusHelp.longToHex(255, 4));
        // When the value is too long, the high digits are dropped and the low four are kept.
        Assert.Equal("2345", Ex_ModbusHelp.longToHex(0x12345, 4));
        // Values are read as 16-bit two's complement, so 0x8000 becomes -32768 and 0xFFFF becomes
        // -1.
        Assert.Equal(new short[] { 100, 32767, -32768, -1 }, Ex_ModbusHelp.longToShort(new long[] { 100, 0x7FFF, 0x8000, 0xFFFF }));
    }

    [Fact]
    public void ListsTheValuesOfTheSerialCommKey()
    {
        // A unique directory per run keeps parallel runs from sharing keys.
        string registry = Path.Combine(Path.GetTempPath(), "sharpex-reg-" + Guid.NewGuid().ToString("N"));
        string key = Path.Combine(registry, "HKEY_LOCAL_MACHINE", "HARDWARE", "DEVICEMAP", "SERIALCOMM");
        Directory.CreateDirectory(key);
        // Each file is one value under the key: the file name is the value name, and its content
        // is the data.
        File.WriteAllText(Path.Combine(key, "Serial0"), "COM1");
        File.WriteAllText(Path.Combine(key, "Serial1"), "COM3");
        Environment.SetEnvironmentVariable("SHARPEX_REGISTRY", registry);
        try
        {
            Assert.Equal(new[] { "COM1", "COM3" }, Ex_ModbusHelp.GetSerialPortNames());
            Directory.Delete(key, true);
            // A missing key gives an empty list, not an error.
            Assert.Empty(Ex_ModbusHelp.GetSerialPortNames());
        }
        finally
        {
            Directory.Delete(registry, true);
        }
    }
}

// Rounded corners through the gdi32/user32 stand-in, and PerformDelegate; under Xvfb.
[Collection("UI")]
public class FormTests
{
    [Fact]
    public void ControlsRoundedCutsTheCorners()
    {
        using (var form = new Form { BackColor = Color.Red, StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = new Size(200, 200) })
        {
            var panel = new Panel { BackColor = Color.Blue, Location = new Point(20, 20), Size = new Size(100, 100) };
            form.Controls.Add(panel);
            form.Show();
            // Pumping lets the form paint before and after the region is set, so the screen copy
            // sees the final pixels.
            Ui.Pump(300);
            Ex_Form.ControlsRounded(panel.Handle, 100, 100, 40, 40);
            Ui.Pump(300);

            Point origin = panel.PointToScreen(Point.Empty);
            // The corner pixel falls outside the rounded region, so the red form shows through,
            // while the top edge midpoint stays blue.
            Assert.Equal(Color.Red.ToArgb(), Ui.ScreenPixel(origin.X + 1, origin.Y + 1).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), Ui.ScreenPixel(origin.X + 50, origin.Y + 50).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), Ui.ScreenPixel(origin.X + 50, origin.Y + 1).ToArgb());
        }
    }

    [Fact]
    public void PerformDelegateRunsOnTheControlsThread()
    {
        using (var form = new Form())
        {
            form.Show();
            int uiThread = Thread.CurrentThread.ManagedThreadId, ranOn = 0;
            var other = new Thread(() => Ex_Form.PerformDelegate(form, () => ranOn = Thread.CurrentThread.ManagedThreadId));
            other.Start();
            // If the call waits for the UI thread, a plain Join would block that thread forever,
            // so it keeps pumping until the worker ends.
            while (other.IsAlive)
                Application.DoEvents();
            Assert.Equal(uiThread, ranOn);
        }
    }
}

static class Ui
{
    public static void Pump(int milliseconds)
    {
        // Wall-clock time bounds the loop, and the sleep keeps it from spinning.
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static Color ScreenPixel(int x, int y)
    {
        // CopyFromScreen reads what is actually on the display, so the window must be shown and
        // painted first.
        using (var bitmap = new Bitmap(1, 1))
        {
            using (Graphics g = Graphics.FromImage(bitmap))
                g.CopyFromScreen(x, y, 0, 0, new Size(1, 1));
            return bitmap.GetPixel(0, 0);
        }
    }
}
