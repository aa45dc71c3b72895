/*
 * Plans eating a practice item taken from WorkParam1, carried or on the ground per WorkParam2:
 * lock it, walk to it, run the closing lock toil, pick it up and eat it. Unlike the other eating
 * jobs, the walk is added for both sources.
 */
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 吃修炼物品Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobEatPracticeFood : JobBase
    {
        /// <summary>
        /// 吃的东西
        /// </summary>
        ItemThing item;
        /// <summary>
        /// 从哪 0=身上 1=地上
        /// </summary>
        int where;
        
        public JobEatPracticeFood()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            item = null;
            where = (int)CMD.WorkParam2;
            item = CMD.WorkParam1 as ItemThing;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();

            list.Add(new ToilLockThing(item, 1));
            list.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch).SetMoveLock(true));
            list.Add(new ToilLockThing(item, 1, true));
            // A carried item (0) is picked up with arguments 1 and 1; any other value uses the
            // single-argument form.
            if (where == 0)
                list.Add(new ToilPickUp(item, 1, 1));
            else
                list.Add(new ToilPickUp(item));

            list.Add(new ToilEatItem());

            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
