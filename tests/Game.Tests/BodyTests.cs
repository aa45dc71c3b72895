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
            Until(g, () => moods.MoodList["NoTool"].Count == 0, 20000);
            Assert.Empty(moods.MoodList["NoTool"]);
            Assert.Equal(3, moods.MoodList["RelationDeath"].Count);
            Assert.Empty(UnityEngine.Engine.Errors);
        }
    }

    [Fact]
    public void AnElixirEatenOnOrderGivesItsModifierWhichRunsItsEffect()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples()[0];
            ItemThing dan = ThingMgr.Instance.AddItemThing(0, "Item_Dan_JingYuan", npc.map);
            npc.map.DropItem(dan, npc.Key);
            ItemThing lax = ThingMgr.Instance.AddItemThing(0, "Item_Dan_Laxative", npc.map);
            npc.map.DropItem(lax, npc.Key);
            float ling = npc.LingV;
            npc.AddCommand("EatItem", dan);
            Until(g, () => !dan.IsValid, 2000);
            Assert.True(npc.LingV > ling);
            npc.AddCommand("EatItem", lax);
            Until(g, () => npc.PropertyMgr.m_lisModifiers.Any(m => m is ObnoVo.Modifier.Modifier_Item_Laxative), 2000);
            Func<int> shit = () => ThingMgr.Instance.GetThingList(g_emThingType.Item).Count(i => i.def.Name == "Item_Shit" && ((ItemThing)i).Author == npc.GetName());
            Until(g, () => shit() > 0, 3000);
            Assert.True(shit() > 0);
            Until(g, () => !npc.PropertyMgr.m_lisModifiers.Any(m => m is ObnoVo.Modifier.Modifier_Item_Laxative), 20000);
            Assert.DoesNotContain(npc.PropertyMgr.m_lisModifiers, m => m is ObnoVo.Modifier.Modifier_Item_Laxative);
            Assert.Empty(UnityEngine.Engine.Errors);
        }
    }

    [Fact]
    public void AHatWornThroughFightWoundsBreaksAndLeavesItsSlot()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples()[0];
            ItemThing hat = ThingMgr.Instance.AddItemThing(0, "Item_Hat", npc.map);
            npc.Equip.EquipItem(hat, g_emEquipType.Hat);
            Assert.Same(hat, npc.Equip.GetEquip(g_emEquipType.Hat));
            float hp = hat.Hp;
            npc.PropertyMgr.BodyData.AddDamage("Head", "Bruise1", 1, true, true);
            Assert.True(hat.Hp < hp);
            for (int i = 0; i < 100 && hat.IsValid; i++)
                npc.PropertyMgr.BodyData.AddDamage("Head", "Bruise1", 1, true, true);
            g.Run("frames 2");
            Assert.False(hat.IsValid);
            Assert.Null(npc.Equip.GetEquip(g_emEquipType.Hat));
            Assert.Empty(UnityEngine.Engine.Errors);
        }
    }

    [Fact]
    public void TheDeadLingerTurnToCorpsesRotOrRiseAsPuppetAndZombie()
    {
        using (Game g = Enter())
        {
            Npc[] ns = Disciples();
            foreach (Npc n in ns)
                n.PropertyMgr.BodyData.Kill("x");
            Assert.All(ns, n => Assert.True(n.IsDeath));
            Until(g, () => ns.All(n => n.IsCorpse), 3000);
            Assert.All(ns, n => Assert.True(n.IsCorpse));
            ns[1].Change2Puppet();
            ns[2].Change2Zombie();
            Assert.False(ns[1].IsDeath);
            Assert.Equal(ObnoVo.Fight.g_emFightCamp.Player, ns[1].Camp);
            Assert.False(ns[2].IsDeath);
            Assert.Equal(ObnoVo.Fight.g_emFightCamp.Enemy, ns[2].Camp);
            g.Run("click Wnd_GameMain/speed3");
            Assert.Equal(3f, MainManager.Instance.Speed);
            Until(g, () => ns[0].CorpseTime <= 0, 20000);
            Assert.True(ns[0].CorpseTime <= 0);
            Assert.False(ns[0].AtG);
            Assert.True(ns[1].PropertyMgr.MoodData.MoodList.ContainsKey("NotBury"));
            Assert.True(UnityEngine.Engine.Errors.Count == 0, string.Join("\n", UnityEngine.Engine.Errors));
        }
    }

    [Fact]
    public void ARebirthElixirGivesAWoundedDiscipleANewBodyAndLife()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples()[0];
            npc.PropertyMgr.BodyData.AddDamage("Torso", "Fracture", 1);
            npc.AddMood("RelationDeath", "x");
            ItemThing dan = ThingMgr.Instance.AddItemThing(0, "Item_Dan_Reborn", npc.map);
            npc.map.DropItem(dan, npc.Key);
            npc.AddCommand("EatItem", dan);
            Until(g, () => !dan.IsValid, 2000);
            Assert.False(dan.IsValid);
            Assert.Empty(npc.PropertyMgr.BodyData.DamageParts);
            Assert.False(npc.PropertyMgr.MoodData.MoodList.ContainsKey("RelationDeath") && npc.PropertyMgr.MoodData.MoodList["RelationDeath"].Count > 0);
            Assert.Equal("JobIdle", npc.JobEngine.CurJob.jobdef.Name);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, string.Join("\n", UnityEngine.Engine.Errors));
        }
    }

    [Fact]
    public void WoundsPainFellADiscipleAndThenKnockHimOut()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples()[0];
            string[] parts = { "LeftLeg", "RightLeg", "Torso", "Head" };
            int n = 0;
            for (; n < 12 && !npc.CheckHealthState(g_emNpcHealthState.Downed); n++)
            {
                npc.PropertyMgr.BodyData.AddDamage(parts[n % 4], "Fracture", 1);
                g.Run("frames 2");
            }
            Assert.True(npc.CheckHealthState(g_emNpcHealthState.Downed));
            Assert.False(npc.CheckHealthState(g_emNpcHealthState.Coma));
            for (; n < 40 && !npc.CheckHealthState(g_emNpcHealthState.Coma); n++)
            {
                npc.PropertyMgr.BodyData.AddDamage(parts[n % 4], "Fracture", 1);
                g.Run("frames 2");
            }
            Assert.True(npc.CheckHealthState(g_emNpcHealthState.Coma));
            Assert.False(npc.IsDeath);
            Assert.True(UnityEngine.Engine.Errors.Count == 0, string.Join("\n", UnityEngine.Engine.Errors));
        }
    }

    [Fact]
    public void TraitsAndExperiencesChangeTheDisciplesPropertiesSkillsAndWork()
    {
        using (Game g = Enter())
        {
            Npc npc = Disciples()[0];
            NpcPropertyMgr pm = npc.PropertyMgr;
            foreach (string f in new[] { "Strong", "Weak", "Lazy" })
                pm.RemoveFeature(f);
            pm.RemoveExperience("Exp_Miner");
            pm.BaseData.AddAddion(g_emNpcBasePropertyType.Physique, 5 - pm.BaseData.GetValue(g_emNpcBasePropertyType.Physique), 0);
            pm.AddFeature("Strong");
            Assert.Equal(6, pm.BaseData.GetValue(g_emNpcBasePropertyType.Physique));
            pm.AddFeature("Weak");
            Assert.DoesNotContain(pm.FeatureList, d => d.Name == "Weak");
            pm.RemoveFeature("Strong");
            Assert.Equal(5, pm.BaseData.GetValue(g_emNpcBasePropertyType.Physique));
            pm.AddFeature("Lazy");
            Assert.True(pm.IsJobBan(g_emBehaviourWorkKind.Carry));
            int mine = pm.SkillData.GetSkillLevel(g_emNpcSkillType.Mining);
            pm.AddExperience("Exp_Miner");
            Assert.Equal(mine + 2, pm.SkillData.GetSkillLevel(g_emNpcSkillType.Mining));
            Assert.False(pm.CheckExperienceVaild("Exp_Builder"));
            g.Run("frames 10");
            Assert.True(UnityEngine.Engine.Errors.Count == 0, string.Join("\n", UnityEngine.Engine.Errors));
        }
    }
}
