/*
 * Keeps a polling link to a notification server over TCP. P_ListenThread starts P_ListenDo on a
 * new thread, which resolves the host from the DomainName app setting and begins an asynchronous
 * connect. OnConnectedOk sends an encrypted request, collects the reply through ReceiveCallback
 * until the server closes the socket, and passes it to P_BuildModel, which decrypts it and appends
 * records through P_XmlDo. Passes end by closing the socket and starting a new connect, most after
 * half of P_ListenMilSecNum, until P_ListenDoFlag is found at 0. The static fields are shared by
 * all instances.
 */
using System;
using System.Text;

using System.Threading;

using System.Net;
using System.Net.Sockets;


using System.Configuration;
using Encrypt_Project;
using System.Collections;

namespace P_12598Login.AppCode
{
    #region StateObject
    /// <summary>
    /// Holds per-receive state passed through BeginReceive: the socket, a 256-byte buffer reused
    /// for each chunk, and the text collected so far. OnConnectedOk makes a new one for every pass,
    /// so replies never mix.
    /// </summary>
    public class StateObject
    {
        // Client socket.
        public Socket workSocket;
        // Size of receive buffer.
        public const int BufferSize = 256;

        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public StringBuilder sb = new StringBuilder();
    }
    #endregion 

    public class P_ListenClass
    {

        /// <summary>
        /// 加密处理对象
        /// </summary>
        TRIP3DES myTRIP3DES = new TRIP3DES();
        /// <summary>
        /// Sent as the first field of the request and compared with the first field of each reply
        /// block. A mismatch makes P_BuildModel return -1.
        /// </summary>
        public string MyVer = "1.0"; 


        /// <summary>
        /// 数据返回参数
        /// </summary>
        public static int L_Port = 0; 

        /// <summary>
        /// 对称密匙设置2012-01-26
        /// </summary>
        public static string P_RndKey = ""; 

        #region 参数定义
        /// <summary>
        /// Caches the encrypted request per P_ListenFlag value, built on first use. Later passes
        /// with the same flag resend the cached string even if P_SID or P_RndKey have changed.
        /// </summary>
        static System.Collections.Hashtable P_SendFlagHash = new Hashtable();  
        /// <summary>
        /// 会员帐号
        /// </summary>
        public static int P_SID = 0;
        /// <summary>
        /// 连接标识
        /// </summary>
        public static string P_ListenFlag = "";
        /// <summary>
        /// 连接端口
        /// </summary>
        public static int P_ListenPort = 0;
        /// <summary>
        /// This key is set before encrypting the request. Replies are decrypted with P_RndKey
        /// instead, which the request itself carries.
        /// </summary>
        private string P_TridesKey = "YOUR_KEY"; 
        /// <summary>
        /// 监听状态
        /// </summary>
        public static int P_ListenDoFlag = 0; 

        /// <summary>
        /// 延时设置 毫秒
        /// </summary>
        public static int P_ListenMilSecNum = 30000;

        /// <summary>
        /// 返回结果 
        /// </summary>
        public static int P_ResultFlag = 0; // 1 正常 -1 发送数据失败 -2 接收数据失败
        /// <summary>
        /// 信息提示
        /// </summary>
        public static string P_ResultMsg = "";

        /// <summary>
        /// 监听地址
        /// </summary>
        IPEndPoint remoteEP;

        #endregion

        #region 发送
        // ManualResetEvent instances signal completion.
        private ManualResetEvent connectDone =
            new ManualResetEvent(false);
        private ManualResetEvent sendDone =
            new ManualResetEvent(false);
        /// <summary>
        /// Reset before each BeginReceive and set by ReceiveCallback when the server closes the
        /// connection, when a receive fails, or when P_ListenDoFlag is 0. OnConnectedOk waits on it
        /// with P_ListenMilSecNum as the timeout.
        /// </summary>
        private ManualResetEvent receiveDone =
            new ManualResetEvent(false);

        // The response from the remote device.
        private string response = string.Empty;
        #endregion


