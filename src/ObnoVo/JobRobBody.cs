/*
 * Makes the worker take over a target NPC's body. The worker walks up to the target, the target
 * holds a long face-idle, and the worker idles 5 seconds. On leaving, a finished job runs RobBody,
 * and the command is finished either way. RobBody is public and static, so it can apply the body
 * swap and its side effects without a job instance.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobRobBody : JobBase
    {
        public JobRobBody() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            var cmd = CMD as CommandRobBody;
            var target = ThingMgr.Instance.FindThingByID(cmd.NpcID) as Npc;
            List<ToilBase> toilList = new List<ToilBase>();
            // TouchOnly end mode with a minimum distance of 1 puts the worker next to the target.
            toilList.Add(ToilGoto.GotoThing(target, g_emPathEndMode.TouchOnly, 0, true).SetMinDis(1));
            // The target's face-idle lasts 9999 and passes true where the worker's own idles pass
            // false.
            toilList.Add(new ToilFaceIdle(target.ID, Worker.ID, 9999, TFMgr.Get("被夺舍"), true, "dazuo"));
            toilList.Add(new ToilIdle(5, false, TFMgr.Get("夺舍"),"chuangong1").SetFlag("Begin"));
            return toilList;
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                var cmd = CMD as CommandRobBody;
                var target = ThingMgr.Instance.FindThingByID(cmd.NpcID) as Npc;
                // The level passed to the transfer is the command definition's Param.
                RobBody(Worker, target, CMD.def.Param);
            }
            CMD.FinishCommand();
        }
        
        public static void RobBody(Npc Worker, Npc target, int level)
        {
            // Message ownership is moved to the target before the target takes over the worker.
            MsgMgr.Instance.ChangeMsgOwner(Worker, target);
            // Taking over a Human-race target unlocks achievement 2022.
            if (target.Race.RaceType == g_emNpcRaceType.Human)
                GameWatch.Instance.Achievement.UnLockAchievement(2022);
            target.BeRobBody(Worker, level);

            // After the transfer, the worker's old body is killed with the same reason text used
            // for the target's idle.
            Worker.PropertyMgr.BodyData.Kill(TFMgr.Get("被夺舍"), false);
            // Each body theft adds 300 to the school's BadScore and a penalty of 10 to the new
            // body's practice data, and UpdateCount runs after both.
            SchoolMgr.Instance.BadScore += 300;
            
            target.PropertyMgr.Practice.AddPenalty(10);
            SchoolMgr.Instance.UpdateCount();
            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.RobBody_Count);
        }
        
        protected override void OnToilBegin(ToilBase toil)
        {
            
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
