using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 逃跑: runs back to its bed, or into the sect's living area, and catches its breath there.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobRunAway : JobBase
    {
        public JobRunAway() : base()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            // A flight the player ordered is not cut short by the npc's own choices.
            if (objs.Length > 0)
            {
                CantInterruptJob = (bool)objs[0];
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            return Worker.CanDoAction;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            int key = 0;
            if (Worker.MyBed != null && Worker.MyBed.IsValid)
            {
                key = Worker.map.GetWalkableAround(Worker.MyBed.Key, 5);
            }
            if (key == 0)
            {
                key = Worker.map.GetRandomWalkAbleKeyinLifeArea();
            }
            if (key != 0 && key != Worker.Key)
            {
                toils.Add(ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos, TFMgr.Get("逃跑")));
            }
            toils.Add(new ToilIdle(3f, false, TFMgr.Get("喘息")));
            return toils;
        }
    }
}