        public P_ListenClass()
        {

            // OnConnectedOk and P_BuildModel each set SetKey8 again just before they encrypt or
            // decrypt.
            myTRIP3DES.SetKey8 = P_RndKey;
        }

        #region ListenRemoteEP 监听地址
        /// <summary>
        /// 监听地址
        /// </summary>
        public IPEndPoint ListenRemoteEP
        {
            get
            {
                // The endpoint is resolved once and cached per instance, so P_ListenPort and the
                // DomainName setting are read only on first use; later changes need a new
                // instance.
                if (remoteEP != null)
                {
                    return remoteEP;
                }
                //把配置中的域名解析成IP地址
                string str = ConfigurationManager.AppSettings["DomainName"].ToString();
                IPHostEntry hostInfo = Dns.GetHostEntry(str);
                // Array.Find returns null when the host has no IPv4 address, and the IPEndPoint
                // constructor then throws.
                IPAddress ipAddress = Array.Find(hostInfo.AddressList, myAddress => myAddress.AddressFamily == AddressFamily.InterNetwork); //套接字是IPv4的,取第一个IPv4地址
                remoteEP = new IPEndPoint(ipAddress, P_ListenPort);
                return remoteEP;
            }

        }
        #endregion


        #region P_ListenThread 多线程处理通讯
        /// <summary>
        /// 开始监听
        /// </summary>
        public void P_ListenThread()
        {
            // Callers must set P_ListenDoFlag to a non-zero value first, or nothing starts. The
            // 5-second pause below blocks the calling thread.
            if (P_ListenDoFlag == 0) return;

            Thread.Sleep(5000);
            ThreadStart start = new ThreadStart(P_ListenDo);
            Thread listenThread = new Thread(start);
            listenThread.Start();
        }

        public void P_ListenThread(string ErrMsg)
        {
            P_ResultMsg = ErrMsg;
            P_ListenThread();
        }
        #endregion

        #region P_ListenDo 监听处理
        /// <summary>
        /// 监听处理
        /// </summary>
        public void P_ListenDo()
        {
            Socket cSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // ListenRemoteEP may do a DNS lookup on this thread. BeginConnect then returns at
            // once, and OnConnectedOk runs on a thread-pool thread when the attempt finishes.
            cSocket.BeginConnect(ListenRemoteEP, new AsyncCallback(OnConnectedOk), cSocket);
        }
        #endregion

