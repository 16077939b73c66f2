/*
 * Logs in with the user name and password from the command line and hands the session to the
 * background reminder listener. It then polls the site forever, printing the listener's latest
 * status and the new-order and buyer-login results on each pass. Exit code 1 means missing
 * arguments or a failed login.
 */
using System;
using System.Configuration;
using System.Threading;
using P_12598Login.AppCode;

namespace P_12598Login
{
    /// <summary>
    /// 程序入口:登录后监听提醒并定时访问网站
    /// </summary>
    public class Program
    {
        #region Main 程序入口
        /// <summary>
        /// 用法: P_12598Login.exe 用户名 密码
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("用法: P_12598Login.exe 用户名 密码");
                return 1;
            }
            if (!P_MsgClass.P_Login(args[0], args[1]))
            {
                Console.WriteLine("登录失败:用户名或密码错误");
                return 1;
            }
            Console.WriteLine("登录成功,SID:{0}", P_MsgClass.P_SID);
            P_StartListen();

            P_WebListenClass myWebListen = new P_WebListenClass();
            while (true)
            {
                Console.WriteLine("[{0}] {1}", DateTime.Now, P_ListenClass.P_ResultMsg);
                Console.WriteLine("{0}:{1}", P_MsgClass.P_RemainTitle(1), myWebListen.P_ListenOrderDo());
                Console.WriteLine("{0}:{1}", P_MsgClass.P_RemainTitle(4), myWebListen.P_ListenLoginDo());
                // P_ListenSecNum is in seconds and is read again on each pass.
                Thread.Sleep(myWebListen.P_ListenSecNum * 1000);
            }
        }
        #endregion

        #region P_StartListen 开始监听提醒
        /// <summary>
        /// 把登录得到的SID和随机密匙交给监听类,按ListenPort设置开始监听
        /// </summary>
        public static void P_StartListen()
        {
            // Must run after a successful P_Login, because it copies the SID and random key that
            // the login set.
            P_ListenClass.P_SID = P_MsgClass.P_SID;
            P_ListenClass.P_RndKey = P_MsgClass.P_RndKey;
            // A missing or non-numeric ListenPort setting throws here, before the listener starts.
            P_ListenClass.P_ListenPort = int.Parse(ConfigurationManager.AppSettings["ListenPort"]);
            P_ListenClass.P_ListenDoFlag = 1;
            new P_ListenClass().P_ListenThread();
        }
        #endregion
    }
}
