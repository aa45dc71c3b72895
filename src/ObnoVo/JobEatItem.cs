/*
 * Eats the item named by a CommandEatItem's ItemId: the worker locks it, walks to it, picks it up
 * and eats it. Entering the job releases the command's own locks on the food and adds
 * FLAG_NOTRUNAWAY to the worker. It also releases the worker's locks on any pending EatFood
 * command. Leaving subtracts the flag and finishes the command.
 */
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 吃东西的Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobEatItem : JobBase
    {
        public JobEatItem()
        {
        }

        protected override void OnInit(params object[] objs)
        {
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            // CMD must be a CommandEatItem; the item is looked up again by ID each time the list
            // is built.
            ItemThing food = ThingMgr.Instance.FindThingByID((CMD as CommandEatItem).ItemId) as ItemThing;

            List<ToilBase> list = new List<ToilBase>();
            list.Add(new ToilLockThing(food, 1));
            list.Add(ToilGoto.GotoGrid(food.Key, g_emPathEndMode.Touch).SetMoveLock(true));
            list.Add(new ToilLockThing(food, 1, true));
            list.Add(new ToilPickUp(food));

            list.Add(new ToilEatItem());

            return list;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Subtracts the count added in OnEnterJob, so the two calls must stay paired; the
            // command is finished here without a Did check.
            Worker.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY, 1);
            if (CMD != null)
            {
                CMD.FinishCommand(false);
            }
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            ItemThing food = ThingMgr.Instance.FindThingByID((CMD as CommandEatItem).ItemId) as ItemThing;
            // Locks the command holds on the food are released before the lock toils below take
            // the food again.
            food.Lock.UnLockAllByOwner(CMD);
            Worker.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTRUNAWAY, 1);

            Command findcmd = Worker.CheckCommandSingle("EatFood");
            if (findcmd != null)
            {
                findcmd.UnLockAllByOwner(Worker);
            }
        }
    }
}
