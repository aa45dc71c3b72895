/*
 * Runs a preaching session. If the worker is standing on a building tagged "Practice", it may lock
 * a workspace, walk to the building and jump into it. It then idles for 1 second and for 600
 * seconds in the "dazuo" pose. On entry, and again after loading, the worker faces direction 180
 * and issues a repeatable simple-action command for disciples. Leaving removes that command and a
 * named modifier.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobJiangdao : JobBase
    {
        public JobJiangdao() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toilList = new List<ToilBase>();
            // Only a building on the worker's own grid is considered, not one found by searching.
            BuildingThing building = Worker.map.Things.GetThingAtGrid(Worker.Key, g_emThingType.Building) as BuildingThing;
            if (building != null && building.TagData.CheckTag("Practice") > 0)
            {
                int index = building.CheckWorkSpace(false);
                // The workspace is locked and jumped into only when CheckWorkSpace returns an
                // index above 0, while the walk toil is added whatever the index is.
                if (index > 0)
                    toilList.Add(new ToilLockWorkSpace(building, index));
                toilList.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, index, false));
                if (index > 0)
                    toilList.Add(new ToilJump2Building(building, index));
            }
            
            // A 1-second preparation idle comes before the 600-second preaching idle flagged
            // "Begin".
            toilList.Add(new ToilIdle(1f, false, TFMgr.Get("准备讲道"), "dazuo", false));
            toilList.Add(new ToilIdle(600, false, TFMgr.Get("讲道"), "dazuo").SetFlag("Begin"));
            
            return toilList;
        }
        
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Clears the "SimpleAction" command and the "Sys_Jianglingjiangdao" modifier when the
            // job ends, whether or not it finished.
            Worker.RemoveCommand("SimpleAction");
            Worker.RemoveModifier("Sys_Jianglingjiangdao");
        }
        
        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            base.OnAfterLoad(data);
            // Applies the same facing as OnEnterJob after a reload, and only when the worker has a
            // view.
            if (Worker.view != null)
            {
                Worker.view.Face2Pos(180);
            }
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            base.OnEnterJob(unit);
            if (Worker.view != null)
            {
                Worker.view.Face2Pos(180);
            }
            
            // A 600-second "dazuo" action labelled for listeners, with the tag "TingJiang".
            var kd = Worker.AddSimpleActionCommand(600f, "dazuo", TFMgr.Get("听讲"), "TingJiang");
            // Rank Disciple and NotOnce true are set on the returned command object right after it
            // is created.
            kd.Rank = g_emNpcRank.Disciple;
            kd.NotOnce = true;
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
