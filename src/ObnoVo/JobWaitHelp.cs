/*
 * Keeps a waiting visitor busy until someone helps them. Depending on type, the visitor heads to
 * the TheGate building or wanders within the life area, then idles 600 units with a wait label.
 * While in the Idle toil, it may pop a game event and post a message. The HelperType special flag
 * is set on entry and cleared on leave. Type 10 leaves as a disciple on the player's camp, and
 * type 11 adds watch walks plus the FLAG_FLYGAWALY flag. During a FreeWalk toil the job subscribes
 * to the worker's key changes and cuts the walk short once the worker is in a lit life area.
 */
using UnityEngine;
using System.Collections.Generic;
using ObnoVo.Modifier;
using ObnoVo.Fight;

namespace ObnoVo
{
    // <功能: 待助
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class JobWaitHelp : JobBase
    {
        /// <summary>
        /// Chooses the behaviour. 2 always heads for TheGate, and other values below 10 do so 30%
        /// of the time. 10 and 11 never do and get no wait idle, and they drive the leave-job and
        /// watch logic.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        int type;
        /// <summary>
        /// True while a FreeWalk toil is running. It is saved so OnAfterLoad can subscribe the
        /// key-change handler again.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        bool free;
        [Newtonsoft.Json.JsonProperty]
        string desc;
        /// <summary>
        /// Event to pop while waiting or on leave. 0 or below disables it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        int eventid = 0;


        public JobWaitHelp() : base()
        {
        }

        /// <summary>
        /// Requires three arguments in order: an int type, a string desc and an int event id. Fewer
        /// than three throws on indexing.
        /// </summary>
        protected override void OnInit(params object[] objs)
        {
            free = false;
            type = (int)objs[0];
            desc = (string)objs[1];
            eventid = (int)objs[2];
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            BuildingThing building = null;
            // For example, type 2 always searches and type 5 searches with a 0.3 chance. Types 10
            // and 11 skip the search and go straight to the walk branch.
            if (type == 2 || (type < 10 && World.RandomRate(0.3f)))
            {
                //山门
              building= Worker.map.Things.FindBuilding<BuildingThing>(Worker, 9999, "TheGate", 0, true, true, 0, 9999, null, null, true);
            }

            if (building!=null)
            {
                //去山门
                int workThingKey = building.CheckWorkSpace();
                toils.Add(new ToilLockWorkSpace(building, workThingKey));
                var togo= ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workThingKey);
                toils.Add(togo);
                // Turns off fog handling on this walk. togo is configured after being added, which
                // works because the list holds the same object.
                togo.SetFogFind(false);
                toils.Add(new ToilJump2Building(building, workThingKey));
                //等待助
                if (type<10)
                {
                    // Types 2 and 3 use the "等待收留" label and others use "等待帮助". Type 2 kowtows
                    // ("ketou") only once the school exists.
                    toils.Add(new ToilIdle(600, false, type == 2 || type == 3 ? TFMgr.Get("等待收留") : TFMgr.Get("等待帮助"), type == 2 && SchoolMgr.Instance.Created? "ketou":"Idle").SetFlag("Idle"));
                }
            }
            else
            {
                //走走

                int pos = Worker.map.GetRandomWalkAbleKeyinLifeArea();
                // Snaps the random life-area key to a nearby walkable cell before checking for a
                // path.
                pos = Worker.world.map.GetWalkableAround(pos);
                if (Worker.map.CheckPath(Worker, pos, g_emPathEndMode.OnPos, false, false) != g_map_path_status.noway)
                {
                    ToilGoto togo = ToilGoto.GotoGrid(pos);
                    togo.SetFlag("FreeWalk");
                    toils.Add(togo);
                    togo.SetFogFind(false);
                    if (type < 10)
                    {

                        toils.Add(new ToilIdle(600, false, type == 2 || type == 3 ? TFMgr.Get("等待收留") : TFMgr.Get("等待帮助"), type == 2 && SchoolMgr.Instance.Created ? "ketou" : "Idle").SetFlag("Idle"));
                    }
                }
                else
                {
                    // With no path, only an idle of 1 is queued in place of the walk and wait.
                    toils.Add(new ToilIdle(1));
                }
            }
            if(type == 11)
            {
                // Type 11 tries five random spots. Each reachable one adds a Watcher walk and a
                // 10-unit observe idle, and unreachable ones are skipped, so zero to five pairs
                // are added.
                for (int i = 0; i < 5; i++)
                {
                    int pos = Worker.map.GetRandomWalkAbleKeyinLifeArea();
                    pos = Worker.world.map.GetWalkableAround(pos);
                    if (Worker.map.CheckPath(Worker, pos, g_emPathEndMode.OnPos, false, false) != g_map_path_status.noway)
                    {
                        ToilGoto togo = ToilGoto.GotoGrid(pos);
                        togo.SetFlag("Watcher");
                        toils.Add(togo);
                        togo.SetFogFind(false);
                        toils.Add(new ToilIdle(10, false, TFMgr.Get("观察")));
                    }
                }
            }
            return toils;
        }

        protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
        {
            // free is true only if the save happened during FreeWalk, so the event subscription is
            // rebuilt just for that case.
            if (free)
            {
                Worker.EventOnChangeKey += OnWorkerChangeKey;
            }
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Type 11 marks the worker with FLAG_FLYGAWALY. Other types publish type in
            // HelperType, which JobWalkerHelp reads from the visitor.
            if(type == 11)
            {
                Worker.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_FLYGAWALY, 1);
            }
            else
            {
                Worker.SetSpecialFlag(g_emNpcSpecailFlag.HelperType, type);
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Clears HelperType for every type, including type 11, which never set it.
            Worker.SetSpecialFlag(g_emNpcSpecailFlag.HelperType, 0);
            // Type 10 pops its event if any, then gets a visitor modifier lasting 0.5×600 = 300 to
            // 5×600 = 3000. It becomes a Disciple on the player's camp with AutoWear on.
            if (type == 10)
            {
                if(eventid > 0)
                {
                    //产生事件
                    GameEventMgr.Instance.PopEvent(eventid, Worker).SetTarget(Worker.Key);
                }
                //送客
                var mod = Worker.AddModifier("SysVistorModifier");
                if (mod != null)
                {
                    mod.Duration = World.RandomRange(0.5f, 5) * 600;
                }
                Worker.ChangeRank(g_emNpcRank.Disciple, true, false, true);
                Worker.SetCamp(g_emFightCamp.Player);
                Worker.AutoWear = true;
            }
            if(type == 11)
            {
                Worker.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_FLYGAWALY, 1);
            }
            // Removes the waiting message from whichever message system is active, matching what
            // OnToilBegin posted.
            if (MessageMgr.UseOldMessage)
            {
                MsgMgr.Instance.RemoveMsg(43, Worker);
            }
            else
            {
                // 通讯传书部分 - res_messagePresetParam.Id=9
                MessageMgr.Instance.RemoveMessage(9, new List<Thing>() { Worker });
            }
        }
        /// <summary>
        /// Ends the current toil as succeeded once the worker stands in the life area and is not in
        /// darkness.
        /// </summary>
        void OnWorkerChangeKey(int k)
        {
            if(Worker.IsInAreaLife && !Worker.InDark)
            {
                GetCurToil().FinishToil(true);
            }
        }
        protected override void OnToilBegin(ToilBase toil)
        {
            // Marks free walking and subscribes to key changes; OnToilFinish undoes both when this
            // toil finishes.
            if(toil.Flag == "FreeWalk")
            {
                free = true;
                Worker.EventOnChangeKey += OnWorkerChangeKey;
            }
            else if(toil.Flag == "Idle")
            {
                // Entering the wait pops the event at the worker's key. Types 1 and 10 show mini
                // help 38. A message is posted through the old or new system.
                if(eventid > 0)
                {
                   var ev = GameEventMgr.Instance.PopEvent(eventid, Worker);
                    if(ev != null)
                    {
                        ev.SetTarget(Worker.Key);
                    }
                }
                if (type == 1 || type ==10)
                {
                    UILogicMgr.Instance.ShowMiniHelp(38, true);
                }
                if (MessageMgr.UseOldMessage)
                {
                    MsgMgr.Instance.AddMsg(43, null, null, Worker.Key, true, true);
                }
                else
                {
                    // 通讯传书部分 - res_messagePresetParam.Id=9
                    MessageMgr.Instance.AddMessage(9, new List<Thing>() { Worker }, null, -1);
                }
            }
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Ends free walking and unsubscribes. Type 11 then pops its event at the worker's key.
            if (toil.Flag == "FreeWalk")
            {
                free = false;
                Worker.EventOnChangeKey -= OnWorkerChangeKey;
                if(type == 11)
                {//观看
                    if(eventid > 0)
                    {
                        var ev = GameEventMgr.Instance.PopEvent(eventid, Worker);
                        if (ev != null)
                        {
                            ev.SetTarget(Worker.Key);
                        }
                    }
                }
            }
            // The waiting message is removed when any toil finishes, not only the Idle one that
            // posted it.
            if (MessageMgr.UseOldMessage)
            {
                MsgMgr.Instance.RemoveMsg(43, Worker);
            }
            else
            {
                // 通讯传书部分 - res_messagePresetParam.Id=9
                MessageMgr.Instance.RemoveMessage(9, new List<Thing>() { Worker });
            }
        }
        public override string GetDesc()
        {
            // With a desc, the label wraps the current toil's description. For example, desc "A"
            // and toil text "B" give "(A)B..".
            if (string.IsNullOrEmpty(desc))
            {
                return base.GetDesc();
            }
            return string.Format("({0}){1}..", desc, m_lisToils[curTolisIndex].GetDesc());
        }
    }
}
