/*
 * Check separate tools and single behaviours: DES string encryption, named test scenes that write
 * their results to the game log, and input in an entered world such as hidden buttons, clicking a
 * map cell and zooming the camera.
 */
using System.Text;
using ObnoVo;
using Xunit;

public class ToolTests
{
    [Fact]
    public void DesRoundTripsAndAWrongKeyGivesEmpty()
    {
        // The round trip uses the same DES object and password. A short password is expected to
        // act like one padded with leading zeros to eight characters, and a wrong one makes
        // decryption return an empty string instead of throwing.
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
            // The logged JSON must keep its keys in the order b, a, c and write floats with one
            // decimal.
            Assert.Contains("{\"b\":null,\"a\":1.0,\"c\":0.0}", g.Log);
        }
    }

    [Fact]
    public void KinShipTestPrintsLineageTitles()
    {
        using (Game g = new Game("KinShipTest"))
        {
            // No frames are run, because the scene writes these lines while the Game is being
            // constructed.
            Assert.Contains("1 to 0 :徒弟 1,2", g.Log);
            Assert.Contains("0 to 1 :师父 -1,2", g.Log);
        }
    }

    [Fact]
    public void AHiddenButtonTakesNoClick()
    {
        using (Game g = Game.Enter())
        {
            SchoolMgr.Instance.UnLockGong("Gong_Base", false);
            // the promotion button stays hidden until the worker's foundation is full
            g.Run("click Wnd_GameMain/npcs/#0", "key X", "frames 1", "click Wnd_NpcInfo/PracticePanel/n149");
            // The foundation shows 0 out of 25000, so the button is still hidden and the click
            // opens nothing.
            string screen = g.Run("screen");
            Assert.Contains("\"0/25000\"", screen);
            Assert.DoesNotContain("Wnd_SelectGongs2", screen);
        }
    }

    [Fact]
    public void WegameTestsButtonsGetTheAchievementCallbackAndTheFiltersAnswer()
    {
        using (Game g = new Game("WegameTest"))
        {
            Assert.Equal("", g.Run("frames 1", "click 111", "click 222"));
            Assert.Contains("kRailEventAchievementPlayerAchievementReceived", g.Log);
            Assert.Contains("\nTrue", g.Log);
            Assert.Equal("", Game.Errors());
        }
    }

    [Fact]
    public void TheMapCommandListsADiscipleWhereAClickSelectsHim()
    {
        // The game is paused so the disciple cannot leave his cell between reading his position
        // and clicking it. The mouse is then put at the cell centre, half a unit past the integer
        // coordinates.
        using (Game g = Game.Enter("click Wnd_GameMain/pause"))
        {
            Npc npc = Game.Disciples()[0];
            int x, y;
            GridMgr.Inst.Key2P(npc.Key, out x, out y);
            Assert.Contains(npc.GetName() + " Npc (" + x + "," + y + ")", g.Run("map " + (x - 2) + " " + (y + 1) + " 3"));
            g.Run("mouse " + x + ".5 " + y + ".5", "press", "release");
            Assert.True(npc.IsSelected);
        }
    }

    [Fact]
    public void TheWheelZoomsTheMapCameraWithinSixToTwenty()
    {
        using (Game g = Game.Enter())
        {
            g.Run("scroll 3");
            Assert.Equal(7f, MapCamera.Instance.MainCamera.orthographicSize);
            // Thirty steps either way are more than the 14-unit span between the bounds, so each
            // call lands on a limit. Negative steps widen the view to 20, and positive ones narrow
            // it to 6.
            g.Run("scroll -30");
            Assert.Equal(20f, MapCamera.Instance.MainCamera.orthographicSize);
            g.Run("scroll 30");
            Assert.Equal(6f, MapCamera.Instance.MainCamera.orthographicSize);
        }
    }
}
