/*
 * Runs the site server inside the test process and checks login, reminder delivery over TCP into
 * the XML file, and web polling for orders and buyer logins. The extern alias site names the
 * server's assembly so its P_SiteServer can be started here.
 */
extern alias site;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using P_12598Login.AppCode;
using Xunit;

namespace P_12598Login.Tests
{
    /// <summary>
    /// 在测试进程里用示例数据启动网站替身
    /// </summary>
    public class SiteFixture
    {
        public SiteFixture()
        {
            // xUnit builds this fixture once for SiteTests. The TCP port comes from the same
            // ListenPort setting that P_StartListen reads, so the listener reaches this server.
            new site::SiteServer.P_SiteServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SiteData.txt"))
                .P_Start(int.Parse(ConfigurationManager.AppSettings["ListenPort"]));
        }

        /// <summary>
        /// 把提醒文件恢复为程序自带的空文件
        /// </summary>
        public static void P_ResetXml()
        {
            File.WriteAllText(P_XmlDo.P_XmlPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Root />\n");
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        [Fact]
        public void LoginGivesSidAndKeyOrRefusesWrongPassword()
        {
            Assert.True(P_MsgClass.P_Login("zhangsan", "123456"));
            Assert.Equal(1001, P_MsgClass.P_SID);
            Assert.Equal(8, P_MsgClass.P_RndKey.Length);

            Assert.False(P_MsgClass.P_Login("zhangsan", "12345"));
            Assert.False(P_MsgClass.P_Login("nobody", "123456"));
            // A user name containing '_' still logs in, and the SID switches to that seller's.
            Assert.True(P_MsgClass.P_Login("wang_wu", "888888"));
            Assert.Equal(1003, P_MsgClass.P_SID);
        }

        [Fact]
        public void RemindersArriveOverTcpIntoXmlFileOnce()
        {
            SiteFixture.P_ResetXml();
            Assert.True(P_MsgClass.P_Login("zhangsan", "123456"));
            P_ListenClass.P_ListenMilSecNum = 1000;
            Program.P_StartListen();
            try
            {
                P_WaitFor("成功完成接收,处理2条数据..");
                XElement[] myElements = XDocument.Load(P_XmlDo.P_XmlPath).Root.Elements("Element").ToArray();
                Assert.Equal(new[] { "1", "2" }, myElements.Select(e => (string)e.Attribute("Flag")));
                Assert.Equal(new[] { "王小明", "李红" }, myElements.Select(e => (string)e.Element("BuyerName")));
                Assert.Equal(new[] { "纯棉T恤", "运动鞋" }, myElements.Select(e => (string)e.Element("Title")));
                Assert.Equal(new[] { "59.90", "299.00" }, myElements.Select(e => (string)e.Element("Money")));

                // The next pass finds nothing new and the file still holds two elements, so each
                // reminder is delivered only once.
                P_WaitFor("没有新提醒...稍候重新启动监听.");
                Assert.Equal(2, XDocument.Load(P_XmlDo.P_XmlPath).Root.Elements("Element").Count());
            }
            finally
            {
                // Stops the listen loop so it does not run on into later tests.
                P_ListenClass.P_ListenDoFlag = 0;
            }
        }

        [Fact]
        public void PollingGivesNewOrdersAndLoginsOfSeller()
        {
            P_WebListenClass myWebListen = new P_WebListenClass();
            Assert.True(P_MsgClass.P_Login("zhangsan", "123456"));
            Assert.Equal(1, myWebListen.P_ListenOrderDo());
            // Each place is followed by a space. The answers follow whichever seller logged in
            // last.
            Assert.Equal("上海 北京 ", myWebListen.P_ListenLoginDo());

            Assert.True(P_MsgClass.P_Login("lisi", "654321"));
            Assert.Equal(0, myWebListen.P_ListenOrderDo());
            Assert.Equal("广州 ", myWebListen.P_ListenLoginDo());
        }

        /// <summary>
        /// 等待监听线程报告指定的信息,最多20秒
        /// </summary>
        internal static void P_WaitFor(string Msg)
        {
            // Polls the shared status text. If it never matches, the final Assert fails and shows
            // the last message seen.
            for (int i = 0; i < 400 && P_ListenClass.P_ResultMsg != Msg; i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(Msg, P_ListenClass.P_ResultMsg);
        }
    }
}
