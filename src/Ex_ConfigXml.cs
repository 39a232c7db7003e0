/*
 * Keeps settings in an XML file shaped as Root, then node elements, then item elements, with each
 * value held either in an attribute of an item or in the text of a child element under it. Every
 * public read, write, delete or listing method first runs InitializeFile, which rebuilds a missing
 * or empty file. It then loads the whole file into a new XmlDocument and finds elements by XPath
 * built from the given names; for changes it saves the whole file back. Only the path, the default
 * node used by the shorter overloads and a one-way lock flag persist between calls.
 */
using System;
using System.IO;
using System.Xml;

namespace SharpExModule
{
    /// <summary>
    /// 直接攥写xml文件的程序类，使用时请添加命名空间"SharpExModule"\n
    /// 获得字符串的可用属性：如果指定路径(可以是绝对路径，也可以是相对路径，取决于输入，指定相对路径时，会将路径指定的自动追加到执行目录)指向文件不存在\n
    /// 则会创建文件，如果指定路径的文件存在但是文件内容为空，则会将文件内容更新为xml格式内容
    /// </summary>
    public class Ex_ConfigXml
    {
        /// <summary>
        /// 配置文件的路径，读写xml文件的每一个方法都会调用该属性的值作为文件路径，为了提高程序执行效率，减少后台代码查询xml文件的次数，该属性放在内存中
        /// </summary>
        private string fileNamePath;                
        /// <summary>
        /// 可选项的默认父节点，根节点Root下的顶级默认节点，锁定状态时不可更改
        /// </summary>
        private string defaultNode;               
        /// <summary>
        /// 文件设置的锁定状态参数
        /// </summary>
        private bool lockSet;

        /// <summary>
        /// Writes are ignored once the lock is on, so a locked instance keeps the path it was built
        /// with. A new path is not checked when it is set; the next public call's InitializeFile
        /// creates that file if it is missing or empty.
        /// </summary>
        public string FileNamePath
        {
            // 锁定状态时该属性不可更改
            get
            {
                return fileNamePath;
            }
            set
            {
                if (lockSet == false)
                {
                    fileNamePath = value;
                }
            }
        }
        /// <summary>
        /// 是否锁定文件设置状态的属性
        /// </summary>
        public bool LcokSetStatus
        {
            // 设置是否为锁定状态，锁定状态时该属性不可更改
            get
            {
                return lockSet;
            }
            set
            {
                // The setter only acts while the lock is off, so the flag can be turned on but
                // never back off. Setting false while it is false changes nothing, and once it is
                // true every later set is dropped.
                if (lockSet == false)
                {
                    lockSet = value;
                }
            }
        }
        /// <summary>
        /// 默认父节点属性，一般是二级默认顶级父节点或三级默认子父节点，在调用wirte方法时，会先去查询顶级父节点是否存在，如果存在，则查询子父节点是否存在，如果存在则进行更新操作，反之进行插入操作
        /// </summary>
        public string DefaultNode
        {
            // 锁定状态时该属性不可更改
            get
            {
                return defaultNode;
            }
            set
            {
                // A changed default node reaches the file only on the next write through a shorter
                // overload. InitializeFile adds the default node only when it builds a new file,
                // and the write methods append a missing node themselves.
                if (lockSet == false)
                {
                    defaultNode = value;
                }
            }
        }

        /// <summary>
        /// 构造函数，默认配置文件名称ExConfig.xml，根节点名称Root,默认父节点Config
        /// </summary>
        public Ex_ConfigXml()
        {
            // The bare file name is relative, so the file APIs resolve it against the process's
            // current directory each time the file is touched.
            fileNamePath = "ExConfig.xml";
            defaultNode = "Config";
            // InitializeFile runs at once, so building an instance already creates the file on
            // disk when it is missing or empty.
            InitializeFile(fileNamePath, defaultNode);
        }

        /// <summary>
        /// 构造函数，自定义配置文件名称，根节点名称Root,默认父节点Config
        /// </summary>
        public Ex_ConfigXml(string fileName)
        {
            // InitializeFile replaces the path straight away with fileName. The default node stays
            // Config and the lock stays off.
            fileNamePath = "ExConfig.xml";
            defaultNode = "Config";
            //将文件路径写入内存
            InitializeFile(fileName, defaultNode);
        }

