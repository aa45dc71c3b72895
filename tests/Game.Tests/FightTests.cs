using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.Fight;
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
            GObject node = ((tree.GetChildAt(0) as GComponent).GetChild("n144") as GComponent).GetChildAt(0);
            node.onClick.Call();
            g.Run("frames 1");
            Assert.Contains("吐纳", g.Run("screen"));
            g.Run("click Wnd_Message/ok");
            Assert.Contains("T_Base1", npc.PropertyMgr.Practice.LearnedTree);
            Assert.True(npc.PropertyMgr.Practice.TreeExp < 100000);
            Assert.Contains("习得[吐纳心得]", g.Run("screen"));
            g.Run("click Wnd_Message/ok", "click Wnd_SkillTree/frame/n5", "click Wnd_NpcInfo/frame/n5");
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
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n106/nick1/right");
            Assert.Contains("(" + npc.GetName() + ")通脉", g.Run("screen"));
            g.Run("click Wnd_BrokenNeck/n145");
            Assert.NotNull(npc.CheckCommandSingle("BrokenNeck", false));
            bool broke = false;
            for (int i = 0; i < 200 && p.TouchNeck; i++)
            {
                g.Run("frames 30");
                broke |= Job(npc) == "JobBrokenNeck";
            }
            Assert.True(broke);
            Assert.False(p.TouchNeck);
            Assert.True(p.NeckIndex == 1 || p.FailedCount == 1);
        }
    }

    [Fact]
    public void ARefinedFabaoFliesAtTheEnemyAnAttackBrings()
    {
        using (Game g = new Game())
        {
            List<Npc> npcs = Enter(g);
            Npc npc = Disciple(g, npcs[0]);
            Map map = World.Instance.map;
            ThingMgr.Instance.AddBuildingThing(npc.Key + 3, "FabaoFurnace", map, null, g_emThingDir.Down, g_emFightCamp.None, null, false).BuildFinish(false);
            ItemThing rock = ThingMgr.Instance.AddItemThing(0, "Item_GrayRock", map);
            map.DropItem(rock, npc.Key - 3, true, true, false);
            npc.AddLing(1000);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/炼宝", "mouse " + rock.Pos.x + " " + rock.Pos.y, "press", "release");
            Assert.NotNull(npc.CheckCommandSingle("RefiningFabao", false));
            ItemThing fa = null;
            bool refining = false;
            for (int i = 0; i < 40 && fa == null; i++)
            {
                g.Run("frames 60");
                refining |= Job(npc) == "JobRefiningFabao";
                fa = ThingMgr.Instance.GetThingList(g_emThingType.Item).Find(x => x.def.Name == "FightFaBao") as ItemThing;
            }
            Assert.True(refining);
            Assert.NotNull(fa);
            Assert.Equal(g_emItemLable.FightFabao, fa.def.Item.Lable);

            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/装备道具", "mouse " + fa.Pos.x + " " + fa.Pos.y, "press", "release");
            for (int i = 0; i < 10 && npc.Equip.GetEquip(g_emEquipType.AtkFabao) != fa; i++)
                g.Run("frames 60");
            Assert.Equal(fa, npc.Equip.GetEquip(g_emEquipType.AtkFabao));

            GameEventMgr.Instance.AddEvent(5001, World.Instance.TolSecond);
            g.Run("frames 2");
            Assert.Contains("一伙散修前来进犯", g.Run("screen"));
            Npc foe = map.Things.GetActiveNpcs().Find(n => n.Camp == g_emFightCamp.Enemy);
            Assert.NotNull(foe);
            g.Run("click Wnd_StorySelect/ok", "click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release");
            bool flew = false;
            for (int i = 0; i < 60 && foe.IsValid && foe.HealthValue == 1; i++)
            {
                g.Run("frames 30");
                FabaoBase fb = FightMgr.Instance.FabaoMgr.GetFaBao(npc.FightBody.FabaoID);
                flew |= fb != null && fb.State == g_emFaBaoState.Atk && fb.Target == foe.FightBody;
            }
            Assert.True(flew);
            Assert.True(foe.HealthValue < 1);
        }
    }

    [Fact]
    public void ExploreCharm()
    {
        using (Game g = new Game())
        {
            Npc npc = Disciple(g, Enter(g)[0]);
            Map map = World.Instance.map;
            ItemThing paper = ThingMgr.Instance.AddItemThing(0, "Item_FuPaper", map);
            map.DropItem(paper, npc.Key - 3, true, true, false);
            npc.AddLing(1000);
            string log = "";
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/画符", "mouse " + paper.Pos.x + " " + paper.Pos.y, "press", "release");
            log += g.Run("screen");
            log += g.Run("click Wnd_FuPatinter/n25/火符", "mouse 31 0", "press", "mouse 31 20", "mouse 31 40", "mouse 31 63", "release", "mouse 0 31", "press", "mouse 63 31", "release");
            log += g.Run("screen");
            log += g.Run("click Wnd_FuPatinter/n51");
            log += g.Run("screen");
            for (int i = 0; i < 30; i++)
            {
                g.Run("frames 60");
                log += World.Instance.TolSecond + " " + Job(npc) + " cmd " + (npc.CheckCommandSingle("PaintCharm", false) != null) + " fu " + ThingMgr.Instance.GetThingList(g_emThingType.Item).FindAll(x => x.def.Name == "Item_Fu").Count + "\n";
            }
            log += g.Log.Substring(System.Math.Max(0, g.Log.Length - 2000));
            log += "\nERR " + Engine.Errors.Count + "\n" + string.Join("\n", Engine.Errors);
            System.IO.File.WriteAllText("/tmp/fight/charm.txt", log);
        }
    }
}
