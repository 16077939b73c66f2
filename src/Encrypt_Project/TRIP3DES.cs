/*
 * Encrypts and decrypts text with Triple DES and converts text to and from Base64, all as UTF-8.
 * Every cipher call builds a new algorithm object from the current key string through P_CreateDES,
 * so a key set through SetKey8 applies to all later calls on the same instance. The methods that
 * can fail run their work through P_Do, which turns any exception into Flag -1 and an empty result
 * instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Encrypt_Project
{
    /// <summary>
    /// 3DES加密解密及Base64编码类,文本按UTF-8处理
    /// </summary>
    public class TRIP3DES
    {
        #region 变量定义
        /// <summary>
        /// 没有设置密匙时使用的默认密匙
        /// </summary>
        private string Key8 = "P12598DK";

        /// <summary>
        /// 严格的UTF-8编码,遇到无效字节时抛出异常
        /// </summary>
        private static readonly Encoding myUTF8 = new UTF8Encoding(false, true);
        #endregion

        #region 成员属性
        /// <summary>
        /// 设置8位字符的密匙
        /// </summary>
        public string SetKey8
        {
            set
            {
                // A null key becomes empty text, so P_CreateDES never gets null.
                Key8 = value ?? "";
            }
        }
        #endregion

        #region 3DES加密解密
        /// <summary>
        /// 由8位密匙生成3DES算法对象:MD5摘要作16字节密匙(两半不相同),密匙的前8字节作向量
        /// </summary>
        private TripleDES P_CreateDES()
        {
            TripleDES myDES = TripleDES.Create();
            byte[] myKeyBytes = Encoding.UTF8.GetBytes(Key8);
            using (MD5 myMD5 = MD5.Create())
            {
                // MD5 always gives 16 bytes, so this is a two-part Triple DES key, and a key
                // string of any length is accepted.
                myDES.Key = myMD5.ComputeHash(myKeyBytes);
            }
            byte[] myIV = new byte[8];
            // The IV is the first 8 UTF-8 bytes of the key, zero-filled when the key is shorter:
            // key "abc" gives 61 62 63 00 00 00 00 00.
            Array.Copy(myKeyBytes, myIV, Math.Min(8, myKeyBytes.Length));
            myDES.IV = myIV;
            return myDES;
        }

        /// <summary>
        /// 加密字符串,返回密文的Base64文本
        /// </summary>
        /// <param name="Str">明文</param>
        /// <param name="Flag">0成功,负数失败</param>
        public string EncryptString(string Str, out int Flag)
        {
            return P_Do(() =>
            {
                using (TripleDES myDES = P_CreateDES())
                using (ICryptoTransform myTransform = myDES.CreateEncryptor())
                {
                    // The strict encoding throws on text it cannot encode, and P_Do turns that
                    // into Flag -1. With the default block padding, 15 bytes of text become 16
                    // bytes of cipher and 24 Base64 characters.
                    byte[] myBytes = myUTF8.GetBytes(Str);
                    return Convert.ToBase64String(myTransform.TransformFinalBlock(myBytes, 0, myBytes.Length));
                }
            }, out Flag);
        }

        /// <summary>
        /// 解密EncryptString生成的密文
        /// </summary>
        /// <param name="Str">密文</param>
        /// <param name="Flag">0成功,负数失败(不是Base64,密匙错误,密文损坏)</param>
        public string DecryptString(string Str, out int Flag)
        {
            return P_Do(() =>
            {
                using (TripleDES myDES = P_CreateDES())
                using (ICryptoTransform myTransform = myDES.CreateDecryptor())
                {
                    byte[] myBytes = Convert.FromBase64String(Str);
                    // A wrong key or damaged cipher usually fails either the padding check or the
                    // strict UTF-8 decode, so the caller gets Flag -1 and empty text rather than
                    // garbage.
                    return myUTF8.GetString(myTransform.TransformFinalBlock(myBytes, 0, myBytes.Length));
                }
            }, out Flag);
        }

        /// <summary>
        /// 执行转换:成功时Flag为0,出错时Flag为-1并返回""
        /// </summary>
        private static string P_Do(Func<string> Work, out int Flag)
        {
            try
            {
                string myVal = Work();
                Flag = 0;
                return myVal;
            }
            catch (Exception)
            {
                // Only -1 is set here, whatever the exception.
                Flag = -1;
                return "";
            }
        }
        #endregion

        #region Base64编码
        /// <summary>
        /// 把文本按UTF-8转为Base64
        /// </summary>
        public string Base64Code(string Str)
        {
            // This call does not go through P_Do, so a null Str throws instead of setting a flag.
            // Text that cannot be encoded is replaced here rather than rejected.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Str));
        }

        /// <summary>
        /// 把Base64还原为UTF-8文本
        /// </summary>
        /// <param name="Str">Base64文本</param>
        /// <param name="Flag">0成功,负数失败</param>
        public string Base64Decode(string Str, out int Flag)
        {
            return P_Do(() => myUTF8.GetString(Convert.FromBase64String(Str)), out Flag);
        }
        #endregion
    }
}
