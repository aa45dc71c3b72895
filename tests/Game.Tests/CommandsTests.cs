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
            Click(g, dead.Key);
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/移动", "frames 1");
            Assert.Equal(g_emUILogicMode.IndividualCommand, UILogicMgr.Instance.GetCurMode().Mode);
            Click(g, to);
            Assert.NotNull(dead.CheckCommandSingle("MoveNpc", false));
            Until(g, () => dead.CheckCommandSingle("MoveNpc", false) == null, 3000);
            output.WriteLine(Errors());
            Assert.Equal(to, dead.Key);
            Assert.Null(dead.CheckCommandSingle("MoveNpc", false));
        }
    }
}
