/*
 * Buffered log writer shared between threads. WriteLineLog and WriteLog open the file on demand
 * through OpenLog, write UTF-8 bytes under fileLock into a FileStream sized by BufferSize, and
 * count writes in logCount. A background thread, started by the first successful OpenLog, polls
 * every 200 ms and flushes once the count has stopped changing. With EnableLogDirectory set, the
 * thread also moves output to a daily yyyyMMdd.txt file in LogDirectory. ColseLog flushes and
 * closes the stream, then stops the thread.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;

namespace SharpExModule
{
    public class Ex_HighSpeedLog
    {
        private FileStream fileWriter = null;
        private readonly object fileLock = new object();
        private string myLogFile = null;
        private string myDateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private string myPrefixChar = " ";
        /// <summary>
        /// Used only when OpenLog creates the stream; a change while the file is open takes effect
        /// at the next reopen.
        /// </summary>
        private UInt32 myBufferSize = 1024 * 4;
        private string myLineEndChar = "\r\n";
        /// <summary>
        /// Counts writes since the last flush; the thread resets it to 0 when it flushes.
        /// </summary>
        private ulong logCount = 0;
        private Thread logThread = null;
        private bool enableLogDirectory = false;
        private string logDirectory = Application.StartupPath + "\\Log\\";

        /// <summary>
        /// 日志文件保存路径
        /// </summary>
        public string LogFile
        {
            get { return myLogFile; }
            set { myLogFile = value; }
        }

        public string DateTimeFormat
        {
            get { return myDateTimeFormat; }
            set { myDateTimeFormat = value; }
        }

        public string PrefixChar
        {
            get { return myPrefixChar; }
            set { myPrefixChar = value; }
        }

        /// <summary>
        /// 日志缓冲区(默认4KB)
        /// </summary>
        public UInt32 BufferSize
        {
            get { return myBufferSize; }
            set { myBufferSize = value; }
        }

        public string LineEndChar
        {
            get { return myLineEndChar; }
            set { myLineEndChar = value; }
        }

        public bool EnableLogDirectory
        {
            get { return enableLogDirectory; }
            set { enableLogDirectory = value; }
        }

        public string LogDirectory
        {
            get { return logDirectory; }
            set
            {
                logDirectory = value.Trim();
                // Null, blank or shorter-than-4 values fall back to the Log folder under the
                // startup path.
                if (string.IsNullOrEmpty(logDirectory) || logDirectory.Length < 4)
                {
                    logDirectory = Application.StartupPath + "\\Log";
                }

                // Treats the first three characters as a drive root. "D:\Logs\App" splits into
                // "D:\" and "Logs\App" and is rebuilt as "D:\Logs\App\", always with a trailing
                // backslash.
                string drive = logDirectory.Substring(0, 3);
                string folders = logDirectory.Substring(3, logDirectory.Length - 3);
                logDirectory = drive + Path.Combine(folders.Split('\\')) + "\\";
                if (Directory.Exists(logDirectory) == false)
                {
                    // The folder is created as soon as it is set, so later daily files can be
                    // opened in it.
                    Directory.CreateDirectory(logDirectory);
                }
            }
        }

        /// <summary>
        /// Ex_HighSpeedLog 构造方法
        /// </summary>
        public Ex_HighSpeedLog()
        {
            logDirectory = Application.StartupPath + "\\Log\\";
            myLogFile = Application.StartupPath + "\\Log\\log.txt";
            // log.txt lies in the Log folder, so the folder is made here; where it cannot be,
            // writes fail as before.
            try
            {
                Directory.CreateDirectory(logDirectory);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Ex_HighSpeedLog 构造方法
        /// </summary>
        /// <param name="logFile">日志文件路径</param>
        public Ex_HighSpeedLog(string logFile)
        {
            // These constructors create no folder. The given file's folder must already exist,
            // unless EnableLogDirectory moves output into LogDirectory, which OpenLog creates.
            logDirectory = Application.StartupPath + "\\Log\\";
            myLogFile = logFile;
        }

        /// <summary>
        /// Ex_HighSpeedLog 构造方法
        /// </summary>
        public Ex_HighSpeedLog(string logFile, string dateTimeFormat)
        {
            logDirectory = Application.StartupPath + "\\Log\\";
            myLogFile = logFile;
            myDateTimeFormat = dateTimeFormat;
        }

        /// <summary>
        /// Ex_HighSpeedLog 构造方法
        /// </summary>
        public Ex_HighSpeedLog(string logFile, string dateTimeFormat, string prefixChar)
        {
            logDirectory = Application.StartupPath + "\\Log\\";
            myLogFile = logFile;
            myDateTimeFormat = dateTimeFormat;
            myPrefixChar = prefixChar;
        }

        public bool OpenLog()
        {
            // While a stream is open this does nothing and returns true, so each write can call it
            // cheaply.
            if (fileWriter == null)
            {
                try
                {
                    if (enableLogDirectory)
                    {
                        // The daily name is LogDirectory followed by the date in yyyyMMdd form and
                        // ".txt".
                        string logFile = logDirectory + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                        if (myLogFile != logFile)
                        {
                            if (fileWriter != null)
                            {
                                fileWriter.Flush();
                                fileWriter.Close();
                                fileWriter = null;
                            }
                            if (Directory.Exists(logDirectory) == false)
                            {
                                Directory.CreateDirectory(logDirectory);
                            }
                            myLogFile = logFile;
                        }
                    }

                    // Append creates the file if absent and writes at its end; FileShare.Read lets
                    // other readers open it meanwhile.
                    fileWriter = new FileStream(myLogFile, FileMode.Append, FileAccess.Write, FileShare.Read, (int)myBufferSize);
                    // The thread is started once and marked background, so it does not keep the
                    // process alive.
                    if (logThread == null)
                    {
                        logThread = new Thread(LogWriterThread);
                        logThread.IsBackground = true;
                        logThread.Start();
                    }
                }
                catch (Exception)
                {
                    // Leaves the stream null, so the next write tries to open the file again.
                    fileWriter = null;
                    return false;
                }
            }
            return true;
        }

        public void ColseLog()
        {
            // Opens the file if needed, so the flush and close below always have a stream.
            if (OpenLog())
            {
                lock (fileLock)
                {
                    fileWriter.Flush();
                    fileWriter.Close();
                    fileWriter = null;
                }
            }
            try
            {
                // If no thread was ever started, the null reference throws here and is swallowed.
                logThread.Abort();
                logThread = null;
            }
            catch (Exception)
            {

            }
        }

        private void LogWriterThread()
        {
            ulong last = 0;
            while (true)
            {
                // Flushes only when writes are pending and none arrived during the last 200 ms.
                // Counts 3 then 3 trigger a flush and a reset to 0; counts 3 then 5 wait for the
                // next poll.
                if (logCount == last && logCount > 0 && fileWriter != null)
                {
                    // Under the lock, as the writes and ColseLog, which may have closed it since.
                    lock (fileLock)
                    {
                        logCount = 0;
                        if (fileWriter != null)
                            fileWriter.Flush();
                    }
                }

                last = logCount;
                if (enableLogDirectory)
                {
                    string logFile = logDirectory + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                    // When the date, and with it the file name, changes, the current file is
                    // flushed and closed under the lock. OpenLog then opens the new day's file,
                    // and no second thread starts because logThread is already set.
                    if (myLogFile != logFile)
                    {
                        lock (fileLock)
                        {
                            if (fileWriter != null)
                            {
                                fileWriter.Flush();
                                fileWriter.Close();
                                fileWriter = null;
                            }

                            myLogFile = logFile;
                            this.OpenLog();
                        }
                    }
                }

                Thread.Sleep(200);
            }
        }

        public bool WriteLineLog(string log)
        {
            if (OpenLog())
            {
                // The line is the timestamp, then PrefixChar, then the text, then LineEndChar; the
                // defaults give "<time> text\r\n".
                string time = DateTime.Now.ToString(myDateTimeFormat) + myPrefixChar;
                byte[] buff = System.Text.Encoding.UTF8.GetBytes(time + log + myLineEndChar);
                lock (fileLock)
                {
                    // A day change or ColseLog may have closed the file since OpenLog.
                    if (fileWriter == null)
                        return false;
                    fileWriter.Write(buff, 0, buff.Length);
                }
                // The change in this count is what the thread watches to decide when to flush.
                logCount++;
                return true;
            }
            return false;
        }

        public bool WriteLog(string log)
        {
            if (OpenLog())
            {
                // Writes the text as is, with no timestamp or line end.
                byte[] buff = System.Text.Encoding.UTF8.GetBytes(log);
                lock (fileLock)
                {
                    // A day change or ColseLog may have closed the file since OpenLog.
                    if (fileWriter == null)
                        return false;
                    fileWriter.Write(buff, 0, buff.Length);
                }
                logCount++;
                return true;
            }
            return false;
        }
    }
}
