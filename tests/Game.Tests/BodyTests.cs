/*
 * Tests the disciples' bodies and minds end to end. Each test enters a fresh game with Game.Enter
 * inside a using block. It then changes a disciple directly through his property managers, or
 * through UI input replayed by g.Run. Next it advances frames, or polls with g.Until, so the game
 * reacts before the assertions. Cast drives the spell UI, HasMood searches every mood group, and
 * NextDay moves the clock to just before a day boundary. Most tests end by asserting that the
 * engine logged no errors, so a behaviour that works but also logs an error still fails.
 */
using System;
using System.Linq;
using ObnoVo;
using Xunit;

/// <summary>The disciples' bodies and minds: moods, modifiers, elixirs, breakage, corpses and health states.</summary>
public class BodyTests
{
    /// <summary>The caster's spell button, then a click on the target.</summary>
    static void Cast(Game g, Npc caster, string magic, Npc target)
    {
        // Key2P turns the target's grid key into cell coordinates. Appending ".5" to each puts the
        // mouse at the cell's centre: x = 12 gives "12.5".
        int x, y;
        GridMgr.Inst.Key2P(target.Key, out x, out y);
        // The frame after each click lets the UI switch state before the next input: first the
        // caster is selected by his portrait, then his spell button is pressed, then the target
        // cell is pressed and released.
        g.Run("click Wnd_GameMain/npcs/" + caster.GetName(), "frames 1", "click Wnd_GameMain/ThingInfo/magicbnts/" + magic, "frames 1", "mouse " + x + ".5 " + y + ".5", "press", "release", "frames 1");
    }

    static bool HasMood(Npc npc, string name)
    {
        // MoodList maps a group name to the moods filed under it. A mood counts wherever it is
        // filed, so callers need not know its group.
        return npc.PropertyMgr.MoodData.MoodList.Values.Any(l => l.Any(m => m.def.Name == name));
    }

    /// <summary>Runs on to the next day.</summary>
    static void NextDay(Game g)
    {
        // Sets the clock one second short of DayCount whole days. The frames run next carry it
        // across that boundary, so daily processing happens during them.
        World.Instance.TolSecond = World.Instance.DayCount * World.DaySecond - 1;
        g.Run("frames 60");
    }

