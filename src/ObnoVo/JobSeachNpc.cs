/*
 * Searches an NPC. The target is the Npc that owns the command. The worker walks until touching
 * the target's grid and then idles with a localized label and the "gain" animation. The target is
 * saved by ID and found again through ThingMgr on load. When the job has run, leaving it strips
 * the target's equipment and finishes the command.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    //搜索NPC
    [JsonObject(MemberSerialization.OptIn)]
    public class JobSeachNpc : JobBase
    {
        Npc Target;

        public JobSeachNpc() : base()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            Target = CMD.OwnerThing as Npc;
            // The assert requires the command owner to be an Npc.
            GException.G_Assert(Target != null);
        }

        protected override void OnGetSaveData(SaveLoad.SL_Job data)
        {
            data.nP1 = Target.ID;
        }

        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            Target = ThingMgr.Instance.FindThingByID(data.nP1) as Npc;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            toils.Add(ToilGoto.GotoGrid(Target.Key, g_emPathEndMode.Touch));
            toils.Add(new ToilIdle(5, false, TFMgr.Get("搜索"), "gain"));
            return toils;
        }


        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                if (CMD != null)
                {
                    // Unequipping happens only when the job actually ran (Did) and a command still
                    // exists, so a search that never ran leaves the target's equipment in place.
                    Target.Equip.UnEquipAll();
                    CMD.FinishCommand(false, false);
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
