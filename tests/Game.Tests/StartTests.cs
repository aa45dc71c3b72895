/*
 * Drive a Game through its text commands from boot: the main menu, starting a new game, rolling
 * and rerolling the three disciples, and entering the world. Each test builds its own Game in a
 * using block so it is disposed afterwards. State is read from the text that Run("screen")
 * returns, picked apart with regular expressions, or from the game's singletons. Click paths name
 * a window and then its child widgets, separated by slashes.
 */
using System.Linq;
using System.Text.RegularExpressions;
using ObnoVo;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Takes the first quoted text after a time label in the screen dump, or an empty string when
    /// there is no such label.
    /// </summary>
    static string Hour(string screen)
    {
        return Regex.Match(screen, "time \"([^\"]*)\"").Groups[1].Value;
    }

    [Fact]
    public void BootShowsTheMainMenuWithTheFontFromSettings()
    {
        using (Game g = new Game())
        {
            string s = g.Run("screen");
            // The dump starts with the top window's name on its own line, and its children follow
            // indented by two spaces.
            Assert.StartsWith("Wnd_MainMenu\n", s);
            Assert.Contains("  newgame", s);
            Assert.Contains("  loadgame", s);
            Assert.Equal("SimHei", FairyGUI.UIConfig.defaultFont);
        }
    }

    [Fact]
    public void NewGameBuildsTheWorldAndRollsThreeDisciples()
    {
        using (Game g = new Game())
        {
            g.Run("click Wnd_MainMenu/newgame", "frames 40");
            Map map = World.Instance.map;
            Assert.Equal(GameMain.Instance.MapSize, map.Size);
            Assert.NotEmpty(ThingMgr.Instance.GetThingList(g_emThingType.Plant));
            string s = g.Run("screen");
            Assert.DoesNotContain("Wnd_MainMenu", s);
            Assert.Contains("Wnd_NpcGentrate", s);
            // Captures every line indented four spaces below the n67 line. Of these, only lines
            // with five leading spaces and a non-empty quoted text are counted, one per rolled
            // disciple.
            string slots = Regex.Match(s, "\n  n67\n((    .*\n)*)").Groups[1].Value;
            Assert.Equal(3, Regex.Matches(slots, "^     \"[^\"]+\"", RegexOptions.Multiline).Count);
        }
    }

    [Fact]
    public void RerollingADiscipleRollsANewOne()
    {
        using (Game g = new Game())
        {
            g.Run("click Wnd_MainMenu/newgame", "frames 40");
            // n32 holds the name of the disciple being shown. It must be non-empty before the
            // reroll, or the inequality below would prove nothing.
            string before = Regex.Match(g.Run("screen"), "    n32 \"([^\"]*)\"").Groups[1].Value;
            Assert.NotEqual("", before);
            g.Run("click Wnd_NpcGentrate/PropertyPanel/n48");
            string s = g.Run("screen");
            string after = Regex.Match(s, "    n32 \"([^\"]*)\"").Groups[1].Value;
            Assert.NotEqual(before, after);
            Assert.Contains("\"" + after + "\" [selected]", s);
        }
    }

    [Fact]
    public void EnteredWorldStepsTheClockAndPutsTheDisciplesToWork()
    {
        using (Game g = new Game())
        {
            // The message box has to be dismissed and two frames run before the clock is read, so
            // the start hour is taken inside the world.
            g.Run("click Wnd_MainMenu/newgame", "frames 40", "click Wnd_NpcGentrate/entergame", "click Wnd_Message/ok", "frames 2");
            string start = Hour(g.Run("screen"));
            Assert.Contains("08时", start);
            // 900 frames are expected to carry the clock from the 08 hour into the 09 hour.
            g.Run("frames 900");
            string s = g.Run("screen");
            Assert.Contains("09时", Hour(s));
            Npc[] npcs = Game.Disciples();
            Assert.Equal(3, npcs.Length);
            Assert.All(npcs, n => Assert.Contains(n.Name, s));
            Assert.Contains(npcs, n => n.JobEngine.CurJob != null);
        }
    }

    [Fact]
    public void AnExperienceIsTakenAndTakenBackAndAClanBringsOneMoreDisciple()
    {
        using (Game g = new Game())
        {
            g.Run("click Wnd_MainMenu/newgame", "frames 40");
            // n147 shows the points left. It is read before the toggling so it can be compared
            // once the experience is deselected again.
            string points = Regex.Match(g.Run("screen"), "      n147 \"([^\"]*)\"").Groups[1].Value;
            g.Run("click Wnd_NpcGentrate/PropertyPanel/n143/n149/务农");
            Assert.Contains("\"务农\" [selected]", g.Run("screen"));
            g.Run("click Wnd_NpcGentrate/PropertyPanel/n143/n149/务农");
            string s = g.Run("screen");
            Assert.DoesNotContain("\"务农\" [selected]", s);
            Assert.Contains("      n147 \"" + points + "\"", s);
            // Choosing the 族长 experience before entering is what brings the fourth disciple.
            g.Run("click Wnd_NpcGentrate/PropertyPanel/n143/n149/族长", "click Wnd_NpcGentrate/entergame", "click Wnd_Message/ok", "frames 2");
            Assert.Equal(4, Game.Disciples().Length);
        }
    }
}
