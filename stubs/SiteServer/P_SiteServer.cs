// 12598网站的替身(stand-in):不是真正的网站,只在本机上提供程序调用的几个接口,
// 所有回答都由请求和命令行给出的数据文件算出。
// 用法: mono SiteServer.exe 数据文件 TCP端口   (HTTP固定在localhost的80端口)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Encrypt_Project;

namespace SiteServer
{
    /// <summary>
    /// 12598网站的替身
    /// </summary>
    public class P_SiteServer
    {
        #region 变量定义
        /// <summary>
        /// 提醒连接的握手密匙,即P_ListenClass.P_TridesKey的值
        /// </summary>
        const string P_TridesKey = "YOUR_KEY";
        /// <summary>
        /// 数据文件的记录:seller/remind/login 各自的字段
        /// </summary>
        List<string[]> P_Sellers = new List<string[]>();
        List<string[]> P_Reminds = new List<string[]>();
        List<string[]> P_Logins = new List<string[]>();
        /// <summary>
        /// 已发送过的提醒
        /// </summary>
        HashSet<string[]> P_Sent = new HashSet<string[]>();
        /// <summary>
        /// SID对应登录时发出的随机密匙
        /// </summary>
        Dictionary<string, string> P_RndKeys = new Dictionary<string, string>();
        /// <summary>
        /// 最后登录的卖家SID,网页监听按它回答
        /// </summary>
        string P_LastSID = "";
        Random myRandom = new Random();
        object myLock = new object();
        #endregion

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("用法: mono SiteServer.exe 数据文件 TCP端口");
                return;
            }
            new P_SiteServer(args[0]).P_Start(int.Parse(args[1]));
            Console.WriteLine("12598网站替身已启动: http://localhost:80/ 和 TCP端口 {0}", args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 读取数据文件
        /// </summary>
        public P_SiteServer(string DataFile)
        {
            foreach (string myLine in File.ReadAllLines(DataFile))
            {
                if (myLine.Trim() == "" || myLine.StartsWith("#")) continue;
                string[] arr = myLine.Split('|');
                string[] myFields = arr.Skip(1).ToArray();
                if (arr[0] == "seller") P_Sellers.Add(myFields);
                else if (arr[0] == "remind") P_Reminds.Add(myFields);
                else if (arr[0] == "login") P_Logins.Add(myFields);
            }
        }

        /// <summary>
        /// 开始在80端口提供网页,在ListenPort端口提供提醒
        /// </summary>
        public void P_Start(int ListenPort)
        {
            HttpListener myHttp = new HttpListener();
            myHttp.Prefixes.Add("http://localhost:80/");
            myHttp.Start();
            TcpListener myTcp = new TcpListener(IPAddress.Loopback, ListenPort);
            myTcp.Start();
            new Thread(() => { while (true) P_DoHttp(myHttp.GetContext()); }) { IsBackground = true }.Start();
            new Thread(() => { while (true) P_DoTcp(myTcp.AcceptTcpClient()); }) { IsBackground = true }.Start();
        }

        #region 网页
        void P_DoHttp(HttpListenerContext myContext)
        {
            string myPath = myContext.Request.Url.AbsolutePath;
            string myAnswer;
            lock (myLock)
            {
                if (myPath == "/Api/P_WinLogin.jsp")
                {
                    myAnswer = P_Login(myContext.Request.RawUrl);
                }
                else if (myPath == "/Selll/Seller/P_OrdGetNew.jsp")
                {
                    myAnswer = string.Join(";", P_Reminds.Where(r => r[0] == P_LastSID && r[1] == "1").Select(r => r[3]));
                }
                else if (myPath == "/Selll/Seller/P_RecordLine.jsp")
                {
                    string[] myNames = P_Logins.Where(l => l[0] == P_LastSID).Select(l => l[0] + "," + l[1] + "&").ToArray();
                    myAnswer = myNames.Length + "&" + string.Concat(myNames);
                }
                else
                {
                    myContext.Response.StatusCode = 404;
                    myAnswer = "";
                }
            }
            byte[] myBytes = Encoding.UTF8.GetBytes(myAnswer);
            myContext.Response.ContentType = "text/plain; charset=utf-8";
            myContext.Response.OutputStream.Write(myBytes, 0, myBytes.Length);
            myContext.Response.Close();
        }

        /// <summary>
        /// 登录:UserName是默认密匙加密的"用户_密码_时间"(用户名中可以有'_'),原样从查询串中取出('+'不是空格)
        /// </summary>
        string P_Login(string RawUrl)
        {
            TRIP3DES myTRIP3DES = new TRIP3DES();
            int myFlag;
            string myQuery = RawUrl.Substring(RawUrl.IndexOf('?') + 1);
            string myUser = myQuery.Split('&').Where(p => p.StartsWith("UserName=")).Select(p => p.Substring(9)).FirstOrDefault() ?? "";
            myUser = myTRIP3DES.Base64Decode(myUser, out myFlag);
            if (myFlag != 0) return "0";
            myUser = myTRIP3DES.DecryptString(myUser, out myFlag);
            string[] mySeller = P_Sellers.FirstOrDefault(s => myUser.StartsWith(s[0] + "_" + s[1] + "_"));
            if (myFlag != 0 || mySeller == null) return "0";

            const string myChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            string myRndKey = new string(Enumerable.Range(0, 8).Select(i => myChars[myRandom.Next(myChars.Length)]).ToArray());
            P_RndKeys[mySeller[2]] = myRndKey;
            P_LastSID = mySeller[2];
            string myAnswer = string.Format("{0}_{1:yyyy-MM-dd HH:mm:ss}_1_{2}_{3}", mySeller[0], DateTime.Now, mySeller[2], myRndKey);
            return myTRIP3DES.Base64Code(myTRIP3DES.EncryptString(myAnswer, out myFlag));
        }
        #endregion

        #region 提醒
        /// <summary>
        /// 读一次握手"ver_SID_flag_RndKey",回答该卖家还没有发送的提醒,然后关闭
        /// </summary>
        void P_DoTcp(TcpClient myClient)
        {
            using (myClient)
            {
                NetworkStream myStream = myClient.GetStream();
                byte[] myBuffer = new byte[1024];
                int myCount = myStream.Read(myBuffer, 0, myBuffer.Length);
                string myAnswer;
                lock (myLock)
                {
                    myAnswer = P_Remind(Encoding.ASCII.GetString(myBuffer, 0, myCount));
                }
                byte[] myBytes = Encoding.ASCII.GetBytes(myAnswer);
                myStream.Write(myBytes, 0, myBytes.Length);
            }
        }

        string P_Remind(string Hello)
        {
            TRIP3DES myTRIP3DES = new TRIP3DES();
            int myFlag;
            myTRIP3DES.SetKey8 = P_TridesKey;
            Hello = myTRIP3DES.Base64Decode(Hello, out myFlag);
            Hello = myTRIP3DES.DecryptString(Hello, out myFlag);
            string[] arr = Hello.Split('_');
            string myRndKey;
            if (myFlag != 0 || arr.Length < 4 || !P_RndKeys.TryGetValue(arr[1], out myRndKey) || arr[3] != myRndKey)
            {
                return "-1";
            }

            myTRIP3DES.SetKey8 = myRndKey;
            string myHead = string.Format("#{0},{1},", arr[0], arr[1]);
            List<string> myPayloads = new List<string>();
            foreach (IGrouping<string, string[]> myKind in P_Reminds.Where(r => r[0] == arr[1] && !P_Sent.Contains(r)).GroupBy(r => r[1]))
            {
                StringBuilder myPayload = new StringBuilder(myHead + myKind.Key);
                foreach (string[] r in myKind)
                {
                    myPayload.AppendFormat(";0>{0}>{1}>{2:yyyy-MM-dd HH:mm:ss}>{3}>{4}>{5}", myTRIP3DES.Base64Code(r[2]), r[3], DateTime.Now,
                        myTRIP3DES.Base64Code(r[4]), myTRIP3DES.Base64Code(r[5]), r[6]);
                    P_Sent.Add(r);
                }
                myPayloads.Add(myPayload.ToString());
            }
            if (myPayloads.Count == 0)
            {
                myPayloads.Add(myHead + "0");
            }
            return string.Concat(myPayloads.Select(p => myTRIP3DES.Base64Code(myTRIP3DES.EncryptString(p, out myFlag)) + ","));
        }
        #endregion
    }
}