        #region OnConnectedOk 连接服务器  发送请求数据 接收结果数据
        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <param name="ar">如果监听开关为0,表示手动终止退出,</param>
        void OnConnectedOk(IAsyncResult ar)
        {
            P_ResultMsg = "正在连接主机..";
            Socket s = (Socket)ar.AsyncState;

            try
            {
                s.EndConnect(ar);
            }
            catch (SocketException)
            {
                //连接失败时套接字未连接,由下面的分支稍候重新连接
                P_ResultMsg = "连接主机失败,稍候尝试重新连接..";
            }

            // Checked after the connect, so switching the flag to 0 while a connect is pending
            // stops the chain here.
            if (P_ListenDoFlag == 0)
            {
                //处理结束处理..
                if (s.Connected) s.Shutdown(SocketShutdown.Both);
                s.Close();
                return;
            }

            // With the default P_ListenMilSecNum of 30000, this is a 15000 ms pause, taken on the
            // callback thread before each reconnect.
            int FW_Time = P_ListenMilSecNum / 2;
       

            if (!s.Connected)
            {
                s.Close();

                //稍候尝试重新连接..
                System.Threading.Thread.Sleep(FW_Time);
                // A closed socket cannot be reused, so every retry makes a new one and hands it to
                // a fresh OnConnectedOk.
                s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.BeginConnect(ListenRemoteEP, new AsyncCallback(OnConnectedOk), s);
                return;
            }

            string SFKey = P_ListenFlag;
            P_ResultMsg = "已成功连接到远程主机!";


            string SendStr= "";

            if (P_SendFlagHash.ContainsKey(SFKey))
            {
                SendStr = P_SendFlagHash[SFKey].ToString(); 
            }
            else
            {
                int myFlag =0; 
                // For example, MyVer '1.0', P_SID 42, flag 'A' and key 'k' give '1.0_42_A_k'
                // before encryption.
                SendStr = string.Format("{0}_{1}_{2}_{3}", MyVer, P_SID, SFKey, P_RndKey);
                // 加密处理 

                myTRIP3DES.SetKey8 = P_TridesKey;
                SendStr = myTRIP3DES.EncryptString(SendStr, out myFlag);
                SendStr = myTRIP3DES.Base64Code(SendStr); 
                P_SendFlagHash[SFKey] = SendStr; 
            } 
            Byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes(SendStr);

           

            P_ResultMsg = "正在发送数据!";

           
            P_ResultFlag = 0;
            try
            {
                // Send blocks until the bytes are handed to the socket. On failure the reconnect
                // starts at once, without the FW_Time pause used on the other paths.
                s.Send(sendBytes);
            }
            catch (Exception)
            {
                P_ResultMsg = "正在重新连接服务器...";
                s.Close();
                s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.BeginConnect(ListenRemoteEP, new AsyncCallback(OnConnectedOk), s);
                return;
            }
            if (P_ListenDoFlag == 0)
            {
                s.Shutdown(SocketShutdown.Both);
                s.Close();
                return;
            }

            if(P_ResultFlag<0)
            {
                s.Close();

                //稍候尝试重新连接..
                System.Threading.Thread.Sleep(FW_Time);

                if (P_ListenDoFlag == 0)
                {
                    return;
                }
                s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.BeginConnect(ListenRemoteEP, new AsyncCallback(OnConnectedOk), s);
                return;
            }

            //发送后就等结果
            P_ResultMsg = "正在等待接收数据...";
            
        
            //读取数据..按照每次256字符去读
            StateObject state = new StateObject();
            state.workSocket = s;

             
            P_ResultFlag = 0;
            try
            {
                // Resetting before BeginReceive keeps a Set from an earlier pass from releasing
                // this wait.
                receiveDone.Reset();
                s.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,

                    new AsyncCallback(ReceiveCallback), state);
                // Wait for the receive to complete. 超时按接收出错处理
                if (!receiveDone.WaitOne(P_ListenMilSecNum))
                {
                    P_ResultFlag = -2;
                }
                
            }
            catch (Exception ex)
            {
                P_ResultMsg = "操作2出错:" + ex.Message;
                s.Close();

                //重新连接新建套接字
                Thread.Sleep(FW_Time);
                if (P_ListenDoFlag == 0)
                {
                    return;
                }
                s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.BeginConnect(ListenRemoteEP, new AsyncCallback(OnConnectedOk), s);
                return;
            }
            if (P_ListenDoFlag == 0)
            {
                //处理结束处理..
                s.Close();
                return;
            }
            if(P_ResultFlag<0)
            {
                P_ResultMsg = "接收数据出错了,稍候尝试重新连接.";
                s.Close();

                //稍候尝试重新连接..
                System.Threading.Thread.Sleep(FW_Time);

                if (P_ListenDoFlag == 0)
                {
                    return;
                }
                s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.BeginConnect(ListenRemoteEP, new AsyncCallback(OnConnectedOk), s);  
                return;
            }
            P_ResultMsg = "数据已接收,正在处理数据..";
            string ReceiveStr = ""; 

            //获取整个数据..
            if (state.sb.Length > 1)
            {
                ReceiveStr = state.sb.ToString(); 
            }

            int P_Count = 0;

