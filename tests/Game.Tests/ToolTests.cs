using System.Text;
using Xunit;

public class ToolTests
{
    [Fact]
    public void DesRoundTripsAndAWrongKeyGivesEmpty()
    {
        DES des = new DES(Encoding.UTF8.GetBytes("12345678"));
        string secret = des.DesEncrypt("存档 save 1", "abc");
        Assert.NotEqual("存档 save 1", secret);
        Assert.Equal("存档 save 1", des.DesDecrypt(secret, "abc"));
        Assert.Equal("存档 save 1", des.DesDecrypt(secret, "00000abc"));
        Assert.Equal("", des.DesDecrypt(secret, "abd"));
    }

    [Fact]
    public void SaveTestPrintsItsJsonRoundTrip()
    {
        using (Game g = new Game("SaveTest"))
        {
            g.Run("frames 3");
            Assert.Contains("{\"b\":null,\"a\":1.0,\"c\":0.0}", g.Log);
        }
    }

    [Fact]
    public void KinShipTestPrintsLineageTitles()
    {
        using (Game g = new Game("KinShipTest"))
        {
            Assert.Contains("1 to 0 :徒弟 1,2", g.Log);
            Assert.Contains("0 to 1 :师父 -1,2", g.Log);
        }
    }
}
