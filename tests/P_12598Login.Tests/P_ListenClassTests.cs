using Encrypt_Project;
using P_12598Login.AppCode;
using Xunit;

namespace P_12598Login.Tests
{
    public class P_ListenClassTests
    {
        [Fact]
        public void BuildModelRefusesOtherVersionOtherSellerAndEmptyPart()
        {
            P_ListenClass.P_SID = 1001;
            P_ListenClass.P_RndKey = "Ab3dE6g8";
            P_ListenClass myListen = new P_ListenClass();
            TRIP3DES myTRIP3DES = new TRIP3DES();
            myTRIP3DES.SetKey8 = "Ab3dE6g8";
            int myFlag;
            string myReminder = ";0>" + myTRIP3DES.Base64Code("王小明") + ">5001>2026-12-13 10:00:00>" + myTRIP3DES.Base64Code("T恤") + ">>59.90";

            Assert.Equal(-1, myListen.P_BuildModel(myTRIP3DES.Base64Code(myTRIP3DES.EncryptString("#2.0,1001,1" + myReminder, out myFlag)) + ","));
            Assert.Equal(0, myListen.P_BuildModel(myTRIP3DES.Base64Code(myTRIP3DES.EncryptString("#1.0,1002,1" + myReminder, out myFlag)) + ","));
            Assert.Equal(0, myListen.P_BuildModel(myTRIP3DES.Base64Code(myTRIP3DES.EncryptString("#1.0,1001,0", out myFlag)) + ","));
        }
    }
}
