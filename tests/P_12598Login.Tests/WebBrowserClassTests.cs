/*
 * Checks WebBrowserClass when no page can be fetched, and when a page is sent in a charset other
 * than UTF-8.
 */
using System.Net;
using System.Text;
using ClassProject.FunClass;
using Xunit;

namespace P_12598Login.Tests
{
    public class WebBrowserClassTests
    {
        [Fact]
        public void RequestFlagIsZeroWhenNoPageIsFetched()
        {
            WebBrowserClass myWebBrowserClass = new WebBrowserClass();
            // Nothing listens on port 1, so the request fails.
            myWebBrowserClass.PP_Web_Url = "http://localhost:1/";
            myWebBrowserClass.PP_WebRequestHTML();
            Assert.Equal(0, myWebBrowserClass.PP_Request_Flag);
        }

        [Fact]
        public void XmlDownLoadReadsTextInDeclaredCharset()
        {
            HttpListener myHttp = new HttpListener();
            myHttp.Prefixes.Add("http://localhost:9513/");
            myHttp.Start();
            // Answers only the first request, sending GBK bytes labelled charset=GBK, so the text
            // decodes correctly only if the declared charset is used.
            myHttp.GetContextAsync().ContinueWith(myTask =>
            {
                byte[] myBytes = Encoding.GetEncoding("GBK").GetBytes("<a>纯棉T恤</a>");
                myTask.Result.Response.ContentType = "text/xml; charset=GBK";
                myTask.Result.Response.OutputStream.Write(myBytes, 0, myBytes.Length);
                myTask.Result.Response.Close();
            });
            try
            {
                Assert.Equal("<a>纯棉T恤</a>", new WebBrowserClass().XML_DownLoad("localhost:9513/", ""));
            }
            finally
            {
                myHttp.Stop();
            }
        }
    }
}
