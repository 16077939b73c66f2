/*
 * Holds two helpers: a lazily created resource accessor for the embedded images and icon, and a
 * static login helper for the 12598 site. P_Login sends an encrypted credential string built by
 * P_BuildToUrl to the site's login address and reads back the reply. It decrypts and checks the
 * reply, and on success it keeps the returned SID and random key in static fields that later calls
 * share. The remaining static methods rewrite the executable's config file, measure minute gaps
 * and map event flags to titles.
 */
using System;
namespace P_12598Login {
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class Resource1 {
        
        /// <summary>
        /// Created on first use by ResourceManager and reused afterwards; the resource base name is
        /// tied to the namespace and file name, so renaming either means changing that string.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// When left null, GetObject looks resources up with the thread's current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // A plain null check with no locking, so two threads starting together may each
                // build a manager; either result serves the same resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("P_12598Login.Resource1", typeof(Resource1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static global::System.Drawing.Bitmap _111 {
            get {
                // The cast assumes the stored object is a Bitmap; the same pattern repeats for
                // each image, and Icon1 casts to Icon instead.
                object obj = ResourceManager.GetObject("_111", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap _55 {
            get {
                object obj = ResourceManager.GetObject("_55", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap desk {
            get {
                object obj = ResourceManager.GetObject("desk", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap gif_0081 {
            get {
                object obj = ResourceManager.GetObject("gif_0081", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap gif_00812 {
            get {
                object obj = ResourceManager.GetObject("gif_00812", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Icon Icon1 {
            get {
                object obj = ResourceManager.GetObject("Icon1", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
    }

    /// <summary>
    /// 提供各种公共方法，包括操作数据库的、用于 Web 的和用于文件操作的
    /// </summary>
    public class P_MsgClass {
        #region 声明变量
        /// <summary>
        /// 获得域名中的12598主页
        /// </summary>
        public static string P_12598Home {
            // DomainName must exist in appSettings before this class is first touched, because the
            // static URL fields below are built from this value during type initialization.
            get {
                return string.Format("http://{0}",System.Configuration.ConfigurationManager.AppSettings["DomainName"].ToString());
            }
        }
        /// <summary>
        /// 登录后去到12598注册界面
        /// </summary>
        public static string P_12598VisitUrl=P_12598Home+"/Sell/Seller/Welcome.htm";
   
        /// <summary>
        /// 网页自动传递用户名和密码登录地址:1加密的登录串;2目标标志
        /// </summary>
        public static string P_12598LoginUrl=P_12598Home + "/Api/P_WinLogin.jsp?UserName={0}&toFlag={1}";
     
        /// <summary>
        /// 网页获得密码地址
        /// </summary>
        public static string P_12598GetPwd=P_12598Home + "/Sell/Uselogin/FindPassWord.htm";

        /// <summary>
        /// 网页注册用户地址
        /// </summary>
        public static string P_12598Reg=P_12598Home + "/Sell/Uselogin/Userlogin.htm";

        /// <summary>
        /// 12598错误代码
        /// 0:成功
        /// -1:用户名或密码错误
        /// </summary>
        public static int P_12598ErrorNum=0;

        /// <summary>
        /// 标志用户是否登录
        /// </summary>
        public static bool P_LoginedOk=false;
        
        /// <summary>
        /// 用于调用12598系统的随机密码
        /// </summary>
        public static string P_RndKey="";
        /// <summary>
        /// 当次登录生产的SID
        /// </summary>
        public static int P_SID=0;
        #endregion
        /// <summary>
        /// Every member is static, so an instance carries no state of its own.
        /// </summary>
        public P_MsgClass() {
           
            
        }




        #region 登录
        /// <summary>
        /// 对用户进行身份认证
        /// </summary>
        /// <param name="UserName">用户名</param>
        /// <param name="UserPwd">用户密码</param>
        /// <returns></returns>
        public static bool P_Login(string UserName,string UserPwd) {
            // myFlag is reused, in turn, for the decrypt status, the minute gap and the parsed
            // status flag.
            int myFlag=0;
            Encrypt_Project.TRIP3DES myTRIP3DES=new Encrypt_Project.TRIP3DES();
            // toFlag 0 marks this as the login call.
            string myUrl=P_BuildToUrl(UserName, UserPwd, 0);
            ClassProject.FunClass.WebBrowserClass myWebBrowserClass=new ClassProject.FunClass.WebBrowserClass();
            // Whatever P_ReadUrl returns is then treated as the server's encrypted reply text.
            myUrl=myWebBrowserClass.P_ReadUrl(myUrl);
            // A literal "0" or an empty reply means the server refused or sent nothing.
            if (myUrl=="0" || myUrl.Length==0) {
                return false ;
            }
            // Decoding reverses the Base64 step and decryption reverses the 3DES step; each
            // reports success through a zero out flag, and any other value ends the login.
            myUrl=myTRIP3DES.Base64Decode(myUrl, out myFlag);
            if (myFlag!=0   ) {
                return false ;
            }
            myUrl=myTRIP3DES.DecryptString(myUrl,out myFlag);
            if (myFlag!=0 ) {
                return false ;
            }
            char[] myChar={'_'};
            // The plaintext is expected to be name_time_flag_SID_key, so at least five parts are
            // needed.
            string[] arr=myUrl.Split(myChar);
            if (arr.Length<5) {
                return false ;
            }
            //用户名中可以有'_',后四项为:时间_标志_SID_随机密码
            arr=new string[] { string.Join("_", arr, 0, arr.Length-4), arr[arr.Length-4], arr[arr.Length-3], arr[arr.Length-2], arr[arr.Length-1] };
            // Example: "ab_c_T_1_42_K" splits into six parts; the first two are joined back into
            // "ab_c", leaving T, 1, 42 and K for the time, flag, SID and key. The rebuilt name
            // must match the name typed exactly, case included.
            if (arr[0]!=UserName) {
                return false ;
            }
            DateTime myDateTime=new DateTime();
            // The time text is parsed with the current culture, so server and client need
            // compatible date formats.
            if (!DateTime.TryParse(arr[1], out myDateTime)  ) {
                return false ;
            }
            // The gap is absolute, so a reply stamped up to 30 minutes ahead of the local clock
            // also passes.
            myFlag=DateMinuteDiff(myDateTime, DateTime.Now );
            if (myFlag>30) {
                //超过30分钟认为过期
                return false ;
            }
            if (!int.TryParse(arr[2] ,out myFlag)) {
                return false ;
            }
            // Only status 1 counts as success.
            if (myFlag!= 1 ) {
                return false ;
            }
            //获得Sid
            P_SID=0;
            // P_SID is written before the last check and stays written even if the method then
            // returns false.
            if (!int.TryParse(arr[3] ,out P_SID)) {
                return false ;
            }
            // P_RndKey is only replaced on a fully successful login; P_LoginedOk and
            // P_12598ErrorNum are not changed here.
            P_RndKey=arr[4];
            return true;
        }
        #endregion
        #region 生成要调用的登录字符串
        /// <summary>
        /// 生成要调用的加密字符串,登录时调用
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="UserPwd"></param>
        /// <param name="toFlag">目标标志是登录还家隐藏调用</param>
        /// <returns></returns>
        public static string P_BuildToUrl(string UserName,string UserPwd,int toFlag) {
            // DateTime.Now is formatted with the current culture, and a name or password
            // containing '_' passes through unchanged.
            string myUrl=string.Format("{0}_{1}_{2}", UserName, UserPwd, DateTime.Now);
            int myFlag=0;
            Encrypt_Project.TRIP3DES myTRIP3DES=new Encrypt_Project.TRIP3DES();
            // The output is 3DES-encrypted and then Base64-coded, the reverse of the order P_Login
            // uses to unwrap the reply.
            myUrl=myTRIP3DES.EncryptString(myUrl,out myFlag);
            myUrl=myTRIP3DES.Base64Code(myUrl);
            // Fills the {0} and {1} placeholders of P_12598LoginUrl with the coded string and the
            // target flag.
            string mySendUrl=string.Format(P_12598LoginUrl,myUrl, toFlag);
            return mySendUrl;
        }
        #endregion

        #region 通用方法
        /// <summary>
        /// 获得分钟相差数,相差小于1分钟返回0,大于1分按实际的算
        /// </summary>
        /// <param name="DateTime1"></param>
        /// <param name="DateTime2"></param>
        /// <returns></returns>
        public static int DateMinuteDiff(DateTime DateTime1,DateTime DateTime2) {
            int myFlag=0;
            System.TimeSpan ts1 = new    TimeSpan(DateTime1.Ticks);
            System.TimeSpan ts2 = new    TimeSpan(DateTime2.Ticks);
            // Duration makes the result independent of argument order.
            System.TimeSpan ts  = ts1.Subtract(ts2).Duration();
            // The cast truncates toward zero, so 90 seconds gives 1 and 29 minutes 59 seconds
            // gives 29.
            myFlag=(int)ts.TotalMinutes ;
            return myFlag;
        }
        /// <summary>
        /// 更新客户端配置文件的数据库连接配置
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="newConString"></param>
        /// <param name="newProviderName"></param>
        public static void UpdateConnectionStringsConfig(string newName, string newConString, string newProviderName)
        {
            // Existence is checked through ConfigurationManager, whose view also holds entries
            // inherited from machine-level config, while removal acts on the executable's own
            // file.
            bool exists = false;
            // 判断连接是否存在
            if (System.Configuration.ConfigurationManager.ConnectionStrings[newName] != null)
            {
                exists = true;
            }
            // 连接字符串节点对象
            System.Configuration.ConnectionStringSettings mySettings =
             new System.Configuration.ConnectionStringSettings( newName, newConString, newProviderName);
            // 打开可执行的配置文件
            System.Configuration.Configuration myConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(
                System.Configuration.ConfigurationUserLevel.None);
            // Removing first lets Add replace an entry without raising a duplicate-key error.
            if (exists)
            {
                // 移除一个连接字符串
                myConfig.ConnectionStrings.ConnectionStrings.Remove(newName);
            }
            // 增加新的连接字符串节点
            myConfig.ConnectionStrings.ConnectionStrings.Add(mySettings);
            // 保存对配置文件所作的更改
            myConfig.Save(System.Configuration.ConfigurationSaveMode.Modified);
            // 重新加载新的配置文件
            System.Configuration.ConfigurationManager.RefreshSection("connectionStrings");
        }
        /// <summary>
        /// 更新客户端配置文件的系统配置
        /// </summary>
        /// <param name="newKey"></param>
        /// <param name="newValue"></param>
        public static void UpdateAppConfig(string newKey,string newValue) {
            bool exists = false;
            // The key comparison is ordinal and case-sensitive.
            foreach (string key in System.Configuration.ConfigurationManager.AppSettings)
            {
                if (key == newKey)
                {
                    exists = true;
                    break;
                }
            }
            // 打开可执行的配置文件
            System.Configuration.Configuration myConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(
                System.Configuration.ConfigurationUserLevel.None);
            // Replacing the key with Remove then Add leaves one value, where adding alone to an
            // existing key would join the values.
            if (exists)
            {
                myConfig.AppSettings.Settings.Remove(newKey);
            }
            // 增加新的项
            myConfig.AppSettings.Settings.Add(newKey, newValue);
            // 保存对配置文件所作的更改
            myConfig.Save(System.Configuration.ConfigurationSaveMode.Modified);
            // 重新加载新的配置文件
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");

        }
        
        /// <summary>
        /// 生成业务的提算逻辑标题
        /// </summary>
        /// <param name="TheFlag"></param>
        /// <returns></returns>
        public static string P_RemainTitle(int TheFlag) {
            // Flags 1 to 4 each map to one title; any other value returns an empty string.
            string myVal="";
            switch (TheFlag){
                case 1:
                    myVal="新订单";
                    break;
                case 2:
                    myVal="买家付款";
                    break;
                case 3:
                    myVal="新邮件";
                    break;
                case 4:
                    myVal="买家登录";
                    break;
            }
            return myVal;
        }
        #endregion
    }
}
