using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class SectTests
{
    readonly ITestOutputHelper output;

    public SectTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    static Game Start()
    {
        Game g = new Game();
        g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/entergame", "frames 3", "click Wnd_Message/ok", "frames 5");
        return g;
    }

    [Fact]
    public void ExploreWorld()
    {
        using (Game g = Start())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            npc.PropertyMgr.Practice.Up2Disciple();
            g.Run("click Wnd_GameMain/school", "click Wnd_School/create", "text Wnd_Message/input 青云", "text Wnd_Message/input2 派", "click Wnd_Message/ok", "frames 2", "click Wnd_School/frame/n5");
            float t0 = World.Instance.TolSecond;
            string s = g.Run("click Wnd_GameMain/world", "frames 1", "click Wnd_World/map/", "frames 1", "screen", "click Wnd_World/exp", "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "frames 1", "screen", "click Wnd_World/close", "frames 10");
            output.WriteLine(s);
            output.WriteLine("t " + (World.Instance.TolSecond - t0) + " job " + npc.JobEngine.CurJob + " explors " + PlacesMgr.Instance.MapExplors.Count);
            g.Run("click Wnd_GameMain/speed3");
            for (int i = 0; i < 60; i++)
            {
                s = g.Run("frames 200");
                var d = PlacesMgr.Instance.MapExplors.FirstOrDefault();
                output.WriteLine(i + " t " + (World.Instance.TolSecond - t0) + " job " + npc.JobEngine.CurJob + " toil " + (npc.JobEngine.CurJob == null ? null : npc.JobEngine.CurJob.GetCurToil()) + " hide " + npc.IsHide + " pos " + npc.Pos + " " + (d == null ? "-" : d.Stage + " " + d.StageP + "/" + d.NeedTime) + " story " + Wnd_StorySelect.Instance.isShowing);
                if (Wnd_StorySelect.Instance.isShowing)
                {
                    output.WriteLine(g.Run("screen"));
                    g.Run("click Wnd_StorySelect/ok");
                }
            }
            output.WriteLine(string.Join("\n", Engine.Errors.Select(e => e.ToString()).Distinct()));
        }
    }

    [Fact(Skip = "x")]
    public void Explore()
    {
        using (Game g = Start())
        {
            output.WriteLine(g.Log);
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            npc.PropertyMgr.Practice.Up2Disciple();
            string s = g.Run("frames 2", "click Wnd_GameMain/school", "frames 2", "screen", "click Wnd_School/create", "frames 1", "screen",
                "text Wnd_Message/input 青云", "text Wnd_Message/input2 派", "click Wnd_Message/ok", "frames 5", "screen");
            output.WriteLine(s);
            s = g.Run("click Wnd_School/n136", "frames 1", "screen", "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "frames 2", "screen");
            output.WriteLine(s);
            SchoolMgr.Instance.BaseScore = 10000;
            s = g.Run("frames 1", "screen", "click Wnd_SelectCommon/list/0", "click Wnd_SelectCommon/ok", "frames 2", "screen");
            output.WriteLine(s);
            foreach (string c in new[] { "click Wnd_School/n133//n155", "text Wnd_Message/input 战堂", "click Wnd_Message/ok", "frames 2",
                "click Wnd_School/n133//n144", "click Wnd_SelectCommon/list/0", "click Wnd_SelectCommon/ok", "frames 2",
                "click Wnd_School/n133//n168", "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "frames 2" })
            {
                s = g.Run(c);
                var t = SchoolMgr.Instance.Tangs.FirstOrDefault();
                output.WriteLine("## " + c + " -> " + s + " tangs " + SchoolMgr.Instance.Tangs.Count + " " + (t == null ? "" : t.Name + " " + t.Mastery + " " + t.Master) + " msg " + (Wnd_Message.Instance.isShowing ? (Wnd_Message.Instance.contentPane.GetChild("msg").text) : ""));
            }
            output.WriteLine(string.Join("\n", Engine.Errors.Select(e => e.ToString())));
        }
    }
}
