/*
 * Moves an npc into or out of a building's work space in a single step; OnEnterToil always
 * finishes the toil, so step and leave do nothing. Jumping in happens only if the work space
 * passes CheckWorkSpaceVaild. It also adds a job-finish handler that jumps the npc out unless the
 * job succeeds. With jumpout set, the npc jumps out and the toil succeeds. The building is saved
 * as its ID in nP1.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilJump2BuildingBak : ToilBase
    {
        BuildingThing m_cBuilding;
        [JsonProperty]
        int spaceindex;
        [JsonProperty]
        bool jumpout;

        public ToilJump2BuildingBak()
        {

        }
        public ToilJump2BuildingBak(BuildingThing building,int index,bool jt = false)
        {
            m_cBuilding = building;
            spaceindex = index;
            jumpout = jt;
        }
        public override bool AlwaysSave => true;

        protected override void OnGetSaveData(SL_Toil data)
        {
            if(m_cBuilding != null)
            {
                data.nP1 = m_cBuilding.ID;
            }
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
            m_cBuilding = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
            if (State == g_emJobToilState.Runing || State == g_emJobToilState.Succeeded)
            {
                // The handler is added again only when the npc actually jumped in, because m_bDid
                // is set in that branch only after JumpInBuilding.
                if (!jumpout && m_bDid == true)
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
            if(!jumpout)
            {
                // When the work space is not valid, m_bDid stays false and the toil ends as
                // failed.
                if(m_cBuilding.CheckWorkSpaceVaild(spaceindex))
                {
                    //这里判定下是不是可以放下一个NPC
                    //让炼金术士隐藏到建筑内。
                    npc.JumpInBuilding(m_cBuilding, spaceindex, true);
                    Job.EventJobFinish += (job, state) =>
                    {
                        if (state != g_emJobToilState.Succeeded)
                        {
                            npc.JumpOutFromBuilding(false);
                        }
                    };
                    m_bDid = true;
                }    
            }
            else
            {
                //让炼金术士显示到建筑前
                npc.JumpOutFromBuilding(false);
                m_bDid = true;
            }
            // Finishes whichever branch ran, so the toil never reaches OnStepToil with work left.
            unit.IsFinished = true;
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
        }

        protected override void OnLeaveToil(KStateQUnit unit)
        {
        }
    }
}
