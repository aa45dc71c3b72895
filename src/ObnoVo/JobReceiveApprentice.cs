/*
 * Has a master accept an apprentice NPC named by the CommandReceiveApprentice. It looks for an
 * "Apprentice" building within 50. If it finds one, it locks a workspace, walks there, jumps in,
 * does the kowtow face-idle and a 1-second idle. If not, it adds the face-idle toil and then walks
 * to the target. It then idles for 9999. On leaving, a finished job links the two NPCs as master
 * and apprentice, subject to a cap of 8 apprentices.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobReceiveApprentice : JobBase
    {
        /// <summary>
        /// NPC id copied from the command at init and serialized, so toils and OnLeaveJob can find
        /// the target after a load.
        /// </summary>
        [JsonProperty]
        public int TargetID;
        
        public JobReceiveApprentice() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            TargetID = (CMD as CommandReceiveApprentice).NpcID;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            var target = ThingMgr.Instance.FindThingByID(TargetID) as Npc;
            List<ToilBase> toilList = new List<ToilBase>();
            BuildingThing b = Worker.map.Things.FindBuilding(Worker, 50, "Apprentice", 0, true, false);
            if (b != null)
            {
                int index = b.CheckWorkSpace(false);
                toilList.Add(new ToilLockWorkSpace(b, index));
                toilList.Add(ToilGoto.GotoThing(b, g_emPathEndMode.Touch, index, false));
                toilList.Add(new ToilJump2Building(b, index));
                // Passes the target's id and the worker's id, 10 seconds, the "ketou" animation
                // and the "Apprentice" tag.
                toilList.Add(new ToilFaceIdle(TargetID, Worker.ID, 10, TFMgr.Get("拜师"), false, "ketou","Apprentice"));
                toilList.Add(new ToilIdle(1, false, TFMgr.Get("拜祖师"), "ketou"));
            }
            else
            {
                // Without a building, the face-idle toil is queued before the walk to the target.
                toilList.Add(new ToilFaceIdle(TargetID, Worker.ID, 10, TFMgr.Get("拜师"), false, "ketou","Apprentice"));
                toilList.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch, 0, true).SetMinDis(1));
            }
            toilList.Add(new ToilIdle(9999, false, TFMgr.Get("收徒"), "xiaqi2"));
            return toilList;
        }
        
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Nothing happens, and the command is not finished here, unless the job is marked Did
            // and still has a command.
            if (Did && CMD != null)
            {
                // A master with 8 or more apprentices finishes the command without linking anyone.
                if (Worker.PropertyMgr.Practice.ApprenticeList != null && Worker.PropertyMgr.Practice.ApprenticeList.Count >= 8)
                {
                    CMD.FinishCommand();
                    return;
                }
                var target = ThingMgr.Instance.FindThingByID(TargetID) as Npc;
                // If the target no longer exists, the command is finished with no link made.
                if (target == null)
                {
                    CMD.FinishCommand();
                    return;
                }
                // Both sides are updated: the target records the worker as master, and the worker
                // adds the target to its apprentices.
                target.PropertyMgr.Practice.Apprentice(Worker);
                Worker.PropertyMgr.Practice.ReceiveApprentice(target);
                CMD.FinishCommand();
                
                GameWatch.Instance.Achievement.UnLockAchievement(2011);
            }
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
