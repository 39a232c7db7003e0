using System;
using System.IO;
using SharpExModule;
using Xunit;

// XML settings.
public class ConfigXmlTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "sharpex-xml-" + Guid.NewGuid().ToString("N"));
    readonly string file;

    public ConfigXmlTests()
    {
        Directory.CreateDirectory(folder);
        file = Path.Combine(folder, "my.xml");
    }

    public void Dispose() { Directory.Delete(folder, true); }

    [Fact]
    public void ValuesRoundTrip()
    {
        var xml = new Ex_ConfigXml(file, "Machine");
        var when = new DateTime(2024, 3, 5, 14, 7, 9);
        xml.WriteAttText("Axis", "name", "X");
        xml.WriteAttBool("Axis", "on", true);
        xml.WriteAttDouble("Axis", "gain", 0.75);
        xml.WriteAttDateTime("Axis", "since", when);
        // The '<' is escaped when written and comes back intact when read.
        xml.WriteText("Axis", "Unit", "a<b");
        xml.WriteBool("Motor", "Brake", true);
        // Three names set the node explicitly; with two names, DefaultNode is used.
        xml.WriteDouble("Other", "Motor", "Speed", 2.5);
        xml.WriteDateTime("Motor", "Serviced", when);

        Assert.Equal("X", xml.ReadAttText("Axis", "name"));
        Assert.True(xml.ReadAttBool("Axis", "on"));
        Assert.Equal(0.75, xml.ReadAttDouble("Axis", "gain"));
        Assert.Equal(when, xml.ReadAttDateTime("Axis", "since"));
        Assert.Equal("a<b", xml.ReadText("Axis", "Unit"));
        Assert.True(xml.ReadBool("Motor", "Brake"));
        Assert.Equal(2.5, xml.ReadDouble("Other", "Motor", "Speed"));
        Assert.Equal(when, xml.ReadDateTime("Motor", "Serviced"));
        // A fresh instance reads the same value, so writes reach the file.
        Assert.Equal("X", new Ex_ConfigXml(file, "Machine").ReadAttText("Machine", "Axis", "name", ""));
    }

    [Fact]
    public void MissingOrUnreadableValuesGiveTheirDefaults()
    {
        var xml = new Ex_ConfigXml(file, "Machine");
        // This text cannot be read as a double, so ReadAttDouble falls back to its default.
        xml.WriteAttText("Axis", "gain", "abc");
        xml.WriteText("Axis", "Empty", "");
        Assert.Equal("d", xml.ReadAttText("Axis", "missing", "d"));
        Assert.Equal("d", xml.ReadAttText("NoItem", "name", "d"));
        Assert.Equal("d", xml.ReadText("NoNode", "Axis", "Unit", "d"));
        // An empty stored value counts as missing and gives the default.
        Assert.Equal("d", xml.ReadText("Axis", "Empty", "d"));
        Assert.True(xml.ReadAttBool("Axis", "missing", true));
        Assert.Equal(1.5, xml.ReadAttDouble("Axis", "gain", 1.5));
        // Missing XML dates fall back to 2000-01-01, which differs from Ex_Config's 1970-01-01.
        Assert.Equal(new DateTime(2000, 1, 1), xml.ReadDateTime("Axis", "Missing"));
        // Nothing is stored under these names, so the 2000-01-01 fallback comes back.
        Assert.Equal(new DateTime(2000, 1, 1), xml.ReadAttDateTime("Axis", "since", "not a date"));
    }

    [Fact]
    public void EnumerateAndDelete()
    {
        var xml = new Ex_ConfigXml(file, "Machine");
        xml.WriteAttText("Axis", "name", "X");
        xml.WriteAttText("Axis", "on", "True");
        xml.WriteText("Axis", "Unit", "mm");
        xml.WriteText("Motor", "Speed", "3");
        xml.WriteText("Extra", "Item", "Tag", "1");

        // Nodes are listed in the order they were created, with the default node first.
        Assert.Equal(new[] { "Machine", "Extra" }, xml.EnumerateNode());
        Assert.Equal(new[] { "Axis", "Motor" }, xml.EnumerateItem("Machine"));
        // EnumerateTag lists child elements only; attributes are listed by EnumerateAtt.
        Assert.Equal(new[] { "Unit" }, xml.EnumerateTag("Machine", "Axis"));
        Assert.Equal(new[] { "name", "on" }, xml.EnumerateAtt("Machine", "Axis"));
        Assert.Empty(xml.EnumerateAtt("Machine", "Nothing"));

        xml.DeleteAtt("Axis", "name");
        Assert.Equal(new[] { "on" }, xml.EnumerateAtt("Machine", "Axis"));
        xml.DeleteTag("Axis", "Unit");
        Assert.Empty(xml.EnumerateTag("Machine", "Axis"));
        xml.DeleteItem("Axis");
        Assert.Equal(new[] { "Motor" }, xml.EnumerateItem("Machine"));
        xml.DeleteNode("Extra");
        // Deleting a node that does not exist is expected not to throw.
        xml.DeleteNode("Nothing");
        Assert.Equal(new[] { "Machine" }, xml.EnumerateNode());
    }

    [Fact]
    public void AnEmptiedFileIsRebuilt()
    {
        var xml = new Ex_ConfigXml(file, "Machine");
        xml.WriteText("Axis", "Unit", "mm");
        // The test truncates the file to nothing. Reads then give the default, and the file is
        // rebuilt with only the default node.
        File.WriteAllText(file, "");
        Assert.Equal("d", xml.ReadText("Axis", "Unit", "d"));
        Assert.Equal(new[] { "Machine" }, xml.EnumerateNode());
    }

    [Fact]
    public void LockThroughTheConstructorAndThroughLcokSetStatus()
    {
        // Locking through the constructor freezes FileNamePath and DefaultNode. Setting
        // LcokSetStatus to false afterwards is ignored as well.
        var locked = new Ex_ConfigXml(file, "Node", true);
        Assert.True(locked.LcokSetStatus);
        locked.FileNamePath = Path.Combine(folder, "other.xml");
        locked.DefaultNode = "Other";
        locked.LcokSetStatus = false;
        Assert.Equal(file, locked.FileNamePath);
        Assert.Equal("Node", locked.DefaultNode);
        Assert.True(locked.LcokSetStatus);
        locked.WriteText("Axis", "Unit", "mm");
        Assert.Equal("mm", locked.ReadText("Node", "Axis", "Unit", ""));
        Assert.True(locked.LcokSetStatus);
        Assert.Contains("<Node>", File.ReadAllText(file));

        var xml = new Ex_ConfigXml(Path.Combine(folder, "second.xml"));
        Assert.Equal("Config", xml.DefaultNode);
        xml.DefaultNode = "Machine";
        // Locking through the property freezes DefaultNode from then on.
        xml.LcokSetStatus = true;
        xml.DefaultNode = "Other";
        Assert.Equal("Machine", xml.DefaultNode);
    }
}
