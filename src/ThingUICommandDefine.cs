/*
 * Builds two static tables that map a selection category to an ordered list of command buttons:
 * one for combat and one for everyday commands. Each button is a ThingUIActionBntBase whose
 * delegates receive the selected Thing and AreaBase. These delegates decide validity, enablement
 * and active state, carry out the action, and report target positions for a pending command. Most
 * Act delegates toggle: if the matching command already exists they finish or remove it; otherwise
 * they add it or switch UILogicMgr into a command mode. The nested ThingUIActionBntCMD bundles
 * that toggle for one named command and clears linked commands when it adds one.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Has no instance state; everything lives in static dictionaries that the static initializers
/// build once, when the type is first used. Name and Desc strings from TFMgr.Get are fixed at that
/// moment for the rest of the run. Strings looked up inside the delegates are fetched again on
/// every call.
/// </summary>
public class ThingUICommandDefine
{
    /// <summary>
    /// Combat-time buttons, keyed only by Npc. Every delegate here casts the Thing with as and then
    /// dereferences it without a null check, so this key must only be used with Npc selections.
    /// </summary>
    public static Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>> sThingUIFightCommands = new Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>>()
    {
        {
            g_emSelectThingSort.Npc,
            new List<ThingUIActionBntBase>()
            {
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("攻击"),
                    Desc = TFMgr.Get("选择一个单位,对其发起攻击。"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        // Only NPCs in the Normal health state qualify, and that check runs before
                        // the ownership, death and IsValid checks. The flee button below repeats
                        // this exact test, so both buttons pass or fail validity together.
                        var npc = t as Npc;
                        if (npc.HealthState != g_emNpcHealthState.Normal) return false;
                        return npc.IsPlayerThing && !npc.IsDeath && npc.IsValid;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // The mode data carries only an icon path. No target is chosen here.
                        var mode = new UIMainMenuListDef_Data()
                        {
                            Icon = "res/Sprs/ui/icon_yangshen01"
                        };
                        // Nothing is attacked in this delegate; it only switches the UI into
                        // IndividualCommand mode with this NPC as subject and the Attack command
                        // type.
                        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, mode, false, npc, g_emIndividualCommandType.Attack);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("逃跑"),
                    Desc = TFMgr.Get("脱离战斗并尝试逃跑"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        if (npc.HealthState != g_emNpcHealthState.Normal) return false;
                        return npc.IsPlayerThing && !npc.IsDeath && npc.IsValid;
                    },
                    IsEnable= (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Flee is enabled only while FightBody reports the NPC is fighting and
                        // CantStop is false, so a valid but idle NPC gets a button that fails this
                        // check.
                        return npc.IsPlayerThing && !npc.IsDeath && npc.IsValid && npc.FightBody.IsFighting && !npc.FightBody.CantStop;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // The fight is interrupted before RunAway is set and JobRunAway is started
                        // with BeginJobImmediately, so the new job starts from a stopped fight
                        // rather than waiting behind the current one.
                        npc.FightBody.InterruptFight();
                        npc.FightBody.RunAway = 180;
                        npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway", null, true));
                    },
                },

            }
        }
    };
    /// <summary>
    /// Main command table. Building, Item, Plant, Storage, AreaPlant, AreaTangt and Npc each appear
    /// once. A duplicate key in this collection initializer would make Dictionary.Add throw during
    /// static initialization, and the type would then fail to load.
    /// </summary>
    public static Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>> sThingUICommands = new Dictionary<g_emSelectThingSort, List<ThingUIActionBntBase>>()
    {
        {
            g_emSelectThingSort.Building,
            new List<ThingUIActionBntBase>()
            {
                #region 建筑命令
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("取消建造"),
                    Hide=true,
                    Icon = "res/Sprs/ui/icon_quxiaojianzao01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var buildt = t as BuildingThing;
                        // The state is compared by enum order. States 1 through 5 count as not
                        // yet built; 6 and up are checked by the ownership and production buttons
                        // below.
                        return buildt.BuildingState>=g_emBuildingState.Marking && buildt.BuildingState<g_emBuildingState.WaitMove;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var buildt = t as BuildingThing;
                        // Removes the building directly through RemoveThing. Unlike the dismantle
                        // button further down, no Dismantle command is added.
                        ThingMgr.Instance.RemoveThing(buildt, true, false);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("指定归属"),
                    Icon = "res/Sprs/ui/icon_guishu01",
                    Desc=TFMgr.Get("制定归属，如果对象是床也会改变房间所有者。"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        // A direct cast is used, so a Thing that is not a BuildingThing throws
                        // InvalidCastException here rather than a null reference later.
                        BuildingThing buildt = (BuildingThing)t;
                        // Needs a state at or past WaitMove and a Practice tag. Beds and practice
                        // spots share this button, and Act tells them apart through
                        // def.Building.IsBed.
                        return buildt.BuildingState>=g_emBuildingState.WaitMove && t.TagData.CheckTag("Practice")>0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing bed = (BuildingThing)t;
                        // The current owners' IDs are collected so the picker opens with them
                        // preselected. A null Owners list leaves the preselection empty.
                        List<int> selstatesids = new List<int>();
                        if (bed.Owners != null)
                        {
                            foreach (var item in bed.Owners)
                            {
                                selstatesids.Add(item.ID);
                            }
                        }
                        // The state is compared by its numeric value, and only 6 and 7 open the
                        // picker. Any other state that passed IsVaild makes the click do nothing.
                        if ((int)((BuildingThing)t).BuildingState >= 6 && (int)((BuildingThing)t).BuildingState<8)
                        {
                            // The selection result arrives later through this delegate. It clears
                            // every existing owner before assigning the chosen set, so the result
                            // replaces the old owners rather than merging with them.
                            Wnd_SelectNpc.Instance.Select(delegate (List<int> npcs)
                            {
                                if (bed.Owners != null && bed.Owners.Count > 0)
                                {
                                    // Owners is copied into an array before the loop. The
                                    // iteration therefore does not depend on whether SetBed(null)
                                    // or SetPracticePlace(null) changes Owners while it runs.
                                    var list = new Npc[bed.Owners.Count];
                                    bed.Owners.CopyTo(list);
                                    foreach (var item in list)
                                    {
                                        // Beds (IsBed > 0) are released through SetBed and
                                        // anything else through SetPracticePlace. The assignment
                                        // loop below uses the same split.
                                        if (bed.def.Building.IsBed > 0)
                                        {
                                            item.SetBed(null);
                                        }
                                        else
                                        {
                                            item.SetPracticePlace(null);
                                        }
                                    }
                                }
                                // A null selection still leaves the owners cleared by the block
                                // above, so a null result empties the building's ownership.
                                if (npcs != null)
                                {
                                    foreach (var id in npcs)
                                    {

                                        // IDs that no longer resolve to an Npc are skipped without
                                        // a message.
                                        var npc = ThingMgr.Instance.FindThingByID(id) as Npc;
                                        if (npc != null)
                                        {
                                            if (bed.def.Building.IsBed > 0)
                                            {
                                                npc.SetBed(bed);
                                            }
                                            else
                                            {
                                                npc.SetPracticePlace(bed);
                                            }
                                        }
                                    }
                                }
                            }
                            , bed.def.Building.IsBed > 0 ? g_emNpcRank.Normal : g_emNpcRank.Disciple
                            , 0, bed.def.Building.OwnerCount
                            , selstatesids, null, null, null, null, true);
                        }
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("生产"),
                    Icon = "res/Sprs/ui/icon_shengchan01",
                    Desc=TFMgr.Get("打开生产面板"),
                    IsVaild=(Thing t, AreaBase a) =>
                    {
                        // ProduceMachine is tested first, so m_lisProduceMenu is only reached when
                        // the machine exists. The _YITUI tag must be absent here; the sacrifice
                        // button below uses the same test with the tag present, so at most one of
                        // the two is valid for a building.
                        BuildingThing buildt = (BuildingThing)t;
                        return buildt.ProduceMachine != null && buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("_YITUI") <= 0 && buildt.ProduceMachine.m_lisProduceMenu.Count > 0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Act checks the Working state again on its own and does nothing when the
                        // building is in any other state.
                        if (((t as BuildingThing).BuildingState)== g_emBuildingState.Working)
                        {
                            // The window receives an empty argument array; this call does not pass
                            // the building.
                            Wnd_BuildingProduce.Instance.ShowOrUpdate(new object[] { });
                        }
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("祭祀"),
                    Icon = "res/Sprs/ui/icon_baishi01",
                    IsVaild=(Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (BuildingThing)t;
                        // Mirror of the production test with the _YITUI tag required instead of
                        // forbidden. It opens the same production window.
                        return buildt.ProduceMachine != null && buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("_YITUI") > 0 && buildt.ProduceMachine.m_lisProduceMenu.Count > 0;
                    },
                    Desc=TFMgr.Get("祭祀仙人遗蜕"),
                    Act = (Thing t, AreaBase a) =>
                    {
                        if (((t as BuildingThing).BuildingState)== g_emBuildingState.Working)
                        {
                            Wnd_BuildingProduce.Instance.ShowOrUpdate(new object[] { });
                        }
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("激活"),
                    Desc=TFMgr.Get("激活剑阵,需要一个角色前来操作，剑阵会在战斗结束后自动关闭。"),
                    Icon = "res/Sprs/ui/icon_shouliu01",
                    IsVaild=(Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Valid for Working buildings with the Zhen tag. IsActed and Act then cast
                        // Helper to BuildingHelperZhen.
                        return buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("Zhen") > 0;
                    },
                    IsActed=(Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        var helper = (buildt.Helper as BuildingHelperZhen);
                        // Any state at or past OnActive in enum order counts as active, so later
                        // states count as well.
                        return helper.State >= BuildingHelperZhen.g_emZhenState.OnActive;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        var helper = (buildt.Helper as BuildingHelperZhen);
                        // Uses the same threshold as IsActed: an active array is closed through
                        // CloseCMD, and any earlier state is opened through OpenCMD.
                        if (helper.State >= BuildingHelperZhen.g_emZhenState.OnActive)
                        {

                            helper.CloseCMD();
                        }
                        else
                        {
                            helper.OpenCMD();
                        }
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("除魔"),
                    Desc=TFMgr.Get("消耗49点香火值，祖师分身下凡战斗，持续一天。"),
                    Icon = "res/Sprs/ui/icon_zhuangbeidaoju01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        // The ancestor-shrine buttons that follow share one check chain: Working
                        // state, the _YITUI tag, the NPC whose ID BuildingHelperYiTui stores, and
                        // then a skill on that NPC's Gong. Each button tests a different skill
                        // name.
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.BuildingState != g_emBuildingState.Working) return false;
                        if (buildt.TagData.CheckTag("_YITUI") <= 0) return false;
                        // The helper is cast only after the tag check has passed, so untagged
                        // buildings never reach this line.
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc=ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        // A missing NPC, whether the ID is not found or the thing is not an Npc,
                        // makes the button invalid instead of throwing.
                        return npc != null && npc.PropertyMgr.Practice.Gong.CheckSkill("chumo");
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Enablement is kept apart from validity: the button can be valid yet
                        // disabled while Incense is below 49. The linked NPC must also exist and
                        // have AtG false.
                        if (buildt.Incense < 49) return false;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc = ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        return npc != null && !npc.AtG;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Act does not re-check Incense, so 49 is subtracted here whenever this
                        // delegate runs, before the NPC is touched.
                        buildt.Incense -= 49f;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc = ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        // The linked NPC is moved to the building's key. It then gets the
                        // Sys_Jianglingfenshen modifier, Ling refilled to MaxLing, and the attack,
                        // defence and target modes set to 1, 1 and 2 before its landing job
                        // starts.
                        npc.SetPostion(buildt.Key, false, true);
                        npc.AddModifier("Sys_Jianglingfenshen", 1f);
                        npc.AddLing(npc.MaxLing);
                        npc.AtkMode = 1;
                        npc.DefMode = 1;
                        npc.TargetMode = 2;
                        // JobIdle is created with the Jumpoffjian name and a localized label, and
                        // BeginJobImmediately starts it at once.
                        npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobIdle", null, 1f, "Jumpoffjian", TFMgr.Get("落地")));
                        // The effect is placed at npc.Pos, which is why SetPostion has to run
                        // before this line.
                        EffectPool.Instance.GetEffect(100003, npc.Pos, 10, false);
                        // The static UseOldMessage switch chooses between the older MsgMgr call
                        // and MessageMgr. Both report the same NPC by name, each with its own
                        // message ID.
                        if (MessageMgr.UseOldMessage)
                        {
                            MsgMgr.Instance.AddMsg(54, npc, npc.GetName(), 0);
                        }
                        else
                        {
                            MessageMgr.Instance.AddMessage(14, new List<Thing>() { npc}, npc.GetName());
                        }
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("讲道"),
                    Desc=TFMgr.Get("消耗49点香火值，祖师分身下凡讲道，持续一天。(内门弟子会在选择周围的蒲团或者空地听讲)"),
                    Icon = "res/Sprs/ui/icon_baishi01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.BuildingState != g_emBuildingState.Working) return false;
                        if (buildt.TagData.CheckTag("_YITUI") <= 0) return false;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc=ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        return npc != null && npc.PropertyMgr.Practice.Gong.CheckSkill("jiangdao");
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.Incense < 49) return false;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc = ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        return npc != null && !npc.AtG;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Unlike the previous button, this Act spends no incense. It only enters
                        // the JiangDao command mode with the building as subject.
                        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, false, t, g_emIndividualCommandType.JiangDao);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("灌顶"),
                    Desc=TFMgr.Get("消耗9点香火值，为一名弟子灌顶，直接赐予其50000点参悟值。"),
                    Icon = "res/Sprs/ui/icon_shouliu01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.BuildingState != g_emBuildingState.Working) return false;
                        if (buildt.TagData.CheckTag("_YITUI") <= 0) return false;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc=ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        return npc != null && npc.PropertyMgr.Practice.Gong.CheckSkill("guanding");
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Only the cost is checked. Unlike the previous two buttons, the linked
                        // NPC's AtG state is not consulted.
                        if (buildt.Incense < 9) return false;
                        return true;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Enters the Guanding command mode with the building as subject; this
                        // delegate deducts no incense.
                        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, false, t, g_emIndividualCommandType.Guanding);

                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("赐器"),
                    Desc=TFMgr.Get("消耗25点香火值，获得祖师的赏赐。"),
                    Icon = "res/Sprs/ui/icon_liandan01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.BuildingState != g_emBuildingState.Working) return false;
                        if (buildt.TagData.CheckTag("_YITUI") <= 0) return false;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc=ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        return npc != null && npc.PropertyMgr.Practice.Gong.CheckSkill("ciqi");
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Only the 25-incense cost gates this button; the linked NPC is checked
                        // solely in IsVaild.
                        if (buildt.Incense < 25) return false;
                        return true;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // The reward item is spawned at a free key that GetFreeKey finds from the
                        // building's key. Incense is taken only when AddItemThing returns an item,
                        // so a failed spawn costs nothing.
                        var item=ThingMgr.Instance.AddItemThing(World.Instance.map.GetFreeKey(t.Key, 25),"Item_ZuShiZhiCi", t.map, 1);
                        if (item != null) {
                            var buildt = (t as BuildingThing);
                            buildt.Incense -= 25f;
                            var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                            var npc=ThingMgr.Instance.FindThingByID(npcid) as Npc;
                            // The item's name gets the linked NPC's name as a prefix. This relies
                            // on the NPC still resolving, as IsVaild required.
                            item.SetName(npc.GetName() + item.GetName());
                            // A FlyLine prefab is loaded from Resources, instantiated, and drawn
                            // from the building to the new item's view position, with 0.2 as
                            // Begin's last argument.
                            GameObject obj = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Effect/System/FlyLine")) as GameObject;
                            FlyLineRender line = obj.GetComponent<FlyLineRender>();
                            line.Begin(buildt.Pos, item.ViewPos, 0.2f);
                        }       
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("开光"),
                    Desc=TFMgr.Get("消耗25点香火值，随机为一个物品提高1~4阶品阶，最高不超过12阶。"),
                    Icon = "res/Sprs/ui/icon_lianbao01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.BuildingState != g_emBuildingState.Working) return false;
                        if (buildt.TagData.CheckTag("_YITUI") <= 0) return false;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc=ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        return npc != null && npc.PropertyMgr.Practice.Gong.CheckSkill("kaiguang");
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.Incense < 25) return false;
                        return true;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Enters the KaiGuang command mode with the building as subject; no
                        // incense is deducted in this delegate.
                        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, false, t, g_emIndividualCommandType.KaiGuang);

                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("淬体"),
                    Desc=TFMgr.Get("消耗25点香火值，为一个外门角色治疗所有疾病，恢复所有器官，并提高五维。"),
                    Icon = "res/Sprs/ui/icon_shouliu01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.BuildingState != g_emBuildingState.Working) return false;
                        if (buildt.TagData.CheckTag("_YITUI") <= 0) return false;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc=ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        return npc != null && npc.PropertyMgr.Practice.Gong.CheckSkill("cuiti");
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.Incense < 25) return false;
                        return true;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Enters the CuiTi command mode with the building as subject; no incense
                        // is deducted in this delegate.
                        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, false, t, g_emIndividualCommandType.CuiTi);

                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("庇护"),
                    Desc=TFMgr.Get("消耗9点香火值，清除所有天气并获得庇护。"),
                    Icon = "res/Sprs/ui/icon_chuanshou01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.BuildingState != g_emBuildingState.Working) return false;
                        if (buildt.TagData.CheckTag("_YITUI") <= 0) return false;
                        var npcid = ((buildt.Helper as BuildingHelperYiTui).NpcID);
                        var npc=ThingMgr.Instance.FindThingByID(npcid) as Npc;
                        return npc != null && npc.PropertyMgr.Practice.Gong.CheckSkill("bihu");
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        if (buildt.Incense < 9) return false;
                        return true;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // The 9 incense is subtracted first. ClearAllWeather then runs before
                        // BeginWeather, so the clear does not remove the newly started ZuShiBiHu
                        // weather.
                        buildt.Incense -= 9;
                        World.Instance.Weather.ClearAllWeather();
                        World.Instance.Weather.BeginWeather("ZuShiBiHu");
                        // The effect plays at the building's view position.
                        EffectPool.Instance.GetEffect(90016, t.ViewPos, 3);       
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("法宝归阵"),
                    Desc=TFMgr.Get("选择一个法宝，将其归入阵法之中。"),
                    Hide=false,
                    Icon = "res/Sprs/ui/icon_lianbao01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        // Uses the same Zhen-tag test as the array activation button, so both are
                        // valid on the same buildings.
                        BuildingThing buildt = (t as BuildingThing);
                        return buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("Zhen") > 0;
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        // Active while a BagCarryItem command is pending on the building.
                        return t.CheckCommandSingle("BagCarryItem", false) != null;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Toggle: with no BagCarryItem pending, the UI enters ItemShelfFabo mode;
                        // with one pending, a click removes it.
                        if (t.CheckCommandSingle("BagCarryItem", false) == null)
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, false, t, g_emIndividualCommandType.ItemShelfFabo);
                        }
                        else
                        {
                            t.RemoveCommand("BagCarryItem");
                        }
                    },
                   
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        // Returns a one-element list holding the carry command's Pos, or null when
                        // nothing is pending, so callers must accept null.
                        var cmdI = t.CheckCommandSingle("BagCarryItem", false) as CommandBagCarryItem;
                        if (cmdI == null) return null;
                        var rs = new List<Vector3>();
                        rs.Add(cmdI.Pos);
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("撰写内容"),
                    Desc=TFMgr.Get("在这个建筑上撰写内容，只有一次机会。"),
                    Hide=false,
                    Icon = "res/Sprs/ui/icon_chuanshou01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // string.IsNullOrEmpty(ExDesc) makes this a one-time action: once any text
                        // is stored, the button stops being valid.
                        return buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("WriteTxt") > 0 && string.IsNullOrEmpty(buildt.ExDesc);
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing building = (t as BuildingThing);
                        // Opens an input message box whose callback receives the typed text.
                        // SetInputLength(7) is then called on the box that Show returns.
                        Wnd_Message.Show(string.Empty, 1, (rs) =>
                        {
                            
                            // building comes from an as cast in the outer scope, so the null check
                            // covers a selected thing that was not a BuildingThing.
                            if (building != null)
                            {
                                building.ExDesc = rs;
                                // After the text is stored, the view receives SetTitle with the
                                // same string so its label matches ExDesc.
                                building.View.SendViewMessage("SetTitle", building.ExDesc);
                            }
                           
                        }, true, TFMgr.Get("撰写内容"), 1).SetInputLength(7);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("敲钟"),
                    Desc=TFMgr.Get("敲响警钟,外门弟子会聚集到周围。"),
                    Hide=false,
                    Icon = "res/Sprs/ui/icon_hand",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Bells are recognised by the Zhong tag on a Working building.
                        return buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("Zhong") > 0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // The bell counts as rung in either of two forms: an Alarmbell command, or
                        // an AlarmbellAction simple action flagged Alarmbell. A click finishes
                        // whichever form exists, and a new action is added only when neither
                        // exists.
                        var cmd=buildt.CheckCommandSingle("Alarmbell", false);
                        if(cmd != null)
                        {
                            cmd.FinishCommand(true, false);
                        }
                        else
                        {
                            var cma = buildt.CheckCommandSingle("AlarmbellAction", false) as CommandSimpleAction;
                            if (cma!=null&& cma.Flag == "Alarmbell")
                            {
                                cma.FinishCommand(true, false);
                                return;
                            }
                            // The new action is stored under AlarmbellAction and flagged
                            // Alarmbell, so both the branch above and IsActed recognise it on the
                            // next check.
                            buildt.AddSimpleActionCommand(3, "kszdpugong2", TFMgr.Get("敲钟"),"Alarmbell", 0, null, 1, null, "AlarmbellAction");
                        }
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        // Mirrors Act: the bell is active when either form of the bell command
                        // exists.
                        BuildingThing buildt = (t as BuildingThing);
                        var cmd=buildt.CheckCommandSingle("Alarmbell", false);
                        if(cmd!=null )
                        {
                            return true;
                        }
                        else
                        {
                            var cma = buildt.CheckCommandSingle("AlarmbellAction", false) as CommandSimpleAction;
                            if (cma!=null && cma.Flag == "Alarmbell")
                            {
                                return true;
                            }
                        }   
                        return false;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("打水"),
                    Desc=TFMgr.Get("从井里打水。"),
                    Hide=false,
                    Icon = "res/Sprs/ui/icon_hand",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // The well is found by def.Name equal to Well, not by a tag.
                        return buildt.BuildingState == g_emBuildingState.Working && buildt.def.Name == "Well";
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Only a SimpleAction flagged DrewWater counts. A SimpleAction with any
                        // other flag is left alone, and a new DrewWater action is still added.
                        var cma = buildt.CheckCommandSingle("SimpleAction", false) as CommandSimpleAction;
                        if (cma != null && cma.Flag == "DrewWater")
                        {
                            cma.FinishCommand(true, false);
                            return;
                        }
                        // The DrewWater flag passed here is what IsActed and the branch above look
                        // for.
                        buildt.AddSimpleActionCommand(5, "assemble", TFMgr.Get("打水"), "DrewWater");
                        
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        var cma = buildt.CheckCommandSingle("SimpleAction", false) as CommandSimpleAction;
                        if (cma != null && cma.Flag == "DrewWater")
                        {
                            return true;
                        }
                        return false;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("点燃"),
                    Desc=TFMgr.Get("点燃烟花"),
                    Hide=false,
                    Icon = "res/Sprs/ui/icon_hand",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        // Helper is cast with as and null-checked, so buildings without a
                        // BuildingHelperFirecracker fail validity instead of throwing. A helper
                        // that is already Runing also makes the button invalid.
                        BuildingThing buildt = (t as BuildingThing);
                        var helper=(buildt.Helper as BuildingHelperFirecracker);
                        return buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("_FIRECRACKER")>0&& helper!=null && !helper.Runing;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Same SimpleAction toggle as the well, keyed on the Firecracker flag.
                        var cma = buildt.CheckCommandSingle("SimpleAction", false) as CommandSimpleAction;
                        if (cma != null && cma.Flag == "Firecracker")
                        {
                            cma.FinishCommand(true, false);
                            return;
                        }
                        buildt.AddSimpleActionCommand(5, "assemble", TFMgr.Get("点燃"), "Firecracker");
                        
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        var cma = buildt.CheckCommandSingle("SimpleAction", false) as CommandSimpleAction;
                        if (cma != null && cma.Flag == "Firecracker")
                        {
                            return true;
                        }
                        return false;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("放置物品"),
                    Desc=TFMgr.Get("选择一个物品，将其放在置物台上。"),
                    Hide=false,
                    Icon = "res/Sprs/ui/icon_fangzhiwupin01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Shelves are recognised by the ItemShelf tag on a Working building.
                        return buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("ItemShelf") > 0;
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        return t.CheckCommandSingle("BagCarryItem", false) != null;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Toggle: enters ItemShelf mode when no BagCarryItem is pending; otherwise
                        // it removes the pending one.
                        if (t.CheckCommandSingle("BagCarryItem", false) == null)
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, null, false, t, g_emIndividualCommandType.ItemShelf);
                        }
                        else
                        {
                            t.RemoveCommand("BagCarryItem");
                        }
                    },
                   
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var cmdI = t.CheckCommandSingle("BagCarryItem", false) as CommandBagCarryItem;
                        if (cmdI == null) return null;
                        var rs = new List<Vector3>();
                        rs.Add(cmdI.Pos);
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("丢下物品"),
                    Desc=TFMgr.Get("将置物台上的物品丢下。"),
                    Hide=false,
                    Icon = "res/Sprs/ui/icon_diuxiawupin01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Requires at least one item in the shelf's bag, because Act reads
                        // m_lisItems[0].
                        return buildt.BuildingState == g_emBuildingState.Working && buildt.TagData.CheckTag("ItemShelf") > 0 && buildt.Bag.m_lisItems.Count > 0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        BuildingThing buildt = (t as BuildingThing);
                        // Only the first item gets its view reactivated, is picked up and unhidden
                        // before DropAll runs. Any other items in the bag only go through DropAll.
                        var item = buildt.Bag.m_lisItems[0];
                        if (item.View != null)
                        {
                            item.View.gameObject.SetActive(true);
                        }
                        item.PickUp();
                        item.SetHide(false);
                        buildt.Bag.DropAll();
                        // The view then receives RemoveItem.
                        buildt.View.SendViewMessage("RemoveItem");
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("移动"),
                    Icon = "res/Sprs/ui/icon_yidong02",
                    Desc = TFMgr.Get("将这个建筑移动到另一个地方，这个命令会在建筑空闲后被执行。"),
                    WorkKind = g_emBehaviourWorkKind.Build,
                    IsVaild=(t, a) =>
                    {
                        var buildt = (t as BuildingThing);
                        // Moving needs a packable def (BePackage > 0), a non-floor building, and a
                        // state that is Created or any state from WaitMats onward except
                        // Destroied. The range test depends on the enum order of
                        // g_emBuildingState.
                        return buildt.def.Building.BePackage>0 &&
                        (buildt.BuildingState == g_emBuildingState.Created ||
                        (buildt.BuildingState >= g_emBuildingState.WaitMats && buildt.BuildingState!=g_emBuildingState.Destroied)) &&
                        !(buildt.def.Building.IsFloor > 0);
                    },
                    IsActed = (t, a) =>
                    {
                        return t.CheckCommandSingle("MoveBuilding", false) != null ;
                    },
                    Act = (t, a) =>
                    {
                        // Toggle: with no MoveBuilding pending, the UI enters Build mode with the
                        // def name, stuff def and this building. Otherwise the pending move is
                        // removed.
                        if (t.CheckCommandSingle("MoveBuilding", false) == null)
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, null, false, t.def.Name, t.StuffDef, t);
                        }
                        else
                        {
                            t.RemoveCommand("MoveBuilding", false);
                        }
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var cmdI = t.CheckCommandSingle("MoveBuilding", false) as CommandMoveBuilding;
                        if (cmdI == null) return null;
                        var rs = new List<Vector3>();
                        // The position comes from the thing whose ID is MoveToID. The result of
                        // FindThingByID is used without a null check, so that thing must exist
                        // while the command is pending.
                        rs.Add(ThingMgr.Instance.FindThingByID(cmdI.MoveToID).ViewPos);
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("重建"),
                    Icon = "res/Sprs/ui/icon_building01",
                    Desc = TFMgr.Get("重新建造这个建筑。"),
                    WorkKind = g_emBehaviourWorkKind.Build,
                    IsVaild=(t, a) =>
                    {
                        var buildt = (t as BuildingThing);
                        // Only destroyed buildings can be rebuilt.
                        return buildt.BuildingState == g_emBuildingState.Destroied;
                    },
                    Act = (t, a) =>
                    {
                        var buildt = (t as BuildingThing);
                        // The state is set back to WaitMats before AddMatNeed runs, so the
                        // material need is added to a building already waiting for materials.
                        buildt.ChangeState(g_emBuildingState.WaitMats);
                        buildt.AddMatNeed();
                    },
                },
                new ThingUIActionBntCMD("Dismantle")
                {
                    Name = TFMgr.Get("拆除"),
                    Icon = "res/Sprs/ui/icon_chaichu",
                    Desc = TFMgr.Get("拆除这个建筑。"),
                    WorkKind = g_emBehaviourWorkKind.Build,
                    IsVaild=(t, a) =>
                    {
                        var buildt = (t as BuildingThing);
                        // Created, or any state from WaitMats onward including Destroied,
                        // qualifies; floors are excluded.
                        return
                        (buildt.BuildingState == g_emBuildingState.Created ||
                        buildt.BuildingState >= g_emBuildingState.WaitMats) &&
                        !(buildt.def.Building.IsFloor > 0);
                    },
                    Act = (t, a) =>
                    {
                        // This initializer assigns Act and so replaces the DoAct toggle that the
                        // ThingUIActionBntCMD constructor installed. IsActed from the constructor
                        // is kept.
                        var buildt = (t as BuildingThing);
                        var def = buildt.def;
                        // Removal is immediate in three cases: QuickBuild is on, the def costs no
                        // stuff and has no CostItems, or the building is already Destroied. In
                        // every other case a Dismantle command is toggled.
                        if (GameMain.Instance.QuickBuild|| (def.Building.BeMade.CostStuffCount <= 0 && def.Building.BeMade.CostItems == null) || buildt.BuildingState == g_emBuildingState.Destroied)
                        {
                            ThingMgr.Instance.RemoveThing(buildt, true, false);
                        }else
                        {
                            // Same toggle as DoAct, except that production is cleared before
                            // Dismantle is added.
                            var cmds = t.CheckCommand("Dismantle", false);
                            if(cmds == null || cmds.Count == 0)
                            {
                                // When the produce list is empty, pending MakeItem commands are
                                // removed and FixNpcJobLock is called for JobMakeItem before the
                                // Dismantle command is added.
                                if (buildt.ProduceMachine != null && buildt.ProduceMachine.m_lisProduceList.Count == 0)
                                {
                                    buildt.RemoveCommand("MakeItem", true);
                                    buildt.CMDLock.FixNpcJobLock("JobMakeItem");
                                }
                                t.AddCommand("Dismantle");
                            }
                            else
                            {
                                t.RemoveCommand("Dismantle", false);
                            }
                        }
                    },
                },
                #endregion
            }
        },
        {
            g_emSelectThingSort.Item,
            new List<ThingUIActionBntBase>()
            {
                #region 物品命令
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("装备给与"),
                    Icon = "res/Sprs/ui/icon_zhuangbeidaoju01",
                    Hide=false,
                    Desc=TFMgr.Get("将这个装备给与一个角色，角色会自动前来装备。"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var item = t as ItemThing;
                        // Valid for usable items with a free count whose def has Equip data, that
                        // carry EquptData, or that are labelled Esoterica.
                        return item.IsValid && (item.FreeCount > 0) && (item.def.Item.Equip != null || item.EquptData != null || item.def.Item.Lable == g_emItemLable.Esoterica);
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var item=t as ItemThing;
                        // FightFabao and Esoterica items offer Disciple-rank NPCs in the picker;
                        // every other item offers Normal-rank ones.
                        bool grouphasfabao = t.def.Item.Lable == g_emItemLable.FightFabao||t.def.Item.Lable== g_emItemLable.Esoterica;
                        Wnd_SelectNpc.Instance.Select((List<int> npcids) =>
                        {
                            // Only the first selected ID is used; a null or empty selection does
                            // nothing.
                            if (npcids != null && npcids.Count > 0)
                            {
                                var npc = ThingMgr.Instance.FindThingByID(npcids[0]) as Npc;
                                // An Esoterica item whose EsotericaID the chosen NPC has already
                                // learned is refused with a message.
                                if (((t as ItemThing).IsEsoterica) && npc.PropertyMgr.Practice.LearnedEsoterical((t as ItemThing).EsotericaID))
                                {
                                    Wnd_Message.Show(string.Format(TFMgr.Get("{0}已经学过这本秘籍了"), npc.GetName()), 1);
                                    return;
                                }
                                // If CheckEquipCell returns None, the NPC has no slot for the
                                // item, and the command is not added.
                                if (npc.CheckEquipCell(item) == g_emEquipType.None)
                                {
                                    Wnd_Message.Show(string.Format(TFMgr.Get("{0}没有对应的装备槽位了"), npc.GetName()), 1);
                                    return;
                                }
                                // The command goes on the NPC, not the item, with the item as its
                                // argument.
                                ThingMgr.Instance.FindThingByID(npcids[0]).AddCommand("EquipItem", item);
                            }
                        },grouphasfabao? g_emNpcRank.Disciple:g_emNpcRank.Normal);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("食用给与"),
                    Icon = "res/Sprs/ui/icon_shiyong01",
                    Hide=false,
                    Desc=TFMgr.Get("将这个物品给与一个角色，角色会自动前来食用。"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var item = t as ItemThing;
                        // Valid for usable items with a free count that EatAble accepts.
                        return item.IsValid && (item.FreeCount > 0) && item.EatAble();
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var item=t as ItemThing;
                        // Select is called with only a callback, so every other parameter keeps
                        // its default.
                        Wnd_SelectNpc.Instance.Select((List<int> npcids) =>
                        {
                            if (npcids != null && npcids.Count > 0)
                            {
                                var npc = ThingMgr.Instance.FindThingByID(npcids[0]) as Npc;
                                // EatItem is added to the first chosen NPC with the item as its
                                // argument.
                                ThingMgr.Instance.FindThingByID(npcids[0]).AddCommand("EatItem", item);
                            }
                        });
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("归阵"),
                    Icon = "res/Sprs/ui/icon_lianbao01",
                    Hide=false,
                    Desc=TFMgr.Get("搬运这个法宝并将其放置到阵法之中。"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var item = t as ItemThing;
                        // Needs at least one Zhen-tagged building in the warehouse count and a
                        // FightFabao item with a free count.
                        return World.Instance.Warehouse.GetBuildingCountByTag("Zhen") > 0
                        && item.IsValid && (item.FreeCount > 0) && item.def.Item.Lable == g_emItemLable.FightFabao;
                    },
                    IsActed=(Thing t, AreaBase a) =>
                    {
                        // Active while the item carries a ZhenCarry command.
                        return t.CheckCommandSingle("ZhenCarry") != null;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var item=t as ItemThing;
                        var cmd=item.CheckCommandSingle("ZhenCarry");
                        if(cmd==null)
                        {
                            // FindBuilding looks for a Zhen-tagged building from the item's key.
                            // If it finds none, the click has no effect and no message is shown.
                            var build=World.Instance.map.Things.FindBuilding(null, 9999, "Zhen", item.Key, false);
                            if (build!=null)
                            {
                                // One unit is requested through the building bag's AddBegItem with
                                // the flag ZhenCarry, the same name that IsActed checks on the
                                // item.
                                build.Bag.AddBegItem(t as ItemThing, 1, "ZhenCarry");
                            }
                        }
                        else
                        {
                            // A pending carry is finished, not removed.
                            cmd.FinishCommand();
                        }
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("放置"),
                    Icon = "res/Sprs/ui/icon_fangzhiwupin01",
                    Hide=false,
                    Shift=true,
                    Desc=TFMgr.Get("将物品的一个单位放置到置物台上。"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var item = t as ItemThing;
                        // Any usable item with a free count can be placed.
                        return item.IsValid && (item.FreeCount > 0);
                    },
                    IsActed=(Thing t, AreaBase a) =>
                    {
                        // Unlike most checks here, PutCarry is looked up with true as the second
                        // argument; Act and GetTargetPos pass the same value.
                        return t.CheckCommandSingle("PutCarry", true) != null;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var item=t as ItemThing;
                        var cmd=item.CheckCommandSingle("PutCarry", true);
                        // Holding LeftShift starts a new placement even when a PutCarry already
                        // exists, so several can be queued. Without Shift, a second click finishes
                        // the existing command.
                        if(cmd==null||Input.GetKey(KeyCode.LeftShift))
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_fangzhiwupin01"
                            }, true, item, g_emIndividualCommandType.ShelfMove);
                        }
                        else
                        {
                            cmd.FinishCommand();
                        }
                    },
                   
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var cmdI = t as ItemThing;
                        var rs = new List<Vector3>();
                        // All PutCarry commands are visited because Shift can queue more than one.
                        // Each valid command adds its target thing's position, and an empty result
                        // becomes null.
                        var cmds = cmdI.CheckCommand("PutCarry", true);
                        if (cmds != null)
                        {
                            cmds.ForEach(cmd =>
                            {
                                if (cmd != null && cmd.m_bValid)
                                {
                                    var cmdS = cmd as CommandCarry;
                                    // Targets whose IDs no longer resolve are skipped.
                                    var item = ThingMgr.Instance.FindThingByID(cmdS.TargetID);
                                    if(item!=null)
                                        rs.Add(item.ViewPos);
                                }
                            });
                        }
                        return rs.Count == 0 ? null : rs;
                    },
                },
                new ThingUIActionBntCMD("Melting")
                {
                    Name = TFMgr.Get("熔炼"),
                    Desc = TFMgr.Get("内门弟子将会尝试将这个物品熔炼为灵石。\n每500灵气可以熔炼为一个灵石。 如果是法宝，则法宝的品阶越高，熔炼出的灵石越多。"),
                    Icon = "res/Sprs/ui/icon_ronglian01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        // Needs an actable item and a created school. Act and IsActed come from
                        // the ThingUIActionBntCMD toggle for Melting.
                        var item = t as ItemThing;
                        if (!item.Actable|| !SchoolMgr.Instance.Created)
                        {
                            return false;
                        }
                        return true;
                    },
                }, 
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("安装"),
                    Icon = "res/Sprs/ui/icon_zhuangbeidaoju01",
                    Hide=false,
                    Desc=TFMgr.Get("将这个建筑安装到地上。"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var item = t as ItemThing;
                        // PackBuilding holds the ID of the packed building. Any positive value
                        // passes here, and Act checks whether that ID still resolves.
                        return item.IsValid && (item.FreeCount > 0) && (item.PackBuilding>0);
                    },
                    IsActed=(Thing t, AreaBase a) =>
                    {
                        return t.CheckCommandSingle("MoveBuilding", true) != null;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var item=t as ItemThing;
                        if (t.CheckCommandSingle("MoveBuilding", true) == null)
                        {
                            // If the packed building no longer exists, a message is shown and the
                            // item itself is removed.
                            var build=ThingMgr.Instance.FindThingByID(item.PackBuilding);
                            if (build == null)
                            {
                                Wnd_Message.Show(TFMgr.Get("这个道具似乎已经损坏了"), 1, null, true);
                                ThingMgr.Instance.RemoveThing(item, false, false);
                                return;
                            }
                            // Enters Build mode with the packed building's def name, stuff def and
                            // instance, plus the item.
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, null, false, build.def.Name, build.StuffDef, build,item);
                        }
                        else
                        {
                            t.RemoveCommand("MoveBuilding", false);
                        }
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var cmdI = t.CheckCommandSingle("MoveBuilding", true) as CommandMoveBuilding;
                        if (cmdI == null) return null;
                        var rs = new List<Vector3>();
                        // As with building moves, the thing at MoveToID is read without a null
                        // check, so it must exist while the command is pending.
                        rs.Add(ThingMgr.Instance.FindThingByID(cmdI.MoveToID).ViewPos);
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("禁用"),
                    Icon = "res/Sprs/ui/icon_jinyongwupin01",
                    Hide=false,
                    Desc=TFMgr.Get("禁用这个物品,小人不会对其发起主动交互。"),
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var item = t as ItemThing;
                        // Any valid item can be disabled or re-enabled.
                        return item.IsValid;
                    },
                    IsActed=(Thing t, AreaBase a) =>
                    {
                        var item = t as ItemThing;
                        // IsActed is the inverse of Actable, so a disabled item reports as active.
                        return !item.Actable;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var item = t as ItemThing;
                        if (item == null) return;
                        // Actable is flipped first, and FixItem is called after the change.
                        item.SetActable(!item.Actable);
                        item.FixItem();
                    },
                },
                #endregion
            }
        },
        {
             g_emSelectThingSort.Plant,
            new List<ThingUIActionBntBase>()
            {
                #region 自然物命令
                new ThingUIActionBntCMD("Mine")
                {
                    Name = TFMgr.Get("开采"),
                    Desc=TFMgr.Get("开采这个矿石"),
                    Icon = "res/Sprs/ui/icon_kaicai02",
                    WorkKind = g_emBehaviourWorkKind.Mine,
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        // Only Mine-kind plants with some growth and the Dig harvest tag can be
                        // mined. The Mine command itself is toggled by ThingUIActionBntCMD.
                        var plant = t as PlantThing;
                        if (plant.def.Plant.Kind != g_emPlantKind.Mine) return false;
                        return plant.GrowProgress > 0 && plant.def.Harvest.CheckHarvestTag(g_emHarvestTag.Dig);
                    },
                },
                new ThingUIActionBntCMD("Harvest",null, new List<string>(){ "Cutoff"})
                {
                    // Harvest links Cutoff, so adding a Harvest command removes any pending Cutoff
                    // on the plant.
                    Name = TFMgr.Get("收获"),
                    Desc=TFMgr.Get("收获这个植物"),
                    Icon = "res/Sprs/ui/icon_shouhuo02",
                    WorkKind = g_emBehaviourWorkKind.Plant,
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var plant = t as PlantThing;
                        if (!plant.IsAlive) return false;
                        // The plant must be alive with HarvestProgress above 50 (51 passes, 50
                        // does not). Its def must also allow Harvest, SquatCollection or
                        // StandCollection.
                        return plant.HarvestProgress > 50 && (plant.def.Harvest.CheckHarvestTag(g_emHarvestTag.Harvest)||plant.def.Harvest.CheckHarvestTag(g_emHarvestTag.SquatCollection)|| plant.def.Harvest.CheckHarvestTag(g_emHarvestTag.StandCollection));
                    },
                },
                new ThingUIActionBntCMD("Log",false, new List<string>(){ "Harvest"})
                {
                    // Log links Harvest, so ordering a cut removes a pending Harvest.
                    Name = TFMgr.Get("砍伐"),
                    Desc=TFMgr.Get("砍伐这棵树木"),
                    Icon = "res/Sprs/ui/icon_kanfa02",
                    WorkKind = g_emBehaviourWorkKind.Cutoff,
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var plant = t as PlantThing;
                        // A plant already in HarvestedDie cannot be logged. Otherwise it needs
                        // growth and the Cut tag.
                        if (plant.PlantState == g_emPlantState.HarvestedDie)
                        {
                            return false;
                        }
                        return plant.GrowProgress > 0 && plant.def.Harvest.CheckHarvestTag(g_emHarvestTag.Cut);
                    },
                },
                new ThingUIActionBntCMD("Cutoff",true, new List<string>(){ "Harvest"})
                {
                    // Cutoff links Harvest, so adding a removal drops a pending Harvest.
                    Name = TFMgr.Get("移除"),
                    Desc=TFMgr.Get("移除这个植物"),
                    Icon = "res/Sprs/ui/icon_gechu02",
                    WorkKind = g_emBehaviourWorkKind.Cutoff,
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var plant = t as PlantThing;
                        // Mines and objects are excluded. The rest qualify when grown but not
                        // cuttable, or when already HarvestedDie, which is the state the log
                        // button rejects.
                        if (plant.def.Plant.Kind== g_emPlantKind.Mine|| plant.def.Plant.Kind == g_emPlantKind.Object)
                        {
                            return false;
                        }
                        return (plant.GrowProgress > 0 && !plant.def.Harvest.CheckHarvestTag(g_emHarvestTag.Cut))||plant.PlantState== g_emPlantState.HarvestedDie;
                    },
                },
                #endregion
            }
        },
        {
            g_emSelectThingSort.Storage,
            new List<ThingUIActionBntBase>()
            {
                #region 仓库/堆放区命令
                new ThingUIActionBntBase()
                {
                    // Storage buttons set no IsVaild delegate and act on the AreaBase argument
                    // rather than the Thing.
                    Name = TFMgr.Get("仓库筛选"),
                    Desc=TFMgr.Get("修改仓库储存类型"),
                    Icon = "res/Sprs/ui/icon_dakai01",
                    Act = (Thing t, AreaBase a) =>
                    {
                        // The area is cast with as to AreaStorage before it is handed to the
                        // selection window.
                        Wnd_StorageArea.Instance.Select(a as AreaStorage);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("重新整理"),
                    Desc=TFMgr.Get("重新整理仓库"),
                    Icon = "res/Sprs/ui/icon_hand",
                    Act = (Thing t, AreaBase a) =>
                    {
                        ((AreaStorage)a).CleanExcludeItems();
                    },
                },
                #region 通用
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("删除区域"),
                    Desc=TFMgr.Get("删除这个区域"),
                    Hide=true,
                    Icon = "res/Sprs/ui/icon_shanchuquyu01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        // Deletion needs a non-null, non-empty grid list. The plant and hall areas
                        // below repeat the same check.
                        return a.m_lisGrids != null && a.m_lisGrids.Count > 0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        a.RemoveAllGrid();
                    },
                },
                #endregion
                #endregion
            }
        },
        {
            g_emSelectThingSort.AreaPlant,
            new List<ThingUIActionBntBase>()
            {
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("生长程度"),
                    Desc =TFMgr.Get("设置种植植物的生长程度"),
                    Icon = "res/Sprs/ui/icon_what",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        // The growth setter is offered only while QuickBuild is on.
                        return GameMain.Instance.QuickBuild;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var desc = TFMgr.Get("选择生长程度");
                        var options = 2;
                        // One slider value is applied to every plant in the area. The first 100
                        // units set GrowProgress and the next 100 set HarvestProgress: v = 150
                        // gives growth 100 and harvest 50, and v = 60 gives growth 60 and harvest
                        // 0.
                        System.Action<float> callback = (float v) =>
                        {
                            var area = a as AreaPlant;
                            // Null spaces and spaces whose CurThing is not a PlantThing are
                            // skipped.
                            if (area.m_lisSpace != null)
                            {
                                foreach (var item in area.m_lisSpace)
                                {
                                    if (item != null)
                                    {
                                        var plant = item.CurThing as PlantThing;
                                        if (plant != null)
                                        {
                                            plant.GrowProgress = Mathf.Min(100, v);
                                            plant.HarvestProgress = Mathf.Clamp(v - 100, 0, 100);
                                            // UpdateTex and UpdateSize run only after both
                                            // progress values have been written.
                                            plant.UpdateTex();
                                            plant.UpdateSize();
                                        }

                                    }
                                }
                            }
                        };
                        bool allowinput = true;
                        Func<float, string> formattip = (float v) =>
                        {
                            // The tooltip uses the same split divided by 100 and formatted with
                            // P0, so v = 150 shows 100% and 50%.
                            return string.Format(TFMgr.Get("生长度:{0:P0} 成熟度:{1:P0}"), Mathf.Min(100, v) / 100, Mathf.Clamp((v - 100 ), 0, 100) / 100);
                        };
                        Wnd_Message.ShowSlider(desc, options, callback, allowinput, formattip);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Flag="PlantArea",
                    Name = TFMgr.Get("种植物"),
                    Desc =TFMgr.Get("设置种植植物"),
                    Icon = "res/Sprs/ui/icon_what",
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Candidates come from the current biome's PlantGroup, filtered by this
                        // area's def name.
                        Wnd_SelectThing.Instance.Select(BiomenMgr.Instance.GetPlantFromGroup(WorldMgr.Instance.curWorld.map.Biomedef.PlantGroup, a.def.Name), (rs) =>
                        {
                            // An empty result, or the plant already set, changes nothing.
                            if (!string.IsNullOrEmpty(rs) && rs!= (a as AreaPlant).PlantName)
                            {
                                (a as AreaPlant).PlantName = rs;
                                // While World.Instance.NewBee is set, choosing Wheat or MagicHerb
                                // finishes a TeachMgr task. The task numbers are passed as given.
                                if(World.Instance.NewBee && rs== "Wheat")
                                {
                                    TeachMgr.Instance.FinishTask(3);
                                }
                                if (World.Instance.NewBee && rs == "MagicHerb")
                                {
                                    TeachMgr.Instance.FinishTask(12);
                                }
                                // With QuickBuild on, each grid loses its current plant. Where the
                                // terrain accepts the new plant's SowPlaceKind, the new plant is
                                // spawned at once.
                                if (GameMain.Instance.QuickBuild)
                                {
                                    foreach (var key in a.m_lisGrids)
                                    {
                                        var plant = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.Plant);
                                        if (plant != null)
                                        {
                                            ThingMgr.Instance.RemoveThing(plant, false, false);
                                        }
                                        if (!string.IsNullOrEmpty(rs))
                                        {
                                            TerrainDef tdef = World.Instance.map.Terrain.GetTerrain(key);
                                            ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Plant, rs);
                                            // Grids whose terrain rejects the SowPlaceKind stay
                                            // empty after the old plant was removed.
                                            if (tdef.CheckVaild(def.Plant.SowPlaceKind))
                                            {
                                                ThingMgr.Instance.AddPlantThing(key, rs, World.Instance.map);
                                            }
                                        }
                                    }
                                }
                            }
                        }, TFMgr.Get("选择种植物"), g_emThingType.Plant, true);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("删除区域"),
                    Desc=TFMgr.Get("删除这个区域"),
                    Hide=true,
                    Icon = "res/Sprs/ui/icon_shanchuquyu01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        return a.m_lisGrids != null && a.m_lisGrids.Count > 0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        a.RemoveAllGrid();
                    },
                },
            }
        },
        {
            g_emSelectThingSort.AreaTangt,
            new List<ThingUIActionBntBase>()
            {
                new ThingUIActionBntBase()
                {
                    Flag="TangArea",
                    Name = TFMgr.Get("归属分堂"),
                    Desc =TFMgr.Get("指定归属"),
                    Icon = "res/Sprs/ui/xrui_bg42",
                    Act = (Thing t, AreaBase a) =>
                    {
                        // The hall names are listed in the same order as SchoolMgr.Instance.Tangs,
                        // so list index i in the picker corresponds to Tangs[i].
                        var tangarea = a as AreaTang;
                        List<string> tangnames = new List<string>();
                        foreach (var item in SchoolMgr.Instance.Tangs)
                        {
                            tangnames.Add(item.Name);
                        }
                        // The picker gets the hall names, the values 0 and 1, the index of the
                        // currently bound hall as preselection, a title and a row renderer.
                        // FindIndex gives -1 when no hall matches BindTang.
                        Wnd_SelectCommon.Instance.Select(tangnames, (rs) =>
                        {
                            // An empty selection unbinds: BingTangArea is called with only the
                            // bound hall, and only when one is bound (BindTang > 0).
                            if (rs != null && rs.Count == 0)
                            {
                                if (tangarea.BindTang > 0)
                                {
                                    SchoolMgr.Instance.BingTangArea(tangarea.BindTang);
                                }
                              
                            }
                            else if (rs != null)
                            {
                                // rs[0] is a list index, so Tangs must keep its order between
                                // building the list and this callback.
                                var newtang = SchoolMgr.Instance.Tangs[rs[0]];
                                // If the chosen hall already owns a different area, a confirmation
                                // is shown and the rebind happens only when the answer is "1".
                                // Otherwise the hall is bound at once.
                                if (newtang.Area > 0 && newtang.Area != tangarea.ID)
                                {
                                    Wnd_Message.Show(string.Format(TFMgr.Get("{0}已经拥有一块区域了，要替换吗？"), newtang.Name), 2, (ok) =>
                                    {
                                        if (ok == "1")
                                        {
                                            SchoolMgr.Instance.BingTangArea(newtang.Id, tangarea);
                                        }
                                    }, true);
                                }
                                else
                                {
                                    SchoolMgr.Instance.BingTangArea(newtang.Id, tangarea);
                                }
                            }
                        },0,1, new List<int> { SchoolMgr.Instance.Tangs.FindIndex(tang => { return tang.Id == tangarea.BindTang; }) },
                        null,null,null,TFMgr.Get("请选择归属"),
                        delegate(UI_NormlSelectItem item,int i)
                        {
                            // Each row's icon comes from the hall's mastery def, with a fixed
                            // sprite when GetTangMasteryDef returns null.
                            var tang = SchoolMgr.Instance.Tangs[i];
                            var tangMasteryDef = SchoolGlobleMgr.Instance.GetTangMasteryDef(tang.Mastery);
                            if(tangMasteryDef!= null)
                            {
                                item.icon = tangMasteryDef.Icon;
                            }
                            else
                            {
                                item.icon = "Res/Sprs/ui/xrui_bg42";
                            }
                            var master = ThingMgr.Instance.FindThingByID(tang.Master);
                            // The tooltip lists name, master and mastery. A missing master or
                            // mastery is shown with the localized fallback text and an empty
                            // description.
                            item.tooltips = string.Format(TFMgr.Get("{0}\n堂主：{1}\n\n专精：{2}\n{3}"), tang.Name,(master!=null)?master.GetName(): TFMgr.Get("无"), tangMasteryDef!=null?tangMasteryDef.DisplayName: TFMgr.Get("无"), tangMasteryDef!=null? tangMasteryDef.Desc:string.Empty);
                        });
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("删除区域"),
                    Desc=TFMgr.Get("删除这个区域"),
                    Hide=true,
                    Icon = "res/Sprs/ui/icon_fentang02",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        return a.m_lisGrids != null && a.m_lisGrids.Count > 0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        a.RemoveAllGrid();
                    },
                },
            }
        },
        {
            g_emSelectThingSort.Npc,
            new List<ThingUIActionBntBase>()
            {
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("晋升内门"),
                    Desc=TFMgr.Get("将这个筑基成功的弟子晋升到内门"),
                    Icon = "res/Sprs/ui/icon_neimen",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var people = t as Npc;
                        // Candidates must be alive, player-owned, able to act, not visitors and
                        // not already disciples.
                        if (people.IsDeath || !people.IsPlayerThing || !people.CanDoAction || people.IsVistor || people.IsDisciple) return false;
                        // They also need IsZhuJi, the school's Practice flag, and no pending
                        // apprenticeship wait.
                        return people.PropertyMgr.Practice.IsZhuJi &&  SchoolMgr.Instance.Practice && !people.PropertyMgr.Practice.IsWaitReceive();
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        // SchoolMgr performs the promotion itself; this button adds no command.
                        SchoolMgr.Instance.UpNpc2Disciple(npc);                
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("突破"),
                    Desc=TFMgr.Get("突破瓶颈"),
                    Icon = "res/Sprs/ui/icon_tupo01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var people = t as Npc;
                        // Breakthrough needs a player-owned non-visitor that CanDoMagic and whose
                        // practice has TouchNeck set.
                        if (people.IsVistor || !people.IsPlayerThing || !people.CanDoMagic()) return false;
                        return people.PropertyMgr.Practice.TouchNeck;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var person=t as Npc;
                        // Opens the breakthrough window for this NPC. GetTargetPos separately
                        // reports the position of a pending BrokenNeck command, if there is one.
                        Wnd_BrokenNeck.Instance.ShowOrUpdate(t as Npc);
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var person = t as Npc;
                        var cmdI = person.CheckCommandSingle("BrokenNeck", false) as CommandBrokenNeck;
                        if (cmdI == null) return null;
                        var rs = new List<Vector3>();
                        rs.Add(cmdI.Pos);
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("叫醒"),
                    Desc=TFMgr.Get("尝试叫醒这个人"),
                    Icon = "res/Sprs/ui/icon_jiaoxing01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var people = t as Npc;
                        // Valid for sleeping player-owned non-visitors in Normal health.
                        return people.IsPlayerThing && !people.IsVistor && people.IsSleeping && people.HealthState== g_emNpcHealthState.Normal;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var person=t as Npc;
                        // The current job is interrupted with WeakUp as its argument, and then the
                        // SysCallUp modifier is added with 1.
                        person.JobEngine.InterruptJob("WeakUp", true);
                        person.AddModifier("SysCallUp", 1.0f);
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("装备道具"),
                    Desc=TFMgr.Get("装备或者替换一个道具"),
                    Shift=true,
                    Icon = "res/Sprs/ui/icon_zhuangbeidaoju01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // A pending EquipItem keeps the button valid whatever the other checks
                        // say, so the order can still be cancelled after the NPC's state changes.
                        if (npc.CheckCommandSingle("EquipItem", false)!=null) return true;
                        // Otherwise the NPC must be able to act, belong to the Wisdom race, and be
                        // neither a visitor, a puppet nor a zombie.
                        if (!npc.CanDoAction || npc.Race.RaceType != g_emNpcRaceType.Wisdom||npc.IsVistor|| npc.IsPuppet || npc.IsZombie) return false;
                        return npc.IsPlayerThing && !npc.IsDeath && npc.IsValid;          
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        var cmdE=npc.CheckCommandSingle("EquipItem", false);
                        // Holding LeftShift queues another equip order; without it, an existing
                        // order is finished instead.
                        if (cmdE == null || Input.GetKey(KeyCode.LeftShift))
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_zhuangbeidaoju01"
                            }, true, npc, g_emIndividualCommandType.EquipItem);
                        }
                        else
                        {
                            cmdE.FinishCommand();
                        }
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmdE = npc.CheckCommandSingle("EquipItem", false);
                        return cmdE != null;
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // All EquipItem commands are visited because Shift can queue several. null
                        // is returned only when no command exists; if every command is invalid, an
                        // empty list comes back.
                        var cmdEs = npc.CheckCommand("EquipItem", false);
                        if (cmdEs == null || cmdEs.Count == 0) return null;
                        var rs = new List<Vector3>();
                        cmdEs.ForEach(cmdE =>
                        {
                            if (cmdE != null && cmdE.m_bValid)
                            {
                                rs.Add(cmdE.Pos);
                            }
                        });
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("食用"),
                    Desc=TFMgr.Get("选择并食用一个道具。\n角色会自动食用食物"),
                    Shift=true,
                    Icon = "res/Sprs/ui/icon_shiyong01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Eating needs a valid, non-corpse, non-visitor NPC that can act and is
                        // neither a puppet nor a zombie.
                        if(!npc.IsValid||npc.IsCorpse || npc.IsVistor || !npc.CanDoAction || npc.IsPuppet || npc.IsZombie) return false;
                        return (npc.IsPlayerThing)|| !npc.CanDoAction;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        var cmdE=npc.CheckCommandSingle("EatItem", false);
                        if (cmdE == null || Input.GetKey(KeyCode.LeftShift))
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_shiyong01"
                            }, true, npc, g_emIndividualCommandType.EatItem);
                        }
                        else
                        {
                            cmdE.FinishCommand();
                        }
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmdE = npc.CheckCommandSingle("EatItem", false);
                        return cmdE != null ;
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Same collection as for equipping: null only when no EatItem exists,
                        // otherwise the positions of the valid ones, possibly none.
                        var cmdEs = npc.CheckCommand("EatItem", false);
                        if (cmdEs == null || cmdEs.Count == 0) return null;
                        var rs = new List<Vector3>();
                        cmdEs.ForEach(cmdE => {
                            if (cmdE != null && cmdE.m_bValid)
                            {
                                rs.Add(cmdE.Pos);
                            }
                        });
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("喂食"),
                    Desc=TFMgr.Get("选择一个道具,其他角色会将其喂给此角色。"),
                    Icon = "res/Sprs/ui/icon_shiyong01",
                    Shift=true,
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Feeding is the counterpart of eating: an NPC that can act fails here, so
                        // the eat and feed buttons split on CanDoAction.
                        if (!npc.IsValid|| npc.IsCorpse|| npc.CanDoAction || npc.IsPuppet || npc.IsZombie) return false;
                        return (npc.IsPlayerThing) || !npc.CanDoAction;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        // Feeding reuses the EatItem command and EatItem mode on the fed NPC; only
                        // the validity rules differ from eating.
                        var cmdE=npc.CheckCommandSingle("EatItem", false);
                        if (cmdE == null || Input.GetKey(KeyCode.LeftShift))
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_shiyong01"
                            }, true, npc, g_emIndividualCommandType.EatItem);
                        }
                        else
                        {
                            cmdE.FinishCommand();
                        }
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmdE = npc.CheckCommandSingle("EatItem", false);
                        return cmdE != null;
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Same collection as for eating, since both buttons share the EatItem
                        // command.
                        var cmdEs = npc.CheckCommand("EatItem", false);
                        if (cmdEs == null || cmdEs.Count == 0) return null;
                        var rs = new List<Vector3>();
                        cmdEs.ForEach(cmdE => {
                            if (cmdE != null && cmdE.m_bValid)
                            {
                                rs.Add(cmdE.Pos);
                            }
                        });
                        return rs;
                    },
                },
                new ThingUIActionBntCMD("WalkerAccept",true)
                {
                    Name = TFMgr.Get("收留"),
                    Desc = TFMgr.Get("留下这个角色"),
                    Icon = "res/Sprs/ui/icon_bangzhu01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        // The joiner must have the MakeFriend or Horde helper type, be able to
                        // act, and carry the WaitHelping flag.
                        var tt = (Npc)t;
                        int canhelpType = tt.CheckSpecialFlag(g_emNpcSpecailFlag.HelperType);
                        return tt.Rank == g_emNpcRank.Joiner && (canhelpType == (int)g_emNpcHelperType.MakeFriend|| canhelpType == (int)g_emNpcHelperType.Horde) && tt.CanDoAction && tt.HasSpecialFlag(g_emNpcSpecailFlag.WaitHelping);
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // This Act replaces ThingUIActionBntCMD's DoAct because the initializer
                        // runs after the constructor. IsActed is still CheckActed for
                        // WalkerAccept.
                        var tt = (Npc)t;
                        var cmdN = "WalkerAccept";
                        var cmds = t.CheckCommand(cmdN);
                        if (cmds != null && cmds.Count > 0)
                        {
                            t.RemoveCommand(cmdN);
                        }
                        else
                        {
                            int canhelpType = tt.CheckSpecialFlag(g_emNpcSpecailFlag.HelperType);
                            // Horde joiners skip the capacity test. For others, current NPCs plus
                            // those waiting to be accepted must stay below GetSchoolMaxNpc for the
                            // school level; with a cap of 20, for example, 18 members and 2
                            // waiting refuse the command.
                            if (canhelpType != (int)g_emNpcHelperType.Horde && SchoolMgr.Instance.GetNpcCount() + SchoolMgr.Instance.GetSchoolData(g_emSchoolData.WaitAccept) >= GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level))
                            {
                                Wnd_Message.Show(string.Format(TFMgr.Get("门派弟子数量达到上限:{0}。\n你可以扩大门派规模或者将其他弟子踢出门派。"), GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level)), 1);
                                return;
                            }
                            if (cmds == null || cmds.Count == 0)
                                t.AddCommand(cmdN);
                        }
                    },
                },
                new ThingUIActionBntCMD("WalkerHelp",true)
                {
                    Name = TFMgr.Get("帮助"),
                    Desc = TFMgr.Get("为他提供帮助"),
                    Icon = "res/Sprs/ui/icon_bangzhu01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var tt = (Npc)t;
                        int canhelpType= tt.CheckSpecialFlag(g_emNpcSpecailFlag.HelperType);
                        // Help uses the inherited toggle for WalkerHelp; only joiners of helper
                        // type Help that can act qualify.
                        return tt.Rank == g_emNpcRank.Joiner && canhelpType== (int)g_emNpcHelperType.Help && tt.CanDoAction;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("请教"),
                    Desc=TFMgr.Get("请教神秘人。"),
                    Icon = "res/Sprs/ui/icon_bangzhu01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Only NPCs carrying FLAG_ISTEACHER that can act qualify.
                        if (!npc.CanDoAction || !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ISTEACHER)) return false;
                        return true;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Toggle on a SimpleAction flagged NeedTeach; a SimpleAction with another
                        // flag does not stop a new one from being added.
                        var cmdS = npc.CheckCommandSingle("SimpleAction", false) as CommandSimpleAction;
                        if (cmdS != null && cmdS.Flag == "NeedTeach")
                        {
                            cmdS.FinishCommand(true, false);
                            return;
                        }
                        // The simple action is added to the flagged NPC itself.
                        npc.AddSimpleActionCommand(5, "ksXL", TFMgr.Get("请教"), "NeedTeach");
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmdS = npc.CheckCommandSingle("SimpleAction", false) as CommandSimpleAction;
                        if (cmdS != null && cmdS.Flag == "NeedTeach")
                        {
                            return true;
                        }
                        return false;
                    },
                },
                new ThingUIActionBntCMD("WalkerPersuade", true)
                {
                    Name = TFMgr.Get("劝说"),
                    Desc = TFMgr.Get("试着劝说这个人留在门派"),
                    Icon = "res/Sprs/ui/icon_quanshuo01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var tt = (t as Npc);
                        // && binds tighter than ||, so this reads as (joiner with helper type 1)
                        // or visitor. Either way, the NPC must also be able to act and carry
                        // WaitHelping.
                        return (tt.Rank == g_emNpcRank.Joiner && tt.CheckSpecialFlag(g_emNpcSpecailFlag.HelperType) == 1 || tt.IsVistor ) && tt.CanDoAction && tt.HasSpecialFlag(g_emNpcSpecailFlag.WaitHelping);
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        // Like WalkerAccept, this initializer replaces DoAct with its own toggle,
                        // and IsActed stays CheckActed.
                        var tnpc = (t as Npc);
                       string CommandName = "WalkerPersuade";
                        var cmds = t.CheckCommand(CommandName);
                        if (cmds != null && cmds.Count > 0)
                        {
                            t.RemoveCommand(CommandName);
                        }
                        else
                        {
                            // The member cap uses the same sum as WalkerAccept but with no Horde
                            // exemption.
                            if (SchoolMgr.Instance.GetNpcCount() + SchoolMgr.Instance.GetSchoolData(g_emSchoolData.WaitAccept) >= GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level))
                            {
                                Wnd_Message.Show(string.Format(TFMgr.Get("门派弟子数量达到上限:{0}。\n你可以扩大门派规模或者将其他弟子踢出门派。"), GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level)), 1);
                                return;
                            }
                            // For a disciple, the inner-disciple count plus those waiting to be
                            // received must also stay below GetDiscipleMax.
                            if (tnpc.IsDisciple && SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDisciple) +SchoolMgr.Instance.GetSchoolData(g_emSchoolData.WaitReceive) >= SchoolMgr.Instance.GetDiscipleMax())
                            {
                                Wnd_Message.Show(string.Format(TFMgr.Get("内门弟子数量达到上限:{0}。\n内门弟子数量受门派规模影响。\n你可以扩大门派规模或者将其他弟子踢出门派。"), SchoolMgr.Instance.GetDiscipleMax()), 1);
                                return;
                            }
                            if (cmds == null || cmds.Count == 0)
                            {
                                // A persuader is picked from Normal-rank NPCs, with a filter that
                                // keeps only NPCs with CanDoAction. A null or empty selection adds
                                // nothing.
                                Wnd_SelectNpc.Instance.Select((List<int> ids) =>
                                {
                                    if (ids != null && ids.Count > 0)
                                    {
                                        var persuader = ThingMgr.Instance.FindThingByID(ids[0]) as Npc;
                                        if (persuader != null)
                                        {
                                            // The command is added only once a persuader resolves.
                                            // The persuader's ID is stored in BindNpc, which
                                            // GetTargetPos reads.
                                            var cmdA=t.AddCommand(CommandName) as CommandWalkerHelp;
                                            cmdA.BindNpc = persuader.ID;
                                        }                                  
                                    }
                                }, g_emNpcRank.Normal,1,1,null,(Npc n)=> {
                                    return n.CanDoAction;
                                }, TFMgr.Get("指定一个角色进行劝说"), delegate (Npc ttnpc)
                                {
                                    // Computes the success rate shown per candidate. The divisor
                                    // is the target's LogicStage squared times 25, replaced by 1
                                    // when it is zero so the division is defined. At stage 2 the
                                    // divisor is 100, so a base success of 0.5 and a mood of 80
                                    // give 0.4.
                                    float difupright = tnpc.PropertyMgr.Practice.LogicStage * tnpc.PropertyMgr.Practice.LogicStage * 25f;
                                    if (difupright == 0) difupright = 1f;
                                    float rate = ttnpc.GetProperty("SocialContactBaseSuccess") * tnpc.PropertyMgr.MoodData.RealMoodValue / difupright;
                                    var base_rate = string.Format(TFMgr.Get("成功率:{0}\n"), GameUlt.GetRateString(rate));
                                    return base_rate;
                                });
                            }
                        }
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var cmdI = t.CheckCommandSingle("WalkerPersuade", false) as CommandWalkerHelp;
                        // A BindNpc of 0 is treated as having no persuader, so no position is
                        // returned.
                        if (cmdI == null || cmdI.BindNpc==0) return null;
                        var rs = new List<Vector3>();
                        rs.Add(ThingMgr.Instance.FindThingByID(cmdI.BindNpc).ViewPos);
                        return rs;
                    },
                },
                new ThingUIActionBntCMD("WalkerExpel", true)
                {
                    Name = TFMgr.Get("驱逐"),
                    Desc = TFMgr.Get("我们什么都不会答应你，你走吧"),
                    Icon = "res/Sprs/ui/icon_quzhu01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Reads as (joiner with the HelperType flag) or (visitor that is not a
                        // Disciple). Either way, the NPC must be able to act and carry
                        // WaitHelping.
                        return (npc.Rank == g_emNpcRank.Joiner && npc.HasSpecialFlag(g_emNpcSpecailFlag.HelperType) || npc.IsVistor && npc.Rank!=g_emNpcRank.Disciple) && npc.CanDoAction && npc.HasSpecialFlag(g_emNpcSpecailFlag.WaitHelping);
                    },
                },
               new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("历练"),
                    Desc=TFMgr.Get("前往其他地方进行历练"),
                    Icon = "res/Sprs/ui/icon_lilian01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Valid only while a GoMapExplore command exists, so this button is used
                        // to cancel an exploration. IsActed reports true whenever the button is
                        // valid.
                        return npc.CheckCommandSingle("GoMapExplore", false) != null;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        npc.RemoveCommand("GoMapExplore", false);
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        return true;
                    },

                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("拜师"),
                    Desc=TFMgr.Get("选择一个金丹期或以上境界的内门弟子拜师。"),
                    Icon = "res/Sprs/ui/icon_baishi01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        if (!npc.CanDoAction || npc.IsVistor || !npc.IsPlayerThing||npc.IsPuppet || npc.IsZombie) return false;
                        // Valid when an apprenticeship is pending, or for a Disciple with no
                        // master and no apprentices of its own.
                        return npc.PropertyMgr.Practice.IsWaitReceive() || 
                        (npc.Rank == g_emNpcRank.Disciple && npc.PropertyMgr.Practice.MasterID == 0 && (npc.PropertyMgr.Practice.ApprenticeList == null || npc.PropertyMgr.Practice.ApprenticeList.Count == 0));
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // A pending request is cancelled on click instead of opening the picker.
                        if(npc.PropertyMgr.Practice.IsWaitReceive())
                        {
                            npc.PropertyMgr.Practice.CancelApprentice();
                            return;
                        }
                        Wnd_SelectNpc.Instance.Select((List<int> ids) =>
                        {
                            if(ids!=null&& ids.Count > 0)
                            {
                                var master = ThingMgr.Instance.FindThingByID(ids[0]) as Npc;
                                // The first selected disciple becomes the prospective master
                                // through PreApprentice, with null as the first argument.
                                npc.PropertyMgr.Practice.PreApprentice(null, master);
                            }
                        },g_emNpcRank.Disciple,1,1, null,(Npc onpc)=> { 
                            // The filter rejects the NPC itself, any IsGod NPC, anyone below Dan1,
                            // and the NPC's own apprentices. A master needs fewer than 8
                            // apprentices, so one with 7 can still accept.
                            if (onpc == t) return false;
                            return !onpc.IsGod&& (onpc.PropertyMgr.Practice.GongStateLevel >= g_emGongStageLevel.Dan1) && onpc.PropertyMgr.Practice.MasterID != npc.ID&& (onpc.PropertyMgr.Practice.ApprenticeList==null || onpc.PropertyMgr.Practice.ApprenticeList.Count < 8);
                        }, TFMgr.Get("请选择合适的内门弟子"));
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        return npc.PropertyMgr.Practice.IsWaitReceive();
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // The target is the thing recorded in MasterID; when no thing matches that
                        // ID, null is returned.
                        var toMaster = ThingMgr.Instance.FindThingByID(npc.PropertyMgr.Practice.MasterID);
                        if (toMaster != null)
                        {
                            var rs = new List<Vector3>();
                            rs.Add(toMaster.ViewPos);
                            return rs;
                        }
                        return null;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("画符"),
                    Desc=TFMgr.Get("绘制一张灵符。"),
                    Icon = "res/Sprs/ui/icon_huafu01",
                    IsVaild  = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        if (!npc.IsPlayerThing || !npc.CanDoMagic() || npc.IsVistor) return false;
                        // A LostHand value of 2 or more blocks charm painting; a value of 1 still
                        // allows it.
                        if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
                        {
                            return false;
                        }
                        return npc.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Toggle: enters PaintCharm mode when no PaintCharm command exists;
                        // otherwise it removes the existing one.
                        if (npc.CheckCommandSingle("PaintCharm", false) == null)
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_huafu01"
                            }, false, t, g_emIndividualCommandType.PaintCharm);
                        }
                        else
                        {
                            npc.RemoveCommand("PaintCharm", false);
                        }
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        return npc.CheckCommandSingle("PaintCharm", false) != null;
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmd = npc.CheckCommandSingle("PaintCharm", false) as CommandPaintCharm;
                        if (cmd == null)
                            return null;
                        var rs = new List<Vector3>();
                        rs.Add(cmd.Pos);
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("炼宝"),
                    Desc=TFMgr.Get("将一个普通物品炼制成战斗法宝,需要[color=#FF0000]炼宝台[/color]。"),
                    Icon = "res/Sprs/ui/icon_lianbao01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        if (!npc.CanDoMagic() || npc.IsVistor) return false;
                        // A Handwork job ban makes refining invalid, while a missing Refining
                        // building only disables it through IsEnable.
                        if (npc.PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Handwork))
                        {
                            return false;
                        }
                        return npc.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple;
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        return World.Instance.Warehouse.GetBuildingCountByTag("Refining") > 0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmdS = npc.CheckCommandSingle("RefiningFabao", false);
                        if (cmdS == null)
                        {
                            // The trailing 0 is passed to the RefiningFabao mode as extra data.
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_lianbao01"
                            }, false, npc, g_emIndividualCommandType.RefiningFabao, 0);
                        }
                        else
                        {
                            npc.RemoveCommand("RefiningFabao", false);
                        }
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        return npc.CheckCommandSingle("RefiningFabao", false) != null;
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmd = npc.CheckCommandSingle("RefiningFabao", false) as CommandRefiningFabao;
                        if (cmd == null)
                            return null;
                        var rs = new List<Vector3>();
                        rs.Add(cmd.Pos);
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("炼丹"),
                    Desc=TFMgr.Get("炼制一炉丹药,需要[color=#FF0000]炼丹炉[/color]。"),
                    Icon = "res/Sprs/ui/icon_liandan01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        if (!npc.CanDoMagic() || npc.IsVistor) return false;
                        // A Treat job ban makes alchemy invalid; a missing RefiningDan building
                        // only disables it.
                        if (npc.PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Treat))
                        {
                            return false;
                        }
                        return npc.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple;
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        return World.Instance.Warehouse.GetBuildingCountByTag("RefiningDan") > 0;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;

                        // Five lists are filled in step, one entry per offered formula: display
                        // name, description, craftable flag, element kind and formula key. The
                        // picker and its row renderer read them by the same index.
                        List<string> rsN1 = new List<string>();
                        List<string> rsN2 = new List<string>();
                        List<bool> canMakes = new List<bool>();
                        List<string> defnames=new List<string>();
                        List<int> elements = new List<int>();

                        var medicinelevel = npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Medicine);
                        foreach (var d in PracticeMgr.Instance.DanFormulaDefs)
                        {
                            // A formula is offered when its Normal value is above 0 or the NPC has
                            // learned it.
                            if (d.Value.Normal > 0|| npc.PropertyMgr.Practice.DanFormulas.Contains(d.Key))
                            {
                                var itemRate = ThingMgr.Instance.GetDef(g_emThingType.Item, d.Value.ItemName);
                                rsN1.Add(itemRate.ThingName);
                                elements.Add((int)itemRate.ElementKind);

                                // The spirit cost grows with the cube of the item's Rate above 5
                                // and never drops below 200. Rate 6 or less costs 200, Rate 7
                                // costs 200 × 2³ = 1600, and Rate 8 costs 5400.
                                float spendLingV = 200 * Mathf.Pow(Mathf.Max(1,itemRate.Rate-5), 3);
                                // A formula is craftable only when both the medicine skill level
                                // and LingV meet their thresholds. Each unmet threshold is
                                // appended to the description in red.
                                canMakes.Add(medicinelevel >= d.Value.Level && npc.LingV >= spendLingV);

                                var descN = itemRate.Desc;
                                if (medicinelevel < d.Value.Level)
                                {
                                    descN = descN + GameDefine.BindUBBColor(Color.red, TFMgr.Get("\n需要炼丹等级:") + d.Value.Level);
                                }
                                if (npc.LingV < spendLingV)
                                {
                                    descN = descN + GameDefine.BindUBBColor(Color.red, TFMgr.Get("\n需要灵气:") + spendLingV);
                                }
                                // The item def's BeMade requirements are appended last.
                                descN = descN + "\n\n" + GameDefine.GetBeMadeTip(itemRate.Item.BeMade);

                                rsN2.Add(descN);
                                defnames.Add(d.Key);
                            }

                        }
                        // The picker gets names, the values 1 and 1, the descriptions, the
                        // craftable flags, a title and a row renderer.
                        Wnd_SelectCommon.Instance.Select(rsN1, (List<int> rs) =>
                        {
                            // A null result means no choice was made. Otherwise rs[0] indexes
                            // defnames to get the chosen formula key for the RefiningDan mode.
                            if (rs == null)return;
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_liandan01"
                            }, false, npc, g_emIndividualCommandType.RefiningDan, defnames[rs[0]]);
                        }, 1, 1, null, null, rsN2,canMakes, TFMgr.Get("选择要炼制的丹药"), delegate (UI_NormlSelectItem item, int index)
                        {
                            // The row renderer reloads the formula def by key to set the icon and
                            // its colour, and sets the element indicator from elements[index].
                            var folDef = PracticeMgr.Instance.GetDanFormulaDef(defnames[index]);
                            ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, folDef.ItemName);
                            item.icon = def.GetTexPath();
                            item.m_icon.color = def.Color;
                            item.m_element.m_Fouls.selectedIndex = elements[index];
                        });
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        // IsActed is fixed to false, so this button does not report a pending
                        // command.
                        return false;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("传授"),
                    Desc=TFMgr.Get("传授给徒弟符合其境界的秘籍，弟子的参悟经验消耗减半。\n当选择了传授多个秘籍后，师父会逐个等待徒弟参悟值足够时再进行传授。"),
                    Icon = "res/Sprs/ui/icon_chuanshou01",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        if (!npc.CanDoMagic() || npc.IsVistor) return false;
                        // Teaching needs at least one apprentice.
                        if (npc.PropertyMgr.Practice.ApprenticeList == null || npc.PropertyMgr.Practice.ApprenticeList.Count == 0) return false;
                        return npc.IsPlayerThing && !npc.IsDeath && npc.IsValid && npc.Rank == g_emNpcRank.Disciple;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        // Toggle: enters Teach mode when no TeachHim command exists; otherwise it
                        // removes it.
                        var cmdS = npc.CheckCommandSingle("TeachHim", false);
                        if (cmdS == null)
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_chuanshou01"
                            }, false,npc, g_emIndividualCommandType.Teach);
                        }
                        else
                        {
                            npc.RemoveCommand("TeachHim", false);
                        }
                        
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        return true;
                    },
                    IsActed = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmdS = npc.CheckCommandSingle("TeachHim", false);
                        return cmdS != null;
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmd = npc.CheckCommandSingle("TeachHim", false) as CommandTeachHim;
                        if (cmd == null)
                            return null;
                        var rs = new List<Vector3>();
                        rs.Add(cmd.Pos);
                        return rs;
                    },
                },
                new ThingUIActionBntCMD("Hunting", true,new List<string>())
                {
                    Name = TFMgr.Get("狩猎"),
                    Desc=TFMgr.Get("狩猎这个动物并进行屠宰"),
                    Icon = "res/Sprs/ui/icon_hunt",
                    WorkKind=g_emBehaviourWorkKind.Hunting,
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        // Hunting targets only living animals that are not player-owned.
                        if (npc.IsPlayerThing || npc.Race.RaceType != g_emNpcRaceType.Animal || npc.IsDeath)
                        {
                            return false;
                        }
                        return true;
                    },
                },
                new ThingUIActionBntCMD("Slaughter", true,new List<string>())
                {
                    Name = TFMgr.Get("屠宰"),
                    Desc=TFMgr.Get("屠宰这个动物获得产物。"),
                    Icon = "res/Sprs/ui/icon_tuzai01",
                    WorkKind=g_emBehaviourWorkKind.Hunting,
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        // Slaughter targets dead non-player NPCs of any race except Wisdom. Like
                        // hunting, it uses the Hunting work kind and an empty link list.
                        if (npc.IsPlayerThing || npc.Race.RaceType== g_emNpcRaceType.Wisdom || !npc.IsDeath)
                        {
                            return false;
                        }
                        return true;
                    },
                },
                new ThingUIActionBntCMD("Seach", true,new List<string>())
                {
                    Name = TFMgr.Get("搜索"),
                    Desc=TFMgr.Get("搜索这个角色，获得他身上的道具。"),
                    Icon = "res/Sprs/ui/icon_hand",
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        // Reads as (player-owned non-visitor) or able to act or not Wisdom, and
                        // any of these rules the search out. Only incapacitated Wisdom NPCs that
                        // are not the player's own, or are visitors, qualify.
                        if (npc.IsPlayerThing && !npc.IsVistor || npc.CanDoAction||npc.Race.RaceType!= g_emNpcRaceType.Wisdom)
                        {
                            return false;
                        }
                        return true;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("移动"),
                    Desc =TFMgr.Get("搬运并移动这个角色到指定地点。"),
                    Icon = "res/Sprs/ui/icon_yidong01",
                    WorkKind=g_emBehaviourWorkKind.Carry,
                    IsVaild = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        // Reads as (player-owned and not a corpse) or able to act. So carrying
                        // applies only to NPCs that cannot act and are either not the player's or
                        // are corpses.
                        if (npc.IsPlayerThing && !npc.IsCorpse||npc.CanDoAction)
                        {
                            return false;
                        }
                        return true;
                    },
                    Act = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        // Toggle: enters MoveNpc mode when no MoveNpc command exists; otherwise it
                        // removes the existing one.
                        var cmd = npc.CheckCommandSingle("MoveNpc", false);
                        if (cmd == null)
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_yidong01"
                            }, false, t, g_emIndividualCommandType.MoveNpc);
                        }
                        else
                        {
                            npc.RemoveCommand("MoveNpc", false);
                        }
                    },
                    IsActed=(Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        var cmd = npc.CheckCommandSingle("MoveNpc", false);
                        return cmd!=null;
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc=t as Npc;
                        var cmdI = npc.CheckCommandSingle("MoveNpc", false) as CommandMoveNpc;
                        if (cmdI == null) return null;
                        var rs = new List<Vector3>();
                        rs.Add(cmdI.Pos);
                        return rs;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("埋葬"),
                    Icon = "res/Sprs/ui/icon_maizang01",
                    Desc = TFMgr.Get("埋葬这个尸体，需要选择一个空闲的墓地。"),
                    WorkKind = g_emBehaviourWorkKind.Carry,
                    IsVaild=(t, a) =>
                    {
                        var npc = t as Npc;
                        // Any corpse can be buried. With no BuryMe pending, the Bury mode is
                        // entered; otherwise the pending burial is removed.
                        return npc.IsCorpse;
                    },
                    Act=(t,a)=>
                    {
                        var npc = t as Npc;
                        var cmd = npc.CheckCommandSingle("BuryMe", false);
                        if (cmd == null)
                        {
                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data()
                            {
                                Icon = "res/Sprs/ui/icon_maizang01"
                            }, false, t, g_emIndividualCommandType.Bury);
                        }
                        else
                        {
                            npc.RemoveCommand("BuryMe", false);
                        }
                    },
                    IsEnable= (Thing t, AreaBase a) =>
                    {
                        return true;
                    },
                    IsActed=(t,a)=>
                    {
                        var npc = t as Npc;
                        var cmd = npc.CheckCommandSingle("BuryMe", false);
                        return cmd != null;
                    },
                    GetTargetPos = (Thing t, AreaBase a) =>
                    {
                        var npc = t as Npc;
                        var cmdI = npc.CheckCommandSingle("BuryMe", false) as CommandBuryMe;
                        if (cmdI == null) return null;
                        var rs = new List<Vector3>();
                        // The position shown is that of the building stored on the BuryMe command.
                        rs.Add(cmdI.Building.ViewPos);
                        return rs;
                    },
                },
                #region 武道修士命令
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("阴神夺舍"),
                    Icon = "res/Sprs/ui/icon_yinshen01",
                    Desc = TFMgr.Get("低端夺舍方式，夺取一个无修为活物的身体。永久降低全部属性。"),
                    WorkKind = g_emBehaviourWorkKind.Carry,
                    IsVaild=(t, a) =>
                    {
                        var npc = t as Npc;
                        // Offered on the player's own NPC that is dead but not yet a corpse,
                        // excluding visitors, puppets and zombies, and only when its practice has
                        // the RobBodyLow magic.
                        if (!npc.IsPlayerThing || npc.IsVistor || npc.IsPuppet|| npc.IsZombie || !npc.IsDeath || npc.IsCorpse || !npc.PropertyMgr.Practice.CheckMagic("RobBodyLow"))
                        {
                            return false;
                        }
                        return true;
                    },
                    Act = (t, a) =>
                    {
                        var npc = t as Npc;
                        var def=new UIMainMenuListDef_Data()
                        {
                            Icon = "res/Sprs/ui/icon_yinshen01"
                        };                   
                        // The magic name is passed to the mode as extra data alongside the
                        // RobBodyLow command type.
                        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, def, false, t, g_emIndividualCommandType.RobBodyLow, "RobBodyLow");
                        
                    },
                    IsEnable= (Thing t, AreaBase a) =>
                    {
                        return true;
                    },
                },
                new ThingUIActionBntBase()
                {
                    Name = TFMgr.Get("阳神夺舍"),
                    Icon = "res/Sprs/ui/icon_yangshen01",
                    Desc = TFMgr.Get("高级夺舍方式，完全夺取一个无修为活物的身体，无负面作用。"),
                    WorkKind = g_emBehaviourWorkKind.Carry,
                    IsVaild=(t, a) =>
                    {
                        var npc = t as Npc;
                        // Identical to the low form except that it checks RobBodyHigh.
                        if (!npc.IsPlayerThing || npc.IsVistor || npc.IsPuppet || npc.IsZombie || !npc.IsDeath || npc.IsCorpse || !npc.PropertyMgr.Practice.CheckMagic("RobBodyHigh"))
                        {
                            return false;
                        }
                        return true;
                    },
                    Act = (t, a) =>
                    {
                        var npc = t as Npc;
                        var def=new UIMainMenuListDef_Data()
                        {
                            Icon = "res/Sprs/ui/icon_yangshen01"
                        };                     
                        // Same call as the low form, with the RobBodyHigh type and magic name.
                        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, def, false, t, g_emIndividualCommandType.RobBodyHigh, "RobBodyHigh");                       
                    },
                    IsEnable = (Thing t, AreaBase a) =>
                    {
                        return true;
                    },
                },
                #endregion
            }
        },
    };

    /// <summary>
    /// Button bound to one named command. The constructor installs DoAct as Act and CheckActed as
    /// IsActed, so entries that set only IsVaild get a complete add/remove toggle. An object
    /// initializer that assigns Act replaces DoAct, because initializers run after the constructor.
    /// </summary>
    public class ThingUIActionBntCMD : ThingUIActionBntBase
    {
        /// <summary>
        /// Command name passed to CheckCommand, AddCommand and RemoveCommand.
        /// </summary>
        protected string CommandName;
        /// <summary>
        /// Names of the commands removed whenever this one is added. The constructor replaces this
        /// initial empty list with its argument, which may be null.
        /// </summary>
        private List<string> Links = new List<string>();

        /// <summary>
        /// Both delegates are assigned here, before any object initializer at the call site runs.
        /// </summary>
        public ThingUIActionBntCMD(string cmd, object param = null, List<string> linkcmds = null)
        {
            CommandName = cmd;
            // A null linkcmds leaves Links null; DoAct checks for that.
            Links = linkcmds;
            Act = DoAct;
            IsActed = CheckActed;
        }

        private void DoAct(Thing t, AreaBase a)
        {
            // A null or empty result means the command is absent, so it is added and then each
            // linked command is removed; otherwise the existing command is removed. For Harvest
            // with link Cutoff, a first click adds Harvest and drops Cutoff, and a second click
            // removes Harvest.
            var cmds = t.CheckCommand(CommandName, false);
            if (cmds == null || cmds.Count == 0)
            {
                t.AddCommand(CommandName);
                // With no links, adding the command touches nothing else.
                if (Links != null)
                {
                    Links.ForEach(name =>
                    {
                        t.RemoveCommand(name, false);
                    });
                }
            }
            else
            {
                t.RemoveCommand(CommandName, false);
            }
        }

        private bool CheckActed(Thing t, AreaBase a)
        {
            // DoAct counts any command, but active here needs at least one whose IsValid() is
            // true. A list holding only invalid commands reports false, yet the next DoAct call
            // still removes them.
            var cmds = t.CheckCommand(CommandName, false);
            // A null result reports not active.
            if (cmds == null) return false;
            foreach (var cmd in cmds)
            {
                if (cmd.IsValid())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
