using System;
using System.IO;
using SharpExModule;
using Xunit;

// INI settings through the kernel32 stand-in.
public class ConfigTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, and Dispose
    /// removes it.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "sharpex-ini-" + Guid.NewGuid().ToString("N"));
    readonly string file;

    public ConfigTests()
    {
        Directory.CreateDirectory(folder);
        file = Path.Combine(folder, "Set.ini");
    }

    public void Dispose() { Directory.Delete(folder, true); }

    [Fact]
    public void TypedValuesRoundTrip()
    {
        var config = new Ex_Config(file, "Axis");
        var when = new DateTime(2024, 3, 5, 14, 7, 9);
        Assert.True(config.WriteText("Name", "robot 1"));
        Assert.True(config.WriteBool("Enabled", true));
        Assert.True(config.WriteDouble("Speed", 2.5));
        Assert.True(config.WriteDateTime("Started", when));
        // A value that contains '=' reads back whole, so only the first '=' on a line separates
        // the key.
        Assert.True(config.WriteText("Formula", "a=b+c"));

        Assert.Equal("robot 1", config.ReadText("Name"));
        Assert.True(config.ReadBool("Enabled"));
        Assert.Equal(2.5, config.ReadDouble("Speed"));
        Assert.Equal(when, config.ReadDateTime("Started"));
        Assert.Equal("a=b+c", config.ReadText("Formula"));
        Assert.Contains("[Axis]", File.ReadAllText(file));
        Assert.Contains("Formula=a=b+c", File.ReadAllText(file));
    }

    [Fact]
    public void MissingFileSectionOrKeyGivesTheDefault()
    {
        var config = new Ex_Config(file, "Axis");
        Assert.Equal("none", config.ReadText("Name", "none"));
        Assert.True(config.ReadBool("Enabled", true));
        // The fourth argument names a section, so this read looks in "Other" and not in "Axis".
        Assert.Equal(1.5, config.ReadDouble("Speed", 1.5, "Other"));
        config.WriteText("Name", "x");
        // Once the file exists, a missing key still gives the type's default: "" for text, false
        // for bool, and 1970-01-01 for dates.
        Assert.Equal("", config.ReadText("Missing"));
        Assert.False(config.ReadBool("Missing"));
        Assert.Equal(new DateTime(1970, 1, 1), config.ReadDateTime("Missing"));
        // The last argument reads from a different file, which does not exist, so the given
        // default comes back.
        Assert.Equal("d", config.ReadText("Name", "d", "Axis", Path.Combine(folder, "none.ini")));
    }

    [Fact]
    public void SectionsAreReadWrittenAndEnumerated()
    {
        var config = new Ex_Config(file, "Axis");
        config.WriteText("Old", "1");
        config.WriteText("Port", "COM1", "Serial");
        // WriteSection replaces the whole section, so "Old" is gone afterwards.
        Assert.True(config.WriteSection("Axis", "Speed=5\nName=arm\n"));
        // ReadSection drops the trailing newline and keeps the "\n" between entries.
        Assert.Equal("Speed=5\nName=arm", config.ReadSection("Axis"));
        Assert.Equal("", config.ReadText("Old"));

        string[] values;
        // Keys and values come back in file order as parallel arrays.
        Assert.Equal(new[] { "Speed", "Name" }, config.EnumerationItem("Axis", out values));
        Assert.Equal(new[] { "5", "arm" }, values);
        Assert.Equal(new[] { "Axis", "Serial" }, config.EnumerationSection());
        // Enumerating a file that does not exist gives an empty array, not an exception.
        Assert.Empty(config.EnumerationSection(Path.Combine(folder, "none.ini")));
        Assert.Equal("", config.ReadSection("Missing"));
    }

    [Fact]
    public void DeleteItemAndSection()
    {
        var config = new Ex_Config(file, "Axis");
        config.WriteText("A", "1");
        config.WriteText("B", "2");
        config.WriteText("Port", "COM1", "Serial");
        Assert.True(config.DeleteItem("Axis", "A"));
        Assert.Equal("", config.ReadText("A"));
        Assert.Equal("2", config.ReadText("B"));
        // Deleting a section leaves the other sections and their keys in place.
        Assert.True(config.DeleteSection("Axis"));
        Assert.Equal("", config.ReadText("B"));
        Assert.Equal("COM1", config.ReadText("Port", "", "Serial"));
        Assert.Equal(new[] { "Serial" }, config.EnumerationSection());
    }
}
