/*
 * Static helpers for the notification store, an XML file named P_NoteXML.xml in the process's
 * current directory. P_AddXmlElement loads the whole file, appends one Element under the root and
 * saves it again. P_SetDefaultXmlData trims the root back to its first two children. Both expect
 * the file to exist with a root element, since XmlDocument.Load throws otherwise.
 */
using System;

using System.Xml;
using System.Windows.Forms;

namespace P_12598Login.AppCode
{
    /// <summary>
    /// 处理具体的2012-01-26
    /// </summary>
    public class P_XmlDo
    {
        public static string P_XmlPath
        {
            get
            {
                // The path is fixed at first access, so a later change of the current directory
                // does not move it.
                if (XmlPath == "")
                {
                    string LocalPath = Environment.CurrentDirectory;
                     XmlPath = LocalPath + @"\P_NoteXML.xml";
                }
                return XmlPath;
            }
        }
        /// <summary>
        /// 记录
        /// </summary>
        public static int P_RecordC =0;
        /// <summary>
        /// 错误信息
        /// </summary>
        public static string P_ErrMsg = "";
        /// <summary>
        /// 路径
        /// </summary>
        static string XmlPath = "";

        /// <summary>
        /// 追加一条通知
        /// </summary>
        /// <param name="TheModel"></param>
        public static void P_AddXmlElement(P_XmlModel TheModel)
        {
            XmlDocument doc = new System.Xml.XmlDocument();
            //裝載檔案
            doc.Load(P_XmlPath);
            //取得根節點
            XmlElement root = doc.DocumentElement;
            // The child count before appending becomes the id, so a root with two children gives
            // the new element id '2'. Ids start again from there after P_SetDefaultXmlData trims
            // the file.
            int rootCount = root.ChildNodes.Count;

            XmlElement element = doc.CreateElement("Element");
            element.SetAttribute("id", rootCount.ToString());
            // Flag carries the record count from the reply header, not the record's position.
            element.SetAttribute("Flag", TheModel.Flag.ToString());
            element.SetAttribute("IsRead", "0");

            XmlElement TheID = doc.CreateElement("TheID");
            TheID.InnerText = TheModel.TheID.ToString();
            element.AppendChild(TheID);
            XmlElement DateTime = doc.CreateElement("DateTime");
            DateTime.InnerText = TheModel.TheDateTime.ToString();
            element.AppendChild(DateTime);

            XmlElement myElement = doc.CreateElement("BuyerName");
            myElement.InnerText = TheModel.BuyerName.ToString();
            element.AppendChild(myElement);

            myElement = doc.CreateElement("Title");
            myElement.InnerText = TheModel.Title.ToString();
            element.AppendChild(myElement);

            myElement = doc.CreateElement("Money"); 
            myElement.InnerText = TheModel.Money.ToString();
            element.AppendChild(myElement);

            myElement = doc.CreateElement("Remark");
            myElement.InnerText = TheModel.Remark.ToString();
            element.AppendChild(myElement);


            root.AppendChild(element);

            doc.Save(P_XmlPath);
            // P_RecordC counts additions made in this process, and trimming does not reset it.
            P_RecordC++;
        }
        /// <summary>
        /// 读取未看数据
        /// </summary>
        public static void P_ListenXmlData()
        {
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public static void P_SetDefaultXmlData()
        {
            XmlDocument doc = new System.Xml.XmlDocument();
            //裝載檔案
            doc.Load(P_XmlPath);
            //取得根節點
            XmlElement root = doc.DocumentElement;
            int rootCount = root.ChildNodes.Count;

            int i;
            //删除后面记录
            for (i = 0; i < rootCount; i++)
            {
                // The first two children are kept. Removing the node at index 2 shifts the next
                // child into that index, so i and rootCount both step back. With five children,
                // index 2 is removed three times, and the loop ends when rootCount reaches 2.
                if (i < 2) continue;
                XmlNode node = root.ChildNodes[i];
                i--;
                rootCount--;
                root.RemoveChild(node );
            }
            //存盤
            doc.Save(P_XmlPath);
        }
    }
}
