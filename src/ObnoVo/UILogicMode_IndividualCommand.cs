/*
 * Runs the map-targeting mode in which a selected unit, building or group of units picks one
 * target for a single command, such as attacking, eating, equipping, casting a skill, refining or
 * performing a magic technique. OnModeEnter reads the argument array into fields (source, command
 * type, parameter, optional flag and magic name), pauses the game and shows a prompt. OnModeStep
 * then runs each frame: it resolves the thing under the cursor from GetThingType, validates it
 * through CheckThing and colours the guide lines green or red. Apply2Thing turns an applied choice
 * into commands, jobs or direct effects, often behind a confirmation dialog. OnApplyFinish either
 * returns to Select mode or, with shift held, stays for more targets, and OnModeLeave clears the
 * lines and resumes play.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Linq;
using ObnoVo.Fight;
using ObnoVo.UI.InGame;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ObnoVo
{
    /// <summary>
    /// 对单位下达个体指令,比如敌人，吃药等
    /// </summary>
    public class UILogicMode_IndividualCommand : UILogicMode_SelectThingsBase
    {
        /// <summary>
        /// Command types whose integer value lies in [MagicCommandBegin, MagicCommandEnd) are
        /// treated as magic commands in OnModeEnter. They read a string parameter from objs[2] and,
        /// when more than three arguments are passed, a flag and a magic name. The value 1022
        /// itself lies outside the range.
        /// </summary>
        const int MagicCommandBegin = 1000;
        const int MagicCommandEnd = 1022;
        /// <summary>
        /// Inclusive upper bound, as an int, of the base-property loop in the CuiTi branch of
        /// Apply2Thing, which starts at g_emNpcBasePropertyType.Perception. Changing it changes how
        /// many properties receive a bonus.
        /// </summary>
        const int LastCuiTiProperty = 4;

        /// <summary>
        /// Source of the command for every type except MulAttack, where it is null and things holds
        /// the sources instead. Depending on Type it is cast to Npc, BuildingThing or ItemThing, so
        /// objs[0] must hold a thing of the matching kind.
        /// </summary>
        Thing BindThing = null;

        //联线到多个目标
        List<Thing> things = null;

        /// <summary>
        /// Command being targeted, read from objs[1]. It drives the prompt, the kind of thing
        /// looked up, the validation branch and the action taken.
        /// </summary>
        g_emIndividualCommandType Type;

        /// <summary>
        /// String parameter from objs[2] for CastSkill (skill id), RefiningDan (dan formula id) and
        /// magic-range types. For the magic-range types it is the command name passed to
        /// RemoveCommand and AddCommand in several Apply2Thing branches. OnModeEnter does not reset
        /// it, so types that don't read it keep the value from an earlier entry.
        /// </summary>
        string szParam;
        /// <summary>
        /// Only set for RefiningFabao. It is added to g_emItemLable.FightFabao to form the command's
        /// label argument.
        /// </summary>
        int param1;

        bool oldplay;
        /// <summary>
        /// Optional special flag from objs[3]. When it is not None, the Npc-group and DieStay
        /// checks in CheckThing refuse NPCs that already carry it. It is reset to None on every
        /// entry.
        /// </summary>
        g_emNpcSpecailFlag flag = g_emNpcSpecailFlag.None;
        /// <summary>
        /// Taken from objs[4] when a magic command arrives with more than three arguments, else null. It is written
        /// into WorkParam3 of the commands issued.
        /// </summary>
        string magicname;

        /// <summary>
        /// Cursor marker created from the SelectObj resource on the first OnModeStep and kept
        /// across entries. It is hidden every frame and shown only over a linked target.
        /// </summary>
        GameObject SelectObj;

        /// <summary>
        /// Registers the mode under g_emUILogicMode.IndividualCommand.
        /// </summary>
        public UILogicMode_IndividualCommand()
        {
            Mode = g_emUILogicMode.IndividualCommand;
        }

        /// <summary>
        /// Expected arguments: objs[0] is the source Thing (a List&lt;Thing&gt; for MulAttack) and
        /// objs[1] is the g_emIndividualCommandType. objs[2] is a string for CastSkill, RefiningDan
        /// and magic-range types, or an int for RefiningFabao. objs[3] and objs[4] are a flag and a
        /// magic name for magic-range types. A missing or mistyped entry throws a cast or index
        /// exception.
        /// </summary>
        public override void OnModeEnter(params object[] objs)
        {
            base.OnModeEnter(objs);
            // Defaults restored on every entry before the type-specific overrides below: select
            // things by click, respect fog and map validity, no flag and no magic name.
            SelectThing = true;
            flag = g_emNpcSpecailFlag.None;
            magicname = null;
            SelectMode = g_emMagicSelectMode.Click;
            CheckFog = true;
            CheckMapVaild = true;
            Type = (g_emIndividualCommandType)objs[1];

            // Runs before things is reassigned, so it resets the guide lines (ids 999 plus index)
            // drawn by the previous entry rather than by this one.
            if (things != null)
            {
                for (int i = 0; i < things.Count; i++)
                {
                    MapRender.Instance.LineView.SetLine(999 + i);
                }
            }
            else
            {
                MapRender.Instance.LineView.SetLine(999);
            }

            // MulAttack is the only type with several sources. Every per-frame, leave and apply
            // path tests things != null to choose between the multi-line and single-line forms.
            if (Type == g_emIndividualCommandType.MulAttack)
            {
                things = (List<Thing>)objs[0];
                BindThing = null;
            }
            else
            {
                things = null;
                BindThing = (Thing)objs[0];
            }


            if (Type == g_emIndividualCommandType.CastSkill)
            {
                // Skill targets are not limited by fog; the skill definition decides between thing
                // and point targeting in GetThingType.
                CheckFog = false;
                szParam = (string)objs[2];
            }
            if (Type == g_emIndividualCommandType.RefiningDan)
            {
                szParam = (string)objs[2];
            }

            // Example: a type with value 1005 reads szParam. If objs has length 5 it also reads
            // flag and magicname; with length 3 both keep their reset values.
            if ((int)Type >= MagicCommandBegin && (int)Type < MagicCommandEnd)
            {
                //需要特定参数的命令
                szParam = (string)objs[2];
                if (objs.Length > 3)
                {
                    flag = (g_emNpcSpecailFlag)objs[3];
                    magicname = (string)objs[4];
                }
            }

            if (Type == g_emIndividualCommandType.RefiningFabao)
            {
                param1 = (int)objs[2];
            }

            // Each type listed here targets a grid position, and GetThingType returns None for
            // every one of them, so SelectThing is turned off.
            if (
                new g_emIndividualCommandType[] {
                g_emIndividualCommandType.BrokenNeck,
                g_emIndividualCommandType.BrokenGodNeck,
                g_emIndividualCommandType.AbsorbLing,
                g_emIndividualCommandType.MoveNpc,
                g_emIndividualCommandType.AbsorbLing,
                g_emIndividualCommandType.JiangDao,}.Contains(Type))
            {
                SelectThing = false;
            }


            // Attacks may target any NPC under the cursor without the fog or map-validity checks.
            if (new g_emIndividualCommandType[] { g_emIndividualCommandType.Attack, g_emIndividualCommandType.MulAttack }.Contains(Type))
            {
                CheckMapVaild = false;
                CheckFog = false;
            }

            // Game time stays paused while targeting; OnModeLeave resumes it with Play(0, true).
            MainManager.Instance.Pause(true);

            // Listeners receive the command type. Matching IndividualUpdate, IndividualApply and
            // IndividualLeave events come from the other methods.
            EventMgr.Instance.EventTrigger(g_emEvent.IndividualEnter, null, Type);


            ShowHeadMsg();
        }

        /// <summary>
        /// Chooses the localized head prompt for Type and opens the head message with it. Types
        /// without a case fall back to the generic select-a-target text set before the switch.
        /// </summary>
        private void ShowHeadMsg()
        {
            string msg = TFMgr.Get("选择一个目标");
            switch (Type)
            {
                case g_emIndividualCommandType.MoveNpc:
                    msg = TFMgr.Get("请选择合适的摆放地点");
                    break;
                case g_emIndividualCommandType.ShelfMove:
                    msg = TFMgr.Get("请选择一个置物台");
                    break;
                case g_emIndividualCommandType.EquipItem:
                    msg = TFMgr.Get("请选择要穿上的装备");
                    break;
                case g_emIndividualCommandType.EatItem:
                    msg = TFMgr.Get("请选择要吃掉的道具");
                    break;
                case g_emIndividualCommandType.RefiningFabao:
                    msg = TFMgr.Get("请选择要炼制的道具");
                    break;
                case g_emIndividualCommandType.ItemShelf:
                    msg = TFMgr.Get("请选择一个道具");
                    break;
                case g_emIndividualCommandType.ItemShelfFabo:
                    msg = TFMgr.Get("请选择一个法宝");
                    break;
                case g_emIndividualCommandType.PaintCharm:
                    msg = TFMgr.Get("请选择一张符纸");
                    break;
                case g_emIndividualCommandType.Attack:
                    msg = TFMgr.Get("请选择一个要攻击角色");
                    break;
                case g_emIndividualCommandType.MulAttack:
                    msg = TFMgr.Get("请选择一个要攻击角色");
                    break;
                case g_emIndividualCommandType.Teach:
                    msg = TFMgr.Get("请选择一个要传授的徒弟");
                    break;
                case g_emIndividualCommandType.CastSkill:
                    msg = TFMgr.Get("请选择一个释放的目标");
                    break;
                case g_emIndividualCommandType.Bury:
                    msg = TFMgr.Get("请选择一个空的墓地");
                    break;
                case g_emIndividualCommandType.RefiningDan:
                    msg = TFMgr.Get("请选择一个空闲的丹炉");
                    break;
                case g_emIndividualCommandType.JiangDao:
                    msg = TFMgr.Get("请选择一个合适的讲道地点");
                    break;
                case g_emIndividualCommandType.Guanding:
                    msg = TFMgr.Get("请选择需要灌顶的内门弟子");
                    break;
                case g_emIndividualCommandType.KaiGuang:
                    msg = TFMgr.Get("请选择一个物品");
                    break;
                case g_emIndividualCommandType.CuiTi:
                    msg = TFMgr.Get("请选择一个角色");
                    break;
                case g_emIndividualCommandType.CloseDoor:
                    msg = TFMgr.Get("请选择一个合适的入定地点");
                    break;
                case g_emIndividualCommandType.NpcWithSelf:
                case g_emIndividualCommandType.Npc:
                    msg = TFMgr.Get("请选择一个角色");
                    break;
                case g_emIndividualCommandType.BrokenNeck:
                    msg = TFMgr.Get("请选择一个合适的突破地点");
                    break;
                case g_emIndividualCommandType.BrokenGodNeck:
                    msg = TFMgr.Get("请选择一个合适的飞升地点");
                    break;
                case g_emIndividualCommandType.AbsorbLing:
                    msg = TFMgr.Get("请选择一个合适的吸灵地点");
                    break;
                case g_emIndividualCommandType.AbsorbLing_Live:
                    msg = TFMgr.Get("请选择一个无修为的生物");
                    break;
                case g_emIndividualCommandType.DieStay:
                    msg = TFMgr.Get("请选择一个弥留的角色");
                    break;
                case g_emIndividualCommandType.AbsorbLing_Body:
                case g_emIndividualCommandType.MakePuppet:
                    msg = TFMgr.Get("请选择一具死去的身体");
                    break;
                case g_emIndividualCommandType.SoulCrystalYouPowerUp:
                    msg = TFMgr.Get("请选择一个可以幽淬的物品");
                    break;
                case g_emIndividualCommandType.SoulCrystalLingPowerUp:
                    msg = TFMgr.Get("请选择一个可以灵淬的物品");
                    break;
                case g_emIndividualCommandType.AbsorbLing_Thing:
                    msg = TFMgr.Get("请选择一个物体(植物、矿物、建筑)");
                    break;
                case g_emIndividualCommandType.BuildPuppet:
                    msg = TFMgr.Get("请选择一个可以赋灵的物品");
                    break;
                case g_emIndividualCommandType.AbsorbLing_Item:
                    msg = TFMgr.Get("请选择一个物品");
                    break;
                case g_emIndividualCommandType.RebornSelf:
                    msg = TFMgr.Get("请选择一个玄牝珠");
                    break;
                case g_emIndividualCommandType.Plant:
                    msg = TFMgr.Get("请选择一株植物");
                    break;
                case g_emIndividualCommandType.NormalNpcRace:
                    msg = TFMgr.Get("请选择一个无修为的同种族角色");
                    break;
                case g_emIndividualCommandType.NormalRaceSexNpc:
                    msg = TFMgr.Get("请选择一个无修为的异性同种族角色");
                    break;
                case g_emIndividualCommandType.MakeSoulCrystal:
                    msg = TFMgr.Get("请选择一个无修为或者弥留中的角色");
                    break;
                case g_emIndividualCommandType.RobBodyLow:
                case g_emIndividualCommandType.RobBodyHigh:
                case g_emIndividualCommandType.NormalNpc:
                    msg = TFMgr.Get("请选择一个无修为的角色");
                    break;
                default:
                    break;
            }

            Wnd_GameMain.Instance.BeginHeadMsg(msg);
        }

        /// <summary>
        /// Replaces the head message text. Errors (the default) are wrapped in a red font tag. A
        /// null or empty message is passed through unwrapped, which is how the callers here clear
        /// it. Pass error false for informational texts such as success rates.
        /// </summary>
        void SetHeadMsg(string msg, bool error = true)
        {
            if (error && !string.IsNullOrEmpty(msg))
            {
                msg = $"<font color=#FF0000>{msg}</font>";
            }
            Wnd_GameMain.Instance.ChangeHeadMsg(msg);
        }

        /// <summary>
        /// Per-frame update with the grid key under the cursor. It anchors the guide lines at the
        /// source or sources, finds a candidate thing and validates it. It then attaches the lines
        /// to the thing or to the mouse, colours them, and reports the result through
        /// IndividualUpdate.
        /// </summary>
        public override void OnModeStep(int key, float dt)
        {
            Npc npc = BindThing as Npc;

            //联线表现

            if (things != null)
            {
                for (int i = 0; i < things.Count; i++)
                {
                    MapRender.Instance.LineView.SetLineBegin(999 + i, things[i]);
                }
            }
            else
            {
                MapRender.Instance.LineView.SetLineBegin(999, BindThing);
            }

            // SelectObj is created lazily once and reused. Hiding it first means it is visible
            // only in frames where a target is linked below.
            if (SelectObj == null)
                SelectObj = GameObject.Instantiate(Resources.Load("SelectObj")) as GameObject;


            SelectObj.SetActive(false);

            bool vaildTarget = false;

            g_emThingType thingType = GetThingType();

            Thing thing = null;

            // Clears the previous frame's head text before CheckThing may write a new one.
            SetHeadMsg(null);

            // With CheckFog on, a key lying in darkness yields no thing and vaildTarget stays
            // false. Attack, MulAttack and CastSkill turn CheckFog off, so for them this test
            // always passes.
            if (!CheckFog || !World.Instance.map.IsInDark(key))
            {
                if (thingType == g_emThingType.Npc)
                {
                    //根据射线检测更可靠
                    var collider = Physics2D.OverlapPoint(UI_WorldLayer.Instance.MousePostion, 1024);
                    // NPCs are found by a 2D physics overlap at the mouse position with layer mask
                    // 1024 rather than by a grid lookup, then resolved through the parent NpcView.
                    // NPCs whose def has SelectAble of 0 or less are ignored.
                    if (collider != null)
                    {
                        var npci = collider.GetComponentInParent<NpcView>().npc;

                        //可选中的npc
                        if (npci != null && npci.def.SelectAble > 0)
                        {
                            thing = npci;
                            vaildTarget = CheckThing(key, thing);
                        }
                    }
                }
                else if (GridMgr.Inst.KeyVaild(key))
                {
                    // For other types the thing of that type at the grid key is used. For None
                    // this is usually null, and CheckThing then validates the position itself.
                    thing = World.Instance.map.Things.GetThingAtGrid(key, thingType);

                    vaildTarget = CheckThing(key, thing);
                }
            }

            bool linked = false;
            // Item and NPC types link the line to the hovered thing even when it fails validation,
            // so the line turns red on that thing. Other types link only on a valid target.
            if (vaildTarget || thingType == g_emThingType.Item || thingType == g_emThingType.Npc)
            {
                if (thing != null && !thing.IsHide)
                {
                    if (things != null)
                    {
                        for (int i = 0; i < things.Count; i++)
                        {
                            MapRender.Instance.LineView.LinkTarget(thing, 999 + i);
                        }
                    }
                    else
                    {
                        MapRender.Instance.LineView.LinkTarget(thing, 999);
                    }
                    SelectObj.transform.position = thing.Pos;
                    SelectObj.SetActive(true);
                    linked = true;
                }
            }
            // When nothing is linked, the lines follow the mouse. For thing-based types such a
            // frame is always invalid, while ground types (None) keep the CheckThing result, since
            // their target is the position.
            if (!linked)
            {
                if (things != null)
                {
                    for (int i = 0; i < things.Count; i++)
                    {
                        MapRender.Instance.LineView.LinkTarget(UI_WorldLayer.Instance.MousePostion, 999 + i);
                    }
                }
                else
                {
                    MapRender.Instance.LineView.LinkTarget(UI_WorldLayer.Instance.MousePostion, 999);
                }

                if (thingType != g_emThingType.None)
                    vaildTarget = false;
            }

            // Green means the key or thing passed CheckThing; red means it failed or, for
            // thing-based types, nothing was linked.
            if (things != null)
            {
                for (int i = 0; i < things.Count; i++)
                {
                    MapRender.Instance.LineView.SetColor(vaildTarget ? Color.green : Color.red, 999 + i);
                }
            }
            else
            {
                MapRender.Instance.LineView.SetColor(vaildTarget ? Color.green : Color.red, 999);
            }

            // Listeners get the type, the key and the validity on every frame.
            EventMgr.Instance.EventTrigger(g_emEvent.IndividualUpdate, null, Type, key, vaildTarget);
        }

        /// <summary>
        /// Undoes OnModeEnter: clears the guide lines, hides the marker, resumes play, fires
        /// IndividualLeave and closes the head message before the base leave logic runs.
        /// </summary>
        public override void OnModeLeave()
        {
            Npc npc = BindThing as Npc;

            if (things != null)
            {
                for (int i = 0; i < things.Count; i++)
                {
                    MapRender.Instance.LineView.SetLine(999 + i);
                }
            }
            else
            {
                MapRender.Instance.LineView.SetLine(999);
            }
            if (SelectObj != null)
            {
                SelectObj.SetActive(false);
            }

            // Resumes the time paused in OnModeEnter.
            MainManager.Instance.Play(0, true);

            EventMgr.Instance.EventTrigger(g_emEvent.IndividualLeave, null, Type);

            Wnd_GameMain.Instance.EndHeadMsg();
            base.OnModeLeave();
        }

        /// <summary>
        /// Turns the chosen key and thing into the effect for Type. Most branches first call
        /// RemoveCommand so the new command replaces one of the same name, and store magicname in
        /// WorkParam3. Branches that open a dialog act only in its callback when the answer is "1".
        /// </summary>
        protected override void Apply2Thing(int key, Thing t)
        {
            switch (Type)
            {
                case g_emIndividualCommandType.MoveNpc:
                    // Replaces any pending move with one targeting the chosen key.
                    BindThing.RemoveCommand("MoveNpc");

                    BindThing.AddCommand("MoveNpc", key);
                    break;
                case g_emIndividualCommandType.ShelfMove:
                    {
                        ItemThing hold = BindThing as ItemThing;
                        // BindThing is the held item. The shelf's bag receives one unit of it as a
                        // PutCarry request, and only when the target carries the ItemShelf tag.
                        if (t != null && t.TagData.CheckTag("ItemShelf") > 0)
                        {
                            t.Bag.AddBegItem(hold, 1, "PutCarry");
                        }
                    }
                    break;
                case g_emIndividualCommandType.BrokenNeck:

                    // Requires confirmation because it interrupts current work. On "1", and only
                    // if the NPC can still do magic, the old BrokenNeck command is removed. A new
                    // one is bound to the key and the building there, which may be null, and a
                    // JobBrokenNeck job for it starts immediately. IndividualApply fires on
                    // confirmation even when CanDoMagic is false.
                    Wnd_Message.Show(TFMgr.Get("这将会打断当前工作，确认立即进行突破吗？"), 2, (string rs) =>
                    {
                        if (rs == "1")
                        {
                            if ((BindThing as Npc).CanDoMagic())
                            {
                                var building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Building);

                                BindThing.RemoveCommand("BrokenNeck", false);

                                var cmd = BindThing.AddCommand("BrokenNeck", key, building);

                                JobBase job = JobMgr.Instance.CreateJob("JobBrokenNeck", cmd);
                                (BindThing as Npc).JobEngine.BeginJobImmediately(job);
                            }

                            EventMgr.Instance.EventTrigger(g_emEvent.IndividualApply, null, Type);
                        }
                    }, true, TFMgr.Get("瓶颈突破"));
                    break;
                case g_emIndividualCommandType.BrokenGodNeck:

                    // Same flow and same command name as BrokenNeck, but the job is created with
                    // an extra true argument.
                    Wnd_Message.Show(TFMgr.Get("这将会打断当前工作，确认立即进行突破吗？"), 2, (string rs) =>
                    {
                        if (rs == "1")
                        {
                            if ((BindThing as Npc).CanDoMagic())
                            {
                                var building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Building);

                                BindThing.RemoveCommand("BrokenNeck", false);

                                var cmd = BindThing.AddCommand("BrokenNeck", key, building);

                                JobBase job = JobMgr.Instance.CreateJob("JobBrokenNeck", cmd, true);
                                (BindThing as Npc).JobEngine.BeginJobImmediately(job);
                            }

                            EventMgr.Instance.EventTrigger(g_emEvent.IndividualApply, null, Type);
                        }
                    }, true, TFMgr.Get("瓶颈突破"));
                    break;
                case g_emIndividualCommandType.AbsorbLing:
                    {
                        // The building at the key, if any, is passed to the command together with
                        // the key.
                        var building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Building);

                        BindThing.RemoveCommand("AbsorbLing");

                        BindThing.AddCommand("AbsorbLing", key, building).WorkParam3 = magicname;
                    }
                    break;
                case g_emIndividualCommandType.CloseDoor:
                    {
                        var building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Building);

                        // CloseDoor asks for a duration first; see the CloseDoor method below.
                        CloseDoor(BindThing as Npc, building as BuildingThing, key);
                    }
                    break;
                case g_emIndividualCommandType.JiangDao:
                    {
                        // BindThing is a building whose helper names an NPC by id. The building
                        // pays 49 Incense and that NPC is moved to the key and given the
                        // Sys_Jianglingjiangdao modifier. It is set to passive attack and defence
                        // with enemy targeting, refilled to MaxLing and put straight into
                        // JobJiangdao. An effect and a message follow through whichever message
                        // system is active.
                        BuildingThing building = BindThing as BuildingThing;

                        building.Incense -= 49.0f;

                        int npcID = (building.Helper as BuildingHelperYiTui).NpcID;
                        var npc = ThingMgr.Instance.FindThingByID(npcID) as Npc;

                        npc.SetPostion(key);

                        npc.AddModifier("Sys_Jianglingjiangdao");
                        npc.AtkMode = (int)g_emAtkMode.Passive;
                        npc.DefMode = (int)g_emDefMode.Passive;
                        npc.TargetMode = (int)g_emTargetMode.Enemy;

                        npc.AddLing(npc.MaxLing);

                        npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobJiangdao"));

                        EffectPool.Instance.GetEffect(100003, npc.Pos, 10.0f);

                        if (MessageMgr.UseOldMessage)
                        {
                            MsgMgr.Instance.AddMsg(54, npc, npc.GetName());
                        }
                        else
                        {
                            MessageMgr.Instance.AddMessage(14, new List<Thing>() { npc } , npc.GetName());
                        }
                    }
                    break;
                case g_emIndividualCommandType.ItemShelf:
                case g_emIndividualCommandType.ItemShelfFabo:
                    {
                        // Both shelf types add one unit of the chosen item to BindThing's bag as a
                        // PutCarry request.
                        BindThing.Bag.AddBegItem(t as ItemThing, 1, "PutCarry");
                    }
                    break;
                case g_emIndividualCommandType.EatItem:
                    // Without shift the new EatItem replaces any queued one. With shift held it is
                    // added alongside, and OnApplyFinish keeps the mode open for more picks.
                    if (!InShift)
                        BindThing.RemoveCommand("EatItem");
                    BindThing.AddCommand("EatItem", t);
                    break;
                case g_emIndividualCommandType.EquipItem:

                    // Same shift rule as EatItem.
                    if (!InShift)
                        BindThing.RemoveCommand("EquipItem");

                    BindThing.AddCommand("EquipItem", t);
                    break;
                case g_emIndividualCommandType.Teach:

                    TeachHim(BindThing as Npc, t as Npc);

                    break;
                case g_emIndividualCommandType.Guanding:
                    {
                        // The building pays 9 Incense and the target gains 50000 tree experience,
                        // shown by a fly line from the building and an effect at the target.
                        BuildingThing building = BindThing as BuildingThing;
                        building.Incense -= 9.0f;

                        (t as Npc).PropertyMgr.Practice.AddTreeExp(50000.0f);
                        {
                            var obj = GameObject.Instantiate(Resources.Load(@"Effect/System/FlyLine")) as GameObject;
                            var fl = obj.GetComponent<FlyLineRender>();
                            fl.Begin(building.Pos, t.ViewPos, 0.2f);
                        }

                        EffectPool.Instance.GetEffect(50, t.ViewPos, 3);
                    }
                    break;
                case g_emIndividualCommandType.KaiGuang:
                    {
                        BuildingThing building = BindThing as BuildingThing;
                        // The building pays 25 Incense. The item is upgraded through
                        // SoulCrystalYouPowerUp with arguments 0, 1 and a value from
                        // World.RandomRange(1, 5).
                        building.Incense -= 25.0f;

                        //只提升品质
                        ItemThing item1 = t as ItemThing;
                        item1.SoulCrystalYouPowerUp(0, 1, World.RandomRange(1, 5));
                    }
                    break;
                case g_emIndividualCommandType.CuiTi:
                    {
                        BuildingThing building = BindThing as BuildingThing;
                        // The building pays 25 Incense. The target's body is rebuilt, and the
                        // target then eats a freshly created Item_Dan_ExtremeLofty.
                        building.Incense -= 25.0f;
                        Npc t1 = t as Npc;
                        t1.PropertyMgr.BodyData.BuildBody();

                        var item = ThingMgr.Instance.AddItemThing(0, "Item_Dan_ExtremeLofty", t.map, 1, false);

                        t1.EatItem(item);

                        // Each base property from Perception up to int value LastCuiTiProperty
                        // gains floor(max(r - current, 0) * 0.7), with r from World.RandomRange(6,
                        // 10). Example: r = 8 with current 3 gives floor(5 * 0.7) = 3. r = 6 with
                        // current 9 gives 0, so a property is never lowered.
                        for (var key1 = g_emNpcBasePropertyType.Perception; (int)key1 <= LastCuiTiProperty; key1++)
                        {
                            var add1 = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - t1.PropertyMgr.BaseData.GetValue(key1), 0) * 0.7f);

                            t1.PropertyMgr.BaseData.AddAddion(key1, add1);
                        }

                        {
                            var obj = GameObject.Instantiate(Resources.Load(@"Effect/System/FlyLine")) as GameObject;
                            var fl = obj.GetComponent<FlyLineRender>();
                            fl.Begin(building.Pos, t1.ViewPos, 0.2f);
                        }

                        EffectPool.Instance.GetEffect(90016, t.ViewPos, 3);
                    }
                    break;
                case g_emIndividualCommandType.Attack:
                    {
                        // Targets outside the Enemy camp need confirmation first. A target that
                        // can act, or is a Demon, is fought with AutoNext on. Otherwise a disciple
                        // whose job can be interrupted fights it with AutoNext off, and any other
                        // attacker gets a JobKill job on it. RunAway is reset to 0 before each
                        // FightWith.
                        Npc npc = BindThing as Npc;
                        Npc target = t as Npc;


                        if (target.Camp != g_emFightCamp.Enemy)
                        {
                            Wnd_Message.Show(TFMgr.Get("攻击目标为非敌方单位，确定要发起攻击吗？"),
                                2, (string rs) =>
                                {
                                    if (rs == "1")
                                    {
                                        if (target.CanDoAction || target.HealthState == g_emNpcHealthState.Demon)
                                        {
                                            npc.FightBody.RunAway = 0;
                                            npc.FightWith(t, true);
                                            npc.FightBody.AutoNext = true;
                                        }
                                        else if (npc.IsDisciple && npc.JobEngine.CanInterruptJob())
                                        {
                                            npc.FightBody.RunAway = 0;
                                            npc.FightWith(t, true);
                                            npc.FightBody.AutoNext = false;
                                        }
                                        else
                                        {
                                            npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobKill", null, t));
                                        }
                                    }
                                });
                        }
                        else
                        {
                            // Enemy-camp targets skip the dialog and take the same three-way
                            // choice directly.
                            if (target.CanDoAction || target.HealthState == g_emNpcHealthState.Demon)
                            {
                                npc.FightBody.RunAway = 0;
                                npc.FightWith(t, true);
                                npc.FightBody.AutoNext = true;
                            }
                            else if (npc.IsDisciple && npc.JobEngine.CanInterruptJob())
                            {
                                npc.FightBody.RunAway = 0;
                                npc.FightWith(t, true);
                                npc.FightBody.AutoNext = false;
                            }
                            else
                            {
                                npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobKill", null, t));
                            }
                        }
                    }
                    break;
                case g_emIndividualCommandType.MulAttack:
                    {
                        // Every source attacks a target that can act or is a Demon. Against any
                        // other target, the loop stops at the first source that can act and is not
                        // already in JobKill, so only one source is sent. Sources before it that
                        // cannot act are skipped.
                        Npc target = t as Npc;

                        if (target.Camp != g_emFightCamp.Enemy)
                        {
                            Wnd_Message.Show(TFMgr.Get("攻击目标为非敌方单位，确定要发起攻击吗？"),
                                2, (string rs) =>
                                {
                                    if (rs == "1")
                                    {
                                        foreach (Npc npc in things)
                                        {
                                            if (target.CanDoAction || target.HealthState == g_emNpcHealthState.Demon)
                                            {
                                                npc.FightBody.RunAway = 0;
                                                npc.FightWith(t, true);
                                                npc.FightBody.AutoNext = true;
                                            }
                                            //已经在攻击中
                                            else if (npc.CanDoAction && !npc.JobEngine.IsInJob("JobKill"))
                                            {
                                                if (npc.IsDisciple && npc.JobEngine.CanInterruptJob())
                                                {
                                                    npc.FightBody.RunAway = 0;
                                                    npc.FightWith(t, true);
                                                }
                                                else
                                                {
                                                    npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobKill", null, t));
                                                }
                                                break;
                                            }
                                        }
                                    }
                                });
                        }
                        else
                        {
                            // Enemy-camp targets run the same loop without confirmation.
                            foreach (Npc npc in things)
                            {
                                if (target.CanDoAction || target.HealthState == g_emNpcHealthState.Demon)
                                {
                                    npc.FightBody.RunAway = 0;
                                    npc.FightWith(t, true);
                                    npc.FightBody.AutoNext = true;
                                }
                                //已经在攻击中
                                else if (npc.CanDoAction && !npc.JobEngine.IsInJob("JobKill"))
                                {
                                    if (npc.IsDisciple && npc.JobEngine.CanInterruptJob())
                                    {
                                        npc.FightBody.RunAway = 0;
                                        npc.FightWith(t, true);
                                    }
                                    else
                                    {
                                        npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobKill", null, t));
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case g_emIndividualCommandType.CastSkill:
                    {
                        // The skill's SelectType chooses a helper. Thing skills are cast on t, and
                        // Point and Area skills are cast at the key with a null target. Any other
                        // helper type casts nothing.
                        FightSkillDef def = FightMgr.Instance.GetSkillDef(szParam);
                        FightDefine.SelectHelper helper = FightDefine.SelectHelpers[def.SelectType];

                        Npc bindThing = BindThing as Npc;

                        if (helper.Type == g_emFightSkillTargetType.Thing)
                        {
                            bindThing.CastSkill(szParam, t);
                        }
                        if (helper.Type == g_emFightSkillTargetType.Point || helper.Type == g_emFightSkillTargetType.Area)
                        {
                            bindThing.CastSkill(szParam, null, key);
                        }
                    }
                    break;
                case g_emIndividualCommandType.RefiningDan:
                    {
                        // Builds one production order from the dan formula in szParam and queues
                        // it in the furnace t. The order holds the formula's item def, that def's
                        // ThingName, the formula's count, the source's id as maker and the formula
                        // id as parameter. CheckThing has already required the furnace's
                        // production list to be empty.
                        DanFormulaDef def = PracticeMgr.Instance.GetDanFormulaDef(szParam);

                        BuildingProduce.BuildingProduceData data = new BuildingProduce.BuildingProduceData();
                        data.thingDef = ThingMgr.Instance.GetDef(g_emThingType.Item, def.ItemName);
                        data.name = data.thingDef.ThingName;
                        data.Count = def.Count;
                        data.Maker = BindThing.ID;
                        data.Param = szParam;

                        (t as BuildingThing).ProduceMachine.AddProduce(data);
                    }
                    break;
                case g_emIndividualCommandType.RefiningFabao:
                    BindThing.RemoveCommand("RefiningFabao");
                    // The label argument is FightFabao offset by param1.
                    BindThing.AddCommand("RefiningFabao", g_emItemLable.FightFabao + param1, t);
                    break;
                case g_emIndividualCommandType.PaintCharm:
                    // Opens the charm painter for the source NPC; everything below runs in its
                    // callback.
                    Wnd_FuPatinter.Show((string name, float p, Texture2D tex, bool notemp) =>
                    {
                        // An empty name with p == 0 is the cancel signal: no item or command is
                        // created.
                        if (string.IsNullOrEmpty(name) && p == 0)
                        {
                            //中途取消了
                            return;
                        }

                        // The charm item is built from the paper's def name, the drawn name, p and
                        // the paper's Rate, then placed in the source's bag and credited to it.
                        // Its id goes on a fresh PaintCharm command bound to the paper t. A named
                        // drawing saves its value to the world, and the name and resulting quality
                        // are recorded through GameWatch.
                        ItemThing item1 = PracticeMgr.Instance.RandomSpellItem(t.def.Name, name, p, -1, -1, notemp, t.Rate);

                        Npc bindThing = BindThing as Npc;

                        bindThing.Bag.AddItem(item1);

                        item1.Author = bindThing.GetName();

                        bindThing.RemoveCommand("PaintCharm", false);

                        bindThing.AddCommand("PaintCharm", t, item1.ID);

                        if (!string.IsNullOrEmpty(name))
                        {
                            World.Instance.SaveFuValue(name, p);
                        }

                        GameWatch.Instance.BuryingPoint(BuryingPointType.Fu, new System.Collections.Generic.Dictionary<string, object>() {
                            { "Name", name },
                            { "Value", item1.GetQuality() },
                        });

                    }, BindThing as Npc);
                    break;
                case g_emIndividualCommandType.Bury:
                    BindThing.RemoveCommand("BuryMe");

                    BindThing.AddCommand("BuryMe", t);
                    break;
                case g_emIndividualCommandType.DieStay:
                case g_emIndividualCommandType.Plant:
                case g_emIndividualCommandType.NpcWithSelf:
                case g_emIndividualCommandType.Npc:
                case g_emIndividualCommandType.NormalNpc:
                case g_emIndividualCommandType.NormalNpcRace:
                case g_emIndividualCommandType.NormalRaceSexNpc:

                    // These types use szParam from OnModeEnter as the command name, so one branch
                    // serves several commands.
                    BindThing.RemoveCommand(szParam);

                    BindThing.AddCommand(szParam, t).WorkParam3 = magicname;
                    break;
                case g_emIndividualCommandType.AbsorbLing_Live:
                    {
                        BindThing.RemoveCommand("AbsorbLing_Live");

                        BindThing.AddCommand("AbsorbLing_Live", t).WorkParam3 = magicname;
                    }
                    break;
                case g_emIndividualCommandType.AbsorbLing_Body:
                    {
                        BindThing.RemoveCommand("AbsorbLing_Body");

                        BindThing.AddCommand("AbsorbLing_Body", t).WorkParam3 = magicname;
                    }
                    break;
                case g_emIndividualCommandType.AbsorbLing_Thing:
                    {
                        // Uses the building at the key if there is one, else the plant there. With
                        // neither present no command is issued.
                        var building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Building);

                        if (building == null)
                        {
                            building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Plant);
                        }

                        if (building != null)
                        {
                            BindThing.RemoveCommand("AbsorbLing_Thing");

                            BindThing.AddCommand("AbsorbLing_Thing", building).WorkParam3 = magicname;
                        }
                    }
                    break;
                case g_emIndividualCommandType.AbsorbLing_Item:
                    {
                        BindThing.RemoveCommand("AbsorbLing_Item");

                        BindThing.AddCommand("AbsorbLing_Item", t).WorkParam3 = magicname;
                    }
                    break;
                case g_emIndividualCommandType.BuildPuppet:
                case g_emIndividualCommandType.MakePuppet:
                    {
                        //先检查下之前的替换情况
                        int oldPuppet = (BindThing as Npc).CheckSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet);

                        if (oldPuppet > 0)
                        {
                            Npc oldly = ThingMgr.Instance.FindThingByID(oldPuppet) as Npc;

                            if (oldly != null && !oldly.IsDeath)
                            {
                                Wnd_Message.Show(string.Format(TFMgr.Get("旧的傀儡将会被替换掉，确定要继续吗？")), 2, (string rs) =>
                                {
                                    if (rs == "1")
                                    {
                                        BindThing.RemoveCommand(szParam);

                                        BindThing.AddCommand(szParam, t).WorkParam3 = magicname;
                                    }
                                });
                            }
                            else
                            {
                                BindThing.RemoveCommand(szParam);

                                BindThing.AddCommand(szParam, t).WorkParam3 = magicname;
                            }
                        }
                        else
                        {

                            BindThing.RemoveCommand(szParam);

                            BindThing.AddCommand(szParam, t).WorkParam3 = magicname;
                        }
                    }
                    break;
                case g_emIndividualCommandType.MakeSoulCrystal:

                    // The confirmation warns that the target will die. The callback re-checks that
                    // the source is still alive, because the answer arrives after this method
                    // returns.
                    Wnd_Message.Show(string.Format(TFMgr.Get("确定要对{0}施展吗？这将会导致死亡。"), (t as Npc).GetName()), 2,
                        (string obj) =>
                        {
                            if (obj == "1")
                            {
                                Npc bindThing = BindThing as Npc;
                                if (!bindThing.IsDeath)
                                {
                                    bindThing.RemoveCommand(szParam);

                                    bindThing.AddCommand(szParam, t).WorkParam3 = magicname;
                                }
                            }
                        },
                            true, TFMgr.Get("凝珀之术"));
                    break;
                case g_emIndividualCommandType.RebornSelf:
                    {
                        BindThing.RemoveCommand("RebornSelf");

                        BindThing.AddCommand("RebornSelf", t).WorkParam3 = magicname;
                    }
                    break;
                case g_emIndividualCommandType.SoulCrystalYouPowerUp:
                case g_emIndividualCommandType.SoulCrystalLingPowerUp:
                    {
                        // Searches the map for a crystal matching the type (Item_SoulCrystalYou or
                        // Item_SoulCrystalLing). If one is found, the new command locks one unit
                        // of it and keeps its id in WorkParam2; if none is found, no command is
                        // issued.
                        var container = World.Instance.map.Things.FindItem(null, 9999, Type == g_emIndividualCommandType.SoulCrystalYouPowerUp ? "Item_SoulCrystalYou" : "Item_SoulCrystalLing", 0, false);

                        if (container != null)
                        {
                            BindThing.RemoveCommand(szParam);

                            var cmd = BindThing.AddCommand(szParam, t);
                            container.Lock.Lock(cmd as ILockUnit, 1);

                            cmd.WorkParam2 = container.ID;
                            cmd.WorkParam3 = magicname;
                        }
                    }
                    break;
                case g_emIndividualCommandType.RobBodyLow:
                case g_emIndividualCommandType.RobBodyHigh:
                    {
                        // The confirmation text gains an extra notice when the target's race type
                        // is not Wisdom. A living source gets a RobBodyLow or RobBodyHigh command
                        // holding the target's id. A dead source instead takes the body at once
                        // through JobRobBody.RobBody, with 1 for High and 0 for Low, after a
                        // fly-line effect.
                        Wnd_Message.Show(string.Format(TFMgr.Get("确定要夺舍{0}吗？{1}"), (t as Npc).GetName(),
                            ((t as Npc).Race.RaceType == g_emNpcRaceType.Wisdom ? string.Empty : TFMgr.Get("\n(注意：妖修尚未开放，夺舍后果自负)"))),
                                2, (string obj) =>
                            {
                                if (obj == "1")
                                {
                                    Npc bindThing = BindThing as Npc;

                                    if (!bindThing.IsDeath)
                                    {
                                        bindThing.RemoveCommand(Type == g_emIndividualCommandType.RobBodyLow ? "RobBodyLow" : "RobBodyHigh");
                                        bindThing.AddCommand(Type == g_emIndividualCommandType.RobBodyLow ? "RobBodyLow" : "RobBodyHigh", t.ID).WorkParam3 = magicname;
                                    }
                                    else
                                    {
                                        var obj1 = GameObject.Instantiate(Resources.Load(@"Effect/System/FlyLine")) as GameObject;
                                        var fl = obj1.GetComponent<FlyLineRender>();
                                        fl.Begin(bindThing.Pos, t.Pos, 0.3f);

                                        JobRobBody.RobBody(bindThing, t as Npc, Type == g_emIndividualCommandType.RobBodyHigh ? 1 : 0);
                                    }
                                }
                            }, true, TFMgr.Get("夺舍"));
                    }
                    break;
            }

            // Fires for every type right after the switch, even when the action still waits on a
            // dialog.
            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, BindThing);
        }

        private void DeathRobBody(Npc t, Npc from)
        {
            JobBase job = JobMgr.Instance.CreateJob("JobFaceIdle", null, null, 10.0f, TFMgr.Get("被夺舍"));
            t.JobEngine.BeginJob(job);

            t.BeRobBody(from, 0);

            from.ChangeToCorpse(false);
        }

        /// <summary>
        /// Asks for a closed-door duration and issues ClosedDoor. The limit is the smaller of
        /// remaining life minus one and half the Practice need times the magic's Param2; a limit
        /// under 1 is refused. Example: MaxAge 100 and Age 60 give 39, while Practice 80 and Param2
        /// 2 give 40 * 2 = 80, so the slider maximum is 39.
        /// </summary>
        private void CloseDoor(Npc t, BuildingThing bd, int key)
        {
            // Pauses again here. Both exits below, the refusal and the slider callback, resume
            // play.
            MainManager.Instance.Pause(true);

            float maxTime = t.MaxAge - t.Age - 1.0f;
            MagicDef magic = PracticeMgr.Instance.GetMagicDef("ClosedDoor");
            float practice = t.Needs.GetNeedValue(g_emNeedType.Practice) / 2.0f;
            maxTime = Mathf.Min(practice * magic.Param2, maxTime);

            if (maxTime < 1.0f)
            {
                Wnd_Message.Show(TFMgr.Get("寿命或者精元不足，无法入定。"), 1);
                MainManager.Instance.Play(0, true);
                return;
            }

            Wnd_Message.ShowSlider(TFMgr.Get("选择入定时长"), 2, (float rs) =>
            {
                // A slider value that truncates to 0 issues nothing. Otherwise ClosedDoor replaces
                // the old command, bound to the key, the building (which may be null) and the
                // chosen value, with magicname in WorkParam3.
                int v = (int)rs;
                if (v > 0)
                {
                    t.RemoveCommand("ClosedDoor");

                    var cmd = t.AddCommand("ClosedDoor", key, bd, v);

                    cmd.WorkParam3 = magicname;
                }
                MainManager.Instance.Play(0, true);
            }, true,
                (float v) =>
                {
                    // Label for slider value v: duration is v / Param2 and Practice cost is v /
                    // Param2 * 2. Both are shown with v against the remaining life and the current
                    // Practice value. Example: v = 20 and Param2 = 2 give duration 10 and cost 20.
                    string time = GameDefine.Time2String(v / magic.Param2);
                    float cost = v / magic.Param2 * 2.0f;
                    return string.Format(TFMgr.Get("时长:{2}\n消耗寿元:{0:N0}/{1:N0}   消耗精元：{3:N0}/{4:N0}"),
                        v, t.MaxAge - t.Age, time, cost, t.Needs.GetNeedValue(g_emNeedType.Practice));
                }, (int)maxTime);
        }

        /// <summary>
        /// Builds the list of esoterica that npc can teach him and lets the player pick one to ten.
        /// Entries come from the learned skill tree and from the esoterica list. Missing, hidden,
        /// too-high-level and unteachable ones are skipped.
        /// </summary>
        private void TeachHim(Npc npc, Npc him)
        {
            // Shows a notice and stops when the learned tree is empty and the esoterica list is
            // null.
            if (npc.PropertyMgr.Practice.LearnedTree.Count == 0 && npc.PropertyMgr.Practice.EsotericaList == null)
            {
                //友善提示
                Wnd_Message.Show(TFMgr.Get("没有可以传授的秘籍或者参悟"), 1, null, false);
                return;
            }

            var datas = new List<Teachdata>();

            if (npc.PropertyMgr.Practice.LearnedTree.Count > 0)
            {
                foreach (var type in npc.PropertyMgr.Practice.LearnedTree)
                {
                    // Each learned tree entry maps to a system esoterica through its tree def, and
                    // def.Esoteriac is the id later issued with TeachHim. Entries without a def or
                    // a system esoterica are skipped.
                    var def = PracticeMgr.Instance.SkillTree.GetDef(type);
                    if (def == null)
                        continue;

                    var tempdata = EsotericaMgr.Instance.GetSysEsoterica(def.Esoteriac);
                    if (tempdata == null)
                        continue;

                    var eso = EsotericaMgr.Instance.GetEsotericaTemplate(tempdata.TID);
                    // Skipped when the template is missing or hidden, or when the esoterica's
                    // GLevel exceeds the student's GongStateLevel.
                    if (eso == null || eso.Hide > 0 || tempdata.GLevel > him.PropertyMgr.Practice.GongStateLevel)
                        continue;
                    if (!him.PropertyMgr.Practice.CanBeTeach(def.Esoteriac))
                        continue;

                    // The student needs half the tree-experience cost for the difficulty. Example:
                    // a cost of 1000 gives need 500; with TreeExp 300 the entry is disabled and
                    // its tip turns red.
                    float need = him.PropertyMgr.Practice.GetTreeExpNeed(tempdata.Difficulty) / 2.0f;

                    var tip0 = string.Format(TFMgr.Get("参悟经验：{0:F0}/{1:F0}"), need, him.PropertyMgr.Practice.TreeExp);
                    bool enable0 = true;
                    if (need > him.PropertyMgr.Practice.TreeExp)
                    {
                        tip0 = "[color=#ff0000]" + tip0 + "[/color]";
                        enable0 = false;
                    }

                    datas.Add(new Teachdata()
                    {
                        id = def.Esoteriac,
                        enable = enable0,
                        name = eso.DisplayName,
                        icon = eso.GetIcon(),
                        tip = tip0 + "\n" + eso.Desc + eso.GetEffectDesc(tempdata),
                    });
                }
            }

            // Applies the same filters to esoterica held by id. Here the tip adds the effect text
            // in a small orange span.
            if (npc.PropertyMgr.Practice.EsotericaList != null)
            {
                foreach (var id in npc.PropertyMgr.Practice.EsotericaList)
                {
                    var tempdata = EsotericaMgr.Instance.GetEsoterica(id);
                    if (tempdata == null)
                        continue;

                    var eso = EsotericaMgr.Instance.GetEsotericaTemplate(tempdata.TID);
                    if (eso == null || eso.Hide > 0 || tempdata.GLevel > him.PropertyMgr.Practice.GongStateLevel)
                        continue;
                    if (!him.PropertyMgr.Practice.CanBeTeach(id))
                        continue;

                    float need = him.PropertyMgr.Practice.GetTreeExpNeed(tempdata.Difficulty) / 2.0f;

                    var tip0 = string.Format(TFMgr.Get("参悟经验：{0:F0}/{1:F0}"), need, him.PropertyMgr.Practice.TreeExp);
                    bool enable0 = true;
                    if (need > him.PropertyMgr.Practice.TreeExp)
                    {
						tip0 = "[color=#ff0000]" + tip0 + "[/color]";
						enable0 = false;
                    }

                    datas.Add(new Teachdata()
                    {
                        id = id,
                        enable = enable0,
                        name = tempdata.DisplayName,
                        icon = eso.GetIcon(),
                        tip = tip0 + "\n" + eso.Desc + "\n[size=10][color=#D06508]" + eso.GetEffectDesc(tempdata) + "[/color][/size]",
                    });
                }
            }

            // Puts enabled entries before disabled ones, because true compares greater than false
            // and d2 is compared to d1. The order within each group is not fixed.
            datas.Sort((Teachdata d1, Teachdata d2) =>
            {
                return d2.enable.CompareTo(d1.enable);
            });

            // names and enable run parallel to datas, so an index from the selector maps straight
            // back into datas.
            List<string> names = new List<string>();
            List<bool> enable = new List<bool>();

            foreach (var data in datas)
            {
                names.Add(data.name);
                enable.Add(data.enable);
            }

            // The selector allows one to ten picks, greys out disabled entries, and renders the
            // icon, name and tip from datas by index.
            Wnd_SelectCommon.Instance.Select(names, (List<int> rs) =>
            {
                if (rs == null || rs.Count == 0)
                    return;

                if (rs.Count > 0)
                {
                    // Any non-empty pick shows the notice that the teacher waits until the student
                    // has enough experience before each transfer.
                    Wnd_Message.Show(TFMgr.Get("你选择了传授多个秘籍，师父会逐个等待徒弟参悟值足够时再进行传授。"), 1);
                }

                foreach (var i in rs)
                {
                    // Issues one TeachHim command per picked index, in the order of rs, each with
                    // the student's id and the esoterica id.
                    npc.AddCommand("TeachHim", him.ID, datas[i].id);
                }
            },
                        min: 1, max: 10, enables: enable,
                        title: TFMgr.Get("请选择秘籍"),
                        render: (UI_NormlSelectItem item, int index) =>
                        {
                            var tempdata = datas[index];

                            item.icon = tempdata.icon;
                            item.title = tempdata.name;
                            item.tooltips = tempdata.tip;
                        });
        }

        private void BuildBody(Npc npc, Npc t)
        {
            var removed = t.PropertyMgr.BodyData.RemovedParts;

            var parts = new List<NpcBodyData.NpcBodyPart>();

            foreach (var npcBodyPart in removed)
            {
                if (npcBodyPart.Parent != null && removed.Contains(npcBodyPart.Parent) || npcBodyPart.def.Kind == g_emBodyPartKind.Meridian)
                    continue;

                parts.Add(npcBodyPart);
            }


            List<string> names = new List<string>();

            if (parts != null)
                foreach (var part in parts)
                {
                    names.Add(part.def.DisplayName);
                }

            Wnd_SelectCommon.Instance.Select(names,
                 (List<int> rs) =>
                 {
                     if (rs == null || rs.Count == 0)
                         return;

                     npc.RemoveCommand("BuildBody");

                     npc.AddCommand("BuildBody", t.ID, parts[rs[0]].def.Name);
                 },
                 1, 1);

        }

        /// <summary>
        /// Only a completed apply changes anything. Without shift the UI returns to Select mode;
        /// with shift it stays in this mode and refreshes the button lines. IndividualApply fires
        /// in both cases.
        /// </summary>
        protected override void OnApplyFinish(bool did)
        {
            if (did)
            {
                if (!InShift)
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
                else
                    EventMgr.Instance.EventTrigger(g_emEvent.UpdateUIBntLine);

                EventMgr.Instance.EventTrigger(g_emEvent.IndividualApply, null, Type);
            }
        }

        /// <summary>
        /// Validates key and t for Type and writes the reason into the head message. Three common
        /// checks run first: a thing type other than None needs a thing, items need a free count,
        /// and hidden things are refused. Most cases then return from the switch. The ground types
        /// that break out go on to the position check after it, and types without a case are
        /// accepted.
        /// </summary>
        protected override bool CheckThing(int key, Thing t)
        {
            if (GetThingType() != g_emThingType.None && t == null)
                return false;

            if (GetThingType() == g_emThingType.Item)
            {
                if ((t as ItemThing).FreeCount == 0)
                    return false;
            }

            if (t != null && t.IsHide)
                return false;

            switch (Type)
            {
                case g_emIndividualCommandType.RobBodyLow:
                case g_emIndividualCommandType.RobBodyHigh:
                    {
                        Npc npc = t as Npc;
                        // An NPC already carrying FLAG_MAGIC is refused as being under a
                        // technique.
                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC))
                        {
                            SetHeadMsg(TFMgr.Get("该角色正在被施展神通"));
                            return false;
                        }

                        // Body-robbing needs another valid, living NPC that is not a disciple,
                        // puppet or zombie and has a free lock slot.
                        if (npc == BindThing || !npc.IsValid || npc.IsDeath || npc.IsDisciple || npc.Lock.FreeCount <= 0 || npc.IsPuppet || npc.IsZombie)
                        {
                            SetHeadMsg(TFMgr.Get("该角色不能作为夺舍目标"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.NpcWithSelf:
                case g_emIndividualCommandType.Npc:
                case g_emIndividualCommandType.NormalNpc:
                case g_emIndividualCommandType.NormalNpcRace:
                case g_emIndividualCommandType.NormalRaceSexNpc:
                    {
                        Npc npc = t as Npc;
                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC))
                        {
                            SetHeadMsg(TFMgr.Get("该角色正在被施展神通"));
                            return false;
                        }

                        // NpcWithSelf may target the source itself. Npc and NpcWithSelf accept
                        // disciples, the other types don't. NormalNpcRace needs the source's race,
                        // and NormalRaceSexNpc needs that race and the other sex. Example: a male
                        // source with NormalRaceSexNpc refuses a male of its race and a female of
                        // another race.
                        if (npc.IsPuppet || npc.IsZombie || (Type != g_emIndividualCommandType.NpcWithSelf && npc == BindThing) ||
                            !npc.IsValid || npc.IsDeath ||
                            npc.Lock.FreeCount <= 0 ||
                            (Type != g_emIndividualCommandType.Npc && Type != g_emIndividualCommandType.NpcWithSelf && npc.IsDisciple)
                            || ((Type == g_emIndividualCommandType.NormalRaceSexNpc || Type == g_emIndividualCommandType.NormalNpcRace) && npc.Race != (BindThing as Npc).Race)
                            || (Type == g_emIndividualCommandType.NormalRaceSexNpc && npc.Sex == (BindThing as Npc).Sex))
                        {
                            SetHeadMsg(TFMgr.Get("该角色不能作为目标"));
                            return false;
                        }

                        // NPCs already carrying the optional flag from OnModeEnter are refused.
                        if (flag != g_emNpcSpecailFlag.None && npc.HasSpecialFlag(flag))
                        {
                            SetHeadMsg(TFMgr.Get("该角色不能再次作为目标了"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.Plant:
                    {
                        PlantThing npc = t as PlantThing;
                        // Only high and low plants qualify; other kinds are refused without a
                        // message.
                        if (npc.def.Plant.Kind != g_emPlantKind.HighPlant && npc.def.Plant.Kind != g_emPlantKind.LowPlant)
                        {
                            SetHeadMsg(null);
                            return false;
                        }
                        if (npc.Lock.FreeCount <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("该植物正在被使用"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.DieStay:
                    {
                        Npc npc = t as Npc;
                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC))
                        {
                            SetHeadMsg(TFMgr.Get("该角色正在被施展神通"));
                            return false;
                        }

                        // The target must be lingering: CorpseTime above 0 and not yet a corpse.
                        // The source itself and locked NPCs are excluded.
                        if (npc == BindThing || npc.CorpseTime <= 0 || npc.Lock.FreeCount <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("该角色不在弥留状态"));
                            return false;
                        }
                        if (npc.IsCorpse)
                        {
                            SetHeadMsg(TFMgr.Get("角色已经死亡"));
                            return false;
                        }
                        if (flag != g_emNpcSpecailFlag.None && npc.HasSpecialFlag(flag))
                        {
                            SetHeadMsg(TFMgr.Get("该角色不能再次作为目标了"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.AbsorbLing_Live:
                    {
                        Npc npc = t as Npc;
                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC))
                        {
                            SetHeadMsg(TFMgr.Get("该角色正在被施展神通"));
                            return false;
                        }

                        // Living, valid targets only, excluding Disciple rank, the source, locked
                        // NPCs, puppets and zombies.
                        if (npc == BindThing || !npc.IsValid || npc.IsDeath || npc.Rank == g_emNpcRank.Disciple || npc.Lock.FreeCount <= 0 || npc.IsPuppet || npc.IsZombie)
                        {
                            SetHeadMsg(TFMgr.Get("该角色不能被吸灵"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.AbsorbLing_Body:
                case g_emIndividualCommandType.MakePuppet:
                    {
                        Npc npc = t as Npc;
                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC))
                        {
                            SetHeadMsg(TFMgr.Get("该角色正在被施展神通"));
                            return false;
                        }

                        // Needs a corpse that is not the source, is not locked, is not a puppet or
                        // zombie, and is not already tied to a puppet through PuppetBindNpc.
                        if (npc == BindThing || !npc.IsCorpse || npc.Lock.FreeCount <= 0 || npc.IsPuppet || npc.IsZombie || npc.CheckSpecialFlag(g_emNpcSpecailFlag.PuppetBindNpc) > 0)
                        {
                            SetHeadMsg(TFMgr.Get("该单位不能作为目标"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.AbsorbLing_Thing:
                    {
                        // Ignores t and inspects the key: a building there or, failing that, a
                        // low, high or mine plant. The spot must be lit and reachable by touch
                        // from the source, and the thing must have LingV above 0.
                        var building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Building);

                        if (building == null)
                        {
                            building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Plant);
                            if (building != null && building.def.Plant.Kind != g_emPlantKind.LowPlant && building.def.Plant.Kind != g_emPlantKind.HighPlant && building.def.Plant.Kind != g_emPlantKind.Mine)
                                building = null;
                        }

                        if (building == null)
                        {
                            SetHeadMsg(null);
                            return false;
                        }

                        if (BindThing.map.IsInDark(key) || BindThing.map.CheckPath(BindThing, key, g_emPathEndMode.Touch) <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("地点不可达"));
                            return false;
                        }

                        if (building.LingV <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("该物体没有灵气"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.AbsorbLing_Item:
                    {
                        // Needs a free unit with LingV above 0.
                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("该物品正在被使用"));
                            return false;
                        }
                        if (t.LingV <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("该物品没有灵气"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return vaild;
                    }
                case g_emIndividualCommandType.BuildPuppet:
                    {
                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("该物品正在被使用"));
                            return false;
                        }

                        // Needs a free item carrying the Puppet tag.
                        if (t.TagData.CheckTag("Puppet") <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("该物品不能作为赋灵对象"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return vaild;
                    }
                case g_emIndividualCommandType.MakeSoulCrystal:
                    {
                        Npc npc = t as Npc;
                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC))
                        {
                            SetHeadMsg(TFMgr.Get("该角色正在被施展神通"));
                            return false;
                        }

                        // Any valid, non-corpse NPC qualifies except the source, locked NPCs,
                        // puppets, zombies, disciples that are not lingering, and NPCs already
                        // flagged FLAG_DROPSOULCRYSTAL.
                        if (npc == BindThing || !npc.IsValid || npc.IsCorpse || npc.Lock.FreeCount <= 0 || npc.IsPuppet || npc.IsZombie
                            || (npc.IsDisciple && !npc.IsLingering) || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL))
                        {
                            SetHeadMsg(TFMgr.Get("该角色不能作为目标"));
                            return false;
                        }
                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL))
                        {
                            SetHeadMsg(TFMgr.Get("该角色已经失去珀了"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.SoulCrystalYouPowerUp:
                    {
                        // Needs a free item whose Rate is below 12 unless it is a fabao. At least
                        // one Item_SoulCrystalYou must be in the warehouse and one must be found
                        // on the map. The success rate is then shown as an informational message.
                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("该物品正在被使用"));
                            return false;
                        }

                        if (t.Rate >= 12 && !(t as ItemThing).IsFaBao)
                        {
                            SetHeadMsg(TFMgr.Get("该物品已经不能再幽淬了"));
                            return false;
                        }

                        if (World.Instance.Warehouse.GetItemCount("Item_SoulCrystalYou") <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("找不到物品[幽珀]"));
                            return false;
                        }

                        if (World.Instance.map.Things.FindItem(null, 9999, "Item_SoulCrystalYou", 0, false) == null)
                        {
                            SetHeadMsg(TFMgr.Get("找不到物品[幽珀]"));
                            return false;
                        }

                        var targetIt1m = t as ItemThing;
                        var rate1 = Mathf.Pow(1.0f, targetIt1m.Rate + targetIt1m.YouPower);

                        SetHeadMsg(string.Format(TFMgr.Get("幽淬成功率：{0}"), GameUlt.GetRateString(rate1)), false);

                        return vaild;
                    }
                case g_emIndividualCommandType.SoulCrystalLingPowerUp:
                    {
                        // Same flow for the Ling crystal, except that the item limit is
                        // Accommodate above 0 unless the item is a fabao.
                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("该物品正在被使用"));
                            return false;
                        }

                        if (t.Accommodate <= 0 && !(t as ItemThing).IsFaBao)
                        {
                            SetHeadMsg(TFMgr.Get("该物品不能被灵淬了"));
                            return false;
                        }

                        if (World.Instance.Warehouse.GetItemCount("Item_SoulCrystalLing") <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("找不到物品[灵珀]"));
                            return false;
                        }

                        if (World.Instance.map.Things.FindItem(null, 9999, "Item_SoulCrystalLing", 0, false) == null)
                        {
                            SetHeadMsg(TFMgr.Get("找不到物品[灵珀]"));
                            return false;
                        }

                        var targetIt1m = t as ItemThing;
                        var rate1 = Mathf.Pow(1.0f, targetIt1m.Rate + targetIt1m.LingPower);

                        SetHeadMsg(string.Format(TFMgr.Get("灵淬成功率：{0}"), GameUlt.GetRateString(rate1)), false);
                        return vaild;
                    }
                case g_emIndividualCommandType.RebornSelf:
                    {
                        // Only an Item_SoulPearl with a free unit can be chosen.
                        if (t.def.Name != "Item_SoulPearl")
                        {
                            SetHeadMsg(TFMgr.Get("该物品不是玄牝珠"));
                            return false;
                        }

                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("该物品正在被使用"));
                            return false;
                        }
                        SetHeadMsg(null);
                        return vaild;
                    }
                // These ground types break out of the switch to the position check after it.
                case g_emIndividualCommandType.BrokenNeck:
                case g_emIndividualCommandType.BrokenGodNeck:
                case g_emIndividualCommandType.JiangDao:
                case g_emIndividualCommandType.CloseDoor:
                case g_emIndividualCommandType.AbsorbLing:
                    break;
                case g_emIndividualCommandType.EatItem:
                    {
                        // Needs a free unit that EatAble accepts.
                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("没有多余的个数"));
                            return false;
                        }

                        if (!(t as ItemThing).EatAble())
                        {
                            SetHeadMsg(TFMgr.Get("该物品不能食用"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return vaild;
                    }
                case g_emIndividualCommandType.EquipItem:
                    {
                        Npc npc = BindThing as Npc;

                        // The item must count as equipment by kind, by Equip def or by EquptData,
                        // and must have a free unit. An NPC whose Rank is not Disciple may not
                        // equip FightFabao or Esoterica items. Already-learned esoterica, items
                        // bound to another NPC (Bind2Npc not 0 and not this id) and items with no
                        // free equipment cell are refused.
                        if ((t.def.Item.Kind != g_emItemKind.Equipment && t.def.Item.Equip == null && (t as ItemThing).EquptData == null) || (t as ItemThing).FreeCount <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("不能装备或者已被锁定"));
                            return false;
                        }

                        if (npc.Rank != g_emNpcRank.Disciple)
                        {
                            if (t.def.Item.Lable == g_emItemLable.FightFabao || t.def.Item.Lable == g_emItemLable.Esoterica)
                            {
                                SetHeadMsg(TFMgr.Get("外门弟子不能装备战斗法宝或秘籍"));
                                return false;
                            }
                        }

                        if ((t as ItemThing).IsEsoterica && npc.PropertyMgr.Practice.LearnedEsoterical((t as ItemThing).EsotericaID))
                        {
                            SetHeadMsg(TFMgr.Get("这个秘籍已经学会了"));
                            return false;
                        }
                        if ((t as ItemThing).Bind2Npc != 0 && (t as ItemThing).Bind2Npc != npc.ID)
                        {
                            SetHeadMsg(TFMgr.Get("已经被其他角色绑定"));
                            return false;
                        }

                        if (npc.CheckEquipCell(t as ItemThing) == ItemThing.Cell.None)
                        {
                            SetHeadMsg(TFMgr.Get("没有对应的装备槽位了"));
                            return false;
                        }
                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.Attack:
                case g_emIndividualCommandType.MulAttack:
                    {
                        Npc target = t as Npc;
                        // Any valid, non-corpse NPC other than the source. For MulAttack BindThing
                        // is null, so the self test never matches.
                        if (!target.IsValid || target.IsCorpse || target == BindThing)
                        {
                            SetHeadMsg(TFMgr.Get("该对象不能被攻击"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.CastSkill:
                    {
                        Npc npc = t as Npc;
                        // Only NPC targets are checked: relation against the skill def, the
                        // helper's Con condition when present (above 0 passes), and a valid,
                        // living, Normal-health state. A null or non-NPC target, as with point
                        // skills, passes.
                        if (npc != null)
                        {
                            FightSkillDef def = FightMgr.Instance.GetSkillDef(szParam);

                            if (!FightDefine.FitFightRelation(BindThing as Npc, npc, def))
                            {
                                SetHeadMsg(TFMgr.Get("不能作为此技能的对象"));
                                return false;
                            }


                            FightDefine.SelectHelper helper = FightDefine.SelectHelpers[def.SelectType];
                            if (helper.Con != null && helper.Con(BindThing.FightBody, npc.FightBody) <= 0)
                            {
                                SetHeadMsg(TFMgr.Get("不能作为此技能的对象"));
                                return false;
                            }

                            if (!npc.IsValid || npc.IsDeath || npc.HealthState != g_emNpcHealthState.Normal)
                            {
                                SetHeadMsg(TFMgr.Get("不能作为此技能的对象"));
                                return false;
                            }
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.RefiningFabao:
                    {
                        if (t.def.Item.Lable == g_emItemLable.FightFabao || t.def.Item.Lable == g_emItemLable.TreasureFabao || t.def.Item.Lable == g_emItemLable.Esoterica)
                        {
                            SetHeadMsg(TFMgr.Get("该物品不能用于炼制"));
                            return false;
                        }

                        if ((t as ItemThing).FreeCount <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("没有空闲的个数"));
                            return false;
                        }

                        Npc npc = BindThing as Npc;

                        // Success rate = 0.6 - 0.4 * Rate + 0.1 * Manual skill level + mind-state
                        // bonus + FabaoMake_SuccessRateAddV, clamped to [0, 1]. Example: Rate 1,
                        // Manual 3 and no bonuses give 0.6 - 0.4 + 0.3 = 0.5. In real mode the
                        // rate is shown as unknown.
                        var rate = Mathf.Clamp(0.6f - 0.4f * t.Rate + 0.1f * npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Manual)
                            + GameDefine.MindState2Refining[npc.Needs.GetNeedLevel(g_emNeedType.MindState)] + npc.GetProperty("FabaoMake_SuccessRateAddV"), 0.0f, 1.0f);

                        // The LingV cost grows with the square of Rate: Rate 2 needs 2000 and Rate
                        // 3 needs 4500. A source with less LingV is refused, and the rate is still
                        // shown.
                        var needling = (t.Rate * t.Rate) * 500;
                        if (needling > npc.LingV)
                        {
                            SetHeadMsg(string.Format(TFMgr.Get("灵气不足:{1}({2:N0}) 炼制成功率:{0}"),
                            !World.Instance.IsRealMode ? GameUlt.GetRateString(rate) : TFMgr.Get("未知"), needling, npc.LingV));

                            return false;
                        }



                        SetHeadMsg(string.Format(TFMgr.Get("成功率:{0} 灵气:{1} 心境:{2}"),
                            !World.Instance.IsRealMode ? GameUlt.GetRateString(rate) : TFMgr.Get("未知"), needling,
                            GameDefine.MindState2Txt[npc.Needs.GetNeedLevel(g_emNeedType.MindState)])
                        , false);

                        return true;
                    }
                case g_emIndividualCommandType.Teach:
                    {
                        Npc npc = t as Npc;

                        // Needs a valid NPC of Disciple rank that is neither under FLAG_MAGIC nor
                        // fully locked.
                        if (!npc.IsValid || npc.Rank != g_emNpcRank.Disciple)
                        {
                            SetHeadMsg(TFMgr.Get("不是内门弟子"));
                            return false;
                        }

                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC) || npc.Lock.FreeCount <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("该角色正忙"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.RefiningDan:
                    {
                        // Needs a working building tagged RefiningDan with free work space and an
                        // empty production list.
                        if (!t.IsValid || t.TagData.CheckTag("RefiningDan") <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("不能用来炼丹"));
                            return false;
                        }


                        if ((t as BuildingThing).BuildingState != g_emBuildingState.Working || (t as BuildingThing).CheckWorkSpace() <= 0 ||
                            (t as BuildingThing).ProduceMachine.m_lisProduceList.Count > 0)
                        {
                            SetHeadMsg(TFMgr.Get("该建筑正忙"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.Bury:
                    {
                        // Needs a working building tagged Bury with work space and a free lock
                        // slot.
                        if (!t.IsValid || t.TagData.CheckTag("Bury") <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("不能用来埋葬"));
                            return false;
                        }


                        if ((t as BuildingThing).BuildingState != g_emBuildingState.Working || (t as BuildingThing).CheckWorkSpace() <= 0 ||
                            t.Lock.FreeCount <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("该建筑正忙"));
                            return false;
                        }

                        if ((t as BuildingThing).CheckWorkSpace() == -1)
                        {
                            SetHeadMsg(TFMgr.Get("已经被使用"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.MoveNpc:
                    {
                        // Any building on the key blocks MoveNpc; otherwise the grid must be lit
                        // and walkable.
                        var building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;

                        if (building != null)
                        {
                            SetHeadMsg(TFMgr.Get("地点不可达"));
                            return false;
                        }

                        SetHeadMsg(null);
                        bool vaild = !BindThing.map.IsInDark(key) && BindThing.map.CheckGridWalkAble(key, false);
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("地点不可达"));
                            return vaild;
                        }

                        SetHeadMsg(null);
                        return vaild;
                    }
                case g_emIndividualCommandType.PaintCharm:
                    {
                        if (t.def.Item.Lable != g_emItemLable.SpellPaper)
                        {
                            SetHeadMsg(TFMgr.Get("该物品不能用于绘制符咒"));
                            return false;
                        }

                        if ((t as ItemThing).FreeCount <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("没有空闲的个数"));
                            return false;
                        }

                        Npc npc = BindThing as Npc;

                        // Painting needs a SpellPaper item with a free unit and at least 200 LingV
                        // on the source.
                        float needling = 200;

                        if (needling > npc.LingV)
                        {
                            SetHeadMsg(string.Format(TFMgr.Get("所需灵气不足:{0}({1:N0})"), needling, npc.LingV));

                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.ItemShelf:
                    {
                        // Any item with a free unit can be shelved.
                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("没有多余的个数"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return vaild;
                    }
                case g_emIndividualCommandType.ItemShelfFabo:
                    {
                        //放法宝
                        if (t.def.Item == null || t.def.Item.Lable != g_emItemLable.FightFabao)
                        {
                            SetHeadMsg(TFMgr.Get("不是法宝"));
                            return false;
                        }

                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("没有多余的个数"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return vaild;
                    }
                case g_emIndividualCommandType.Guanding:
                    {
                        Npc npc = t as Npc;

                        if (!npc.IsValid || npc.Rank != g_emNpcRank.Disciple)
                        {
                            SetHeadMsg(TFMgr.Get("不是内门弟子"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.KaiGuang:
                    {
                        bool vaild = (t as ItemThing).FreeCount > 0;
                        if (!vaild)
                        {
                            SetHeadMsg(TFMgr.Get("该物品正在被使用"));
                            return false;
                        }

                        // Needs a free item with Rate below 12.
                        if (t.Rate >= 12)
                        {
                            SetHeadMsg(TFMgr.Get("该物品已经不能开光了"));
                            return false;
                        }


                        SetHeadMsg(null);
                        return vaild;
                    }
                case g_emIndividualCommandType.CuiTi:
                    {
                        Npc npc = t as Npc;

                        // Any valid, living NPC that is not a puppet or zombie.
                        if (npc.IsPuppet || npc.IsZombie || !npc.IsValid || npc.IsDeath)
                        {
                            SetHeadMsg(TFMgr.Get("该角色不能作为目标"));
                            return false;
                        }

                        SetHeadMsg(null);
                        return true;
                    }
                case g_emIndividualCommandType.ShelfMove:
                    {
                        //检查下手持数量

                        ItemThing hold = BindThing as ItemThing;
                        // BindThing is the held item. The target must be a building that passes
                        // CheckWorkingAfterPutdown and carries the ItemShelf tag. The held free
                        // count must also exceed the units already promised by pending PutCarry
                        // commands; for example, FreeCount 5 with PutCarry totals 2 and 3 leaves 0
                        // and is refused.
                        if (hold.FreeCount <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("没有多余的个数"));
                            return false;
                        }

                        BuildingThing bd = t as BuildingThing;

                        if (bd == null || !bd.CheckWorkingAfterPutdown())
                            return false;

                        if (bd.TagData.CheckTag("ItemShelf") <= 0)
                        {
                            //置物台
                            SetHeadMsg(TFMgr.Get("不能放置在此处"));
                            return false;
                        }


                        List<Command> carry = hold.CheckCommand("PutCarry");
                        int holdCarry = 0;
                        if (carry != null)
                        {
                            foreach (CommandCarry item in carry)
                            {
                                holdCarry += item.TotalCount;
                            }
                        }

                        if (hold.FreeCount - holdCarry <= 0)
                        {
                            SetHeadMsg(TFMgr.Get("没有多余的个数"));
                            return false;
                        }

                        SetHeadMsg(TFMgr.Get("放置物品到置物台"), false);

                        return true;
                    }
                default:
                    // Types without a case are accepted without further checks.
                    return true;
            }

            {
                //地点类型需要检查更多异常条件
                var building = BindThing.map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;

                // For ground types with no building on the key, the spot must be lit and reachable
                // (CheckPath with OnPos above 0).
                if (building == null)
                {
                    bool vaild = !BindThing.map.IsInDark(key) && BindThing.map.CheckPath(BindThing, key, g_emPathEndMode.OnPos) > 0;
                    if (!vaild)
                    {
                        SetHeadMsg(TFMgr.Get("地点不可达"));
                        return vaild;
                    }

                    SetHeadMsg(null);
                    return vaild;
                }

                // A building is refused when it lacks the Practice tag or has no walkable touch
                // grid from the source's key. Unless the source is an NPC already inside it, it is
                // also refused when it has no free lock slot or no work space. Since && binds
                // before ||, the tag and touch-grid tests apply even to an NPC inside it.
                if ((BindThing.ThingType != g_emThingType.Npc || (BindThing as Npc).InBuilding != building) &&
                    (building.Lock.FreeCount == 0 || building.CheckWorkSpace() <= 0) || building.TagData.CheckTag("Practice") <= 0
                    || building.GetWalkAbleTouchGrid(BindThing.Key, false, true) == 0)
                {
                    SetHeadMsg(TFMgr.Get("不适合或者已被占用"));
                    return false;
                }
            }

            SetHeadMsg(null);
            return true;
        }

        /// <summary>
        /// Maps Type to the kind of thing the cursor resolves in OnModeStep and CheckThing: None
        /// for ground targets, otherwise Item, Npc, Plant or Building. For CastSkill it depends on
        /// the skill's select helper, and helper types other than Thing, Point and Area fall
        /// through to None.
        /// </summary>
        protected override g_emThingType GetThingType()
        {
            switch (Type)
            {
                case g_emIndividualCommandType.MoveNpc:
                case g_emIndividualCommandType.BrokenNeck:
                case g_emIndividualCommandType.BrokenGodNeck:
                case g_emIndividualCommandType.JiangDao:
                    return g_emThingType.None;
                case g_emIndividualCommandType.EquipItem:
                case g_emIndividualCommandType.RefiningFabao:
                case g_emIndividualCommandType.EatItem:
                case g_emIndividualCommandType.PaintCharm:
                case g_emIndividualCommandType.AbsorbLing_Item:
                case g_emIndividualCommandType.BuildPuppet:
                case g_emIndividualCommandType.ItemShelf:
                case g_emIndividualCommandType.ItemShelfFabo:
                case g_emIndividualCommandType.KaiGuang:
                case g_emIndividualCommandType.SoulCrystalYouPowerUp:
                case g_emIndividualCommandType.SoulCrystalLingPowerUp:
                case g_emIndividualCommandType.RebornSelf:
                    return g_emThingType.Item;
                case g_emIndividualCommandType.Attack:
                case g_emIndividualCommandType.MulAttack:
                case g_emIndividualCommandType.Teach:
                case g_emIndividualCommandType.CuiTi:
                case g_emIndividualCommandType.Guanding:
                case g_emIndividualCommandType.NpcWithSelf:
                case g_emIndividualCommandType.Npc:
                case g_emIndividualCommandType.NormalNpc:
                case g_emIndividualCommandType.RobBodyLow:
                case g_emIndividualCommandType.RobBodyHigh:
                case g_emIndividualCommandType.NormalNpcRace:
                case g_emIndividualCommandType.NormalRaceSexNpc:
                case g_emIndividualCommandType.DieStay:
                case g_emIndividualCommandType.AbsorbLing_Live:
                case g_emIndividualCommandType.AbsorbLing_Body:
                case g_emIndividualCommandType.MakePuppet:
                case g_emIndividualCommandType.MakeSoulCrystal:
                    return g_emThingType.Npc;
                case g_emIndividualCommandType.Plant:
                    return g_emThingType.Plant;
                case g_emIndividualCommandType.CastSkill:
                    FightSkillDef def = FightMgr.Instance.GetSkillDef(szParam);
                    FightDefine.SelectHelper helper = FightDefine.SelectHelpers[def.SelectType];

                    if (helper.Type == g_emFightSkillTargetType.Thing)
                    {
                        return g_emThingType.Npc;
                    }
                    if (helper.Type == g_emFightSkillTargetType.Point || helper.Type == g_emFightSkillTargetType.Area)
                    {
                        //是地点
                        return g_emThingType.None;
                    }
                    break;
                case g_emIndividualCommandType.ShelfMove:
                case g_emIndividualCommandType.RefiningDan:
                case g_emIndividualCommandType.Bury:
                    return g_emThingType.Building;
                case g_emIndividualCommandType.CloseDoor:
                case g_emIndividualCommandType.AbsorbLing:
                case g_emIndividualCommandType.AbsorbLing_Thing:
                    return g_emThingType.None;
            }
            return g_emThingType.None;
        }

        /// <summary>
        /// One selectable teaching entry: display name, tooltip, the esoterica id issued with
        /// TeachHim, icon, and whether the student has enough tree experience.
        /// </summary>
        struct Teachdata
        {
            public string name;
            public string tip;
            public string id;
            public string icon;
            public bool enable;
        }
    }
}
