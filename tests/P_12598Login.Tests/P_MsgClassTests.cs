/*
 * Checks that config updates are saved to the executable's config file. The same key written twice
 * keeps the last value, other settings such as DomainName stay, and a connection string is added.
 */
using System.Configuration;
using Xunit;

namespace P_12598Login.Tests
{
    public class P_MsgClassTests
    {
        [Fact]
        public void UpdatesWriteNewValuesIntoConfigFile()
        {
            P_MsgClass.UpdateAppConfig("P_TestKey", "第一次");
            P_MsgClass.UpdateAppConfig("P_TestKey", "第二次");
            P_MsgClass.UpdateConnectionStringsConfig("P_TestDb", "Data Source=12598", "System.Data.SqlClient");

            Configuration myConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            Assert.Equal("第二次", myConfig.AppSettings.Settings["P_TestKey"].Value);
            Assert.Equal("localhost", myConfig.AppSettings.Settings["DomainName"].Value);
            Assert.Equal("Data Source=12598", myConfig.ConnectionStrings.ConnectionStrings["P_TestDb"].ConnectionString);
        }
    }
}
