/*
 * Treats one damage on a patient Npc. OnInit takes the patient from the command owner, the damage
 * from the patient's body data by the ID in WorkParam0, and an optional drug item from WorkParam1.
 * If a drug is given, it is locked, fetched when lying on the ground, and picked up. The worker
 * then walks to the patient, who may be made to wait facing the worker, applies the treatment, and
 * finishes with a move-to-bag toil. The job fails when the patient is invalid or a corpse, or when
 * the damage is gone or its body part has zero integrity.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobTreatHim : JobBase
    {
        NpcBodyData.NpcDamage Damage;
        ItemThing Drug;
        Npc npc;
        public JobTreatHim() : base()
        {
            
        }

        protected override void OnInit(params object[] objs)
        {
            npc = CMD.OwnerThing as Npc;
            // WorkParam0 is the damage ID, the same ID that is saved as nP2 and looked up again on
            // load.
            Damage = (npc as Npc).PropertyMgr.BodyData.GetDamage((int)CMD.WorkParam0);
            Drug = CMD.WorkParam1 as ItemThing;
        }

        protected override bool OnCheckFaildCondition()
        {
            Npc Target = CMD.OwnerThing as Npc; 
            if (!Target.IsValid || Target.IsCorpse)
            {
                return false;
            }

            if(Damage == null || Damage.Part.Integrity == 0)
            {
                return false;
            }

            return true;
        }

        protected override void OnGetSaveData(SaveLoad.SL_Job data)
        {
            if(npc != null)
            {
                data.nP1 = npc.ID;
            }
            if (Damage != null)
            {
                data.nP2 = Damage.ID;
            }
            else
            {
                // With no damage to save, an error is logged and the job is finished instead of
                // being saved.
                KLog.Err("OnGetSaveData errr");
                FinishJob();
            }
        }

        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            npc = ThingMgr.Instance.FindThingByID(data.nP1) as Npc;   
            Damage = (npc as Npc).PropertyMgr.BodyData.GetDamage(data.nP2);
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            if (Drug != null)
            {
                toils.Add(new ToilLockThing(Drug, 1, false));
            }
            if(Drug != null && Drug.AtG)
            {
                toils.Add(ToilGoto.GotoThing(Drug));
            }
            if (Drug != null)
            {
                toils.Add(new ToilLockThing(Drug, 1, true));
                // AtG is read again here, so the pickup's third argument is 1 for a drug on the
                // ground and 0 otherwise.
                toils.Add(new ToilPickUp(Drug, 1, Drug.AtG ? 1 : 0));
            }

            bool FaceToIdle = false;
            // Treating oneself adds no face-idle toil. For another NPC that can act and has no job
            // or only "JobFree", a face-idle is added before the walk so the patient waits facing
            // the worker.
            if (CMD.OwnerThing != Worker)
            {
                if ((CMD.OwnerThing as Npc).CanDoAction)
                {
                    //需确认自己没有命令
                    if ((CMD.OwnerThing as Npc).JobEngine.CurJob == null || (CMD.OwnerThing as Npc).JobEngine.CurJob.jobdef == JobMgr.Instance.GetDef("JobFree"))
                    {
                        toils.Add(new ToilFaceIdle(CMD.OwnerThing.ID, Worker.ID, 9999, TFMgr.Get("接受治疗"), true));
                        FaceToIdle = true;
                    }
                }
            }
            
            toils.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, true).SetMinDis(0.5f));
            // FaceToIdle prevents a second face-idle. Otherwise one is added after arrival, but
            // only when the patient is not inside a building.
            if(!FaceToIdle && CMD.OwnerThing != Worker)
            {
                if ((CMD.OwnerThing as Npc).InBuilding == null)
                {
                    toils.Add(new ToilFaceIdle(CMD.OwnerThing.ID, Worker.ID, 9999, TFMgr.Get("接受治疗"), false));
                }
            }

            // ToilTreat works on the damage resolved in OnInit or OnAfterLoad.
            toils.Add(new ToilTreat(Damage));
            toils.Add(new ToilMoveItemToBag());
            return toils;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                if(CMD != null)
                {
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
