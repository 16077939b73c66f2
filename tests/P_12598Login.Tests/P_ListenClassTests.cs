/*
 * Tests the reminder listener: how P_BuildModel judges a decrypted reply, and how the listen loop
 * retries when the host is down and reads a reply that arrives in two pieces. Replies are built
 * the way the site server frames them: each payload is encrypted with the seller's random key,
 * wrapped in Base64 twice and followed by a comma.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Encrypt_Project;
using P_12598Login.AppCode;
using Xunit;

namespace P_12598Login.Tests
{
    public class P_ListenClassTests
    {
        /// <summary>
        /// 一条提醒
        /// </summary>
        static readonly string P_Reminder = ";0>" + new TRIP3DES().Base64Code("王小明") + ">5001>2026-12-13 10:00:00>" + new TRIP3DES().Base64Code("T恤") + ">>59.90";

        /// <summary>
        /// 用随机密匙Ab3dE6g8加密的回答
        /// </summary>
        static string P_Reply(string Text)
        {
            TRIP3DES myTRIP3DES = new TRIP3DES();
            myTRIP3DES.SetKey8 = "Ab3dE6g8";
            int myFlag;
            return myTRIP3DES.Base64Code(myTRIP3DES.EncryptString(Text, out myFlag)) + ",";
        }

        [Fact]
        public void BuildModelRefusesOtherVersionOtherSellerAndEmptyPart()
        {
            P_ListenClass.P_SID = 1001;
            P_ListenClass.P_RndKey = "Ab3dE6g8";
            P_ListenClass myListen = new P_ListenClass();

            // A version other than 1.0 gives -1. Another seller's SID, or a payload whose kind has
            // no records, gives 0.
            Assert.Equal(-1, myListen.P_BuildModel(P_Reply("#2.0,1001,1" + P_Reminder)));
            Assert.Equal(0, myListen.P_BuildModel(P_Reply("#1.0,1002,1" + P_Reminder)));
            Assert.Equal(0, myListen.P_BuildModel(P_Reply("#1.0,1001,0")));
        }

        [Fact]
        public void ListenRetriesWhileHostIsDownAndReadsReplyArrivingInParts()
        {
            P_ListenClass.P_ListenDoFlag = 0;
            Thread.Sleep(1500); //等别的测试启动的监听循环结束
            SiteFixture.P_ResetXml();
            P_ListenClass.P_SID = 1001;
            P_ListenClass.P_RndKey = "Ab3dE6g8";
            P_ListenClass.P_ListenFlag = "T"; //不用别的测试缓存的握手串
            // Nothing listens on port 9514 yet, so the first connect fails and the loop reports a
            // retry.
            P_ListenClass.P_ListenPort = 9514;
            P_ListenClass.P_ListenMilSecNum = 1000;
            P_ListenClass.P_ListenDoFlag = 1;
            TcpListener myHost = new TcpListener(IPAddress.Loopback, 9514);
            try
            {
                new P_ListenClass().P_ListenDo();
                SiteTests.P_WaitFor("连接主机失败,稍候尝试重新连接..");

                myHost.Start();
                for (int i = 0; i < 200 && !myHost.Pending(); i++) Thread.Sleep(50);
                Assert.True(myHost.Pending());
                using (TcpClient myClient = myHost.AcceptTcpClient())
                {
                    NetworkStream myStream = myClient.GetStream();
                    // The handshake is read but not checked.
                    myStream.Read(new byte[1024], 0, 1024);
                    byte[] myBytes = Encoding.ASCII.GetBytes(P_Reply("#1.0,1001,1" + P_Reminder));
                    // Writing 50 bytes, pausing, then writing the rest makes the listener keep
                    // reading until the whole reply has arrived.
                    myStream.Write(myBytes, 0, 50);
                    Thread.Sleep(300);
                    myStream.Write(myBytes, 50, myBytes.Length - 50);
                }
                SiteTests.P_WaitFor("成功完成接收,处理1条数据..");
                Assert.Equal("王小明", (string)XDocument.Load(P_XmlDo.P_XmlPath).Root.Element("Element").Element("BuyerName"));
            }
            finally
            {
                P_ListenClass.P_ListenDoFlag = 0;
                P_ListenClass.P_ListenFlag = "";
                myHost.Stop();
            }
        }
    }
}
