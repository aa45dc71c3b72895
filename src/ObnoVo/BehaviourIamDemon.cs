/*
 * Turns an IamDemon command on the npc into one randomly chosen demon job. The command's
 * WorkParam0 is the step that selects the candidate list in DemonJobs. For player npcs it also
 * posts a notice through either MsgMgr or MessageMgr, depending on MessageMgr.UseOldMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoVo
{
    //搜魂
    public class BehaviourIamDemon : BehaviourBase
    {
        public BehaviourIamDemon(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        /// <summary>
        /// Maps each step to its candidate job names. Each higher step keeps the earlier names and
        /// adds one more, so step 1 has two choices and step 3 has four. It is static and only read
        /// here.
        /// </summary>
        static Dictionary<int, List<string>> DemonJobs = new Dictionary<int, List<string>>() {
            { 1, new List<string>() { "JobDemonClaustrophobia", "JobDemonBlank" } },
            { 2, new List<string>() { "JobDemonLoseSoul", "JobDemonClaustrophobia", "JobDemonBlank" } },
            { 3, new List<string>() { "JobDemonLoseSoul", "JobDemonClaustrophobia", "JobDemonWail", "JobDemonBlank" } },
        };

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommandAtThing("IamDemon", npc, npc);
            if (cmd == null)
            {
                return result;
            }

            // WorkParam0 is truncated to int. Step 0 yields no job, and any value outside 1 to 3
            // makes DemonJobs[step] throw KeyNotFoundException.
            int step = (int)cmd.WorkParam0;
            if (step == 0) return null;

            List<string> jobLst = DemonJobs[step];
            if (jobLst.Count == 0) return null;

            // The index comes from World.RandomRange(0, jobLst.Count); step 2, for example,
            // chooses among three names.
            result = JobMgr.Instance.CreateJob(jobLst[World.RandomRange(0, jobLst.Count)], cmd);

            // The notice is posted whether or not CreateJob returned a job.
            if (npc.IsPlayerThing)
            {
                if (MessageMgr.UseOldMessage)
                {
                    MsgMgr.Instance.AddMsg(1, npc);
                }
                else
                {
                    MessageMgr.Instance.AddMessage(33, new List<Thing>() { npc });
                }
            }
           
            return result;
        }
    }
}