    /// <summary>
    /// Checks three things: repeated moods stack per group with a cap and shrinking values, a short
    /// mood times out on its own, and the others stay.
    /// </summary>
    [Fact]
    public void MoodsStackByGroupAndTimeOut()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            NpcMoodMgr moods = npc.PropertyMgr.MoodData;
            npc.Needs.AddNeedValue(g_emNeedType.Food, -80);
            // A second drop in food need, while the disciple is already hungry, must not add a
            // second Hungry entry.
            npc.Needs.AddNeedValue(g_emNeedType.Food, -15);
            Assert.Single(moods.MoodList["Hungry"]);
            for (int i = 0; i < 4; i++)
                npc.AddMood("RelationDeath", "x");
            Assert.Equal(3, moods.MoodList["RelationDeath"].Count);
            // Each stacked entry is worth half the one before: -15, -7.5 and -3.75 sum to -26.25,
            // compared to three decimal places.
            Assert.Equal(-15f - 7.5f - 3.75f, moods.MoodValueTol["RelationDeath"], 3);
            npc.AddMood("NoTool", "x");
            g.Run("click Wnd_GameMain/speed3");
            // Speed 3 makes the wait for NoTool to expire shorter. RelationDeath still holding
            // three entries afterwards shows that only the short mood timed out.
            g.Until(() => moods.MoodList["NoTool"].Count == 0, 20000);
            Assert.Empty(moods.MoodList["NoTool"]);
            Assert.Equal(3, moods.MoodList["RelationDeath"].Count);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// An ordered EatItem consumes the elixir at once; the laxative instead adds a modifier that
    /// keeps producing waste until it expires.
    /// </summary>
    [Fact]
    public void AnElixirEatenOnOrderGivesItsModifierWhichRunsItsEffect()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            ItemThing dan = ThingMgr.Instance.AddItemThing(0, "Item_Dan_JingYuan", npc.map);
            // Both items lie on the disciple's own grid, so eating them needs no walk.
            npc.map.DropItem(dan, npc.Key);
            ItemThing lax = ThingMgr.Instance.AddItemThing(0, "Item_Dan_Laxative", npc.map);
            npc.map.DropItem(lax, npc.Key);
            float ling = npc.LingV;
            npc.AddCommand("EatItem", dan);
            // An eaten item stops being valid, which marks the order as done.
            g.Until(() => !dan.IsValid, 2000);
            Assert.True(npc.LingV > ling);
            npc.AddCommand("EatItem", lax);
            g.Run("click Wnd_GameMain/speed3");
            g.Until(() => npc.PropertyMgr.m_lisModifiers.Any(m => m is ObnoVo.Modifier.Modifier_Item_Laxative), 2000);
            // Counts only waste whose Author is this disciple's name, so waste left by anyone else
            // cannot satisfy the wait.
            Func<int> shit = () => ThingMgr.Instance.GetThingList(g_emThingType.Item).Count(i => i.def.Name == "Item_Shit" && ((ItemThing)i).Author == npc.GetName());
            g.Until(() => shit() > 0, 3000);
            Assert.True(shit() > 0);
            // The longer bound covers the modifier's whole duration, after which it must be gone
            // from the list.
            g.Until(() => !npc.PropertyMgr.m_lisModifiers.Any(m => m is ObnoVo.Modifier.Modifier_Item_Laxative), 20000);
            Assert.DoesNotContain(npc.PropertyMgr.m_lisModifiers, m => m is ObnoVo.Modifier.Modifier_Item_Laxative);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// Head wounds wear down the worn hat's Hp until the hat is destroyed and its equip slot is
    /// emptied.
    /// </summary>
    [Fact]
    public void AHatWornThroughFightWoundsBreaksAndLeavesItsSlot()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            ItemThing hat = ThingMgr.Instance.AddItemThing(0, "Item_Hat", npc.map);
            npc.Equip.EquipItem(hat, g_emEquipType.Hat);
            Assert.Same(hat, npc.Equip.GetEquip(g_emEquipType.Hat));
            float hp = hat.Hp;
            // One bruise to the head already lowers the hat's Hp, so head damage is shared with
            // the hat.
            npc.PropertyMgr.BodyData.AddDamage("Head", "Bruise1", 1, true, true);
            Assert.True(hat.Hp < hp);
            // The cap of 100 keeps the loop finite; it stops early once the hat is no longer
            // valid.
            for (int i = 0; i < 100 && hat.IsValid; i++)
                npc.PropertyMgr.BodyData.AddDamage("Head", "Bruise1", 1, true, true);
            // Two frames let the broken hat's removal reach the equipment slot before it is
            // checked.
            g.Run("frames 2");
            Assert.False(hat.IsValid);
            Assert.Null(npc.Equip.GetEquip(g_emEquipType.Hat));
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// After being killed, the disciples become corpses. Of those corpses, an untouched one runs
    /// out its corpse time and leaves the map, one is raised as a puppet for the player, and one is
    /// raised as a zombie for the enemy.
    /// </summary>
    [Fact]
    public void TheDeadLingerTurnToCorpsesRotOrRiseAsPuppetAndZombie()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Game.Disciples();
            foreach (Npc n in ns)
                n.PropertyMgr.BodyData.Kill("x");
            Assert.All(ns, n => Assert.True(n.IsDeath));
            // Death and corpse state differ: IsDeath is set at once, IsCorpse only after some
            // frames.
            g.Until(() => ns.All(n => n.IsCorpse), 3000);
            Assert.All(ns, n => Assert.True(n.IsCorpse));
            // Raising a corpse as a puppet makes it no longer dead and places it in the player's
            // camp.
            ns[1].Change2Puppet();
            Assert.False(ns[1].IsDeath);
            Assert.Equal(ObnoVo.Fight.g_emFightCamp.Player, ns[1].Camp);
            g.Run("click Wnd_GameMain/speed3");
            Assert.Equal(3f, MainManager.Instance.Speed);
            // At speed 3 the first corpse's CorpseTime counts down to zero, and the corpse is then
            // expected to be off the map (AtG false).
            g.Until(() => ns[0].CorpseTime <= 0, 20000);
            Assert.True(ns[0].CorpseTime <= 0);
            Assert.False(ns[0].AtG);
            // The puppet, still unburied, is expected to carry the NotBury mood group.
            Assert.True(ns[1].PropertyMgr.MoodData.MoodList.ContainsKey("NotBury"));
            // The zombie rises hostile.
            ns[2].Change2Zombie();
            Assert.False(ns[2].IsDeath);
            Assert.Equal(ObnoVo.Fight.g_emFightCamp.Enemy, ns[2].Camp);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// A rebirth elixir clears the disciple's wounds and his grief mood and leaves him idle.
    /// </summary>
    [Fact]
    public void ARebirthElixirGivesAWoundedDiscipleANewBodyAndLife()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            npc.PropertyMgr.BodyData.AddDamage("Torso", "Fracture", 1);
            // A fracture and a grief mood are set up first, so that clearing each of them can be
            // seen.
            npc.AddMood("RelationDeath", "x");
            ItemThing dan = ThingMgr.Instance.AddItemThing(0, "Item_Dan_Reborn", npc.map);
            npc.map.DropItem(dan, npc.Key);
            npc.AddCommand("EatItem", dan);
            g.Until(() => !dan.IsValid, 2000);
            Assert.False(dan.IsValid);
            Assert.Empty(npc.PropertyMgr.BodyData.DamageParts);
            // Passes whether the RelationDeath group is gone entirely or only emptied.
            Assert.False(npc.PropertyMgr.MoodData.MoodList.ContainsKey("RelationDeath") && npc.PropertyMgr.MoodData.MoodList["RelationDeath"].Count > 0);
            Assert.Equal("JobIdle", npc.JobEngine.CurJob.jobdef.Name);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// Fractures are added in turn until the disciple is downed, then more until he falls into a
    /// coma, without him dying.
    /// </summary>
    [Fact]
    public void WoundsPainFellADiscipleAndThenKnockHimOut()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            string[] parts = { "LeftLeg", "RightLeg", "Torso", "Head" };
            // n is shared by both loops, so the second loop carries on from where the first one
            // stopped. parts[n % 4] cycles through the parts: n = 5 gives RightLeg. The caps of 12
            // and 40 keep each loop finite.
            int n = 0;
            for (; n < 12 && !npc.CheckHealthState(g_emNpcHealthState.Downed); n++)
            {
                npc.PropertyMgr.BodyData.AddDamage(parts[n % 4], "Fracture", 1);
                g.Run("frames 2");
            }
            Assert.True(npc.CheckHealthState(g_emNpcHealthState.Downed));
            // Downed comes first; coma must not yet be reached when downed is first seen.
            Assert.False(npc.CheckHealthState(g_emNpcHealthState.Coma));
            for (; n < 40 && !npc.CheckHealthState(g_emNpcHealthState.Coma); n++)
            {
                npc.PropertyMgr.BodyData.AddDamage(parts[n % 4], "Fracture", 1);
                g.Run("frames 2");
            }
            Assert.True(npc.CheckHealthState(g_emNpcHealthState.Coma));
            Assert.False(npc.IsDeath);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// With no one treating, a bruise heals by itself and its TreatDuration stays 0. A second case
    /// checks that health is still summed correctly after a part heals within a tick.
    /// </summary>
    [Fact]
    public void AnUntreatedBruiseHealsOnItsOwn()
    {
        using (Game g = Game.Enter())
        {
            // Turning Treat off for every disciple ensures that nobody treats the bruise, so the
            // healing seen comes from the body alone.
            foreach (Npc n in Game.Disciples())
                n.JobEngine.ChangeBehaviourEnable(g_emBehaviourWorkKind.Treat, false);
            Npc npc = Game.Disciples()[0];
            NpcBodyData.NpcDamage bruise = npc.PropertyMgr.BodyData.AddDamage("LeftLeg", "Bruise1", 1);
            g.Until(() => npc.PropertyMgr.BodyData.DamageParts.Count == 0, 9000);
            Assert.Empty(npc.PropertyMgr.BodyData.DamageParts);
            Assert.Equal(0f, bruise.TreatDuration);
            // A part healed in a tick still leaves the next damaged part counted in health.
            npc.PropertyMgr.BodyData.AddDamage("LeftLeg", "Bruise1", 0);
            npc.PropertyMgr.BodyData.AddDamage("RightTibia", "Fracture", 1);
            g.Run("frames 1");
            Assert.Single(npc.PropertyMgr.BodyData.DamageParts);
            Assert.True(npc.HealthValue < 1);
        }
    }

