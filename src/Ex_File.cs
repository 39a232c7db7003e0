/*
 * Static helpers for whole-file byte I/O, Windows Forms file pickers and a timestamped text log.
 * Most failures come back as false, "" or an empty array instead of an exception.
 */
using System.Windows.Forms;
using System;
using System.IO;

namespace SharpExModule
{
    public static class Ex_File
    {
        /// <summary>
        /// 将字节数组写入指定文件
        /// </summary>
        public static bool WriteFile(string filePath, byte[] data)
        {
            try
            {
                // FileMode.Create truncates an existing file, so its old content is replaced. A
                // bad path or null data ends in the catch and returns false.
                using (FileStream wf = new FileStream(filePath, FileMode.Create))
                {
                    wf.Write(data, 0, data.Length);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取指定文件返回字节数组
        /// </summary>
        public static byte[] ReadFile(string filePath)
        {
            // A missing file, or a path File.Exists rejects, gives an empty array, never null;
            // errors after this check are not caught.
            if (File.Exists(filePath) == false)
            {
                return new byte[0];
            }

            // Read access only, sharing writes, so a read-only file or one another writer holds
            // open can still be read.
            FileStream rf = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] data = new byte[rf.Length];

            rf.Read(data, 0, (int)rf.Length);

            rf.Close();
            rf.Dispose();

            return data;
        }

        public static string selectOpenFilePath(string filter)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "请选择一个文件";
            ofd.Filter = filter;
            // Cancelling the dialog returns "".
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                return ofd.FileName;
            }
            return "";
        }

        public static string selectSaveFilePath(string filter, string defaultExt)
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Title = "请选择一个文件";
            ofd.Filter = filter;
            // DefaultExt is added when the user types a name without an extension.
            ofd.DefaultExt = defaultExt;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                return ofd.FileName;
            }
            return "";
        }

        public static bool EasyWriteLog(string fileName, string text, string dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff")
        {
            try
            {
                // The whole file is read and rewritten on every call, so each entry costs time in
                // proportion to the file's size.
                string filetext = File.Exists(fileName) ? File.ReadAllText(fileName) : "";
                // Trim drops the existing file's trailing newline, and exactly one "\r\n" is put
                // back. A file "x\r\n" becomes "x\r\n" followed by the timestamp, a space and the
                // text.
                File.WriteAllText(fileName, filetext.Trim() + (string.IsNullOrEmpty(filetext) ? "" : "\r\n") + DateTime.Now.ToString(dateTimeFormat) + " " + text);
                return true;
            }
            catch (Exception)
            {

            }
            // Reached only when reading or writing threw.
            return false;
        }
    }
}