        /// <summary>
        /// 构造函数，自定义配置文件名称，自定义默认父节点
        /// </summary>
        public Ex_ConfigXml(string fileName, string DefaultNode, bool lockSet = false)
        {
            // These defaults are overwritten by InitializeFile, which also locks the instance
            // when lockSet is true.
            fileNamePath = "ExConfig.xml";
            defaultNode = "Config";
            //将文件路径写入内存
            InitializeFile(fileName, DefaultNode, lockSet);
        }
        //初始化文件
        private void InitializeFile(string fileName, string nodeName, bool locked = false)
        {
            // Every later call passes the default false, which leaves a lock set by the
            // constructor in place, and every call reaches the file check below.
            fileNamePath = fileName;
            defaultNode = nodeName;
            lockSet = lockSet || locked;
            // The file is rebuilt only when it is missing or its text is empty. A file holding
            // only whitespace, or XML without Root or without the default node, is kept as it is.
            // ReadAllText reads the whole file on every call just for this check.
            if (File.Exists(fileNamePath) == false || String.IsNullOrEmpty(File.ReadAllText(fileNamePath)) == true)
            {
                XmlDocument doc = new XmlDocument();
                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", "yes");
                doc.AppendChild(dec);
                // The root element name Root is fixed, and AppendNode, DeleteNode and
                // EnumerateChildren all look for it by that name.
                XmlElement Root = doc.CreateElement("Root");
                doc.AppendChild(Root);
                // The default node is added only here, when a new file is built. With the default
                // constructor the new file holds an empty Config element inside Root.
                Root.AppendChild(doc.CreateElement(defaultNode));
                doc.Save(fileNamePath);
            }
        }
        /// <summary>
        /// Looks for an element with that name at any depth, because the XPath starts with //. A
        /// name that appears only deeper, for example as an item, therefore counts as present. A
        /// name that makes an invalid XPath, such as an empty one or one containing a space, throws
        /// inside the try and yields false.
        /// </summary>
        private bool NodeExists(XmlDocument doc, string node)
        {
            try
            {
                return doc.SelectSingleNode(String.Format("//{0}", node)) != null;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Adds the new element under the first Root element found. A name that CreateElement
        /// rejects, or a document with no Root element, ends in a caught exception and false; the
        /// callers here do not look at the result.
        /// </summary>
        private bool AppendNode(XmlDocument doc, string node)
        {
            try
            {
                ((XmlElement)doc.SelectSingleNode("//Root")).AppendChild(doc.CreateElement(node));
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Matches an item as a direct child of any element named node, anywhere in the document.
        /// For node Config and item Window the query is //Config/Window. Invalid names give false,
        /// as in NodeExists.
        /// </summary>
        private bool ItemExists(XmlDocument doc, string node, string item)
        {
            try
            {
                return doc.SelectSingleNode(String.Format("//{0}/{1}", node, item)) != null;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// 使用XML写入属性值
        /// </summary>
        /// <param name="node">顶级默认父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteAttText(string node, string item, string name, string value = "")
        {
            // Running InitializeFile first means a file deleted or emptied since the last call is
            // rebuilt before Load reads it.
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            // Missing levels are created top-down, node first and then item, so the final lookup
            // finds an element. When several elements share a name, each lookup takes the first
            // one in document order.
            if (NodeExists(doc, node) == false)
            {
                AppendNode(doc, node);
            }
            if (ItemExists(doc, node, item) == false)
            {
                ((XmlElement)doc.SelectSingleNode(String.Format("//{0}", node))).AppendChild(doc.CreateElement(item));
            }
            ((XmlElement)doc.SelectSingleNode(String.Format("//{0}/{1}", node, item))).SetAttribute(name, value);
            // Example: WriteAttText("Config", "Window", "Width", "800") on a new file leaves a
            // Window element with Width="800" under Config under Root. Calling it again with "900"
            // overwrites that same attribute rather than adding another.
            doc.Save(fileNamePath);
        }

        /// <summary>
        /// 使用XML写入属性值，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteAttText(string item, string name, string value = "")
        {
            // The shorter overloads read defaultNode at call time, so a change made through
            // DefaultNode applies from the next call on.
            WriteAttText(defaultNode, item, name, value);
        }

        /// <summary>
        /// 使用XML删除属性值
        /// </summary>
        /// <param name="node">顶级默认父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        public void DeleteAtt(string node, string item, string name)
        {
            // A missing node or item ends the call without saving. When both exist the file is
            // saved even if the item had no such attribute, since RemoveAttribute then does
            // nothing.
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            if (NodeExists(doc, node) == false)
            {
                return;
            }
            if (ItemExists(doc, node, item) == false)
            {
                return;
            }
            ((XmlElement)doc.SelectSingleNode(String.Format("//{0}/{1}", node, item))).RemoveAttribute(name);
            doc.Save(fileNamePath);
        }

        /// <summary>
        /// 使用XML删除属性值，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        public void DeleteAtt(string item, string name)
        {
            DeleteAtt(defaultNode, item, name);
        }

        /// <summary>
        /// 使用XML写入子父节点的文本元素
        /// </summary>
        /// <param name="node">顶级默认父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteText(string node, string item, string name, string value = "")
        {
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            if (NodeExists(doc, node) == false)
            {
                AppendNode(doc, node);
            }
            if (ItemExists(doc, node, item) == false)
            {
                ((XmlElement)doc.SelectSingleNode(String.Format("//{0}", node))).AppendChild(doc.CreateElement(item));
            }
            // The value goes into a child element named name under the item, not into an
            // attribute, so the same name can exist as both without clashing. ReadText, DeleteTag
            // and EnumerateTag use this same three-level path.
            XmlNode textNode = doc.SelectSingleNode(String.Format("//{0}/{1}/{2}", node, item, name));
            // Setting InnerText on an existing element replaces everything inside it, child
            // elements included, with one text node. Example: WriteText("Config", "Window",
            // "Title", "Main") puts a Title element with text Main inside Window.
            if (textNode == null)
            {
                XmlElement itemElement = (XmlElement)doc.SelectSingleNode(String.Format("//{0}/{1}", node, item));
                XmlElement textElement = doc.CreateElement(name);
                textElement.InnerText = value;
                itemElement.AppendChild(textElement);
            }
            else
            {
                ((XmlElement)textNode).InnerText = value;
            }
            doc.Save(fileNamePath);
        }

        /// <summary>
        /// 使用XML写入子父节点的文本元素，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteText(string item, string name, string value = "")
        {
            WriteText(defaultNode, item, name, value);
        }

        /// <summary>
        /// 使用XML删除子父节点的文本元素
        /// </summary>
        /// <param name="node">顶级默认父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        public void DeleteTag(string node, string item, string name)
        {
            // Like DeleteAtt, this returns without saving when the node or item is missing.
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            if (NodeExists(doc, node) == false)
            {
                return;
            }
            if (ItemExists(doc, node, item) == false)
            {
                return;
            }
            // These lookups repeat what ItemExists checked, and the null test is a second guard.
            // RemoveChild takes out the element named name with its text, attributes and children,
            // while other elements under the item stay.
            XmlNode itemNode = doc.SelectSingleNode(String.Format("//{0}/{1}", node, item));
            XmlNode tagNode = doc.SelectSingleNode(String.Format("//{0}/{1}/{2}", node, item, name));
            if (itemNode == null || tagNode == null)
            {
                return;
            }
            itemNode.RemoveChild(tagNode);
            doc.Save(fileNamePath);
        }

        /// <summary>
        /// 使用XML删除子父节点的文本元素，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        public void DeleteTag(string item, string name)
        {
            DeleteTag(defaultNode, item, name);
        }

        /// <summary>
        /// 使用XML删除子父节点
        /// </summary>
        /// <param name="node">顶级默认父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        public void DeleteItem(string node, string item)
        {
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            if (NodeExists(doc, node) == false)
            {
                return;
            }
            if (ItemExists(doc, node, item) == false)
            {
                return;
            }
            // The item is removed from the first element named node, together with every attribute
            // and text element under it. The node element itself stays, even when it is left
            // empty.
            XmlNode parentNode = doc.SelectSingleNode(String.Format("//{0}", node));
            XmlNode itemNode = doc.SelectSingleNode(String.Format("//{0}/{1}", node, item));
            if (parentNode == null || itemNode == null)
            {
                return;
            }
            parentNode.RemoveChild(itemNode);
            doc.Save(fileNamePath);
        }

        /// <summary>
        /// 使用XML删除子父节点，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        public void DeleteItem(string item)
        {
            DeleteItem(defaultNode, item);
        }

        /// <summary>
        /// 使用XML删除顶级默认父节点
        /// </summary>
        /// <param name="node">顶级默认父节点(可选)</param>
        public void DeleteNode(string node)
        {
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            if (NodeExists(doc, node) == false)
            {
                return;
            }
            XmlNode rootNode = doc.SelectSingleNode("//Root");
            // Only a direct child of Root is looked for, as RemoveChild on Root needs; a deeper
            // element of the same name is left alone.
            XmlNode nodeToRemove = doc.SelectSingleNode(String.Format("//Root/{0}", node));
            // A name found only below the top level passes NodeExists but gives null here, so the
            // call ends without saving.
            if (rootNode == null || nodeToRemove == null)
            {
                return;
            }
            // Removing a node removes all its items and values, and Root stays even when emptied.
            // A removed default node is not brought back by InitializeFile, because the file is
            // not empty; the next write through a shorter overload appends it again.
            rootNode.RemoveChild(nodeToRemove);
            doc.Save(fileNamePath);
        }

        /// <summary>
        /// Appends path to //Root, so an empty path lists Root's own children and "/Config" lists
        /// the children of a Config directly under Root. ChildNodes holds every node kind, so
        /// comments appear as #comment and text as #text beside element names, in document order. A
        /// missing parent gives an empty array; an invalid XPath here is not caught.
        /// </summary>
        private string[] EnumerateChildren(string path = "")
        {
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            XmlNode parent = doc.SelectSingleNode("//Root" + path);
            if (parent == null)
            {
                return new string[] { };
            }
            XmlNodeList children = parent.ChildNodes;
            // The array is sized from Count and filled by index, so its length equals the number
            // of child nodes, duplicates included.
            string[] names = new string[children.Count];
            for (int i = 0; i < children.Count; i++)
            {
                names[i] = children[i].Name;
            }
            return names;
        }

        /// <summary>
        /// 使用XML获得之节点顶级子父节点的单层子元素
        /// </summary>
        public string[] EnumerateNode()
        {
            // Lists the top-level node names, such as Config, plus any comments or text lying
            // directly under Root.
            return EnumerateChildren();
        }

        /// <summary>
        /// 使用XML获得节点顶级子父节点的单层子元素
        /// </summary>
        /// <param name="node">顶级子父节点</param>
        /// <returns>第一层子元素，包括第一层注释元素和内容</returns>
        public string[] EnumerateItem(string node)
        {
            // Unlike the read and write methods, which find node at any depth, this needs node to
            // sit directly under Root.
            return EnumerateChildren("/" + node);
        }

        /// <summary>
        /// 使用XML获得之节点顶级子父节点的单层子元素
        /// </summary>
        public string[] EnumerateTag(string node, string item)
        {
            // Lists the text elements written by WriteText under one item; after the WriteText
            // example above it returns Title.
            return EnumerateChildren(String.Format("/{0}/{1}", node, item));
        }

        /// <summary>
        /// 使用XML获得节点的单层属性子元素
        /// </summary>
        /// <param name="node">顶级子父节点</param>
        /// <param name="item">子父节点</param>
        public string[] EnumerateAtt(string node, string item)
        {
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            // Uses the same any-depth //node/item query as the write methods, so it sees the item
            // that WriteAttText writes to. Attribute names come back in that element's attribute
            // order; after the WriteAttText example it returns Width.
            XmlNode itemNode = doc.SelectSingleNode(String.Format("//{0}/{1}", node, item));
            if (itemNode == null)
            {
                return new string[] { };
            }
            XmlAttributeCollection attributes = itemNode.Attributes;
            string[] names = new string[attributes.Count];
            for (int i = 0; i < attributes.Count; i++)
            {
                names[i] = attributes[i].Name;
            }
            return names;
        }

        /// <summary>
        /// 使用XML获得节点的属性值
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public string ReadAttText(string node, string item, string name, string defaultValue = "")
        {
            // A read can still create the file, because InitializeFile runs first, but the loaded
            // document is never saved here.
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            if (NodeExists(doc, node) == false)
            {
                return defaultValue;
            }
            if (ItemExists(doc, node, item) == false)
            {
                return defaultValue;
            }
            // GetAttribute returns an empty string for a missing attribute, so a missing attribute
            // and one stored as empty both give defaultValue. With Width="" saved,
            // ReadAttText("Config", "Window", "Width", "640") returns "640".
            string attValue = ((XmlElement)doc.SelectSingleNode(String.Format("//{0}/{1}", node, item))).GetAttribute(name);
            if (String.IsNullOrEmpty(attValue) == false)
            {
                return attValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// 使用XML获得节点的属性值，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public string ReadAttText(string item, string name, string defaultValue = "")
        {
            return ReadAttText(defaultNode, item, name, defaultValue);
        }

        /// <summary>
        /// 使用XML获得节点的文本值
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public string ReadText(string node, string item, string name, string defaultValue = "")
        {
            InitializeFile(fileNamePath, defaultNode);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileNamePath);
            if (NodeExists(doc, node) == false)
            {
                return defaultValue;
            }
            if (ItemExists(doc, node, item) == false)
            {
                return defaultValue;
            }
            // An element that is missing, or whose text is empty, as after WriteText with value
            // "", reads back as defaultValue. InnerText joins the text of all descendants, so an
            // element holding child elements returns their text run together.
            XmlNode textNode = doc.SelectSingleNode(String.Format("//{0}/{1}/{2}", node, item, name));
            if (textNode != null)
            {
                XmlElement textElement = (XmlElement)textNode;
                if (String.IsNullOrEmpty(textElement.InnerText) == false)
                {
                    return textElement.InnerText;
                }
                return defaultValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// 使用XML获得节点的文本值，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public string ReadText(string item, string name, string defaultValue = "")
        {
            return ReadText(defaultNode, item, name, defaultValue);
        }

        /// <summary>
        /// 使用XML写入属性值，值类型为Bool类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteAttBool(string node, string item, string name, bool value = false)
        {
            // bool.ToString gives "True" or "False", which ReadAttBool accepts because it
            // lower-cases before comparing.
            WriteAttText(node, item, name, value.ToString());
        }

        /// <summary>
        /// 使用XML写入属性值，值类型为Bool类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteAttBool(string item, string name, bool value = false)
        {
            WriteAttBool(defaultNode, item, name, value);
        }

        /// <summary>
        /// 使用XML读取属性值，值类型为Bool类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public bool ReadAttBool(string node, string item, string name, bool defaultValue = false)
        {
            // Only text equal to true after trimming and lower-casing counts, so " TRUE " gives
            // true, while "yes" or "1" give false whatever defaultValue is. defaultValue decides
            // the result only when the attribute is missing or empty.
            return ReadAttText(node, item, name, defaultValue.ToString()).Trim().ToLower() == "true";
        }

        /// <summary>
        /// 使用XML读取属性值，值类型为Bool类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public bool ReadAttBool(string item, string name, bool defaultValue = false)
        {
            return ReadAttBool(defaultNode, item, name, defaultValue);
        }

        /// <summary>
        /// 使用XML写入属性值，值类型为Double类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteAttDouble(string node, string item, string name, double value = 0.0)
        {
            WriteAttText(node, item, name, value.ToString());
        }

        /// <summary>
        /// 使用XML写入属性值，值类型为Double类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteAttDouble(string item, string name, double value = 0.0)
        {
            WriteAttDouble(defaultNode, item, name, value);
        }

        /// <summary>
        /// 使用XML读取属性值，值类型为Double类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public double ReadAttDouble(string node, string item, string name, double defaultValue = 0.0)
        {
            double result = defaultValue;
            try
            {
                result =
                    Convert.ToDouble(ReadAttText(node, item, name, defaultValue.ToString()).Trim());
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// 使用XML读取属性值，值类型为Double类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public double ReadAttDouble(string item, string name, double defaultValue = 0.0)
        {
            return ReadAttDouble(defaultNode, item, name, defaultValue);
        }

        /// <summary>
        /// 使用XML写入属性值，值类型为DateTime类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteAttDateTime(string node, string item, string name, DateTime value)
        {
            // Format G is the current culture's short date with long time, so seconds are kept but
            // fractions of a second are lost on the way to the file.
            WriteAttText(node, item, name, value.ToString("G"));
        }

        /// <summary>
        /// 使用XML写入属性值，值类型为DateTime类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteAttDateTime(string item, string name, DateTime value)
        {
            WriteAttDateTime(defaultNode, item, name, value);
        }

        /// <summary>
        /// 使用XML读取属性值，值类型为DateTime类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public DateTime ReadAttDateTime(string node, string item, string name, string defaultValue = "2000-01-01 00:00:00")
        {
            // defaultValue is parsed with Convert.ToDateTime in the current culture. If it does
            // not parse, the fixed 2000-01-01 00:00:00 is used instead.
            DateTime defaultTime;
            try
            {
                defaultTime = Convert.ToDateTime(defaultValue);
            }
            catch (Exception)
            {
                defaultTime = Convert.ToDateTime("2000-01-01 00:00:00");
            }
            DateTime result = defaultTime;
            try
            {
                // The default is formatted with G before being passed down, so a missing attribute
                // comes back as that text and is parsed again into the same time, to the second.
                // Any exception, including one from loading the file, leaves result at the
                // default.
                result =
                    Convert.ToDateTime(ReadAttText(node, item, name, defaultTime.ToString("G")).Trim());
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// 使用XML读取属性值，值类型为DateTime类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public DateTime ReadAttDateTime(string item, string name, string defaultValue = "2000-01-01 00:00:00")
        {
            return ReadAttDateTime(defaultNode, item, name, defaultValue);
        }

        /// <summary>
        /// 使用XML写入文本值，值类型为Bool类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteBool(string node, string item, string name, bool value = false)
        {
            WriteText(node, item, name, value.ToString());
        }

        /// <summary>
        /// 使用XML写入文本值，值类型为Bool类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteBool(string item, string name, bool value = false)
        {
            // Calls WriteText directly rather than the four-argument WriteBool; the stored text is
            // the same True or False.
            WriteText(defaultNode, item, name, value.ToString());
        }

        /// <summary>
        /// 使用XML读取文本值，值类型为Bool类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public bool ReadBool(string node, string item, string name, bool defaultValue = false)
        {
            // Same rule as ReadAttBool, applied to element text: only true, in any case and with
            // surrounding spaces, counts as true.
            return ReadText(node, item, name, defaultValue.ToString()).Trim().ToLower() == "true";
        }

        /// <summary>
        /// 使用XML读取文本值，值类型为Bool类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public bool ReadBool(string item, string name, bool defaultValue = false)
        {
            return ReadBool(defaultNode, item, name, defaultValue);
        }

        /// <summary>
        /// 使用XML写入文本值，值类型为Double类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteDouble(string node, string item, string name, double value = 0.0)
        {
            // The text is written in the current culture's number format, the same one ReadDouble
            // parses with.
            WriteText(node, item, name, value.ToString());
        }

        /// <summary>
        /// 使用XML写入文本值，值类型为Double类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteDouble(string item, string name, double value = 0.0)
        {
            WriteDouble(defaultNode, item, name, value);
        }

        /// <summary>
        /// 使用XML读取文本值，值类型为Double类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public double ReadDouble(string node, string item, string name, double defaultValue = 0.0)
        {
            // As in ReadAttDouble, any exception, including one from loading the file, leaves
            // result at defaultValue.
            double result = defaultValue;
            try
            {
                result =
                    Convert.ToDouble(ReadText(node, item, name, defaultValue.ToString()).Trim());
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// 使用XML读取文本值，值类型为Double类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public double ReadDouble(string item, string name, double defaultValue = 0.0)
        {
            return ReadDouble(defaultNode, item, name, defaultValue);
        }

        /// <summary>
        /// 使用XML写入文本值，值类型为DateTime类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteDateTime(string node, string item, string name, DateTime value)
        {
            // Stored in format G like WriteAttDateTime, so ReadDateTime can parse it back under
            // the same culture.
            WriteText(node, item, name, value.ToString("G"));
        }

        /// <summary>
        /// 使用XML写入文本值，值类型为DateTime类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="value">属性值(可选)</param>
        public void WriteDateTime(string item, string name, DateTime value)
        {
            WriteDateTime(defaultNode, item, name, value);
        }

        /// <summary>
        /// 使用XML读取文本值，值类型为DateTime类型
        /// </summary>
        /// <param name="node">顶级父节点(可选)</param>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public DateTime ReadDateTime(string node, string item, string name, string defaultValue = "2000-01-01 00:00:00")
        {
            // Same fallback chain as ReadAttDateTime, but on element text. An unparsable
            // defaultValue becomes 2000-01-01 00:00:00, and unparsable stored text returns that
            // parsed default.
            DateTime defaultTime;
            try
            {
                defaultTime = Convert.ToDateTime(defaultValue);
            }
            catch (Exception)
            {
                defaultTime = Convert.ToDateTime("2000-01-01 00:00:00");
            }
            DateTime result = defaultTime;
            try
            {
                result =
                    Convert.ToDateTime(ReadText(node, item, name, defaultTime.ToString("G")).Trim());
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// 使用XML读取文本值，值类型为DateTime类型，不利用于选择顶级默认父节点
        /// </summary>
        /// <param name="item">子父节点(可选)</param>
        /// <param name="name">属性名称(必选)</param>
        /// <param name="defaultValue">属性值(可选),如果未找到项，则返回默认值</param>
        public DateTime ReadDateTime(string item, string name, string defaultValue = "2000-01-01 00:00:00")
        {
            return ReadDateTime(defaultNode, item, name, defaultValue);
        }
    }
}