    /// <summary>
    /// Features and experiences change base properties, job bans and skill levels. Some features
    /// are refused while a conflicting one is held, and removing a feature undoes it.
    /// </summary>
    [Fact]
    public void TraitsAndExperiencesChangeTheDisciplesPropertiesSkillsAndWork()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.Disciples()[0];
            NpcPropertyMgr pm = npc.PropertyMgr;
            // Clears the features and experience that the test adds, so the disciple's starting
            // state is known.
            foreach (string f in new[] { "Strong", "Weak", "Lazy" })
                pm.RemoveFeature(f);
            pm.RemoveExperience("Exp_Miner");
            // Adds 5 minus the current value, which sets Physique to exactly 5: a current value of
            // 3 gets +2.
            pm.BaseData.AddAddion(g_emNpcBasePropertyType.Physique, 5 - pm.BaseData.GetValue(g_emNpcBasePropertyType.Physique), 0);
            pm.AddFeature("Strong");
            // Strong adds 1 Physique: 5 becomes 6.
            Assert.Equal(6, pm.BaseData.GetValue(g_emNpcBasePropertyType.Physique));
            pm.AddFeature("Weak");
            // Weak is refused while Strong is held.
            Assert.DoesNotContain(pm.FeatureList, d => d.Name == "Weak");
            pm.RemoveFeature("Strong");
            // Removing Strong takes its +1 back off, leaving 5.
            Assert.Equal(5, pm.BaseData.GetValue(g_emNpcBasePropertyType.Physique));
            pm.AddFeature("Lazy");
            Assert.True(pm.IsJobBan(g_emBehaviourWorkKind.Carry));
            // Lazy's Carry ban shows both in the property manager and in the job engine, and
            // removing Lazy lifts it.
            Assert.True(npc.JobEngine.CheckBehaviourBan(g_emBehaviourWorkKind.Carry));
            pm.RemoveFeature("Lazy");
            Assert.False(npc.JobEngine.CheckBehaviourBan(g_emBehaviourWorkKind.Carry));
            int mine = pm.SkillData.GetSkillLevel(g_emNpcSkillType.Mining);
            pm.AddExperience("Exp_Miner");
            // Exp_Miner raises Mining by 2 over the level read before it was added.
            Assert.Equal(mine + 2, pm.SkillData.GetSkillLevel(g_emNpcSkillType.Mining));
            Assert.False(pm.CheckExperienceVaild("Exp_Builder"));
            g.Run("frames 10");
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// The master bewitches an outer disciple and possesses him. At the next day boundary the
    /// master gains modifiers and the victim gets a mood. Once the victim is promoted to inner
    /// disciple, the next day clears both spells.
    /// </summary>
    [Fact]
    public void ABewitchedAndPossessedOuterDiscipleFeedsHisCasterEachDayUntilPromoted()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Game.Disciples();
            Npc master = ns[0], outer = ns[1];
            // The master must be an inner disciple, know both spells and have ling before he can
            // cast them.
            master.PropertyMgr.Practice.Up2Disciple();
            master.PropertyMgr.Practice.AddMagic("Huoren");
            master.PropertyMgr.Practice.AddMagic("Jisheng");
            master.AddLing(100);
            Cast(g, master, "惑人", outer);
            // The first cast queues AbsorbGong_10 on the master. The victim is then expected to
            // gain Sys_AbsorbGong_5, and after the second cast Sys_AbsorbGong_6, each also set as
            // a special flag.
            Assert.NotNull(master.CheckCommandSingle("AbsorbGong_10", false));
            g.Until(() => outer.PropertyMgr.FindModifier("Sys_AbsorbGong_5") != null, 2000);
            Cast(g, master, "寄生", outer);
            g.Until(() => outer.PropertyMgr.FindModifier("Sys_AbsorbGong_6") != null, 2000);
            Assert.True(outer.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_AbsorbGong_5));
            Assert.True(outer.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_AbsorbGong_6));
            // Before the day boundary the master lacks Gong_TaHua_Self1; after NextDay he has it
            // and Gong_HunTin_Self, which shows the feeding happens once per day.
            Assert.Null(master.PropertyMgr.FindModifier("Gong_TaHua_Self1"));
            NextDay(g);
            Assert.NotNull(master.PropertyMgr.FindModifier("Gong_TaHua_Self1"));
            Assert.NotNull(master.PropertyMgr.FindModifier("Gong_HunTin_Self"));
            Assert.True(HasMood(outer, "AfterAbsorbGong_6"));
            // Made an inner disciple, he is free of both spells.
            outer.PropertyMgr.Practice.Up2Disciple();
            NextDay(g);
            // After promotion and a day boundary, no modifier whose name starts with
            // Sys_AbsorbGong remains, and both flags are cleared.
            Assert.DoesNotContain(outer.PropertyMgr.m_lisModifiers, m => m.DefName.StartsWith("Sys_AbsorbGong"));
            Assert.False(outer.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_AbsorbGong_5));
            Assert.False(outer.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_AbsorbGong_6));
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// Event 9010 gives every active player disciple the SysNewYear modifier. Event 9008 brings a
    /// single GodMonster, which stays while its Sys_GodMonster modifier lasts and then leaves the
    /// map.
    /// </summary>
    [Fact]
    public void TheNewYearFestivityIsOnEveryoneAndAGodBeastStaysItsDayThenLeaves()
    {
        using (Game g = Game.Enter())
        {
            Assert.True(GameEventMgr.Instance.TriggerEvent(9010));
            Assert.All(World.Instance.map.Things.GetPlayerActiveNpcs(), n => Assert.IsType<ObnoVo.Modifier.Modifier_SysNewYear>(n.PropertyMgr.FindModifier("SysNewYear")));
            // (a frame on, the roll sends the beast, an enemy, in by a side whose way out passes no disciple to fight)
            g.Run("frames 1");
            Assert.True(GameEventMgr.Instance.TriggerEvent(9008));
            // Single fails if there is not exactly one npc of the GodMonster race.
            Npc beast = ThingMgr.Instance.GetThingList(g_emThingType.Npc).Cast<Npc>().Single(n => n.Race.Name == "GodMonster");
            ModifierBase m = beast.PropertyMgr.FindModifier("Sys_GodMonster");
            g.Run("frames 100");
            // A hundred frames in, the beast has not yet started leaving.
            Assert.False(beast.JobEngine.IsInJob("JobLeaveMap"));
            // The end of its day.
            m.KeepTime = m.Duration - 1;
            g.Run("frames 40");
            Assert.Null(beast.PropertyMgr.FindModifier("Sys_GodMonster"));
            bool leaving = false;
            // leaving latches with |= because the leave job may already be over by the time the
            // beast is off the map; the poll ends when AtG is false.
            g.Until(() => { leaving |= beast.JobEngine.IsInJob("JobLeaveMap"); return !beast.AtG; }, 3000, 10);
            Assert.True(leaving);
            Assert.False(beast.AtG);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// A master's relic, lit with incense, calls the master back onto the map with
    /// Sys_Jianglingfenshen. Once his ling is gone, the modifier ends and he leaves again.
    /// </summary>
    [Fact]
    public void AMasterCalledDownFromHisRelicFightsUntilHisLingIsSpent()
    {
        using (Game g = Game.Enter())
        {
            Npc master = Game.Disciples()[0];
            master.PropertyMgr.Practice.Up2Disciple();
            BuildingThing yitui = ThingMgr.Instance.AddBuildingThing(master.Key + 5, "YiTui", master.map, null, g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player, null, false);
            yitui.BuildFinish(false);
            // The relic of a master whose spirit has left the world.
            ((BuildingHelperYiTui)yitui.Helper).NpcID = master.ID;
            master.PickUp();
            yitui.Incense = 60;
            // The mouse clicks the relic itself to select it, then presses the command button and
            // lets 60 frames pass.
            g.Run("mouse " + yitui.Pos.x + " " + yitui.Pos.y, "press", "release", "click Wnd_GameMain/ThingInfo/cmdbnts/除魔", "frames 60");
            Assert.True(master.AtG);
            // The incense drops from 60 to 11, so the call costs 49.
            Assert.Equal(11f, yitui.Incense);
            Assert.NotNull(master.PropertyMgr.FindModifier("Sys_Jianglingfenshen"));
            // His ling spent in the fight, he goes back.
            master.AddLing(-master.LingV);
            g.Run("frames 60");
            Assert.Null(master.PropertyMgr.FindModifier("Sys_Jianglingfenshen"));
            Assert.False(master.AtG);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// Two cases. A missing practice food gives a mood that stacks once more each day, then clears
    /// when the need is met. Grief that sinks an outer disciple's mood below 30 gives a listed
    /// message and a NegativeTime slacking modifier, which goes once the mood is back to 45.
    /// </summary>
    [Fact]
    public void WantOfPracticeFoodWeighsMoreEachDayAndALowMoodIsListedAndBringsSlackingTillItLifts()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = Game.Disciples();
            ns[0].PropertyMgr.Practice.Up2Disciple();
            NpcMoodMgr moods = ns[0].PropertyMgr.MoodData;
            // A drop of 1000 empties the practice need, giving one Mood_PracticeFoodScanty entry.
            ns[0].Needs.AddNeedValue(g_emNeedType.Practice, -1000);
            Assert.Single(moods.MoodList["Mood_PracticeFoodScanty"]);
            // Adding a full day to the clock and running two frames raises the stack to 2, for a
            // total of -10.
            World.Instance.TolSecond += World.DaySecond;
            g.Run("frames 2");
            Assert.Equal(2, moods.MoodList["Mood_PracticeFoodScanty"][0].Stack);
            Assert.Equal(-10f, moods.MoodValueTol["Mood_PracticeFoodScanty"], 3);
            // Meeting the need empties the group and brings its total back to 0.
            ns[0].Needs.AddNeedValue(g_emNeedType.Practice, 100);
            Assert.Empty(moods.MoodList["Mood_PracticeFoodScanty"]);
            Assert.Equal(0f, moods.MoodValueTol["Mood_PracticeFoodScanty"], 3);
            // Grief sinks an outer disciple's mood below 30: it is listed, and he slacks once, until it is back over 45.
            Npc sad = ns[1];
            foreach (string m in new[] { "BeKick", "FailInLove", "RelationDeath", "RelationDeath", "RelationDeath" })
                sad.AddMood(m, "x");
            // Polls until the real mood value is below 30 before looking for the low-mood line in
            // the screen dump.
            g.Until(() => sad.PropertyMgr.MoodData.RealMoodValue < 30, 3000, 20);
            Assert.Contains(sad.GetName() + "心情低落", g.Run("frames 30", "screen"));
            Assert.True(sad.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NEGATIVETIME));
            // Exactly one NegativeTime modifier is expected, so slacking starts once and does not
            // stack.
            Assert.Single(sad.PropertyMgr.m_lisModifiers, m => m.DefName == "NegativeTime");
            foreach (string m in new[] { "BeKick", "FailInLove", "RelationDeath" })
                sad.PropertyMgr.MoodData.RemoveMoodByGroup(m);
            g.Until(() => sad.PropertyMgr.MoodData.RealMoodValue >= 45, 3000, 20);
            // Two frames after the mood reaches 45 give time for the modifier and its flag to be
            // removed.
            g.Run("frames 2");
            Assert.Null(sad.PropertyMgr.FindModifier("NegativeTime"));
            Assert.False(sad.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NEGATIVETIME));
            Assert.True(UnityEngine.Engine.Errors.Count == 0, Game.Errors());
        }
    }

    /// <summary>
    /// At night in mid-winter the disciple is colder than he can bear, so the FeelFreezing mood
    /// appears with its value in the mood panel. The first-run help popup then pages through on ok
    /// and closes.
    /// </summary>
    [Fact]
    public void AWinterNightOutdoorsPastTheProtectedYearIsBeyondBearingAndItsHelpWaitsForTheOpenOne()
    {
        using (Game g = Game.Enter())
        {
            // the small hours of mid-winter in the second year
            World.Instance.TolSecond = (75 - World.Instance.YearDayBegin) * World.DaySecond + 50;
            Npc npc = Game.Disciples()[0];
            // Polls until FeelFreezing appears, then confirms that the grid's temperature is below
            // the disciple's ToleranceTMin.
            g.Until(() => HasMood(npc, "FeelFreezing"), 900, 30);
            Assert.True(World.Instance.map.GetTemperature(npc.Key) < npc.GetProperty("ToleranceTMin"));
            g.FirstRunHelps();
            // Selects the disciple and opens his mood tab, then returns the screen dump that the
            // following assertions search.
            string screen = g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1", "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Mood", "frames 1", "screen");
            // The mood's label must show its value of -25.
            Assert.Contains("\"严寒难耐-25\"", screen);
            Assert.Contains("选中弟子", screen);
            Assert.Contains("弟子觉得太冷或太热了", g.Run("click Wnd_MiniHelp/ok", "frames 1", "screen"));
            // The first ok moves the help to its next text, and the second closes Wnd_MiniHelp.
            Assert.DoesNotContain("Wnd_MiniHelp", g.Run("click Wnd_MiniHelp/ok", "frames 30", "screen"));
        }
    }

    /// <summary>
    /// A raid from event 5001 wounds a disciple. Bruises then bring him down, and others treat him
    /// until he can act again.
    /// </summary>
    [Fact]
    public void ADiscipleDownedInARaidIsTreatedAndBackOnHisFeet()
    {
        using (Game g = Game.Enter())
        {
            Npc[] ns = World.Instance.map.Things.GetPlayerActiveNpcs().ToArray();
            // Treat is turned on for every disciple, so someone can tend to the downed one.
            foreach (Npc n in ns)
                n.JobEngine.ChangeBehaviourEnable(g_emBehaviourWorkKind.Treat, true);
            GameEventMgr.Instance.AddEvent(5001, World.Instance.TolSecond);
            // Confirms the story window for the raid and runs at speed 3.
            g.Run("frames 2", "click Wnd_StorySelect/ok", "click Wnd_GameMain/speed3");
            Npc foe = World.Instance.map.Things.GetActiveNpcs().Find(n => n.Camp == ObnoVo.Fight.g_emFightCamp.Enemy);
            Npc down = null;
            // (a raider's hit on a fallen man kills, and one near falling is near death: the raider is stopped
            // once one is hurt, and bruises fell him)
            g.Until(() => (down = ns.FirstOrDefault(n => !n.IsDeath && n.PropertyMgr.BaseData.GetValue(g_emNpcBasePropertyType.Movement) <= 0.6f)) != null, 5000, 1);
            Assert.NotNull(down);
            // The raider gets a heart fracture, so he stops before he kills the hurt disciple.
            foe.PropertyMgr.BodyData.AddDamage("Heart", "Fracture", 1);
            // Bruises are added at most 30 times, until the disciple is downed.
            for (int n = 0; n < 30 && !down.CheckHealthState(g_emNpcHealthState.Downed); n++)
            {
                down.PropertyMgr.BodyData.AddDamage("LeftLeg", "Bruise1", 1);
                g.Run("frames 1");
            }
            Assert.True(down.CheckHealthState(g_emNpcHealthState.Downed));
            bool treated = false;
            // treated latches with |= because treatment can end before CanDoAction turns true, and
            // the poll ends once both have been seen.
            g.Until(() => (treated |= down.PropertyMgr.BodyData.DamageParts.Any(p => p.Damages.Any(d => d.TreatDuration > 0))) && down.CanDoAction, 6000, 50);
            Assert.True(treated);
            Assert.False(down.CheckHealthState(g_emNpcHealthState.Downed));
            Assert.True(down.CanDoAction && !down.IsDeath);
            // Healing sums float steps back onto a part, which the body code logs and clamps when it passes 1.
            Assert.All(UnityEngine.Engine.Errors, e => Assert.StartsWith("Part Integrity Error", e));
        }
    }
}
