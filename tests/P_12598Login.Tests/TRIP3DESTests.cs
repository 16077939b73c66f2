/*
 * Checks that text survives encryption plus Base64 wrapping, and that a wrong key or non-Base64
 * input gives an empty result with a negative flag.
 */
using Encrypt_Project;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace P_12598Login.Tests
{
    public class TRIP3DESTests
    {
        [Fact]
        public void ChineseTextRoundTripsThroughCipherAndBase64()
        {
            TRIP3DES myTRIP3DES = new TRIP3DES();
            myTRIP3DES.SetKey8 = "Ab3dE6g8";
            int myFlag;
            string myText = myTRIP3DES.Base64Code(myTRIP3DES.EncryptString("#1.0,1001,1;王小明>纯棉T恤", out myFlag));
            Assert.Equal(0, myFlag);

            myText = myTRIP3DES.DecryptString(myTRIP3DES.Base64Decode(myText, out myFlag), out myFlag);
            Assert.Equal(0, myFlag);
            Assert.Equal("#1.0,1001,1;王小明>纯棉T恤", myText);
        }

        [Fact]
        public void WrongKeyAndNotBase64GiveNegativeFlagAndEmptyText()
        {
            TRIP3DES myTRIP3DES = new TRIP3DES();
            int myFlag;
            string myCipher = myTRIP3DES.EncryptString("zhangsan_123456", out myFlag);
            // The cipher was made with the default key and is now opened with another key.
            myTRIP3DES.SetKey8 = "OtherKey";
            Assert.Equal("", myTRIP3DES.DecryptString(myCipher, out myFlag));
            Assert.True(myFlag < 0);

            Assert.Equal("", myTRIP3DES.Base64Decode("不是Base64!", out myFlag));
            Assert.True(myFlag < 0);
            Assert.Equal("", myTRIP3DES.DecryptString("不是Base64!", out myFlag));
            Assert.True(myFlag < 0);
        }
    }
}
