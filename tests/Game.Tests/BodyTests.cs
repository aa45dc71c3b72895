using System;
using System.Linq;
using ObnoVo;
using Xunit;

/// <summary>The disciples' bodies and minds: moods, modifiers, elixirs, breakage, corpses and health states.</summary>
public class BodyTests
{
    static Game Enter()
    {
        Game g = new Game();
        g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 35", "click Wnd_NpcGentrate/entergame", "frames 2", "click Wnd_Message/ok", "frames 2");
        return g;
    }

    static Npc[] Disciples()
    {
        return ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().ToArray();
    }

    static void Until(Game g, Func<bool> done, int max)
    {
        for (int n = 0; n < max && !done(); n += 100)
            g.Run("frames 100");
    }

    [Fact]
    public void MoodsStackByGroupAndTimeOut()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples()[0];
            NpcMoodMgr moods = npc.PropertyMgr.MoodData;
            npc.Needs.AddNeedValue(g_emNeedType.Food, -80);
            npc.Needs.AddNeedValue(g_emNeedType.Food, -15);
            Assert.Single(moods.MoodList["Hungry"]);
            for (int i = 0; i < 4; i++)
                npc.AddMood("RelationDeath", "x");
            Assert.Equal(3, moods.MoodList["RelationDeath"].Count);
            Assert.Equal(-15f - 7.5f - 3.75f, moods.MoodValueTol["RelationDeath"], 3);
            npc.AddMood("NoTool", "x");
            float t0 = World.Instance.TolSecond;
            Until(g, () => moods.MoodList["NoTool"].Count == 0, 20000);
            System.Console.Error.WriteLine("timeout after " + (World.Instance.TolSecond - t0));
            Assert.Empty(moods.MoodList["NoTool"]);
            Assert.Equal(3, moods.MoodList["RelationDeath"].Count);
            Assert.Empty(UnityEngine.Engine.Errors);
        }
    }
}
