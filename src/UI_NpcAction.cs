/*
 * Builds and caches the action buttons that let a player-owned NPC cast a magic from the UI.
 * GetBntData looks up a MagicDef once per magic name, builds an NpcMagicBnt with its costs and
 * wires its delegates: validity, enablement, the action, and queries for whether the magic is
 * running and where its targets are. Magics with a command name act as toggles over that single
 * command. Class-type magics track MagicNormal commands tagged with the magic name in WorkParam3.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.SaveLoad;


public class NpcMagicBnt : ThingUIActionBntBase
{
    public float CostLing;
    public float CostAge;
    public float CostGong;
    public List<ItemCostData> ItemCost;
    public string CMD;
    /// <summary>
    /// Holds the magic's actual effect; CMDAct reads this field at call time, so a value assigned
    /// after construction is the one used.
    /// </summary>
    public Action<Thing, AreaBase> DoAct = delegate { };
    public Func<Thing, AreaBase, bool> OnCheckEnable = delegate { return true; };


    public NpcMagicBnt(string cmd = null, float ling = 0, float age = 0, float gong = 0, List<ItemCostData> cost = null)
    {
        CMD = cmd;
        CostLing = ling;
        CostAge = age;
        ItemCost = cost;
        CostGong = gong;
        IsVaild = CheckVaild;
        IsEnable = CheckEnable;
        // With a command name the button is a toggle: Act starts or cancels that command, and
        // IsActed and GetTargetPos report on it.
        if (!string.IsNullOrEmpty(CMD))
        {
            Act = CMDAct;
            IsActed = CMDIsActed;
            GetTargetPos = CMDPos;
        }
        else
        {
            // This copies DoAct as it is now, still the empty default, so a DoAct assigned later
            // is not reached through Act unless Act is bound again, as GetBntData does.
            Act = DoAct;
        }
    }

    /// <summary>
    /// One button per magic name, shared by all callers; only found definitions are stored, so an
    /// unknown name is looked up again on every call.
    /// </summary>
    static Dictionary<string, NpcMagicBnt> sMagicData = new Dictionary<string, NpcMagicBnt>();

    bool CheckVaild(Thing t, AreaBase a)
    {
        Npc n = t as Npc;
        // Hides the button for dead NPCs, corpses and NPCs the player does not own; t is cast to
        // Npc without a null check.
        if (n.IsDeath || n.IsCorpse || !n.IsPlayerThing)
        {
            return false;
        }
        return true;
    }

    bool CheckEnable(Thing t, AreaBase a)
    {
        Npc n = t as Npc;
        // A running command keeps the button enabled whatever the costs, so it can still be
        // clicked to cancel.
        if (!string.IsNullOrEmpty(CMD))
        {
            Command c = n.CheckCommandSingle(CMD);
            if (c != null)
            {
                return true;
            }
        }
        // Each cost is a minimum the NPC must hold, and age counts as remaining lifespan: MaxAge
        // 100, Age 95 and CostAge 10 give 5 < 10, so the button is disabled.
        if (n.LingV < CostLing || n.MaxAge - n.Age < CostAge || n.PropertyMgr.Practice.StageValue < CostGong || !n.CanDoMagic())
        {
            return false;
        }
        if (ItemCost != null && ItemCost.Count > 0)
        {
            foreach (ItemCostData ic in ItemCost)
            {
                // Item costs are checked against World.Instance.Warehouse, not against the NPC.
                if (World.Instance.Warehouse.GetItemCount(ic.name) < ic.count)
                {
                    return false;
                }
            }
        }
        return OnCheckEnable(t, a);
    }

    void CMDAct(Thing t, AreaBase a)
    {
        Npc n = t as Npc;
        Command c = n.CheckCommandSingle(CMD);
        // Clicking while the command exists removes it; otherwise the magic is started.
        if (c == null)
        {
            DoAct(t, a);
        }
        else
        {
            n.RemoveCommand(CMD);
        }
    }

    bool CMDIsActed(Thing t, AreaBase a)
    {
        Npc n = t as Npc;
        Command c = n.CheckCommandSingle(CMD);
        return c != null;
    }

    List<Vector3> CMDPos(Thing t, AreaBase a)
    {
        Npc n = t as Npc;
        Command c = n.CheckCommandSingle(CMD);
        if (c == null)
        {
            return null;
        }
        var r = new List<Vector3>();
        r.Add(c.Pos);
        return r;
    }



    public static NpcMagicBnt GetBntData(string magic)
    {
        NpcMagicBnt cacheData;
        if (sMagicData.TryGetValue(magic, out cacheData))
        {
            return cacheData;
        }
        MagicDef itemDef = PracticeMgr.Instance.GetMagicDef(magic);
        if(itemDef == null)
        {
            return null;
        }
        NpcMagicBnt info = new NpcMagicBnt(itemDef.CMD, itemDef.CostLing, itemDef.CostAge, itemDef.CostGong, itemDef.ItemCost);
        sMagicData[magic] = info;
        info.Name = itemDef.DisplayName;
        info.Desc = itemDef.Desc;
        info.Icon = itemDef.Icon;

        info.DoAct = (t, a) =>
        {
            // Class-type magic: a valid MagicNormal command whose WorkParam3 equals this magic
            // name is finished instead of starting another, which makes the click a toggle.
            if (itemDef.Type == MagicDef.MagicType.Class)
            {
                List<Command> cs = t.CheckCommand("MagicNormal");
                if (cs != null)
                {
                    foreach (CommandMagicNormal c in cs)
                    {
                        if (c.IsValid() && (string)c.WorkParam3 == magic)
                        {
                            c.FinishCommand();
                            return;
                        }
                    }
                }
                // Magics that need a selection switch the UI into targeting mode; the search icon
                // is used for select modes up to Click, the storage-area icon for higher ones.
                if (itemDef.SelectMode != g_emMagicSelectMode.None)
                {
                    var menudef = new UIMainMenuListDef_Data
                    {
                        Icon = itemDef.SelectMode <= g_emMagicSelectMode.Click ? "res/Sprs/ui/icon_sousuo01" : "res/Sprs/ui/icon_storagearea"
                    };
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.MagicCommand, menudef, false, magic, t);
                }
                else
                {
                    // With no selection the command is added at once and tagged with the magic
                    // name, so the toggle and target queries can find it.
                    Command c = t.AddCommand("MagicNormal", null, false, magic);
                    c.WorkParam3 = magic;
                }
            }
            else
            {
                if (itemDef.SelectType != g_emIndividualCommandType.Null)
                {
                    var menudef = new UIMainMenuListDef_Data
                    {
                        Icon = "res/Sprs/ui/icon_sousuo01"
                    };
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, menudef, false, t, itemDef.SelectType, itemDef.CMD, itemDef.CheckFlag, magic);
                }
                else
                {
                    Npc n = t as Npc;
                    // Any command of this name is removed before the new one, which targets the
                    // NPC itself, is added.
                    n.RemoveCommand(itemDef.CMD);
                    Command c = n.AddCommand(itemDef.CMD, n);
                    c.WorkParam3 = magic;
                }
            }
        };
        // Class-type magics replace IsActed and GetTargetPos, including any set by the
        // constructor, with lookups over MagicNormal commands tagged with this magic.
        if (itemDef.Type == MagicDef.MagicType.Class )
        {
            info.IsActed = (t, a) =>
            {
                List<Command> cs = t.CheckCommand("MagicNormal");
                if (cs == null)
                {
                    return false;
                }
                foreach (CommandMagicNormal c in cs)
                {
                    if (c.IsValid() && (string)c.WorkParam3 == magic)
                    {
                        return true;
                    }
                }
                return false;
            };
            // Returns null if there are no MagicNormal commands, otherwise a list, possibly empty,
            // of the target positions of every matching command.
            info.GetTargetPos = (t, a) =>
            {
                List<Command> cs = t.CheckCommand("MagicNormal");
                if (cs == null)
                {
                    return null;
                }
                var r = new List<Vector3>();
                foreach (CommandMagicNormal c in cs)
                {
                    if (c.IsValid() && (string)c.WorkParam3 == magic)
                    {
                        if (c.keys != null && c.keys.Count > 0)
                        {
                            foreach (var k in c.keys)
                            {
                                // keys are thing IDs when isthing is set, giving each thing's view
                                // position and skipping IDs no longer found; otherwise they are
                                // grid keys.
                                if (c.isthing)
                                {
                                    Thing f = ThingMgr.Instance.FindThingByID(k);
                                    if (f != null)
                                    {
                                        r.Add(f.ViewPos);
                                    }
                                }
                                else
                                {
                                    r.Add(GridMgr.Inst.Grid2Postion(k));
                                }
                            }
                        }
                    }
                }
                return r;
            };
            
        }
        // Without a command name the constructor bound Act to the empty default DoAct, so it is
        // bound here to the real action.
        if (string.IsNullOrEmpty(itemDef.CMD))
        {
            info.Act = info.DoAct;
        }
        // Runs last in CheckEnable: the magic is disabled while the NPC has its EnableFlag special
        // flag, and Class-type magics also defer to their magic class's EnableCheck.
        info.OnCheckEnable = (t, a) =>
        {
            if (itemDef.EnableFlag != g_emNpcSpecailFlag.None)
            {
                Npc n = t as Npc;
                if (n != null)
                {
                    if (n.HasSpecialFlag(itemDef.EnableFlag))
                    {
                        return false;
                    }
                }
            }
            return itemDef.Type != MagicDef.MagicType.Class || PracticeMgr.Instance.GetMagicClass(magic).EnableCheck(t);
        };
        return info;
    }

}

/// <summary>
/// Describes one action button for a selected thing; each delegate defaults to a no-op or a
/// constant result, so callers can invoke them without null checks.
/// </summary>
public class ThingUIActionBntBase
{
    public g_emSelectThingSort ThingSort;
    public int index;
    public bool Hide = false;
    public string Name;
    public string Icon;
    public string Desc;
    public bool Shift = false;
    public string Flag;
    public g_emBehaviourWorkKind WorkKind = g_emBehaviourWorkKind.None;
    //Thing t, Area a
    public Func<Thing, AreaBase, List<Vector3>> GetTargetPos = delegate { return null; };
    public Func<Thing, AreaBase, bool> IsVaild = delegate { return true; };
    public Action<Thing, AreaBase> Act = delegate { };
    public Func<Thing, AreaBase, bool> IsActed = delegate { return false; };
    public Func<Thing, AreaBase, bool> IsEnable = delegate { return true; };
}
