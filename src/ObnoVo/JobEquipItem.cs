/*
 * Has the worker walk to an item and equip it. The item comes from the first init argument when
 * one is given. Otherwise it is looked up from the CommandEquipItem's ItemId the first time the
 * toil list is built. Entering the job releases locks the command holds on the item, and leaving
 * finishes the command.
 */
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 装备物品Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobEquipItem : JobBase
    {
        ItemThing item;
        public JobEquipItem()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            item = null;
            if (objs.Length > 0)
                item = objs[0] as ItemThing;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            // The lookup runs only while item is still null, so an item passed at init wins over
            // the command's ItemId.
            if (item == null && CMD != null)
                item = ThingMgr.Instance.FindThingByID((CMD as CommandEquipItem).ItemId) as ItemThing;

            List<ToilBase> list = new List<ToilBase>();
            list.Add(new ToilLockThing(item, 1));
            // Unlike the eating jobs, this walk has no SetMoveLock call.
            list.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch));
            list.Add(new ToilLockThing(item, 1, true));
            
            list.Add(new ToilEquipItem(item));

            return list;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (CMD != null)
            {
                CMD.FinishCommand(false);
            }
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Reads the item field, so it must already be set, either from init or from an earlier
            // GetToilList call.
            item.Lock.UnLockAllByOwner(CMD);
        }
    }
}