            if (ReceiveStr.Length > 0)
            {
                // A leading '-' marks an error reply from the server; it is shown in P_ResultMsg
                // and not parsed.
                if (ReceiveStr.Substring(0, 1) == "-")
                {
                    P_ResultMsg = "获取数据出错,代码为:" + ReceiveStr + "...稍候重新启动监听.";
                }
                else
                {
                    // P_BuildModel returns the number of records added, 0 when nothing is usable,
                    // -1 for a version mismatch and -2 when a record throws. For negative values
                    // P_ResultMsg keeps its current text, which for -2 is the exception message.
                    P_Count = P_BuildModel(ReceiveStr);
                  
                    if (P_Count == 0)
                    {
                        P_ResultMsg = "没有新提醒...稍候重新启动监听.";     
                    }
                    else if (P_Count > 0)
                    {
                        P_ResultMsg = string.Format("成功完成接收,处理{0}条数据..", P_Count);
                    }
                }
            }
            else
            {
                P_ResultMsg = "没有数据接收到...稍候重新启动监听..";
            }
            // Every parsed outcome ends the same way: close, pause, and reconnect unless the
            // switch was turned off during the pause.
            s.Close();

            //稍候重新连接..
            System.Threading.Thread.Sleep(FW_Time);

            if (P_ListenDoFlag == 0)
            {
                return;
            }
            s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.BeginConnect(ListenRemoteEP, new AsyncCallback(OnConnectedOk), s);
        }

        #region SendCallBack 请求回应函数
        private void SendCallBack(IAsyncResult ar)
        {
            Socket client = (Socket)ar.AsyncState;

            if(!client.Connected)
            {
                P_ResultFlag = -1;
                P_ResultMsg = "远程服务器已经断开..稍候再重新连接..";
                sendDone.Set();
                return;
            }
            // Complete sending the data to the remote device.
            try
            {
                client.EndSend(ar);
                P_ResultFlag = 1;
            }
            catch (Exception ex)
            {
                P_ResultFlag = -1;
                P_ResultMsg = "操作3出错:" + ex.Message;
            }
            //发送完成



            if (P_ListenDoFlag == 0)
            {
                //处理结束处理..
                P_ResultFlag = 0;
                sendDone.Set();
                return;
            }
            sendDone.Set();
        }
        #endregion

