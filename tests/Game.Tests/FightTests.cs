/*
 * Drives fighting, practice and treasure play through the game's own command host, end to end.
 * Each test enters a fresh game with Game.Enter or the Game constructor, sends clicks, mouse moves
 * and frame advances through Game.Run or Game.Until, then reads the game's singletons and objects
 * directly to assert on the result. The helpers at the top pick the player's NPCs, promote one to
 * disciple through the practice panel and name the current job. Attacked, further down, waits for
 * a raider and a disciple to target each other. Game seeds Random with a fixed value and tests run
 * one at a time, so each starts from the same state. Waits are bounded by a loop count or a frame
 * maximum, so a slow game fails an assertion rather than hanging.
 */
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using ObnoVo;
using ObnoVo.Fight;
using UnityEngine;
using Xunit;

public class FightTests
{
    /// <summary>
    /// The player's active NPCs on the current map; several tests take the first and second
    /// entries, so a new game must offer at least two.
    /// </summary>
    static List<Npc> Npcs()
    {
        return World.Instance.map.Things.GetPlayerActiveNpcs();
    }

    /// <summary>A worker with full zhuji, promoted through the practice panel, feels the gong and becomes a disciple.</summary>
    static Npc Disciple(Game g, Npc npc)
    {
        // Zhuji is filled to NpcPractice.ZhuJiMax and Gong_Base unlocked before the clicks, so the
        // promotion button and the gong list have something to act on; the trailing 600 frames
        // give the promotion time to complete before callers read Rank or GongName.
        npc.PropertyMgr.Practice.AddZhuJi(NpcPractice.ZhuJiMax);
        SchoolMgr.Instance.UnLockGong("Gong_Base", false);
        g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n149",
            "click Wnd_SelectGongs2/list/Gong_Base", "click Wnd_SelectGongs2/ok", "frames 600");
        return npc;
    }

    static string Job(Npc n)
    {
        // Yields the class name of the current job, or "-" when none runs, so tests compare
        // against names such as "JobFighting"; renaming a job class breaks those string checks.
        return n.JobEngine.CurJob == null ? "-" : n.JobEngine.CurJob.GetType().Name;
    }

    [Fact]
    public void AnAttackedNpcLosesHealthAndDies()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> npcs = Npcs();
            Npc npc = npcs[0], foe = npcs[1];
            // Selecting the NPC, pressing attack and clicking the foe's position orders an attack
            // on a fellow player NPC, which the game answers with a message whose text is checked
            // next.
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release");
            Assert.Contains("攻击目标为非敌方单位", g.Run("screen"));
            // Confirming the message starts the fight; 30 frames let the fight state and the
            // fighting job take hold.
            g.Run("click Wnd_Message/ok", "frames 30");
            Assert.True(npc.FightBody.IsFighting);
            Assert.Equal("JobFighting", Job(npc));
            // Health is read as a fraction of full, so sampling starts from 1; the loop polls
            // every 10 frames for at most 400 frames and stops as soon as the foe dies.
            float hv = 1;
            for (int i = 0; i < 40 && !foe.IsDeath; i++)
            {
                g.Run("frames 10");
                // Wounds heal a little between the blows.
                Assert.True(foe.HealthValue <= hv + 0.05f);
                hv = foe.HealthValue;
            }
            // If the 40 rounds run out before the foe dies, this fails instead of the test waiting
            // on.
            Assert.True(foe.IsDeath);
            // Thirty more frames let the attacker notice the dead target and leave the fight
            // state.
            g.Run("frames 30");
            Assert.False(npc.FightBody.IsFighting);
        }
    }

    [Fact]
    public void TheFleeButtonEndsTheFightAndRunsAway()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> npcs = Npcs();
            Npc npc = npcs[0], foe = npcs[1];
            // The same attack order as in the previous test, confirmed in one batch; 10 frames
            // suffice here because only IsFighting is checked before fleeing.
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release", "click Wnd_Message/ok", "frames 10");
            Assert.True(npc.FightBody.IsFighting);
            // Flee is pressed mid-fight: within 2 frames the fight state must end, the job must
            // switch to running away and the RunAway counter must be above zero.
            g.Run("click Wnd_GameMain/ThingInfo/atkleave", "frames 2");
            Assert.False(npc.FightBody.IsFighting);
            Assert.Equal("JobRunAway", Job(npc));
            Assert.True(npc.FightBody.RunAway > 0);
            // After a further 60 frames the foe must still be alive, showing the flight stopped
            // the blows.
            g.Run("frames 60");
            Assert.False(foe.IsDeath);
        }
    }

    [Fact]
    public void APromotedWorkerBecomesADiscipleAndSpendsATreePoint()
    {
        using (Game g = Game.Enter())
        {
            // Promotion goes through the UI helper, so rank and gong are the ones the practice
            // panel sets.
            Npc npc = Disciple(g, Npcs()[0]);
            Assert.Equal(g_emNpcRank.Disciple, npc.Rank);
            Assert.Equal("Gong_Base", npc.PropertyMgr.Practice.GongName);
            // n249 on the practice panel opens the skill tree window read below.
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n249");
            GComponent tree = Wnd_SkillTree.Instance.contentPane.GetChild("tree") as GComponent;
            // The node is the first child of n144 inside the tree's first child; this path follows
            // the window's layout, so a change to that layout moves the target.
            GObject node = ((tree.GetChildAt(0) as GComponent).GetChild("n144") as GComponent).GetChildAt(0);
            // Clicked with no tree experience, the node must not be learned and no message window
            // may appear.
            node.onClick.Call();
            Assert.False(Wnd_Message.Instance.isShowing);
            // The node is clicked again after adding 100000 tree experience and waiting 30 frames;
            // learning must then take part of that amount, as the TreeExp check below shows.
            npc.PropertyMgr.Practice.AddTreeExp(100000);
            g.Run("frames 30");
            node.onClick.Call();
            g.Run("frames 1");
            // The first message names the node and is confirmed; only then is T_Base1 in
            // LearnedTree, and a second message announces what was learned.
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
        using (Game g = Game.Enter())
        {
            Npc npc = Disciple(g, Npcs()[0]);
            NpcPractice p = npc.PropertyMgr.Practice;
            // Adding exactly the current stage's Value brings practice to the stage's limit, which
            // sets TouchNeck and lets the breakthrough control act.
            p.AddPractice(p.CurStage.Value);
            Assert.True(p.TouchNeck);
            // n106/nick1/right is the breakthrough control on the practice panel; the window it
            // opens names the disciple, as the next assertion checks.
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n106/nick1/right");
            Assert.Contains("(" + npc.GetName() + ")通脉", g.Run("screen"));
            // n145 confirms the breakthrough, which must leave a BrokenNeck command pending for
            // the disciple.
            g.Run("click Wnd_BrokenNeck/n145");
            Assert.NotNull(npc.CheckCommandSingle("BrokenNeck", false));
            bool broke = false;
            // Up to 200 rounds of 30 frames while the neck is still touched; broke latches once
            // the breakthrough job is seen, since that job may have ended by the time the loop
            // exits.
            for (int i = 0; i < 200 && p.TouchNeck; i++)
            {
                g.Run("frames 30");
                broke |= Job(npc) == "JobBrokenNeck";
            }
            Assert.True(broke);
            Assert.False(p.TouchNeck);
            // Either outcome passes: a success moves NeckIndex to 1, a failure raises FailedCount
            // to 1.
            Assert.True(p.NeckIndex == 1 || p.FailedCount == 1);
        }
    }

    [Fact]
    public void ARefinedFabaoFliesAtTheEnemyAnAttackBringsAndComesBackFromASave()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> npcs = Npcs();
            Npc npc = Disciple(g, npcs[0]);
            Map map = World.Instance.map;
            // The furnace is added already built and the gray rock dropped at keys three after and
            // three before the disciple's own; 1000 ling is given before refining is ordered.
            ThingMgr.Instance.AddBuildingThing(npc.Key + 3, "FabaoFurnace", map, null, g_emThingDir.Down, g_emFightCamp.None, null, false).BuildFinish(false);
            ItemThing rock = ThingMgr.Instance.AddItemThing(0, "Item_GrayRock", map);
            map.DropItem(rock, npc.Key - 3, true, true, false);
            npc.AddLing(1000);
            // The 炼宝 command button followed by a click on the rock orders the refining, checked
            // by the pending RefiningFabao command.
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/炼宝", "mouse " + rock.Pos.x + " " + rock.Pos.y, "press", "release");
            Assert.NotNull(npc.CheckCommandSingle("RefiningFabao", false));
            ItemThing fa = null;
            bool refining = false;
            // Polls every 60 frames, up to 40 times, for an item named FightFaBao; refining
            // latches if the refining job was seen on any poll.
            for (int i = 0; i < 40 && fa == null; i++)
            {
                g.Run("frames 60");
                refining |= Job(npc) == "JobRefiningFabao";
                fa = ThingMgr.Instance.GetThingList(g_emThingType.Item).Find(x => x.def.Name == "FightFaBao") as ItemThing;
            }
            Assert.True(refining);
            Assert.NotNull(fa);
            Assert.Equal(g_emItemLable.FightFabao, fa.def.Item.Lable);
            // a gray rock makes a low treasure; the top rate needs a source near it and a lucky roll
            Assert.True(fa.Rate < 12);

            // Equipping goes through the 装备道具 command and a click on the new treasure; the loop
            // waits up to 600 frames for the AtkFabao slot to hold it.
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/装备道具", "mouse " + fa.Pos.x + " " + fa.Pos.y, "press", "release");
            for (int i = 0; i < 10 && npc.Equip.GetEquip(g_emEquipType.AtkFabao) != fa; i++)
                g.Run("frames 60");
            Assert.Equal(fa, npc.Equip.GetEquip(g_emEquipType.AtkFabao));

            // Event 5001 is scheduled for the current game second, so two frames bring its story
            // window and an enemy-camp NPC onto the map.
            GameEventMgr.Instance.AddEvent(5001, World.Instance.TolSecond);
            g.Run("frames 2");
            Assert.Contains("一伙散修前来进犯", g.Run("screen"));
            // The first enemy-camp NPC on the map becomes the attack target.
            Npc foe = map.Things.GetActiveNpcs().Find(n => n.Camp == g_emFightCamp.Enemy);
            Assert.NotNull(foe);
            g.Run("click Wnd_StorySelect/ok", "click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release");
            bool flew = false;
            // Runs while the foe is valid and still at full health, up to 60 rounds of 30 frames;
            // flew records any round in which the disciple's treasure was in the attack state
            // aimed at this foe.
            for (int i = 0; i < 60 && foe.IsValid && foe.HealthValue == 1; i++)
            {
                g.Run("frames 30");
                FabaoBase fb = FightMgr.Instance.FabaoMgr.GetFaBao(npc.FightBody.FabaoID);
                flew |= fb != null && fb.State == g_emFaBaoState.Atk && fb.Target == foe.FightBody;
            }
            Assert.True(flew);
            Assert.True(foe.HealthValue < 1);

            // saved while it flies, it comes back from the menu with its owner, item and power
            int id = npc.FightBody.FabaoID;
            // The treasure's ID and attack power are read before saving, so the loaded game can be
            // compared with them.
            float power = fa.Fabao.GetProperty(g_emFaBaoP.AttackPower);
            string name = "FightTests_Fabao";
            try
            {
                // The save is written under a test name, the menu opened, its message answered and
                // the same save loaded; one frame then lets the load settle.
                g.Run("click Wnd_GameMain/save", "text Wnd_Save/input " + name, "click Wnd_Save/n3", "click Wnd_Save/frame/n5", "click Wnd_GameMain/menu", "click Wnd_Message/ok",
                    "click Wnd_MainMenu/loadgame", "click Wnd_MainMenu/saves/" + name, "frames 1");
                FabaoBase fb = FightMgr.Instance.FabaoMgr.GetFaBao(id);
                Assert.Equal(npc.ID, fb.Owner.ID);
                Assert.Equal(fa.ID, fb.FromItem.ID);
                Assert.Equal(power, fb.FromItem.Fabao.GetProperty(g_emFaBaoP.AttackPower));
                // The disciple is looked up again by ID, so the FabaoID read comes from the loaded
                // state and not the old reference.
                Assert.Equal(id, (ThingMgr.Instance.FindThingByID(npc.ID) as Npc).FightBody.FabaoID);
            }
            finally
            {
                // Deleting in finally removes the save file even when an assertion fails.
                System.IO.File.Delete(MainManager.SavePath(name));
            }
        }
    }

    [Fact]
    public void ACharmDrawnLikeItsTemplateIsPaintedAtFullValue()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Disciple(g, Npcs()[0]);
            Map map = World.Instance.map;
            ItemThing paper = ThingMgr.Instance.AddItemThing(0, "Item_FuPaper", map);
            // The charm paper lies three keys before the disciple, and 1000 ling is given before
            // the 画符 command opens the painting window.
            map.DropItem(paper, npc.Key - 3, true, true, false);
            npc.AddLing(1000);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/cmdbnts/画符", "mouse " + paper.Pos.x + " " + paper.Pos.y, "press", "release");
            Assert.Contains("Wnd_FuPatinter", g.Run("screen"));
            // the template of Fu_Fire is a cross through the middle of the canvas
            g.Run("click Wnd_FuPatinter/n25/火符", "mouse 31 0", "press", "mouse 31 63", "release", "mouse 0 31", "press", "mouse 63 31", "release", "click Wnd_FuPatinter/n51");
            Assert.DoesNotContain("Wnd_FuPatinter", g.Run("screen"));
            // The log line carries the score the game printed for the drawing; Value=1 is what the
            // test expects for strokes matching the template.
            Assert.Contains("BuryingPoint Fu: Name=Fu_Fire,Value=1", g.Log);
            bool painting = false;
            // Waits in 60-frame steps, up to 30 of them, while the PaintCharm command is still
            // pending.
            for (int i = 0; i < 30 && npc.CheckCommandSingle("PaintCharm", false) != null; i++)
            {
                g.Run("frames 60");
                painting |= Job(npc) == "JobPaintCharm";
            }
            Assert.True(painting);
            // The paper is used up, and the finished charm lies loose rather than in a bag, as
            // InWhoseBag 0 shows.
            Assert.False(paper.IsValid);
            ItemThing fu = ThingMgr.Instance.GetThingList(g_emThingType.Item).Find(x => x.def.Name == "Item_Fu") as ItemThing;
            Assert.Equal("火符", fu.GetName());
            Assert.Equal(0, fu.InWhoseBag);
        }
    }

    [Fact]
    public void AFireBallFromTheTreeIsCastInAFightAndCoolsDown()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> npcs = Npcs();
            Npc npc = Disciple(g, npcs[0]), foe = npcs[1];
            // Tree experience and ling are added up front, so neither learning the nodes nor
            // casting lacks them.
            npc.PropertyMgr.Practice.AddTreeExp(100000);
            npc.AddLing(1000);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n249");
            GComponent tree = Wnd_SkillTree.Instance.contentPane.GetChild("tree") as GComponent;
            // The first two nodes under n144 are learned in order; each click is followed by a
            // frame and two message confirmations, one for the prompt and one for its result.
            for (int index = 0; index < 2; index++)
            {
                (((tree.GetChildAt(0) as GComponent).GetChild("n144") as GComponent).GetChildAt(index)).onClick.Call();
                g.Run("frames 1", "click Wnd_Message/ok", "click Wnd_Message/ok");
            }
            g.Run("click Wnd_SkillTree/frame/n5", "click Wnd_NpcInfo/frame/n5");
            // Learning the second node adds FireBall to the fight body's skills.
            Assert.Contains("T_Base2", npc.PropertyMgr.Practice.LearnedTree);
            Assert.True(npc.FightBody.Skills.ContainsKey("FireBall"));

            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release", "click Wnd_Message/ok", "frames 5");
            Assert.True(npc.FightBody.IsFighting);
            float ling = npc.LingV;
            GObject fire = ((Wnd_GameMain.Instance.contentPane.GetChild("ThingInfo") as GComponent).GetChild("magicbnts") as GComponent).GetChildren().First(b => b.text == "火球术");
            // The tooltip must state a cost of 50 ling and a 5.0 second interval.
            Assert.Contains("消耗灵气：50点\n施法间隔：5.0秒", fire.tooltips);
            // Clicking the magic button queues the cast as WaitCast instead of casting at once.
            g.Run("click Wnd_GameMain/ThingInfo/magicbnts/火球术");
            Assert.Equal("FireBall", npc.FightBody.WaitCast.Skill);
            // Waits while the skill's entry is below zero, up to 40 rounds of 10 frames; a
            // positive entry afterwards is taken as the cast having happened.
            for (int i = 0; i < 40 && npc.FightBody.Skills["FireBall"] < 0; i++)
                g.Run("frames 10");
            float cast = npc.FightBody.Skills["FireBall"];
            Assert.True(cast > 0);
            // The cast spent ling, and CheckSkillCast refusing a second FireBall shows the
            // interval is running.
            Assert.True(npc.LingV < ling);
            Assert.False(npc.FightBody.CheckSkillCast(new ObnoVo.Fight.SkillCastData() { Skill = "FireBall" }));
            // Twenty more frames let the fireball land; the foe's damage parts must then hold a
            // wound tagged with the caster's name and the spell.
            g.Run("frames 20");
            Assert.Contains(foe.PropertyMgr.BodyData.DamageParts, p => p.Damages.Exists(d => d.From == npc.GetName() + "释放的火球术"));
        }
    }

    [Fact]
    public void ThePracticeModesRaiseTheStageOrTheTreeValue()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Disciple(g, Npcs()[0]);
            NpcPractice p = npc.PropertyMgr.Practice;
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName());
            // n47 is the list of practice mode buttons; its children are indexed by
            // g_emPracticeBehaviourKind, so casting Practice to int picks that mode's button.
            GList modes = (Wnd_GameMain.Instance.contentPane.GetChild("ThingInfo") as GComponent).GetChild("n47") as GList;
            modes.GetChildAt((int)g_emPracticeBehaviourKind.Practice).onClick.Call();
            // Polls every 60 frames, up to 40 times, until the stage value rises from zero.
            for (int i = 0; i < 40 && p.StageValue == 0; i++)
                g.Run("frames 60");
            Assert.Equal("JobPractice", Job(npc));
            Assert.True(p.StageValue > 0);
            // at the stage's neck he practises his skills instead
            p.AddPractice(p.CurStage.Value);
            float stage = p.StageValue, tree = p.TreeExp;
            // Waits up to 6000 frames, in steps of 60, for tree experience to grow, then checks
            // that the stage value stayed where the neck left it.
            g.Until(() => p.TreeExp > tree, 6000, 60);
            Assert.Equal("JobPracticeSkill", Job(npc));
            Assert.True(p.TreeExp > tree);
            Assert.Equal(stage, p.StageValue);
            // the third button, [心境], calms his mind
            modes.GetChildAt(2).onClick.Call();
            // After the calm mode is chosen, the disciple must drop to JobFree within 600 frames,
            // and his MindState need must rise over the next 300.
            g.Until(() => Job(npc) == "JobFree", 600, 30);
            Assert.Equal(g_emPracticeBehaviourKind.Quiet, p.BehaviourKind);
            float mind = npc.Needs.GetNeed(g_emNeedType.MindState).Value;
            g.Run("frames 300");
            Assert.True(npc.Needs.GetNeed(g_emNeedType.MindState).Value > mind);
        }
    }

    [Fact]
    public void AWorkerOrderedToAttackADownedNpcKillsIt()
    {
        using (Game g = Game.Enter())
        {
            List<Npc> npcs = Npcs();
            Npc npc = npcs[0], foe = npcs[1];
            // Downing the foe directly leaves it unable to act, so the attack order should become
            // a kill job rather than a fight.
            foe.AddHealthState(g_emNpcHealthState.Downed);
            Assert.False(foe.CanDoAction);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/atk", "mouse " + foe.Pos.x + " " + foe.Pos.y, "press", "release", "click Wnd_Message/ok", "frames 5");
            // JobKill with IsFighting false tells finishing off a downed NPC apart from combat.
            Assert.Equal("JobKill", Job(npc));
            Assert.False(npc.FightBody.IsFighting);
            // Up to 30 rounds of 30 frames for the kill; LastHit must then hold the attacker's ID.
            for (int i = 0; i < 30 && !foe.IsDeath; i++)
                g.Run("frames 30");
            Assert.True(foe.IsDeath);
            Assert.Equal(npc.ID, foe.FightBody.LastHit);
        }
    }

    [Fact]
    public void TwoPrototypeFabaosStrikeAndKnockEachOtherBack()
    {
        // Starts the host with the FaBao behaviour instead of the menu; that scene already holds
        // the FaBao found next.
        using (Game g = new Game("FaBao"))
        {
            FaBao a = Object.FindObjectOfType<FaBao>();
            // A second FaBao is created 8 units along x; both get one shared owner object, aim at
            // each other and are set to attack.
            FaBao b = Engine.CreateSceneObject("FaBao2", typeof(FaBao)).GetComponent<FaBao>();
            b.Owner = a.Owner = new GameObject("Owner");
            b.transform.position = new Vector3(8, 0, 0);
            a.Target = b;
            b.Target = a;
            a.State = b.State = emFaBaoState.Atk;
            bool knocked = false;
            // Checks each frame, for up to 120 frames, whether both have entered KnockBack.
            for (int i = 0; i < 120 && !knocked; i++)
            {
                g.Run("frames 1");
                knocked = a.State == emFaBaoState.KnockBack && b.State == emFaBaoState.KnockBack;
            }
            Assert.True(knocked);
            // Sixty frames later the first treasure must be waiting to attack again, with the two
            // more than one unit apart, as sqrMagnitude above 1 means.
            g.Run("frames 60");
            Assert.Equal(emFaBaoState.WaitAtk, a.State);
            Assert.True((a.transform.position - b.transform.position).sqrMagnitude > 1);
        }
    }

    /// <summary>Frames until the attacker fights a disciple who fights back; that disciple, or null.</summary>
    static Npc Attacked(Game g, Npc foe)
    {
        Npc npc = null;
        // Steps one frame at a time, up to 3000, until a player NPC and the foe target each other
        // with that NPC in JobFighting, or the foe is dead; the lambda assigns npc as it tests, so
        // the last search result is returned, null if none matched.
        g.Until(() => (npc = Npcs().Find(n => n.FightBody.Target == foe && foe.FightBody.Target == n && Job(n) == "JobFighting")) != null || foe.IsDeath, 3000, 1);
        return npc;
    }

    [Fact]
    public void RaidersAnAttackBringsStrikeADiscipleWhoFightsBackUntilOneFalls()
    {
        using (Game g = Game.Enter())
        {
            // Event 5001 set for the current second brings the raiders within two frames, as the
            // story text confirms.
            GameEventMgr.Instance.AddEvent(5001, World.Instance.TolSecond);
            g.Run("frames 2");
            Assert.Contains("一伙散修前来进犯", g.Run("screen"));
            g.Run("click Wnd_StorySelect/ok");
            Npc foe = World.Instance.map.Things.GetActiveNpcs().Find(n => n.Camp == g_emFightCamp.Enemy);
            // The raider is marked as an attacker both on its fight body and in its enemy type,
            // and five frames later it must already be fighting.
            Assert.True(foe.FightBody.IsAttacker);
            Assert.Equal(g_emEnemyType.Attacker, foe.EnemyType);
            g.Run("frames 5");
            Assert.Equal("JobFighting", Job(foe));
            Npc npc = Attacked(g, foe);
            Assert.NotNull(npc);
            // Up to 3000 frames for the fight to end either way: the raider dead or the disciple
            // unable to act.
            g.Until(() => foe.IsDeath || !npc.CanDoAction, 3000);
            Assert.True(foe.IsDeath || !npc.CanDoAction);
            // Game.Errors joins any exceptions caught during the frames, so a failure prints them.
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    [Fact]
    public void AnAttackerWhoseTimeIsOverRobsAndLeavesUnlessADiscipleComesNear()
    {
        using (Game g = Game.Enter())
        {
            GameEventMgr.Instance.AddEvent(5001, World.Instance.TolSecond);
            g.Run("frames 1", "click Wnd_StorySelect/ok");
            Npc foe = World.Instance.map.Things.GetActiveNpcs().Find(n => n.Camp == g_emFightCamp.Enemy);
            // Setting AttackTime to 0 and interrupting the fight ends the raider's time; 30 frames
            // later it must be leaving the map.
            foe.FightBody.AttackTime = 0;
            foe.FightBody.InterruptFight();
            g.Run("frames 30");
            Assert.Equal("JobLeaveMap", Job(foe));
            Npc npc = Npcs()[0];
            // The first player NPC is put on the first grid within 3 of the raider where he may
            // stand, and the raider must then turn to fight him.
            npc.SetPostion(GridMgr.Inst.GetAroundGrid(foe.Key, 3).Find(k => npc.CheckKeyStayOK(k)));
            Assert.NotNull(Attacked(g, foe));
        }
    }

    [Fact]
    public void ADiscipleLowOnPracticeFoodEatsTheLingFoodNearby()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Disciple(g, Npcs()[0]);
            Map map = World.Instance.map;
            // One portion of ling food is dropped on the disciple's own key.
            ItemThing food = map.DropItems("Item_LingFood", null, 1, npc.Key)[0];
            // Adds the difference to 5, leaving the practice need at exactly 5; a need at 80, for
            // example, gets -75.
            npc.Needs.AddNeedValue(g_emNeedType.Practice, 5 - npc.Needs.GetNeedValue(g_emNeedType.Practice));
            // The PracticeFood command must then be pending, with its WorkParam0 equal to 2.
            Assert.Equal(2, (int)npc.CheckCommandSingle("PracticeFood", false).WorkParam0);
            bool eating = false;
            // eating latches on any step where the eating job is seen, and the wait ends only once
            // the food is also gone; up to 3000 frames in steps of 10.
            g.Until(() => (eating |= Job(npc) == "JobEatPracticeFood") && !food.IsValid, 3000, 10);
            Assert.True(eating);
            Assert.False(food.IsValid);
            // Eating must lift the practice need above 50.
            Assert.True(npc.Needs.GetNeedValue(g_emNeedType.Practice) > 50);
        }
    }

    [Fact]
    public void TheGodBeastAnEventBringsHasTheBasePropertiesItsParentRaceGivesIt()
    {
        using (Game g = Game.Enter())
        {
            // TriggerEvent fires event 9008 at once and must report true; the beast it brings is
            // found by race name.
            Assert.True(GameEventMgr.Instance.TriggerEvent(9008));
            Npc beast = World.Instance.map.Things.GetActiveNpcs().Find(n => n.Race.Name == "GodMonster");
            // The race names Wolf as its parent, and the speed, vision and age values checked are
            // expected to come from that inheritance.
            Assert.Equal("Wolf", beast.Race.Parent);
            Assert.Equal(g_emNpcRaceType.Animal, beast.Race.RaceType);
            Assert.Equal(4f, beast.PropertyMgr.GetProperty("MoveSpeed", false));
            Assert.Equal(10f, beast.PropertyMgr.GetProperty("VisionRadius", false));
            Assert.Equal(500f, beast.MaxAge);
            Assert.True(beast.Age < beast.MaxAge);
        }
    }

    static float Score(Npc n)
    {
        NpcPropertyMgr p = n.PropertyMgr;
        // Sums five attributes and adds half of 50 minus the age, so youth raises the score: age
        // 30 adds 10, age 70 subtracts 10.
        return p.Perception + p.Physique + p.Charisma + p.Intelligence + p.Luck + (50f - n.Age) / 2f;
    }

    [Fact]
    public void AStrongerAttackBringsMoreOrStrongerRaidersOfTheAttackingSchool()
    {
        using (Game g = Game.Enter())
        {
            Map map = World.Instance.map;
            // The first call's last argument, 7, is checked below as every raider's school; its
            // third argument is 0.
            Assert.True(map.AddEnemyAtSide("Human", g_emThingDir.Left, 0, g_emNpcRichLable.Normal, 60, 300, 0, 7));
            List<Npc> weak = map.Things.GetActiveNpcs().FindAll(n => n.Camp == g_emFightCamp.Enemy);
            // Exactly three raiders must arrive from this call.
            Assert.Equal(3, weak.Count);
            Assert.All(weak, n => Assert.Equal(7, n.GetSchoolID()));
            // The second call passes 10 as its third argument and changes two later ones; the
            // first enemy not in the earlier group is compared against that group's best.
            Assert.True(map.AddEnemyAtSide("Human", g_emThingDir.Left, 10, g_emNpcRichLable.Normal, 60, 100, 0, 0));
            Npc strong = map.Things.GetActiveNpcs().Find(n => n.Camp == g_emFightCamp.Enemy && !weak.Contains(n));
            // weak.Max(Score) applies Score to each earlier raider and keeps the highest.
            Assert.True(Score(strong) > weak.Max(Score));
        }
    }

    [Fact]
    public void AGoldenCoreBreakthroughGivesTheCoreItsGrade()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            NpcPractice p = npc.PropertyMgr.Practice;
            // Promotion is done inline here, with the same steps as the Disciple helper.
            p.AddZhuJi(NpcPractice.ZhuJiMax);
            SchoolMgr.Instance.UnLockGong("Gong_Base", false);
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n149",
                "click Wnd_SelectGongs2/list/Gong_Base", "click Wnd_SelectGongs2/ok", "frames 600");
            // Stage index 2 with zero progress sets the stage whose breakthrough window the
            // assertion below expects to show 结丹.
            p.StageIndex = 2;
            p.StageValue = 0;
            string shown = null;
            // Up to six attempts, stopping once DaoHang is no longer 0; each fills the stage,
            // refills ling to MaxLing and runs the breakthrough again, so a failed attempt is
            // retried.
            for (int n = 0; n < 6 && p.DaoHang == 0; n++)
            {
                p.AddPractice(p.CurStage.Value);
                npc.AddLing(npc.MaxLing);
                Assert.True(p.TouchNeck);
                g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n106/nick1/right");
                Assert.Contains("结丹", g.Run("screen"));
                g.Run("frames 1", "click Wnd_BrokenNeck/n145", "frames 1");
                // The place is the first neighbour grid the disciple may stand on; the mouse moves
                // to its centre before the screen is read, so shown holds the grade the window
                // offers for that spot.
                int[] at = GridMgr.Inst.Key2P(GridMgr.Inst.GetNeighbor(npc.Key).First(k => npc.CheckKeyStayOK(k)));
                shown = g.Run("mouse " + (at[0] + 0.5f) + " " + (at[1] + 0.5f), "frames 2", "screen");
                // Pressing picks the spot and the message is confirmed; the BrokenNeck command
                // must then be pending, and the wait allows up to 6000 frames for TouchNeck to
                // clear.
                g.Run("press", "release", "frames 2", "click Wnd_Message/ok", "frames 1");
                Assert.NotNull(npc.CheckCommandSingle("BrokenNeck", false));
                g.Until(() => !p.TouchNeck, 6000, 30);
            }
            // The grade must lie from 1 to 9, GoldLing must be positive, and the practice panel
            // must show the grade written with Num2BigString.
            Assert.InRange(p.GoldLevel, 1, 9);
            // the grade the window showed for the chosen place
            Assert.Contains("n153 \"" + GameUlt.Num2Chinese(p.GoldLevel) + "品\"", shown);
            Assert.True(p.GoldLing > 0);
            Assert.Contains(p.GoldLevel.Num2BigString() + "品", g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "screen"));
        }
    }
}
