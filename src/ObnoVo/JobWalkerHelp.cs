/*
 * Runs the exchange between the worker and a visiting Npc who owns the command, then applies the
 * outcome chosen by Param. 1 takes the visitor in, 2 gives help, 3 drives them away and 4 tries to
 * persuade them to stay. The worker walks to the visitor, both face each other, and a flagged
 * Doing idle plays a Param-specific animation for a Param-specific time. The visitor's HelperType,
 * set by the waiting job, is captured on entry and later selects which take-in branch applies.
 * Outcomes run on leave only when the job was done, and they end by subtracting the visitor's
 * WaitHelping flag.
 */
using UnityEngine;
using System.Collections.Generic;
using ObnoVo.Modifier;
using ObnoVo.Fight;

namespace ObnoVo
{
    // <功能:来客帮助命令
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class JobWalkerHelp : JobBase
    {
        /// <summary>
        /// The visitor's HelperType captured in OnEnterJob. Value 3 selects the modifier-based
        /// take-in branch.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        int helptype;
        public JobWalkerHelp() : base()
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
            List<ToilBase> toils = new List<ToilBase>();

            // Walks to the command's owner with a move lock, stopping at least 1 away.
            toils.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch).SetMoveLock().SetMinDis(1));
            string action = "ksXL";
            float time = 5;
            // Param sets animation and time. 1 uses kskd for 5, 2 uses ksXL for 10, 3 uses ksjujue
            // for 5, and 4 uses ksXL for 20. Any other value keeps ksXL for 5.
            switch (CMD.def.Param)
            {
                case 1:
                    action = "kskd";
                    break;
                case 2:
                    action = "ksXL";
                    time = 10;
                    break;
                case 3:
                    action = "ksjujue";
                    break;
                case 4:
                    time = 20;
                    action = "ksXL";
                    break;
                default:
                    
                    break;

            }
            // Both sides face each other for the same time with the "ksYH" animation before the
            // Doing idle.
            toils.Add(new ToilFaceIdle((CMD.OwnerThing as Thing).ID, Worker.ID, time, TFMgr.Get("交流"), true, "ksYH"));
            toils.Add(new ToilIdle(time, false, null,action).SetFlag("Doing"));
            return toils;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Reads the flag from the owner Npc when entering, before any outcome changes it.
            helptype = (CMD.OwnerThing as Npc).CheckSpecialFlag(g_emNpcSpecailFlag.HelperType);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Outcomes apply only when the job was done. The command is finished first, and
            // CMD.def is still read afterwards.
            if (Did && CMD != null)
            {
                var p = CMD.OwnerThing as Npc;
                CMD.FinishCommand();
                switch (CMD.def.Param)
                {
                    // Take-in. helptype 3 gives a visitor modifier lasting 300 to 3000 (0.5 to 5
                    // times 600), a WaitHelping +1 and GoodScore +2. Other types drop the visitor
                    // flag, gain the JoinSchool mood and add GoodScore +1. Both paths turn fog on
                    // and move the visitor to the player's camp as a Worker.
                    case 1://收留
                        if (helptype == 3)
                        {
                            p.AddModifier("SysVistorModifier").Duration = World.RandomRange(0.5f, 5) * 600;
                            p.SetCamp(g_emFightCamp.Player);
                            p.ChangeRank(g_emNpcRank.Worker, true, true, true);
                            p.AddSpecialFlag(g_emNpcSpecailFlag.WaitHelping, 1);
                            p.view.fogunit.enabled = true;
                            SchoolMgr.Instance.GoodScore += 2;
                        }
                        else
                        {
                            p.SetCamp(g_emFightCamp.Player);
                            p.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_ISVISTOR, 1);
                            p.ChangeRank(g_emNpcRank.Worker, true, false, true);
                            p.AddMood("JoinSchool");
                            SchoolMgr.Instance.GoodScore += 1;
                            p.view.fogunit.enabled = true;
                        }
                        EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, p);
                       
                        break;
                    case 2://帮助
                        // Help interrupts the visitor's current job, adds a mood, raises GoodScore
                        // by 1 and records a Help school stat.
                        p.JobEngine.InterruptJob("NotNeed", true);

                        SchoolMgr.Instance.GoodScore += 1;
                        p.AddMood("WalkerBeHelp");
                        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Help);
                        break;
                    case 3://驱逐
                        // Drive away. A non-visitor has its job interrupted. A visitor becomes a
                        // Joiner on the Friend camp with its fog unit disabled. Both get the
                        // WalkerBeKick mood.
                        if (!p.IsVistor)
                        {
                            p.JobEngine.InterruptJob("NotNeed", true);
                            p.AddMood("WalkerBeKick");
                        }
                        else
                        {
                            p.ChangeRank(g_emNpcRank.Joiner, true, false, true);
                            p.SetCamp(g_emFightCamp.Friend);
                            if (p.view != null)
                            {
                                p.view.fogunit.enabled = false;
                            }
                            p.AddMood("WalkerBeKick");
                        }
                        break;
                    case 4://留下来
                        // Persuasion odds fall with the square of the visitor's stage. For
                        // example, stage 2 gives si = 2×2×25 = 100, so a base rate of 1 and a mood
                        // of 50 give a 0.5 chance. Stage 0 is forced to 1 to avoid dividing by
                        // zero.
                        float si = p.PropertyMgr.Practice.LogicStage * p.PropertyMgr.Practice.LogicStage * 25;
                        if (si == 0)
                        {
                            si = 1;
                        }
                        float succeed = Worker.GetProperty("SocialContactBaseSuccess") * p.PropertyMgr.MoodData.RealMoodValue / si;
                        if (World.RandomRate(succeed))
                        {

                            p.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_ISVISTOR, 1);
                            // Join is set on the visitor modifier before that modifier is removed.
                            var modifier = p.PropertyMgr.FindModifier("SysVistorModifier") as Modifier_Vistor;
                            if (modifier != null)
                            {
                                modifier.Join = true;
                            }
                            p.RemoveModifier("SysVistorModifier");
                            
                            // On success, a disciple keeps the Disciple rank and unlocks its gong
                            // for the school; others become Workers. School counts, achievements
                            // and update events follow.
                            if (p.IsDisciple)
                            {
                                p.ChangeRank(g_emNpcRank.Disciple, true, false, false);
                                SchoolMgr.Instance.UnLockGong(p.PropertyMgr.Practice.Gong.Name);
                            }
                            else
                            {
                                p.ChangeRank(g_emNpcRank.Worker, true, false, false);
                            }
                            p.view.fogunit.enabled = true;
                            if (MessageMgr.UseOldMessage)
                            {
                                MsgMgr.Instance.AddMsg(49, p);
                            }
                            else
                            {
                                // 通讯传书部分 - res_messagePresetParam.Id=18
                                MessageMgr.Instance.AddMessage(18, new List<Thing>() { p }, null, 0);
                            }
                            p.SetCamp(g_emFightCamp.Player);

                            SchoolMgr.Instance.UpdateCount();
                            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, p);

                            // 改善说服成功计数
                            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Persuade_Count, 1);

                            EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
                        }
                        else
                        {
                            // On failure, a non-visitor's job is interrupted. The result message
                            // uses preset 50 or argument 1, against 49 or 0 on success.
                            if (!p.IsVistor)
                            {
                                p.JobEngine.InterruptJob("NotNeed", true);
                            }

                            if (MessageMgr.UseOldMessage)
                            {
                                MsgMgr.Instance.AddMsg(50, p);
                            }
                            else
                            {
                                // 通讯传书部分 - res_messagePresetParam.Id=18
                                MessageMgr.Instance.AddMessage(18, new List<Thing>() { p }, null, 1);
                            }
                        }
                        break;
                    default:
                        break;
                }
                // Runs for every done outcome. In case 1 with helptype 3, it offsets the +1 added
                // just above.
                p.SubSpecialFlag(g_emNpcSpecailFlag.WaitHelping, 1);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
        protected override void OnToilBegin(ToilBase toil)
        {
          
            // The Doing toil starts talk bubbles on both the worker's and the visitor's views,
            // where they exist.
            if (toil.Flag == "Doing")
            {
                if (Worker.view != null)
                {
                    Worker.view.AddTalk();
                }
                var w = CMD.OwnerThing as Npc;
                if (w != null && w.view != null)
                {
                    w.view.AddTalk();
                }
            }
        }
        public override string GetDesc()
        {
            // Labels the job by Param. Unknown values fall back to the base description.
            switch (CMD.def.Param)
            {
                case 1://收留
                    return TFMgr.Get("收留");
                case 2://帮助
                    return TFMgr.Get("提供帮助");
                case 3://驱逐
                    return TFMgr.Get("驱逐");
                case 4://留下来
                    return TFMgr.Get("劝说留下");
                default:
                    break;

            }
            return base.GetDesc();
        }
    }
}
