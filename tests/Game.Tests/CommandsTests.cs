using System;
using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>Individual commands: a button of the ThingInfo panel, a click on the target, the job it orders.</summary>
public class CommandsTests
{
    readonly ITestOutputHelper output;

    public CommandsTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    static Game Start()
    {
        Game g = new Game();
        g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/entergame", "click Wnd_Message/ok", "frames 3");
        return g;
    }

    static void Click(Game g, int key)
    {
        int[] p = GridMgr.Inst.Key2P(key);
        g.Run("mouse " + (p[0] + 0.5f) + " " + (p[1] + 0.5f), "press", "release", "frames 2");
    }

    static int Free(Npc npc, int skip)
    {
        return GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k) && (npc.map.Things.GetThingsAtGrid(k) == null || npc.map.Things.GetThingsAtGrid(k).Count == 0)).Skip(skip).First();
    }

    static void Until(Game g, Func<bool> done, int max)
    {
        for (int i = 0; i < max && !done(); i += 50)
            g.Run("frames 50");
    }

    static string Errors()
    {
        return string.Join("\n", Engine.Errors.Select(e => e.ToString()));
    }

    [Fact]
    public void EquipButtonThenClickOnAnAxeHasItWorn()
    {
        using (Game g = Start())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            ItemThing axe = World.Instance.map.DropItems("Item_SysAxe", null, 1, Free(npc, 1))[0];
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/装备道具", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, axe.Key);
            Assert.NotNull(npc.CheckCommandSingle("EquipItem", false));
            Until(g, () => npc.Equip.GetEquip(g_emEquipType.Tool1) == axe, 2000);
            output.WriteLine(Errors());
            Assert.Same(axe, npc.Equip.GetEquip(g_emEquipType.Tool1));
            Assert.Null(npc.CheckCommandSingle("EquipItem", false));
        }
    }

    [Fact]
    public void MoveButtonOnACorpseThenClickOnAPlaceHasItCarried()
    {
        using (Game g = Start())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc dead = ns[0];
            dead.PropertyMgr.BodyData.AddDamage("Heart", "Fracture", 1);
            dead.PropertyMgr.BodyData.AddDamage("Heart", "Wound", 1);
            g.Run("frames 30");
            Assert.True(dead.IsCorpse);
            int to = Free(ns[1], 3);
            // Selected as a click on him does; a living disciple passing over his grid would take the click.
            UILogicMode_Select.Instance.SelectThing(dead);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/移动", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, to);
            Assert.NotNull(dead.CheckCommandSingle("MoveNpc", false));
            Until(g, () => dead.CheckCommandSingle("MoveNpc", false) == null, 6000);
            output.WriteLine(Errors());
            Assert.Equal(to, dead.Key);
            Assert.Null(dead.CheckCommandSingle("MoveNpc", false));
        }
    }
    [Fact]
    public void SpellButtonThenClickOnADiscipleCastsIt()
    {
        using (Game g = Start())
        {
            List<Npc> ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc npc = ns[0], other = ns[1];
            // An inner disciple who follows a gong and has learnt the spell.
            npc.ChangeRank(g_emNpcRank.Disciple);
            npc.PropertyMgr.Practice.GongName = "Gong_Base";
            npc.PropertyMgr.Practice.AddMagic("CalmMind");
            npc.AddLing(100);
            float ling = npc.LingV;
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1");
            g.Run("click Wnd_GameMain/ThingInfo/magicbnts/安神", "frames 1");
            Assert.Equal(g_emUILogicMode.MagicCommand, UILogicMgr.Instance.GetCurMode().Mode);
            g.Run("mouse " + other.view.transform.position.x + " " + other.view.transform.position.y, "press", "release", "frames 2");
            Assert.NotNull(npc.CheckCommandSingle("MagicNormal", false));
            Until(g, () => npc.CheckCommandSingle("MagicNormal", false) == null, 3000);
            output.WriteLine(Errors());
            Assert.Null(npc.CheckCommandSingle("MagicNormal", false));
            Assert.True(npc.LingV < ling);
            Assert.Contains(other.PropertyMgr.MoodData.MoodList.Values, l => l.Any(m => m.def.Name == "Entertainment1"));
        }
    }
    [Fact]
    public void PutOnShelfButtonThenClickOnAnItemHasItCarriedThere()
    {
        using (Game g = Start())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            BuildingThing shelf = ThingMgr.Instance.AddBuildingThing(Free(npc, 1), "ItemShelf", npc.map, "Item_RoughWoodBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            shelf.BuildFinish(false);
            ItemThing cake = World.Instance.map.DropItems("Item_Cake", null, 3, Free(npc, 3))[0];
            Click(g, shelf.Key);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/放置物品", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, cake.Key);
            Assert.NotNull(cake.CheckCommandSingle("PutCarry", false));
            Until(g, () => shelf.Bag.m_lisItems.Count > 0, 3000);
            output.WriteLine(Errors());
            Assert.Equal(1, shelf.Bag.m_lisItems.Sum(i => i.Count));
            Assert.Equal("Item_Cake", shelf.Bag.m_lisItems[0].def.Name);
        }
    }
    [Fact]
    public void PlaceButtonOnAnItemThenClickOnAShelfHasOneCarriedThere()
    {
        using (Game g = Start())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            BuildingThing shelf = ThingMgr.Instance.AddBuildingThing(Free(npc, 1), "ItemShelf", npc.map, "Item_RoughWoodBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            shelf.BuildFinish(false);
            ItemThing cake = World.Instance.map.DropItems("Item_Cake", null, 3, Free(npc, 3))[0];
            Click(g, cake.Key);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/放置", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, shelf.Key);
            Assert.NotNull(cake.CheckCommandSingle("PutCarry", false));
            Until(g, () => shelf.Bag.m_lisItems.Count > 0, 3000);
            output.WriteLine(Errors());
            Assert.Equal(1, shelf.Bag.m_lisItems.Sum(i => i.Count));
        }
    }
}
