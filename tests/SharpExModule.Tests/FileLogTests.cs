using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SharpExModule;
using Xunit;

// Files, the file dialogs (under Xvfb) and the high-speed log.
[Collection("UI")]
public class FileLogTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "sharpex-file-" + Guid.NewGuid().ToString("N"));

    public FileLogTests() { Directory.CreateDirectory(folder); }

    public void Dispose() { Directory.Delete(folder, true); }

    [Fact]
    public void FilesRoundTripAndLogLinesAppend()
    {
        string file = Path.Combine(folder, "data.bin");
        Assert.True(Ex_File.WriteFile(file, new byte[] { 1, 2, 3 }));
        Assert.Equal(new byte[] { 1, 2, 3 }, Ex_File.ReadFile(file));
        // ReadFile must still work while another handle holds the file open for writing with
        // FileShare.Read.
        using (new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.Read))
            Assert.Equal(new byte[] { 1, 2, 3 }, Ex_File.ReadFile(file));

        string log = Path.Combine(folder, "log.txt");
        Assert.True(Ex_File.EasyWriteLog(log, "first"));
        Assert.True(Ex_File.EasyWriteLog(log, "second", "HH:mm"));
        // Splitting gives exactly two pieces, so entries are separated by CRLF with nothing after
        // the last one.
        string[] lines = File.ReadAllText(log).Split(new[] { "\r\n" }, StringSplitOptions.None);
        // The default timestamp format is yyyy-MM-dd HH:mm:ss.fff, followed by a space and the
        // text.
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} first$", lines[0]);
        Assert.Matches(@"^\d\d:\d\d second$", lines[1]);
        Assert.Equal(2, lines.Length);
    }

    [Fact]
    public void MissingFilesAndFolders()
    {
        // A missing file gives an empty array, not null.
        Assert.Empty(Ex_File.ReadFile(Path.Combine(folder, "none.bin")));
        // A missing folder is not created, and the write reports false.
        Assert.False(Ex_File.WriteFile(Path.Combine(folder, "no", "data.bin"), new byte[] { 1 }));
        Assert.False(Ex_File.EasyWriteLog(Path.Combine(folder, "no", "log.txt"), "x"));
    }

    [Fact]
    public void FileDialogsReturnThePickedPathOrNothing()
    {
        string existing = Path.Combine(folder, "recipe.txt");
        File.WriteAllText(existing, "x");
        Assert.Equal(existing, WithDialog("Open", existing, () => Ex_File.selectOpenFilePath("Text|*.txt")));
        string saved = Path.Combine(folder, "new");
        // The extension argument is appended to the typed name: "new" becomes "new.txt".
        Assert.Equal(saved + ".txt", WithDialog("Save", saved, () => Ex_File.selectSaveFilePath("Text|*.txt", "txt")));
        // Cancel gives an empty string.
        Assert.Equal("", WithDialog("Cancel", null, () => Ex_File.selectOpenFilePath("All|*.*")));
    }

    // Runs the call, and when its dialog shows, types the path into it and clicks the button.
    static string WithDialog(string button, string path, Func<string> call)
    {
        // Mono's dialog falls back to ~/Desktop when the folder it last used is gone; if that is missing too, it will not close.
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        // The call below blocks inside the dialog's modal loop. A Forms timer still ticks there,
        // and that is what lets it drive the dialog.
        var timer = new Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            // The file dialogs are found by this title.
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "请选择一个文件");
            if (dialog == null)
                return;
            // The timer stops before clicking so the dialog is handled only once.
            timer.Stop();
            if (path != null)
                Find<ComboBox>(dialog).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            Find<Button>(dialog).First(b => b.Text == button).PerformClick();
        };
        timer.Start();
        // The timer is disposed even when the call throws.
        try { return call(); }
        finally { timer.Dispose(); }
    }

    /// <summary>
    /// Walks the control tree depth-first, so nested controls are found too.
    /// </summary>
    static System.Collections.Generic.IEnumerable<T> Find<T>(Control parent) where T : Control
    {
        foreach (Control child in parent.Controls)
        {
            if (child is T)
                yield return (T)child;
            foreach (T found in Find<T>(child))
                yield return found;
        }
    }

    [Fact]
    public void HighSpeedLogWritesWithItsFormatAndPrefix()
    {
        string file = Path.Combine(folder, "fast.txt");
        var log = new Ex_HighSpeedLog(file, "yyyyMMdd", " | ");
        Assert.True(log.WriteLineLog("started"));
        Assert.True(log.WriteLog("raw"));
        // Closing flushes the log before the file is read.
        log.ColseLog();
        // WriteLineLog adds the timestamp, the prefix and CRLF. WriteLog writes the raw text only.
        Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + " | started\r\nraw", File.ReadAllText(file));
    }

    [Fact]
    public void HighSpeedLogWritesTheDaysFileInTheLogDirectory()
    {
        // By default the log goes to the Log folder beside the executable.
        string startupLog = Path.Combine(Application.StartupPath, "Log");
        // Clearing the folder first keeps files from earlier runs out of the checks.
        if (Directory.Exists(startupLog))
            Directory.Delete(startupLog, true);
        try
        {
            var byDefault = new Ex_HighSpeedLog();
            Assert.True(byDefault.WriteLineLog("by default"));
            byDefault.ColseLog();
            // With EnableLogDirectory set, the same object switches from log.txt to a file named
            // after the day.
            byDefault.EnableLogDirectory = true;
            Assert.True(byDefault.WriteLineLog("on this day"));
            byDefault.ColseLog();
            string today = DateTime.Now.ToString("yyyyMMdd") + ".txt";
            Assert.EndsWith(" by default\r\n", File.ReadAllText(Path.Combine(startupLog, "log.txt")));
            Assert.EndsWith(" on this day\r\n", File.ReadAllText(Path.Combine(startupLog, today)));

            var log = new Ex_HighSpeedLog();
            log.EnableLogDirectory = true;
            // LogDirectory moves the day's file out of the default Log folder.
            log.LogDirectory = Path.Combine(folder, "Log");
            Assert.True(log.WriteLineLog("in the folder"));
            log.ColseLog();
            Assert.EndsWith(" in the folder\r\n", File.ReadAllText(Path.Combine(folder, "Log", today)));
        }
        finally
        {
            if (Directory.Exists(startupLog))
                Directory.Delete(startupLog, true);
        }
    }
}
