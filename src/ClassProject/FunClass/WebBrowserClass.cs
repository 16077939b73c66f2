/*
 * Wraps HttpWebRequest for simple outbound fetches: a page as text, remote XML with one retry, and
 * an image saved to disk. Settings live in private fields behind the properties, and results come
 * back through fields rather than exceptions. Err_Msg holds the last error text, Request_Flag and
 * Request_Note hold the outcome of PP_WebRequestHTML, and TBCookieStr picks up a cookie from error
 * responses. The methods read different subsets of the settings, so check which fields a method
 * uses before relying on a property.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Drawing;

namespace ClassProject.FunClass
{
    /// <summary>
    /// 简易外部访问封装类 2011-04-11 16:32 锁定
    /// </summary>
    public class WebBrowserClass
    {
        #region 成员属性
        /// <summary>
        /// 提示执行信息。
        /// </summary>
        public string PP_ErrorMsg
        {
            get
            {
                // Only PP_WebRequestHTML clears Err_Msg; the other methods only write to it on
                // failure, so after a direct call a non-empty value may come from an earlier call.
                return Err_Msg;
            }
        }
        /// <summary>
        /// 返回COOKIE
        /// </summary>
        public string PP_TBCookieStr
        {
            get
            {
                // Web_RequestHTML sets this only from an error response, keeping the part of
                // Set-Cookie before the first ';'. It becomes null when such a response has no
                // Set-Cookie header.
                return TBCookieStr;
            }
            set
            {
                TBCookieStr = value;
            }
        }

        /// <summary>
        /// 网站地址。
        /// </summary>
        public string PP_Web_Url
        {
            get
            {
                return Web_Url;
            }
            set
            {
                Web_Url = value;
            }
        }

        /// <summary>
        /// 执行状态标志。 1成功 0 失败
        /// </summary>
        public int PP_Request_Flag
        {
            get
            {
                // Value is 1 only when the last PP_WebRequestHTML call left Err_Msg empty, and 0
                // otherwise, including when Web_Url is empty.
                return Request_Flag;
            }

        }

        /// <summary>
        /// 执行返回值。
        /// </summary>
        public string PP_Request_Note
        {
            get
            {
                return Request_Note;
            }
        }
        /// <summary>
        /// 请求数据的编码格式
        /// </summary>
        public string PP_EncodeStr
        {
            get
            {
                // Web_RequestHTML, P_ReadUrl and ConvertToGb2312 read this to pick the text
                // encoding, while XML_DownLoad follows the server's charset instead.
                // Encoding.GetEncoding throws for a name it does not know.
                return EncodeStr;
            }
            set
            {
                EncodeStr = value;
            }
        }
        /// <summary>
        /// 设置代理参数
        /// </summary>
        public string P_MyProxy
        {
            get
            {
                // Only P_ReadUrl uses this. XML_DownLoad and Img_DownLoad take their own proxy
                // argument, which hides this field inside them.
                return MyProxy;
            }
            set
            {
                MyProxy = value;
            }
        }

        /// <summary>
        /// 内容类型
        /// </summary>
        public string The_ContentType
        {
            get
            {
                return ContentType;
            }
            set
            {
                ContentType = value;
            }
        }

        /// <summary>
        /// 访问方式
        /// </summary>
        public string PP_Method
        {
            get
            {
                // XML_DownLoad and Img_DownLoad apply this. P_ReadUrl always uses GET, and
                // Web_RequestHTML keeps the request's default method.
                return Method;
            }
            set
            {
                Method = value;
            }
        }

        #endregion

        #region 变量定义
        /// <summary>
        /// 提示执行信息。
        /// </summary>
        private string Err_Msg = "";

        private string TBCookieStr = "";
        /// <summary>
        /// 网站地址。
        /// </summary>
        private string Web_Url = "";
        /// <summary>
        /// 执行状态标志。
        /// </summary>
        private int Request_Flag;
        /// <summary>
        /// 执行返回值。
        /// </summary>
        private string Request_Note = "";


        private string EncodeStr = "utf-8";

        /// <summary>
        /// 代理参数
        /// </summary>
        private string MyProxy = "";

        /// <summary>
        /// 内容类型
        /// </summary>
        private string ContentType = "";

        /// <summary>
        /// 访问方式
        /// </summary>
        private string Method = "GET";

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public WebBrowserClass()
        {

        }

        #region PP_WebRequestHTML 访问网页函数
        /// <summary>
        /// 访问网页函数。 结果保存在 PP_Request_Note
        /// </summary>
        public void PP_WebRequestHTML()
        {
            Request_Flag = 0;
            if (Web_Url.Equals(""))
            {
                Err_Msg = "没有设置访问地址!";
                Request_Note = "";
                return;
            }

            // Without this reset, a message left by any earlier call would make this call report
            // failure.
            Err_Msg = "";
            Request_Note = Web_RequestHTML(Web_Url);
            Request_Flag = Err_Msg.Equals("") ? 1 : 0; //出错时Web_RequestHTML把异常写入Err_Msg
        }

        /// <summary>
        /// 访问网页获取HTML 如果访问出问题，返回"" 异常捕获在 Err_Msg
        /// </summary>
        /// <param name="TBLUrl">访问地址</param>
        /// <returns>执行后页面的HTML</returns>
        public string Web_RequestHTML(string TBLUrl)
        {
            HttpWebRequest FJReq;

            try
            {
                // Creation and the HttpWebRequest cast share one try. A malformed URI, or a scheme
                // such as ftp that yields another WebRequest type, ends here with the exception
                // text in Err_Msg and an empty result.
                FJReq = (HttpWebRequest)WebRequest.Create(TBLUrl);
            }
            catch (Exception Ex)
            {
                Err_Msg = Ex.Message;
                return "";
            }
            FJReq.Credentials = CredentialCache.DefaultCredentials;
            //抓取返回页面      
            HttpWebResponse FJRes = null;
            try
            {
                FJRes = (HttpWebResponse)FJReq.GetResponse();
            }
            catch (WebException ex)
            {
                // ex.Response is null for failures with no HTTP reply, such as a DNS error or a
                // timeout. Reading its Headers then throws inside the inner try, and the message
                // goes to Err_Msg.
                using (WebResponse XRes = ex.Response)
                {
                    try
                    {
                        TBCookieStr = XRes.Headers["Set-Cookie"];
                        if (TBCookieStr != null)
                        {
                            // Keeps the text before the first ';', so 'sid=abc; path=/' becomes
                            // 'sid=abc'. A header without ';' makes IndexOf return -1, Substring
                            // throws, and the catch below records the message.
                            TBCookieStr = TBCookieStr.Substring(0,
                                TBCookieStr.IndexOf(";"));
                        }
                    }
                    catch (Exception ex1)
                    {
                        Err_Msg = ex1.Message;
                    }
                }
            }
            // Any failed GetResponse leaves FJRes null, so this message replaces whatever the
            // cookie handling wrote, and the method returns empty even for an HTTP error page.
            if (FJRes == null)
            {
                Err_Msg = "没有获取到数据!";
                return "";
            }

            using (FJRes)
            using (StreamReader FJReader = new StreamReader(FJRes.GetResponseStream(),
                Encoding.GetEncoding(EncodeStr))) //设置返回数据编码形式
            {
                return FJReader.ReadToEnd();
            }
        }

        #endregion

        /// <summary>
        /// 获取网页数据。
        /// </summary>
        /// <param name="m_Url">获取指定网站数据。</param>
        /// <returns>str</returns>
        public string P_ReadUrl(string m_Url)
        {
            WebRequest request = WebRequest.Create(m_Url);

            request.Method = "GET";
            // Timeout is in milliseconds, so 1000000 ms gives GetResponse about 16.7 minutes.
            request.Timeout = 1000000;
            //设置代理
            if (MyProxy != "" & MyProxy != ":")
            {
                // Reached only when MyProxy is neither empty nor ':'. The true argument makes
                // local addresses bypass the proxy.
                WebProxy myProxy = new WebProxy(MyProxy, true);
                request.Proxy = myProxy;
            }
            if (!ContentType.Equals(""))
            {
                request.ContentType = ContentType;
            }
            WebResponse response = null;
            try
            {
                // Any failure, including an HTTP error status, returns an empty string with the
                // message in Err_Msg. Unlike Web_RequestHTML, no cookie is read here.
                response = request.GetResponse();
            }
            catch (Exception ex)
            {
                Err_Msg = ex.Message;
                return "";
            }

            using (response)
            {
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream,
                     Encoding.GetEncoding(EncodeStr));
                string responseFromServer = reader.ReadToEnd();

                return responseFromServer;
            }
        }

        /// <summary>
        /// Encodes str as UTF-16 bytes, converts them to the EncodeStr encoding and decodes them
        /// back. The result is str with any character that encoding cannot represent replaced by
        /// its fallback character; with the default utf-8, ordinary text comes back unchanged.
        /// </summary>
        public string ConvertToGb2312(string str)
        {
            UnicodeEncoding unicode = new UnicodeEncoding();

            System.Text.Encoding myEncoding =
                        System.Text.Encoding.GetEncoding(EncodeStr);

         byte[] unicodeBytes = unicode.GetBytes(str);
             // Perform the conversion from one encoding to the other.
             byte[] myEncodedBytes = System.Text.Encoding.Convert(unicode, myEncoding, unicodeBytes);

             // Convert the new byte[] into an array of characters 
             // and then into a string.
             return myEncoding.GetString(myEncodedBytes); 
        }


        /// <summary>
        /// 读取Xml数据
        /// </summary>
        /// <param name="Url">远程数据地址</param>
        /// <param name="MyProxy">远程访问代理</param>
        /// <returns></returns>
        public string XML_DownLoad(string Url, string MyProxy)
        {
            // Starting with tryAgain true allows exactly one retry, and the retry call passes
            // false so a second failure ends the recursion.
            return XML_DownLoad(Url, MyProxy, true); //加此次数限制 否则死努死！
        }

        public string XML_DownLoad(string Url, string MyProxy, bool tryAgain)
        {
            string XMLData = "";
            if (Url.IndexOf("http://") < 0 && Url.IndexOf("https://") < 0)
            {
                Url = "http://" + Url;
            }
            Uri theUri = new Uri(Url, UriKind.Absolute);
            
            HttpWebRequest theReq = (HttpWebRequest)WebRequest.Create(theUri);
            //2011-04-04 加入（C# 读取RSS数据的元素报错）,（错误：“A value can only be specified for the text/html content type.”）的问题。
            theReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0; Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1) ; .NET CLR 2.0.50727; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022)";
            theReq.Timeout = 120000;//超时设为两分钟，以便完成读取大型XML文件。
            theReq.AllowAutoRedirect = true;
            if (MyProxy != "" & MyProxy != ":")
            {
                WebProxy myProxy = new WebProxy(MyProxy, true);
                theReq.Proxy = myProxy;
            };


            theReq.Method = Method;
            if (ContentType != "")
            {
                theReq.ContentType = ContentType;
            }

            try
            {
                HttpWebResponse myResp
                       = (HttpWebResponse)theReq.GetResponse();
                //按服务器声明的编码读取,没有声明时按utf-8
                string myEncode = myResp.CharacterSet;

                // The match ignores case. A charset name that Encoding.GetEncoding does not
                // recognise throws when the reader is built and takes the retry path.
                if (myResp.ContentType.IndexOf("charset", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    myEncode = "utf-8";
                }


                Stream respStream = myResp.GetResponseStream();
                
                StreamReader respSR = new StreamReader(respStream, System.Text.Encoding.GetEncoding(myEncode));

                Char[] inData = new Char[256];
                int length = respSR.Read(inData, 0, inData.Length);
                while (length > 0)
                {
                    XMLData = XMLData + new string(inData, 0, length);
                    length = respSR.Read(inData, 0, inData.Length);
                }
                respSR.Close();
                respStream.Close();
                myResp.Close();                 
            }
            catch (Exception ex)
            {
                // The message is stored before the retry, so after a failed retry the retry's
                // error remains. With no retry left, any text read before the failure stays in
                // XMLData and is returned. The retry reuses the already-prefixed Url.
                Err_Msg = ex.Message;
                if (tryAgain)
                {
                    return XML_DownLoad(Url, MyProxy, false);
                }
            }
            finally
            {
                // Runs only after any retry call has returned, so each attempt aborts its own
                // request.
                theReq.Abort();
            }


            return XMLData;
        }


        /// <summary>
        /// 下载图片到本地
        /// </summary>
        /// <param name="Url">远程Url地址</param>
        /// <param name="MyProxy">代理</param>
        /// <param name="SavePath">图片保存全路径名</param>
        /// <returns></returns>
        public int Img_DownLoad(string Url, string MyProxy, string SavePath)
        {
            if (Url.IndexOf("http://") < 0 && Url.IndexOf("https://") < 0)
            {
                Url = "http://" + Url;
            }
            Uri theUri = new Uri(Url, UriKind.Absolute);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(theUri);
            request.Timeout = 120000;//超时设为两分钟

            if (MyProxy != "" & MyProxy != ":")
            {
                WebProxy myProxy = new WebProxy(MyProxy, true);
                request.Proxy = myProxy;
            };
            request.Method = Method;

  
            try
            {
                
                // Returns 0 once the image is decoded and saved, and -1 when the request, the
                // decoding or the save throws; the exception text is not kept.
                HttpWebResponse response =(HttpWebResponse)request.GetResponse();
                request.AllowAutoRedirect = false;
                using (Stream stream = response.GetResponseStream())
                {
                    // Image.FromStream decodes the body, so a response that is not an image fails
                    // here and yields -1 with no file written.
                    using (Image myImage = Image.FromStream(stream))
                    {
                        myImage.Save(SavePath);
                    }
                }

                response.Close();
                request.Abort();

            }
            catch (Exception)
            {
                request.Abort();
                return -1; 
            }
            return 0;
        }
    }
}
