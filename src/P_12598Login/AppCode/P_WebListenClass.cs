/*
 * Polls pages under P_MsgClass.P_12598Home through one shared WebBrowserClass and reduces each
 * reply to a small result: a count of new orders, or the text of remote-login notices. The fetch
 * goes through Web_RequestHTML, so a failed request shows up here only as an empty reply.
 */
using System;

namespace P_12598Login.AppCode
{
    public class P_WebListenClass
    {
        /// <summary>
        /// 是否监听点
        /// </summary>
        public int P_ListenDoFlag = 0;

        #region 地址

        /// <summary>
        /// 订单请求地址
        /// </summary>
        public string P_LOrderUrl
        {
            get
            {
                return string.Format("{0}/Selll/Seller/P_OrdGetNew.jsp", P_MsgClass.P_12598Home);
            }
        }

        /// <summary>
        /// 异地登陆地址
        /// </summary>
        public string P_LLoginUrl
        {
            get
            {
                return string.Format("{0}/Selll/Seller/P_RecordLine.jsp", P_MsgClass.P_12598Home);

            }
        }

        /// <summary>
        /// 提示付款
        /// </summary>
        public string P_LPayUrl
        {
            get
            {
                return string.Format("{0}/Selll/Seller/P_RecordPayOrder.jsp", P_MsgClass.P_12598Home);
            }
        }

        /// <summary>
        /// 邮件提示
        /// </summary>
        public string P_LEmailUrl
        {
            get
            {
                return string.Format("{0}/Selll/Seller/P_RecordEmailMsg.jsp", P_MsgClass.P_12598Home);
            }
        }


        #endregion
        /// <summary>
        /// 访问监听地址的对象
        /// </summary>
        ClassProject.FunClass.WebBrowserClass myWebBrowserClass = new ClassProject.FunClass.WebBrowserClass();
        /// <summary>
        /// 监听间隔秒数
        /// </summary>
        public int P_ListenSecNum = 60;
        /// <summary>
        /// 新订单监听
        /// </summary>
        public int P_ListenOrderDo()
        {
            string ReceiveStr=myWebBrowserClass.Web_RequestHTML(P_LOrderUrl);
            // An empty reply means nothing new or a failed request, and a reply without ';' counts
            // as one item.
            if (ReceiveStr == "") return 0;
              if (ReceiveStr.IndexOf(";") == -1) return 1;

            char[] cs = new char[] { ';' };
            string[] myParts = ReceiveStr.Split(cs);
            // The count includes empty pieces, so 'a;b;' splits into three parts and returns 3.
            int k = myParts.Length;
            return k;

        }
        /// <summary>
        /// 异地登陆监听
        /// </summary>
        public string P_ListenLoginDo()
        {
            string ReceiveStr = myWebBrowserClass.Web_RequestHTML(P_LLoginUrl);
            if (ReceiveStr == "" || ReceiveStr.Length < 2) return "" ; 

            char[] cs = new char[] { '&' };
            string[] myParts = ReceiveStr.Split(cs);
            // The first and last '&' parts are skipped. From each middle part, the text after its
            // first comma is kept, or the whole part when it has no comma. For example,
            // 'h&1,aa&2,bb&end' gives 'aa bb ' with a trailing space, and fewer than three parts
            // give ''.
            int N=myParts.Length-2;
            ReceiveStr = "";

            int j = 0; string TmpStr = "";
            for (int i = 1; i <= N; i++)
            {
                TmpStr = myParts[i];
                j = TmpStr.IndexOf(",");
                ReceiveStr = ReceiveStr + TmpStr.Substring(j + 1) + " ";
            }


            return ReceiveStr;

        }

        /// <summary>
        /// 付款提示监听
        /// </summary>
        public void P_ListenPayDo()
        {

        }
        /// <summary>
        /// 邮件提示监听
        /// </summary>
        public void P_ListenEmailDo()
        {

        }
    }
}
