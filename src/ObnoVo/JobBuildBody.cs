/*
 * Has the worker approach the Npc named by CommandBuildBody and perform a 30-unit "chuangong1"
 * idle flagged Begin. The npc is put into a face-idle first. If the job counts as done, leaving it
 * builds the npc's body and adds favour toward the worker. The command is finished in every case.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 铸体
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class JobBuildBody : JobBase
    {
        public JobBuildBody() : base()
        { 
        }

        protected override void OnInit(params object[] objs)
        {
        }
        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            CommandBuildBody cmd = CMD as CommandBuildBody;
            // The npc is resolved here from cmd.NpcID, while OnLeaveJob uses cmd.npc directly.
            Npc npc = ThingMgr.Instance.FindThingByID(cmd.NpcID) as Npc;
            string partname = cmd.PartName;

            List<ToilBase> toils = new List<ToilBase>();

            // The face-idle comes before the walk, so the npc is held in place while the worker
            // approaches.
            toils.Add(new ToilFaceIdle(npc.ID, Worker.ID, 9999, TFMgr.Get("接受铸体"), false, "dazuo"));
            toils.Add(ToilGoto.GotoThing(npc, g_emPathEndMode.Touch).SetMinDis(1));
            toils.Add(new ToilIdle(30, false, TFMgr.Get("铸体"),"chuangong1").SetFlag("Begin"));


            return toils;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Did gates the reward, so a job that was not done only finishes the command.
            if(Did)
            {
                CommandBuildBody cmd = CMD as CommandBuildBody;
                cmd.npc.PropertyMgr.BodyData.BuildBody();
                cmd.npc.AddFavour(Worker, "ThankTreat");
            }
            CMD.FinishCommand();
            
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            if(toil.Flag == "Begin")
            {
            }
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }
    }
}
