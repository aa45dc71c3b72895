/*
 * Puts an npc into a building's work space. On enter it locks the space, calls JumpInBuilding and
 * starts an inner ToilGoto in Immediately mode to the space position, which OnStepToil advances
 * each frame. The inner toil reports through GoToilFinish. On failure, GoToilFinish repeats the
 * lock call with the same arguments and jumps the npc out. Its recorded state decides this toil's
 * result. On success, OnLeaveToil places the npc, turns it and plays a work animation. A
 * job-finish handler jumps the npc out whenever the job does not succeed.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilJump2Building : ToilBase
    {
        /// <summary>
        /// Not a JSON field; it is saved as its ID in nP1 and looked up again in OnAfterLoad.
        /// </summary>
        BuildingThing m_cBuilding;
        [JsonProperty]
        int spaceindex;
        [JsonProperty]
        bool jumpout;
        /// <summary>
        /// The inner walk toil is saved with this one. Its Job, npc, finish handler and AfterLoad
        /// are wired again in OnAfterLoad.
        /// </summary>
        [JsonProperty]
        ToilGoto Toil;

        /// <summary>
        /// Stays None until the inner toil reports, and OnStepToil ends this toil only after that.
        /// </summary>
        g_emJobToilState finish = g_emJobToilState.None;

        public ToilJump2Building()
        {

        }
        public ToilJump2Building(BuildingThing building, int index, bool jt = false)
        {
            m_cBuilding = building;
            spaceindex = index;
            jumpout = jt;
        }
        public override bool AlwaysSave => true;
        private void GoToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (state != g_emJobToilState.Succeeded)
            {
                m_cBuilding.LockWorkSpace(npc, spaceindex, true);
                npc.JumpOutFromBuilding(false);
            }
            finish = state;
        }
        protected override void OnGetSaveData(SL_Toil data)
        {
            if (m_cBuilding != null)
            {
                data.nP1 = m_cBuilding.ID;
            }
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
            m_cBuilding = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
            if (Toil != null)
            {
                Toil.Job = Job;
                Toil.npc = npc;
                Toil.FinishEvent += GoToilFinish;
                Toil.AfterLoad();
            }
            // The job-finish handler is not saved, so it is added again for a toil that was
            // running or done at save time.
            if (State == g_emJobToilState.Runing || State == g_emJobToilState.Succeeded)
            {
                if (!jumpout)
                {
                    Job.EventJobFinish += (job, state) =>
                    {
                        if (state != g_emJobToilState.Succeeded)
                        {
                            npc.JumpOutFromBuilding(false);
                        }
                    };
                }
            }
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (!jumpout)
            {
                // Immediately mode gives the inner toil a one-grid path and snaps the npc onto the
                // exact work-space position when it arrives.
                Toil = ToilGoto.GotoPosition(m_cBuilding.GetWorkSpacePos(spaceindex), g_emPathEndMode.Immediately);
                Toil.FinishEvent += GoToilFinish;
                Toil.Job = Job;
                Toil.npc = npc;
                m_cBuilding.LockWorkSpace(npc, spaceindex, true);
                npc.JumpInBuilding(m_cBuilding, spaceindex, false);
                // A job that ends in any state other than Succeeded brings the npc back out of the
                // building.
                Job.EventJobFinish += (job, state) =>
                {
                    if (state != g_emJobToilState.Succeeded)
                    {
                        npc.JumpOutFromBuilding(false);
                    }
                };
            }
            else
            {
                //让炼金术士显示到建筑前
                npc.JumpOutFromBuilding(false);
                m_bDid = true;
                unit.IsFinished = true;
            }
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            if (Toil != null)
            {
                // The inner toil is driven by hand through Step; its completion arrives through
                // GoToilFinish, which sets finish.
                Toil.Step(dt);
            }
            if (finish != g_emJobToilState.None)
            {
                m_bDid = finish == g_emJobToilState.Succeeded;
                unit.IsFinished = true;
            }
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // Runs only after a successful jump-in. A work-space angle of 0 makes the npc face the
            // building's ViewPos instead.
            if (!jumpout && m_bDid == true)
            {
                UnityEngine.Vector3 pos = m_cBuilding.GetWorkSpacePos(spaceindex);
                npc.SetPostion(pos);

                float lookat = m_cBuilding.GetWorkSpaceAng(spaceindex);
                if (lookat != 0)
                {
                    npc.view.Face2Pos(lookat);
                }
                else
                {
                    npc.view.Face2Pos(m_cBuilding.ViewPos, true);
                }
                
                if (!string.IsNullOrEmpty(m_cBuilding.def.Building.WorkAnimation))
                {
                    // WorkAnimation holds comma-separated names, and one is chosen with
                    // World.RandomRange(0, count).
                    string[] anis = m_cBuilding.def.Building.WorkAnimation.Split(',');
                    npc.PlayAnimation(anis[World.RandomRange(0, anis.Length)]);
                }
            }
        }
        public override string GetDesc()
        {
            return TFMgr.Get("进入建筑");
        }
    }
}
