/*
 * Runs a cultivation breakthrough for the worker. It reserves a work space in the command's
 * building and fetches any missing items the current bottleneck costs through nested
 * JobObtainThing jobs. It then moves into the building or to the command's grid key. Last it runs
 * either ToilBrokenNeck or, in god mode, three flagged idles whose flags OnToilBegin and
 * OnToilFinish watch. Entering sets the BrokenNeck special flag and makes Thunder and God
 * bottlenecks uninterruptible. Leaving removes that flag and finishes the command.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class JobBrokenNeck : JobBase
    {
        BuildingThing building;
        int key;
        /// <summary>
        /// The only serialized field here. The building and key are filled only in OnInit.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        bool god;
        public JobBrokenNeck() : base()
        { 
        }
        
        protected override void OnInit(params object[] objs)
        {
            var cmd = CMD as CommandBrokenNeck;
            key = cmd.targetkey;
            // Resolves the building through ThingMgr by ID. A missing or non-building thing leaves
            // building null, and the job then walks to key instead.
            building = ThingMgr.Instance.FindThingByID(cmd.buildingID) as BuildingThing;
            god = false;
            if (objs.Length > 0)
            {
                // An optional first argument turns on god mode.
                god = (bool)objs[0];
            }
        }
        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            int ws = 0;

            if (building != null && Worker.InBuilding != building)
            {
                // Locks the work space before any item fetching, so the slot stays reserved during
                // the fetch jobs.
                ws = building.CheckWorkSpace();
                toils.Add(new ToilLockWorkSpace(building, ws));
            }
            //缺少材料判断

            GongStageNeck neck = Worker.PropertyMgr.Practice.CurNeck;

            if (neck.ItemCost != null)
            {
                // Each cost item not found in the bag adds a nested JobObtainThing for one
                // matching item found on the map within 9999. G_Assert requires such an item to
                // exist.
                foreach (ObnoVo.SaveLoad.ItemCostData d in neck.ItemCost)
                {
                    int tol;
                    if (Worker.Bag.FindItem(d.name, 1, out tol, false, d.tag, d.minlevel, d.maxlevel) == null)
                    {
                        var ft = Worker.map.Things.FindItem(Worker, 9999, d.name, 0, true,d.tag,d.minlevel,d.maxlevel);
                        GException.G_Assert(ft != null);

                        var tr = JobMgr.Instance.CreateJob("JobObtainThing", null, false, 0, ft, 1);
                        toils.Add(new ToilDoJob(tr));
                    }
                }

            }
            // Repeats the first check because the fetch toils run in between. The walk and jump
            // use the same ws slot that was locked above.
            if (building != null && Worker.InBuilding != building)
            {
                toils.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, ws));
                toils.Add(new ToilJump2Building(building, ws));
            }else
            {
                toils.Add(ToilGoto.GotoGrid(key));
            }
            if (god)
            {
                // God mode queues three idles with first arguments 110, 3 and 5, flagged God1,
                // God2 and God3. The worker's effects hang on these flags.
                toils.Add(new ToilIdle(110, false, TFMgr.Get("感悟天地"), "dazuo").SetFlag("God1"));
                toils.Add(new ToilIdle(3, false, TFMgr.Get("飞升"), "dazuo").SetFlag("God2"));
                toils.Add(new ToilIdle(5, false, TFMgr.Get("飞升"), "dazuo").SetFlag("God3"));
            }
            else
            {
                // ToilBrokenNeck is followed by a 5-unit "dazuo" idle.
                toils.Add(new ToilBrokenNeck());
                //破境
                toils.Add(new ToilIdle(5, false, TFMgr.Get("感悟天地"), "dazuo"));

            }
           
            return toils;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.BrokenNeck);
            CMD.FinishCommand();
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Effects fire only for toils that succeeded. God2 hides the worker's view, God3
            // applies the breakthrough with god passed on, and God1 spawns effect 10004 at the
            // worker's position.
            if (toil.Flag == "God2" && state == g_emJobToilState.Succeeded)
            {
                Worker.view.SetVisable(false);
            }
            if(toil.Flag == "God3" && state == g_emJobToilState.Succeeded)
            {
                Worker.PropertyMgr.Practice.BrokenNeck(god);
            }
            if (toil.Flag == "God1" && state == g_emJobToilState.Succeeded)
            {
                EffectPool.Instance.GetEffect(10004, Worker.Pos, 10);
            }
            
        }
        protected override void OnToilBegin(ToilBase toil)
        {
            if (toil.Flag== "God1" )
            {
                // When God1 starts, the worker is given a "ketou" simple action command with these
                // arguments, tied to this CMD.
                Worker.AddSimpleActionCommand(120, "ketou", TFMgr.Get("观礼"), "God", 0, CMD);
            }
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            if(building != null)
            {
                // Releases locks this command holds on the building before the toils run.
                building.Lock.UnLockAllByOwner(CMD);
            }
            Worker.AddSpecialFlag(g_emNpcSpecailFlag.BrokenNeck, 1);
            GongStageNeck neck = Worker.PropertyMgr.Practice.CurNeck;
            // Set once on entry from the current bottleneck kind, so only Thunder and God
            // breakthroughs resist interruption.
            CantInterruptJob = (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God);
        }

    }
}
