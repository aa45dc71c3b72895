/*
 * Locks or releases a number of units of a thing for the acting npc, as one step of a job. The
 * thing is kept as an ID and looked up again from ThingMgr each time it is needed. A lock also
 * adds a job-finish handler that releases everything the actor holds on that thing. Locking a
 * space that has no def yet also gives the space a def and a total count.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilLockThing : ToilBase
    {
        /// <summary>
        /// Only the ID is serialized, so the thing must still exist in ThingMgr when the toil runs
        /// or reloads.
        /// </summary>
        [JsonProperty]
        int thingID;
        [JsonProperty]
        int Count;
        [JsonProperty]
        bool Unlock;
        [JsonProperty]
        object Param;

        public ToilLockThing()
        {
        }

        public ToilLockThing(Thing item, int count = 0, bool unlock = false, object param = null)
        {
            thingID = item.ID;
            Count = count;
            // A count of 0 means every unit that is free when the toil is built, e.g. FreeCount 7
            // gives Count 7.
            if (Count == 0)
                Count = item.Lock.FreeCount;
            Unlock = unlock;
            Param = param;
        }

        public ToilLockThing(int itemID, int count, bool unlock = false, object param = null)
        {
            thingID = itemID;
            var item = ThingMgr.Instance.FindThingByID(thingID);
            Count = count;
            if (Count == 0)
                Count = item.Lock.FreeCount;
            Unlock = unlock;
            Param = param;
        }

        public override bool AlwaysSave { get { return true; } }

        protected override void OnAfterLoad(SL_Toil data)
        {
            // Registers the release handler again after a load, the same one OnEnterToil adds.
            // Only a lock toil that has already started or succeeded holds a lock to release.
            if (State == g_emJobToilState.Runing|| State == g_emJobToilState.Succeeded)
            {
                if (!Unlock)
                {
                    var item = ThingMgr.Instance.FindThingByID(thingID);
                    if (item != null)
                    {
                        Job.EventJobFinish += (job, state) => {
                            item.Lock.UnLockAllByOwner(GetActor());
                        };
                    }
                }
            }
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            var item = ThingMgr.Instance.FindThingByID(thingID);
            // If the thing is gone, the toil ends at once with m_bDid false.
            if (item == null)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            if (Unlock)
            {
                item.Lock.UnLock(GetActor(), Count);
            }
            else
            {
                item.Lock.Lock(GetActor(), Count);
                if(item.ThingType == g_emThingType.Space)
                {
                    SpaceThing st = (SpaceThing)item;
                    // Only the first lock on an empty space sets its def from Param, which must
                    // then be a ThingDef. The total count is capped by both MaxStack values, e.g.
                    // 10 and 5 give 5.
                    if (st.LockThingDef == null)
                    {
                        st.LockThingDef = (ThingDef)Param;
                        st.Lock.ChangeTotalCount(Mathf.Min(st.def.MaxStack, st.LockThingDef.MaxStack), true);
                    }
                }
                // Releases all of the actor's locks on the thing when the job ends, whatever its
                // final state.
                Job.EventJobFinish += (job, state) =>
                {
                    item.Lock.UnLockAllByOwner(GetActor());
                };
            }
            unit.IsFinished = true;
            m_bDid = true;
        }
    }
}
