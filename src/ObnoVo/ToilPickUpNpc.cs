/*
 * Picks up another npc to carry, or puts the carried npc down, then waits a fixed 0.2 seconds.
 * Picking up adds a job-finish handler that puts the npc down again unless the job succeeded, and
 * the same handler is added again after a load. The carried npc is saved by ID through nP1.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilPickUpNpc : ToilBase
    {
        /// <summary>
        /// Not serialized; restored from nP1 in OnAfterLoad.
        /// </summary>
        Npc him;
        [JsonProperty]
        bool down;
        public ToilPickUpNpc()
        {
        }

        public ToilPickUpNpc(Npc h, bool putdown = false)
        {
            him = h;
            down = putdown;
        }

        public override bool AlwaysSave { get { return true; } }

        public override string ToilAnimation
        {
            get
            {
                return "gain";
            }
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (him != null)
                data.nP1 = him.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            him = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as Npc;
            // Adds the put-down handler again only for a pick-up toil that had already started or
            // succeeded, because only then is an npc being carried.
            if (State == g_emJobToilState.Runing|| State == g_emJobToilState.Succeeded)
            {
                if (!down)
                {
                    Job.EventJobFinish += (job, state) => {
                        if (state != g_emJobToilState.Succeeded)
                        {
                            npc.PutDownNpc();
                        }
                    };
                }
            }
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (down)
            {
                npc.PutDownNpc();
            }
            else
            {
                npc.PickNpc(him);
                // A carried npc is put down if the job ends in any state other than Succeeded, so
                // a successful job leaves it in the actor's arms.
                Job.EventJobFinish += (job, state) => {
                    if (state != g_emJobToilState.Succeeded)
                    {
                        npc.PutDownNpc();
                    }
                };
            }
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Progress runs from 0 to 1 over a fixed 0.2 seconds.
            SetProgress(unit.keeptime / 0.2f);
            if (unit.keeptime >= 0.2f)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
        }

        public override string GetDesc()
        {
            // Without a target npc there is no description.
            if(him != null)
            {
                if(down)
                    return string.Format(TFMgr.Get("放下:{0}"), him.GetName());
                else
                    return string.Format(TFMgr.Get("抱起:{0}"), him.GetName());
            }
            return null;
        }
    }
}
