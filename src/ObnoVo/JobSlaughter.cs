/*
 * Slaughters the Npc that owns the command. The worker walks until touching it. If the target is
 * still alive, a timed ToilDo first calls the static _Kill callback, and ToilSlaughter then works
 * on the target. The failure check never fails, and leaving after the job has run finishes the
 * command.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobSlaughter : JobBase
    {
        public JobSlaughter() : base()
        {

        }

        protected override void OnInit(params object[] objs)
        {
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override  List<ToilBase> GetToilList()
        {

            List<ToilBase> toils = new List<ToilBase>();

            toils.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, false, TFMgr.Get("前往")));

            // A target that is already a corpse skips the kill step and goes straight to
            // ToilSlaughter.
            if (!(CMD.OwnerThing as Npc).IsCorpse)
            {

                toils.Add(new ToilDo("_Kill", 1.1f, TFMgr.Get("击杀"), "kszdpugong4"));
            }

            toils.Add(new ToilSlaughter(CMD.OwnerThing as Npc));

            return toils;
        }

        /// <summary>
        /// The ToilDo above names this callback "_Kill". Because the method is static, it reaches
        /// the target through data.Job.CMD and then turns that Npc into a corpse.
        /// </summary>
        public static void _Kill(ToilDo data, bool did)
        {
            Npc Target = data.Job.CMD.OwnerThing as Npc; 
            Target.ChangeToCorpse(false);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                if (CMD != null)
                {
                    CMD.FinishCommand(false, false);
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
