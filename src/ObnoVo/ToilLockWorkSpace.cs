/*
 * Reserves or frees one work slot of a building for the npc, as a single-step toil. When
 * reserving, it picks a slot from the building if none was given and adds a job-finish handler
 * that frees the same slot. The building reference is not serialized, so its ID is written to nP1
 * on save and looked up again after load.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilLockWorkSpace : ToilBase
    {
        /// <summary>
        /// Restored from nP1 in OnAfterLoad. When it is null, the toil fails on entry.
        /// </summary>
        BuildingThing m_cBuilding;

        /// <summary>
        /// -1 means no slot was chosen in advance, so one is picked from CheckWorkSpace on entry.
        /// The chosen key is saved so the release handler frees the same slot.
        /// </summary>
        [JsonProperty]
        int lockspacekey = -1;
        [JsonProperty]
        bool Unlock;

        public ToilLockWorkSpace()
        {
        }

        public ToilLockWorkSpace(BuildingThing building, int index = -1, bool unlock = false)
        {
            m_cBuilding = building;
            Unlock = unlock;
            if (index != -1)
                lockspacekey = index;
        }

        public override bool AlwaysSave { get { return true; } }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (m_cBuilding != null)
                data.nP1 = m_cBuilding.ID;
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
            // Reads TempLoadData.nP1, the building ID written by OnGetSaveData.
            m_cBuilding = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
            if (State == g_emJobToilState.Runing || State == g_emJobToilState.Succeeded)
            {
                if (!Unlock)
                {
                    // Sets up the release again after load for a reserving toil that had already
                    // run. A third argument of true is the release form of LockWorkSpace.
                    Job.EventJobFinish += (job, state) => {
                        m_cBuilding.LockWorkSpace(npc, lockspacekey, true);
                    };
                }
            }
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (m_cBuilding == null)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            if (Unlock)
            {
                m_cBuilding.LockWorkSpace(npc, lockspacekey, true);
            }
            else
            {
                // A slot is asked for only when the constructor got none. If GException reports
                // the result as an error, the toil ends with m_bDid false and nothing is locked.
                if (lockspacekey == -1)
                {
                    lockspacekey = m_cBuilding.CheckWorkSpace();
                    //没锁住的，就是出问题了
                    if (GException.G_LogProcessError(lockspacekey != -1))
                    {
                        m_bDid = false;
                        unit.IsFinished = true;
                        return;
                    }
                }
                m_cBuilding.LockWorkSpace(npc, lockspacekey);
                // Frees the slot when the job ends, whatever its final state.
                Job.EventJobFinish += (job, state) =>
                {
                    m_cBuilding.LockWorkSpace(npc, lockspacekey, true);
                };
            }
            unit.IsFinished = true;
            m_bDid = true;
        }

        //刷新
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
        }

        //离开
        protected override void OnLeaveToil(KStateQUnit unit)
        {
        }
    }
}
