using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SharpExModule.YFControl;
using Xunit;

// The Light indicator in a shown Form under Xvfb.
[Collection("UI")]
public class LightTests
{
    static Color LampCentre(Light light)
    {
        // Pumping lets the paint happen before the screen pixel is sampled.
        Ui.Pump(200);
        // Measured from the control's origin, with the one-pixel offset that the 43-for-40 sizing
        // implies.
        Point centre = light.PointToScreen(new Point(light.LightSize / 2 + 1, light.LightSize / 2 + 1));
        return Ui.ScreenPixel(centre.X, centre.Y);
    }

    static Form Show(Light light)
    {
        // The form is placed at the screen origin so that screen sampling hits the lamp.
        var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = new Size(300, 300) };
        form.Controls.Add(light);
        form.Show();
        Ui.Pump(200);
        return form;
    }

    [Fact]
    public void DrawsTheLampInItsOnAndOffColours()
    {
        // With empty Text the control is exactly LightSize + 3 pixels square. A label adds height
        // only, as in the next test.
        var light = new Light { OnColor = Color.Red, OffColor = Color.Blue, Text = "" };
        using (Show(light))
        {
            light.LightSize = 40;
            Assert.Equal(43, light.Width);
            Assert.Equal(43, light.Height);
            light.SwitchStatus = true;
            Assert.Equal(Color.Red.ToArgb(), LampCentre(light).ToArgb());
            light.SwitchStatus = false;
            Assert.Equal(Color.Blue.ToArgb(), LampCentre(light).ToArgb());
        }
    }

    [Fact]
    public void SizeAndIntervalKeepTheirFloors()
    {
        var light = new Light { Text = "Run" };
        using (Show(light))
        {
            light.LightSize = 5;
            // LightSize is clamped to at least 20 and FlickerInterval to at least 50.
            Assert.Equal(20, light.LightSize);
            Assert.Equal(23, light.Width);
            Assert.True(light.Height > 23);
            light.FlickerInterval = 10;
            Assert.Equal(50, light.FlickerInterval);
            light.FlickerInterval = 100;
            Assert.Equal(100, light.FlickerInterval);
        }
    }

    [Fact]
    public void FlickerTogglesTheLampAndLeavesItOff()
    {
        var light = new Light { FlickerInterval = 50, SwitchStatus = true };
        using (Show(light))
        {
            var seen = new HashSet<bool>();
            light.IsFlicker = true;
            // 40 pumps of 10 ms span about eight 50 ms intervals, so both states should be seen.
            for (int i = 0; i < 40; i++)
            {
                Ui.Pump(10);
                seen.Add(light.SwitchStatus);
            }
            light.IsFlicker = false;
            Ui.Pump(200);
            Assert.Equal(2, seen.Count);
            // Stopping the flicker leaves the lamp off, whatever state it was in.
            Assert.False(light.SwitchStatus);

            // Started twice, it still blinks once an interval.
            light.FlickerInterval = 300;
            light.IsFlicker = true;
            light.IsFlicker = true;
            var samples = new List<bool>();
            for (int i = 0; i < 4; i++)
            {
                // Samples fall mid-interval, at 150, 450, 750 and 1050 ms, away from the 300 ms
                // toggles. A second timer from the repeated start would break the alternation.
                Ui.Pump(i == 0 ? 150 : 300);
                samples.Add(light.SwitchStatus);
            }
            light.IsFlicker = false;
            Ui.Pump(400);
            Assert.Equal(new[] { true, false, true, false }, samples);
        }
    }
}
