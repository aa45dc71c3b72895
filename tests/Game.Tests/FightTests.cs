using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using UnityEngine;
using Xunit;

public class FightTests
{
    static List<Npc> Enter(Game g)
    {
        g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/entergame", "click Wnd_Message/ok", "frames 10");
        return World.Instance.map.Things.GetPlayerActiveNpcs();
    }

    /// <summary>A worker with full zhuji, promoted through the practice panel, feels the gong and becomes a disciple.</summary>
    static Npc Disciple(Game g, Npc npc)
    {
        npc.PropertyMgr.Practice.AddZhuJi(NpcPractice.ZhuJiMax);
        SchoolMgr.Instance.UnLockGong("Gong_Base", false);
        g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n149",
            "click Wnd_SelectGongs2/list/Gong_Base", "click Wnd_SelectGongs2/ok", "frames 600");
        return npc;
    }

    static string Job(Npc n)
    {
        return n.JobEngine.CurJob == null ? "-" : n.JobEngine.CurJob.GetType().Name;
    }

    [Fact]
    public void AnAttackedNpcLosesHealthAndDies()
    {
        using (Game g = new Game())
        {
            List<Npc> npcs = Enter(g);
            Npc npc = npcs[0], foe = npcs[1];
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release");
            Assert.Contains("攻击目标为非敌方单位", g.Run("screen"));
            g.Run("click Wnd_Message/ok", "frames 30");
            Assert.True(npc.FightBody.IsFighting);
            Assert.Equal("JobFighting", Job(npc));
            float hv = 1;
            for (int i = 0; i < 40 && !foe.IsDeath; i++)
            {
                g.Run("frames 10");
                Assert.True(foe.HealthValue <= hv);
                hv = foe.HealthValue;
            }
            Assert.True(foe.IsDeath);
            g.Run("frames 30");
            Assert.False(npc.FightBody.IsFighting);
        }
    }

    [Fact]
    public void TheFleeButtonEndsTheFightAndRunsAway()
    {
        using (Game g = new Game())
        {
            List<Npc> npcs = Enter(g);
            Npc npc = npcs[0], foe = npcs[1];
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release", "click Wnd_Message/ok", "frames 10");
            Assert.True(npc.FightBody.IsFighting);
            g.Run("click Wnd_GameMain/ThingInfo/atkleave", "frames 2");
            Assert.False(npc.FightBody.IsFighting);
            Assert.Equal("JobRunAway", Job(npc));
            Assert.True(npc.FightBody.RunAway > 0);
            g.Run("frames 60");
            Assert.False(foe.IsDeath);
        }
    }

    [Fact]
    public void APromotedWorkerBecomesADiscipleAndSpendsATreePoint()
    {
        using (Game g = new Game())
        {
            Npc npc = Disciple(g, Enter(g)[0]);
            Assert.Equal(g_emNpcRank.Disciple, npc.Rank);
            Assert.Equal("Gong_Base", npc.PropertyMgr.Practice.GongName);
            npc.PropertyMgr.Practice.AddTreeExp(100000);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n249");
            GComponent tree = Wnd_SkillTree.Instance.contentPane.GetChild("tree") as GComponent;
            GObject node = (tree.GetChildAt(0) as GComponent).GetChild("n144").asCom.GetChildAt(0);
            node.onClick.Call();
            g.Run("frames 1");
            Assert.Contains("吐纳", g.Run("screen"));
            g.Run("click Wnd_Message/ok");
            Assert.Contains("T_Base1", npc.PropertyMgr.Practice.LearnedTree);
            Assert.True(npc.PropertyMgr.Practice.TreeExp < 100000);
        }
    }

    [Fact]
    public void ABreakthroughEndsBySuccessOrFailure()
    {
        using (Game g = new Game())
        {
            Npc npc = Disciple(g, Enter(g)[0]);
            NpcPractice p = npc.PropertyMgr.Practice;
            p.AddPractice(p.CurStage.Value);
            Assert.True(p.TouchNeck);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice");
            string s = g.Run("screen");
            System.IO.File.WriteAllText("/tmp/fight/bn.txt", s);
            g.Run("click Wnd_NpcInfo/PracticePanel/n106/nick1/right");
            s = g.Run("screen");
            System.IO.File.AppendAllText("/tmp/fight/bn.txt", s);
            g.Run("click Wnd_BrokenNeck/n145", "frames 5");
            string log = "";
            for (int i = 0; i < 30 && (p.TouchNeck); i++)
            {
                g.Run("frames 30");
                log += World.Instance.TolSecond + " " + Job(npc) + " " + p.TouchNeck + " " + p.NeckIndex + " " + p.FailedCount + "\n";
            }
            System.IO.File.AppendAllText("/tmp/fight/bn.txt", log + string.Join("\n", Engine.Errors));
            Assert.False(p.TouchNeck);
            Assert.True(p.NeckIndex == 1 || p.FailedCount == 1);
        }
    }
}
