using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SharpExModule
{
    /// <summary>
    /// 配置文件读写
    /// </summary>
    public class Ex_Config
    {
        private bool lockSet;
        /// <summary>
        /// 默认节点名
        /// </summary>
        private string defSection;
        /// <summary>
        /// 配置文件路径
        /// </summary>
        private string filePath;

        /// <summary>
        /// 初始化配置文件组件
        /// </summary>
        public Ex_Config()
        {
            // The defaults are a "Set.ini" file beside the executable and the section "Public".
            // The other constructors start from these same values and then override them.
            this.defSection = "Public";
            this.filePath = Application.StartupPath + "/Set.ini";
        }
        /// <summary>
        /// 初始化配置文件组件
        /// </summary>
        /// <param name="fileName">配置文件路径</param>
        public Ex_Config(string fileName)
        {
            this.defSection = "Public";
            this.filePath = Application.StartupPath + "/Set.ini";
            // A new instance always starts with lockSet false, so this branch always runs and
            // fileName always replaces the default path.
            if (!this.lockSet)
            {
                this.filePath = fileName;
            }
        }
        /// <summary>
        /// 初始化配置文件组件
        /// </summary>
        /// <param name="defSection">默认节点名</param>
        public Ex_Config(char[] defSection)
        {
            this.defSection = "Public";
            this.filePath = Application.StartupPath + "/Set.ini";
            if (!this.lockSet)
            {
                // The char array overload exists so a section name can be passed without clashing
                // with the string overload that takes a file path.
                this.defSection = new string(defSection);
            }
        }
        /// <summary>
        /// 初始化配置文件组件
        /// </summary>
        /// <param name="lockSet">配置文件锁定</param>
        public Ex_Config(bool lockSet)
        {
            this.defSection = "Public";
            this.filePath = Application.StartupPath + "/Set.ini";
            if (!this.lockSet)
            {
                // Setting the lock only records the flag. No member shown here checks it after
                // construction.
                this.lockSet = lockSet;
            }
        }

        /// <summary>
        /// 初始化配置文件组件
        /// </summary>
        /// <param name="fileName">配置文件路径</param>
        /// <param name="defSection">默认节点名</param>
        public Ex_Config(string fileName, string defSection)
        {
            this.defSection = "Public";
            this.filePath = Application.StartupPath + "/Set.ini";
            if (!this.lockSet)
            {
                this.filePath = fileName;
                this.defSection = defSection;
            }
        }
        /// <summary>
        /// 初始化配置文件组件
        /// </summary>
        /// <param name="fileName">配置文件路径</param>
        /// <param name="defSection">默认节点名</param>
        /// <param name="lockSet">配置文件锁定</param>
        public Ex_Config(string fileName, string defSection, bool lockSet)
        {
            this.defSection = "Public";
            this.filePath = Application.StartupPath + "/Set.ini";
            if (!this.lockSet)
            {
                this.filePath = fileName;
                this.defSection = defSection;
                this.lockSet = lockSet;
            }
        }

        /// <summary>
        /// 取配置路径
        /// </summary>
        /// <returns>配置路径(filePath)</returns>
        public string GetFilePath() { return this.filePath; }

        /// <summary>
        /// 取默认区段
        /// </summary>
        /// <returns>默认区段(defSection)</returns>
        public string GetSection() { return this.defSection; }

        /// <summary>
        /// 取是否锁定
        /// </summary>
        /// <returns>是否锁定(lockSet)</returns>
        public bool GetLock() { return this.lockSet; }

        #region ========读取配置文件：    布尔 ==================================
        /// <summary>
        /// 读取配置文件：    布尔
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <returns>内容</returns>
        public bool ReadBool(string itemName)
        {
            // Only the exact text "True", after removing spaces, reads as true. "true", "1" or a
            // missing entry all read as false.
            if (this.ReadText(itemName).Trim(' ') == "True") { return true; }
            else { return false; }
        }

        /// <summary>
        /// 读取配置文件：    布尔
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>内容</returns>
        public bool ReadBool(string itemName, bool defaultValue)
        {
            string defaultValue2;
            // The default is turned into the same "True"/"False" text that WriteBool stores. A
            // missing entry then yields defaultValue through the same comparison as a stored one.
            if (defaultValue == true) { defaultValue2 = "True"; }
            else { defaultValue2 = "False"; }
            if (this.ReadText(itemName, defaultValue2).Trim(' ') == "True") { return true; }
            else { return false; }
        }
        /// <summary>
        /// 读取配置文件：    布尔
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="sectionName">节点名</param>
        /// <returns>内容</returns>
        public bool ReadBool(string itemName, bool defaultValue, string sectionName)
        {
            string defaultValue2;
            if (defaultValue == true) { defaultValue2 = "True"; }
            else { defaultValue2 = "False"; }
            if (this.ReadText(itemName, defaultValue2, sectionName).Trim(' ') == "True") { return true; }
            else { return false; }
        }
        /// <summary>
        /// 读取配置文件：    布尔
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="sectionName">节点名</param>
        /// <param name="filePath">路径</param>
        /// <returns>内容</returns>
        public bool ReadBool(string itemName, bool defaultValue, string sectionName, string filePath)
        {
            string defaultValue2;
            if (defaultValue == true) { defaultValue2 = "True"; }
            else { defaultValue2 = "False"; }
            if (this.ReadText(itemName, defaultValue2, sectionName, filePath).Trim(' ') == "True") { return true; }
            else { return false; }
        }
        #endregion

        #region ==========写入配置文件：    布尔==========
        /// <summary>
        /// 写入配置文件：    布尔
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpBool">布尔值</param>
        /// <returns>操作是否成功</returns>
        public bool WriteBool(string itemName, bool lpBool)
        {
            // Only the exact spellings "True" and "False" are written, matching what ReadBool
            // compares against.
            string lpText = "False";
            if (lpBool == true) { lpText = "True"; }
            return this.WriteText(itemName, lpText);
        }
        /// <summary>
        /// 写入配置文件：    布尔
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpBool">布尔值</param>
        /// <param name="sectionName">节点名</param>
        /// <returns>操作是否成功</returns>
        public bool WriteBool(string itemName, bool lpBool, string sectionName)
        {
            string lpText = "False";
            if (lpBool == true) { lpText = "True"; }
            return this.WriteText(itemName, lpText, sectionName);
        }
        /// <summary>
        /// 写入配置文件：    布尔
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpBool">布尔值</param>
        /// <param name="sectionName">节点名</param>
        /// <param name="filePath">路径</param>
        /// <returns>操作是否成功</returns>
        public bool WriteBool(string itemName, bool lpBool, string sectionName, string filePath)
        {
            string lpText = "False";
            if (lpBool == true) { lpText = "True"; }
            return this.WriteText(itemName, lpText, sectionName, filePath);
        }
        #endregion

        #region ==================== 读取配置文件：    字符串 ====================
        /// <summary>
        /// 读取配置文件：    字符串
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <returns>内容</returns>
        public string ReadText(string itemName)
        {
            // With an empty default, a missing entry and an entry stored as an empty value both
            // return "" and cannot be told apart.
            return this.ReadItemText(this.defSection, itemName, "", this.filePath);
        }
        /// <summary>
        /// 读取配置文件：    字符串
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>内容</returns>
        public string ReadText(string itemName, string defaultValue)
        {
            return this.ReadItemText(this.defSection, itemName, defaultValue, this.filePath);
        }
        /// <summary>
        /// 读取配置文件：    字符串
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="sectionName">节点名</param>
        /// <returns>内容</returns>
        public string ReadText(string itemName, string defaultValue, string sectionName)
        {
            return this.ReadItemText(sectionName, itemName, defaultValue, this.filePath);
        }
        /// <summary>
        /// 读取配置文件：    字符串
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="sectionName">节点名</param>
        /// <param name="filePath">路径</param>
        /// <returns>内容</returns>
        public string ReadText(string itemName, string defaultValue, string sectionName, string filePath)
        {
            return this.ReadItemText(sectionName, itemName, defaultValue, filePath);
        }
        #endregion

        #region ==========写入配置文件：    名/值==========
        /// <summary>
        /// 写入/修改 配置文件内容：    字符串
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpText">文本</param>
        /// <returns>操作是否成功</returns>
        public bool WriteText(string itemName, string lpText)
        {
            return this.WriteItemText(this.defSection, itemName, lpText, this.filePath);
        }
        /// <summary>
        /// 写入/修改 配置文件内容：    字符串
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpText">文本</param>
        /// <param name="sectionName">节点名</param>
        /// <returns>操作是否成功</returns>
        public bool WriteText(string itemName, string lpText, string sectionName)
        {
            return this.WriteItemText(sectionName, itemName, lpText, this.filePath);
        }
        /// <summary>
        /// 写入/修改 配置文件内容：    字符串
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpText">文本</param>
        /// <param name="sectionName">节点名</param>
        /// <param name="filePath">路径</param>
        /// <returns>操作是否成功</returns>
        public bool WriteText(string itemName, string lpText, string sectionName, string filePath)
        {
            return this.WriteItemText(sectionName, itemName, lpText, filePath);
        }
        #endregion

        #region========读取配置文件：    双精度值==========
        /// <summary>
        /// 读取配置文件：    双精度值
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <returns>内容</returns>
        public double ReadDouble(string itemName)
        {
            return Convert.ToDouble(this.ReadText(itemName));
        }
        /// <summary>
        /// 读取配置文件：    双精度值
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>内容</returns>
        public double ReadDouble(string itemName, double defaultValue)
        {
            // The default is formatted and later parsed with the current culture. WriteDouble
            // stores values the same way, so a file written under one decimal separator may not
            // parse under another.
            return Convert.ToDouble(this.ReadText(itemName, defaultValue.ToString()));
        }
        /// <summary>
        /// 读取配置文件：    双精度值
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="sectionName">节点名</param>
        /// <returns>内容</returns>
        public double ReadDouble(string itemName, double defaultValue, string sectionName)
        {
            return Convert.ToDouble(this.ReadText(itemName, defaultValue.ToString(), sectionName));
        }
        /// <summary>
        /// 读取配置文件：    双精度值
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="sectionName">节点名</param>
        /// <param name="filePath">路径</param>
        /// <returns>内容</returns>
        public double ReadDouble(string itemName, double defaultValue, string sectionName, string filePath)
        {
            return Convert.ToDouble(this.ReadText(itemName, defaultValue.ToString(), sectionName, filePath));
        }
        #endregion

        #region==========写入配置文件：   双精度值==========
        /// <summary>
        /// 写入配置文件：    双精度值
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpDouble">双精度值</param>
        /// <returns>操作是否成功</returns>
        public bool WriteDouble(string itemName, double lpDouble)
        {
            return this.WriteText(itemName, lpDouble.ToString());
        }
        /// <summary>
        /// 写入配置文件：    双精度值
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpDouble">双精度值</param>
        /// <param name="sectionName">节点名</param>
        /// <returns>操作是否成功</returns>
        public bool WriteDouble(string itemName, double lpDouble, string sectionName)
        {
            return this.WriteText(itemName, lpDouble.ToString(), sectionName);
        }
        /// <summary>
        /// 写入配置文件：    双精度值
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpDouble">双精度值</param>
        /// <param name="sectionName">节点名</param>
        /// <param name="filePath">路径</param>
        /// <returns>操作是否成功</returns>
        public bool WriteDouble(string itemName, double lpDouble, string sectionName, string filePath)
        {
            return this.WriteText(itemName, lpDouble.ToString(), sectionName, filePath);
        }
        #endregion

        #region========读取配置文件：    时间以日期==========
        /// <summary>
        /// 读取配置文件：    时间以日期
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <returns>内容</returns>
        public DateTime ReadDateTime(string itemName)
        {
            // This fixed text is what gets parsed when the entry is missing. Convert.ToDateTime
            // reads it with the current culture, so the result depends on the culture accepting
            // this layout.
            return Convert.ToDateTime(this.ReadText(itemName, "1970/1/1 0:00:00"));
        }
        /// <summary>
        /// 读取配置文件：    时间以日期
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>内容</returns>
        public DateTime ReadDateTime(string itemName, DateTime defaultValue)
        {
            // The default goes through the same "yyyy/M/d H:m:s" layout that WriteDateTime stores,
            // so both paths parse the same form. In a custom format "/" and ":" are the culture's
            // separators.
            return Convert.ToDateTime(this.ReadText(itemName, defaultValue.ToString("yyyy/M/d H:m:s")));
        }
        /// <summary>
        /// 读取配置文件：    时间以日期
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="sectionName">节点名</param>
        /// <returns>内容</returns>
        public DateTime ReadDateTime(string itemName, DateTime defaultValue, string sectionName)
        {
            return Convert.ToDateTime(this.ReadText(itemName, defaultValue.ToString("yyyy/M/d H:m:s"), sectionName));
        }
        /// <summary>
        /// 读取配置文件：    时间以日期
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="sectionName">节点名</param>
        /// <param name="filePath">路径</param>
        /// <returns>内容</returns>
        public DateTime ReadDateTime(string itemName, DateTime defaultValue, string sectionName, string filePath)
        {
            return Convert.ToDateTime(this.ReadText(itemName, defaultValue.ToString("yyyy/M/d H:m:s"), sectionName, filePath));
        }
        #endregion

        #region==========写入配置文件：    时间以日期==========
        /// <summary>
        /// 写入配置文件：    时间以日期
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpDateTime">时间日期</param>
        /// <returns>操作是否成功</returns>
        public bool WriteDateTime(string itemName, DateTime lpDateTime)
        {
            // The stored text has no fraction of a second and no time zone. Milliseconds are lost,
            // and the Kind of the value is not preserved when it is read back.
            return this.WriteText(itemName, lpDateTime.ToString("yyyy/M/d H:m:s"));
        }
        /// <summary>
        /// 写入配置文件：    时间以日期
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpDateTime">时间日期</param>
        /// <param name="sectionName">节点名</param>
        /// <returns>操作是否成功</returns>
        public bool WriteDateTime(string itemName, DateTime lpDateTime, string sectionName)
        {
            return this.WriteText(itemName, lpDateTime.ToString("yyyy/M/d H:m:s"), sectionName);
        }
        /// <summary>
        /// 写入配置文件：    时间以日期
        /// </summary>
        /// <param name="itemName">项名</param>
        /// <param name="lpDateTime">时间日期</param>
        /// <param name="sectionName">节点名</param>
        /// <param name="filePath">路径</param>
        /// <returns>操作是否成功</returns>
        public bool WriteDateTime(string itemName, DateTime lpDateTime, string sectionName, string filePath)
        {
            return this.WriteText(itemName, lpDateTime.ToString("yyyy/M/d H:m:s"), sectionName, filePath);
        }
        #endregion





        /// <summary>
        /// 从一个节点下，读取相应的项内容
        /// </summary>
        /// <param name="lpApplicationName">节点名</param>
        /// <param name="lpKeyName">项名</param>
        /// <param name="lpDefault">默认值</param>
        /// <param name="lpFileName">文件路径</param>
        /// <returns></returns>
        public string ReadItemText(string lpApplicationName, string lpKeyName, string lpDefault, string lpFileName)
        {
            StringBuilder lpReturnedString = new StringBuilder(32767);
            // This calls the ANSI API, so characters the system code page cannot represent do not
            // survive the round trip. The result is cut to fit the 32767-character buffer. When
            // the section or key is missing, lpDefault is copied into the buffer instead.
            Ex_WinDllApi.GetPrivateProfileStringA(lpApplicationName, lpKeyName, lpDefault, lpReturnedString, 32767, lpFileName);
            // The value is everything after the line's first "=", so a value containing "=" comes
            // back unchanged. A stored 𡈽 also comes back as "=".
            return lpReturnedString.ToString().Replace("𡈽", "=");
        }
        /// <summary>
        /// 向配置文件中写入、更新节点中的项
        /// </summary>
        /// <param name="lpApplicationName">节点名</param>
        /// <param name="lpKeyName">项名</param>
        /// <param name="lpString">写入的内容</param>
        /// <param name="lpFileName">文件路径</param>
        /// <returns></returns>
        public bool WriteItemText(string lpApplicationName, string lpKeyName, string lpString, string lpFileName)
        {
            // The value is stored as it is: the first "=" on the line separates the name, so an
            // "=" in the value survives, where a substitute character would not pass the ANSI call.
            return Ex_WinDllApi.WritePrivateProfileStringA(lpApplicationName, lpKeyName, lpString, lpFileName);
        }

        /// <summary>
        /// 读取某配置文件里节点内的所有项名和项内容
        /// </summary>
        /// <param name="sectionName">节点名</param>
        /// <param name="lpFileName">文件路径</param>
        /// <returns></returns>
        public string ReadSection(string sectionName, string lpFileName)
        {
            // The buffer is Int16.MaxValue (32767) bytes, so a section whose text is longer than
            // that is returned truncated.
            byte[] allBytes = new byte[Int16.MaxValue];
            byte[] splitByte = new byte[] { 0 };
            byte[] replaceByte = new byte[] { Convert.ToByte('\n') };
            int lpBuffer = Ex_WinDllApi.GetPrivateProfileSectionA(sectionName, allBytes, Int16.MaxValue, lpFileName);
            // The API returns entries separated by single NUL bytes. Only the first lpBuffer bytes
            // are kept, and each NUL becomes "\n". For example, "a=1\0b=2\0" becomes "a=1\nb=2\n",
            // and the Trim below removes the trailing newline.
            byte[] lastBytes = Ex_Byte.SubByteReplace(Ex_Byte.GetByteArrayLeft(allBytes, lpBuffer), splitByte, replaceByte);
            return System.Text.Encoding.Default.GetString(lastBytes).Trim();
        }
        /// <summary>
        /// 读取默认配置文件里节点内的所有项名和项内容
        /// </summary>
        /// <param name="sectionName">节点名</param>
        /// <returns></returns>
        public string ReadSection(string sectionName)
        {
            return this.ReadSection(sectionName, this.filePath);
        }

        /// <summary>
        /// 向某配置文件中节点写入节点内容(如果项不存在则创建，否则更新项内容)
        /// </summary>
        /// <param name="sectionName">节点名</param>
        /// <param name="lpString">节点内项内容</param>
        /// <param name="lpFileName">文件路径</param>
        /// <returns></returns>
        public bool WriteSection(string sectionName, string lpString, string lpFileName)
        {
            // This is the inverse of ReadSection. Each "\n" in lpString becomes a NUL separator. A
            // "\r" before "\n" is not removed, so it stays at the end of that entry.
            byte[] allBytes = System.Text.Encoding.Default.GetBytes(lpString.ToCharArray());
            byte[] splitByte = new byte[] { Convert.ToByte('\n') };
            byte[] replaceByte = new byte[] { 0 };
            // WritePrivateProfileSection replaces the whole section with the given entries.
            // Entries not listed in lpString are removed from the file.
            return Ex_WinDllApi.WritePrivateProfileSectionA(sectionName, Ex_Byte.SubByteReplace(allBytes, splitByte, replaceByte), lpFileName);
        }
        /// <summary>
        /// 向默认配置文件中节点写入节点内容(如果项不存在则创建，否则更新项内容)
        /// </summary>
        /// <param name="sectionName">节点名</param>
        /// <param name="lpString">节点内项内容</param>
        /// <returns></returns>
        public bool WriteSection(string sectionName, string lpString)
        {
            return this.WriteSection(sectionName, lpString, this.filePath);
        }

        /// <summary>
        /// 枚举配置文件中所有节点
        /// </summary>
        /// <param name="lpFileName">文件路径</param>
        /// <returns>满足条件的所有节点名称</returns>
        public string[] EnumerationSection(string lpFileName)
        {
            byte[] allBytes = new byte[Int16.MaxValue];
            List<string> sectionNames = new List<string>();
            int lpBuffer = Ex_WinDllApi.GetPrivateProfileSectionNamesA(allBytes, Int16.MaxValue, lpFileName);
            byte[] lastBytes = Ex_Byte.GetByteArrayLeft(allBytes, lpBuffer);

            // Splitting on NUL yields one name per section. The buffer is cut to lpBuffer bytes
            // first, so the unused zero bytes in allBytes do not produce extra empty names.
            // lpBuffer counts the NUL after the last name, and the split gives an empty piece
            // after it, so the loop stops before the last piece. No file gives one empty piece, so
            // no names.
            List<byte[]> datas = Ex_Byte.SplitByteArray(lastBytes, new byte[] { Convert.ToByte('\0') }, 0);
            for (int i = 0; i < datas.Count - 1; i++)
            {
                sectionNames.Add(System.Text.Encoding.Default.GetString(datas[i]).Trim());
            }
            return sectionNames.ToArray();
        }
        /// <summary>
        /// 枚举默认配置文件中所有节点
        /// </summary>
        /// <returns>满足条件的所有节点名称</returns>
        public string[] EnumerationSection()
        {
            return this.EnumerationSection(this.filePath);
        }

        /// <summary>
        /// 枚举配置文件中某节点中所有项
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="rpItemKey">提取项的内容列表</param>
        /// <param name="lpFileName">文件路径</param>
        /// <returns>满足条件的所有项的名称</returns>
        public string[] EnumerationItem(string sectionName, out string[] rpItemKey, string lpFileName)
        {
            byte[] allBytes = new byte[Int16.MaxValue];
            byte[] splitByte = new byte[] { Convert.ToByte('\0') };
            List<string> itemNames = new List<string>();
            List<string> itemKeys = new List<string>();
            int lpBuffer = Ex_WinDllApi.GetPrivateProfileSectionA(sectionName, allBytes, Int16.MaxValue, lpFileName);
            List<byte[]> datas = Ex_Byte.SplitByteArray(Ex_Byte.GetByteArrayLeft(allBytes, lpBuffer), splitByte, 0);
            foreach (byte[] item in datas)
            {
                string lastValue = System.Text.Encoding.Default.GetString(item).Trim();
                // Only lines with a non-empty name before the first "=" are kept. A line starting
                // with "=" or containing no "=" is skipped. The two output arrays therefore always
                // have the same length and line up by index.
                int indexByte = lastValue.IndexOf('=');
                if (indexByte > 0)
                {
                    itemNames.Add(lastValue.Substring(0, indexByte));
                    // The value is everything after the first "=". For "k=a=b" the name is "k" and
                    // the value is "a=b".
                    itemKeys.Add(lastValue.Substring(indexByte + 1, lastValue.Length - indexByte - 1));
                }
            }
            rpItemKey = itemKeys.ToArray();
            return itemNames.ToArray();
        }
        /// <summary>
        /// 枚举默认配置文件中某节点中所有项
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="rpItemKey">提取项的内容列表</param>
        /// <returns>满足条件的所有项的名称</returns>
        public string[] EnumerationItem(string sectionName, out string[] rpItemKey)
        {
            return this.EnumerationItem(sectionName, out rpItemKey, this.filePath);
        }

        /// <summary>
        /// 从配置文件中删除某个节点
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="lpFileName">文件路径</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteSection(string sectionName, string lpFileName)
        {
            // Passing a null key removes the whole section along with all of its entries.
            return Ex_WinDllApi.WritePrivateProfileStringA(sectionName, null, null, lpFileName);
        }
        /// <summary>
        /// 从默认配置文件中删除某个节点
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteSection(string sectionName)
        {
            return this.DeleteSection(sectionName, this.filePath);
        }

        /// <summary>
        /// 从配置文件中删除某个项
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="lpKeyName">项名</param>
        /// <param name="lpFileName">文件路径</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteItem(string sectionName, string lpKeyName, string lpFileName)
        {
            // Passing a null value with a real key removes just that entry and leaves the rest of
            // its section in place.
            return Ex_WinDllApi.WritePrivateProfileStringA(sectionName, lpKeyName, null, lpFileName);
        }
        /// <summary>
        /// 从默认配置文件中删除某个项
        /// </summary>
        /// <param name="sectionName">节点名称</param>
        /// <param name="lpKeyName">项名</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteItem(string sectionName, string lpKeyName)
        {
            return DeleteItem(sectionName, lpKeyName, this.filePath);
        }
    }
}
