/*
 * Makes the worker guard another NPC that has a CommandBrokenNeck. The worker walks to the
 * command's target grid and then idles in a guarding pose. When that idle begins, the owner NPC
 * gets a "Sys_MasterHelp" modifier and a "ThankHufa" favour toward the worker.
 * OnCheckFaildCondition returns the command's IsValid result. Leaving removes the modifier again.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMasterHelp : JobBase
    {
        /// <summary>
        /// Command id, serialized so OnAfterLoad can find tcmd again.
        /// </summary>
        [JsonProperty]
        private int cmdid;
        
        /// <summary>
        /// Id of the guarded NPC, kept so OnLeaveJob can find it without going through tcmd.
        /// </summary>
        [JsonProperty]
        private int npcid;

        private CommandBrokenNeck tcmd;
        
        public JobMasterHelp() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            // The first init argument is expected to be the CommandBrokenNeck being guarded; its
            // id and owner id are copied for saving.
            tcmd = objs[0] as CommandBrokenNeck;
            cmdid = tcmd.ID;
            npcid = tcmd.OwnerThing.ID;
        }
        
        protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
        {
            tcmd = CommandMgr.Instance.FindCommandByID(cmdid) as CommandBrokenNeck;
        }        

        protected override bool OnCheckFaildCondition()
        {
            return tcmd.IsValid();
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toilList = new List<ToilBase>();
            
            toilList.Add(ToilGoto.GotoGrid(tcmd.targetkey, g_emPathEndMode.TouchOnly));
            // Passes -1 as the duration and the "Help" flag that OnToilBegin reacts to.
            toilList.Add(new ToilIdle(-1f, false, TFMgr.Get("护法"), "chuangong1").SetFlag("Help"));
            return toilList;
        }
        
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            var thing = ThingMgr.Instance.FindThingByID(npcid) as Npc;
            thing.RemoveModifier("Sys_MasterHelp");
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            // The modifier and the favour are both applied once each time the "Help" toil begins.
            if (toil.Flag == "Help" )
            {
                (tcmd.OwnerThing as Npc).AddModifier("Sys_MasterHelp", 1, false);
                (tcmd.OwnerThing as Npc).PropertyMgr.RelationData.AddFavour(Worker, "ThankHufa");
            }
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