        #region ReceiveCallback 接受回应函数
        private void ReceiveCallback(IAsyncResult ar)
        {
            // Checked first, so turning the switch off ends a pending receive chain and releases
            // the waiting OnConnectedOk.
            if (P_ListenDoFlag == 0)
            {
                P_ResultFlag = 0;
                receiveDone.Set();
                return;
            }
            // Retrieve the state object and the client socket
            // from the asynchronous state object.
            StateObject state = (StateObject)ar.AsyncState;
            Socket client = state.workSocket;

            // Read data from the remote device.
            int bytesRead = 0;

            try
            {
                bytesRead = client.EndReceive(ar);
            }
            catch (Exception ex)
            {
                P_ResultFlag = -2;
                P_ResultMsg = "操作5出错:" + ex.Message;
                receiveDone.Set();
                return;
            }

            //接收完成
            P_ResultFlag = 1;

            // A positive count means more may follow, so the chunk is appended as ASCII and
            // another receive is posted with the same state. Zero means the server closed its
            // side, which is the only normal end of a reply, so the whole reply must arrive within
            // the single P_ListenMilSecNum wait.
            if (bytesRead > 0)
            {
                // There might be more data, so store the data received so far.
                state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                // Get the rest of the data.
                // 数据可能分段到达,继续读取,直到对方关闭连接..
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None,
                     new AsyncCallback(ReceiveCallback), state);
            }
            else
            {
                //没有接收到数据..
               receiveDone.Set();
            }
        }
        #endregion

        #region P_BuildModel 动态赋值
        /// <summary>
        /// Each non-empty comma-separated block goes through Base64Decode, then through
        /// DecryptString with P_RndKey, and is split on ';'. The first part, minus its first
        /// character, is 'version,SID,count', and each later part is one record of '&gt;'-separated
        /// fields. A block that fails to decode or decrypt, or names another SID, ends parsing with
        /// 0, and a version mismatch ends it with -1. Records added before that point stay in the
        /// XML file.
        /// </summary>
        public int P_BuildModel(String ReceiveStr)
        {
            int Err_Flag = 0;
            int myCount = 0;

            char[] cs = new char[] { ',' };

            string[] UrlStr = ReceiveStr.Split(cs);
            // A reply with no comma counts as nothing to do, so a single block needs a trailing
            // comma; that yields an empty part, which is skipped below.
            if (UrlStr.Length < 2) return 0;

            int Xc, i;
            string MyStr; 

            Xc = UrlStr.Length;
            for (i = 0; i < Xc; i++)
            {
                MyStr = UrlStr[i];
                if (MyStr.Length == 0) continue;

               MyStr = myTRIP3DES.Base64Decode(MyStr, out Err_Flag);

                if (MyStr == "" || Err_Flag < 0)
                {
                     return 0;
                }

                // 解密处理
                myTRIP3DES.SetKey8 = P_RndKey; 

                MyStr = myTRIP3DES.DecryptString(MyStr, out Err_Flag);
                if (MyStr == "" || Err_Flag < 0)
                {
                    return 0;
                }
            

                 char[] cs1 = new char[] { ';' };

                 string[] UrlStr1 = MyStr.Split(cs1);

                 if (UrlStr1.Length < 2)
                 {
                     return 0;
                 }
                char[] cs2 = new char[] { ',' };
                // For example, the decrypted block 'X1.0,42,2;rec1;rec2' gives the header
                // '1.0,42,2': version 1.0, member 42 and count 2, followed by two record parts.
                UrlStr1[0] = UrlStr1[0].Substring(1); //去掉开始的一个字符串..后面为条数
                string[] UrlStr2 = UrlStr1[0].Split(cs2);    //解析第一条记录..
                if (UrlStr2.Length < 3) return 0;

                if (MyVer != UrlStr2[0])
                {
                    return -1;
                }

                int TmpID = 0;
                if (!int.TryParse(UrlStr2[1], out TmpID))
                {
                    return 0;
                }
                if (TmpID != P_SID)
                {
                    return 0;  //会员端口编号..不匹配..
                }
                // The header count is stored as Flag on every record of this block and is not
                // checked against the number of records.
                int LineCount = int.Parse(UrlStr2[2]); //获取条数

                char[] cs3 = new char[] { '>' };

                Err_Flag = 0;
                int j;
                for (j = 1; j < UrlStr1.Length; j++)
                {
                    MyStr = UrlStr1[j];
                    // Fields 1 (name), 4 (title) and 5 (remark) go through Base64Decode; field 2
                    // is the int ID, 3 the date and 6 the decimal amount, and field 0 is not read.
                    // A decode failure skips just that record, while a missing field or a bad
                    // number throws and ends parsing with -2.
                    string[] TmpURL = MyStr.Split(cs3);

                    try
                    {
                        P_XmlModel TheModel = new P_XmlModel();

                        TheModel.BuyerName = myTRIP3DES.Base64Decode(TmpURL[1], out Err_Flag);

                        if (Err_Flag < 0) continue;

                        TheModel.TheID = int.Parse(TmpURL[2]);
                        TheModel.TheDateTime = DateTime.Parse(TmpURL[3]);
                        TheModel.Flag = LineCount;
                        TheModel.Title = myTRIP3DES.Base64Decode(TmpURL[4], out Err_Flag);

                        if (Err_Flag < 0) continue;

                        TheModel.Remark = myTRIP3DES.Base64Decode(TmpURL[5], out Err_Flag);

                        TheModel.Money = decimal.Parse(TmpURL[6]);

                        if (Err_Flag < 0)
                        {
                            continue;
                        }

                        // Each accepted record is written to the XML file at once, with one load
                        // and one save per record.
                        P_XmlDo.P_AddXmlElement(TheModel);
                        myCount++;
                    }
                    catch (Exception ex)
                    {
                        P_ResultMsg = ex.Message;
                        return -2;
                    }
                }
            }
            return myCount;
        }
        #endregion

        #endregion
    }
}
