/*
 * Plays a short exchange between the worker and an Npc passed to OnInit along with a fight flag. A
 * peaceful talk is a three-second idle with a random animation from a list chosen by the worker's
 * sex. A fight first walks to touch the target and then plays a random attack animation. The
 * worker faces the target on entering. The job fails once the target is invalid, dead or unable to
 * act. Only the target's ID is written when saving; the fight flag is not.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobTalk : JobBase
    {
        Npc target;
        bool fight = false;

        public JobTalk() : base()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            target = objs[0] as Npc;
            // The unboxing cast requires objs[1] to be a bool.
            fight = (bool)objs[1];

            GException.G_Assert(target != null);
        }

        protected override void OnGetSaveData(SaveLoad.SL_Job data)
        {
            data.nP1 = target.ID;
        }

        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            target = ThingMgr.Instance.FindThingByID(data.nP1) as Npc;
        }

        protected override bool OnCheckFaildCondition()
        {
            if (!target.IsValid || target.IsDeath || !target.CanDoAction)
            {
                return false;
            }

            return true;
        }

        static List<string> anisM = new List<string>() { "kskd", "ksYH", "ksjujue", "ksLRDL", "ksXL", "ksXL", "ksXL", "ksXL", "ksXL" };
        static List<string> anisF = new List<string>() { "kskd", "ksYH", "ksjujue", "ksLRDL", "ksXL", "ksXL", "ksXL", "ksXL", "ksXL", "kssq@F", "kscry1@F", "kshx1@F" };
        static List<string> fightanis = new List<string>() { "kszdjidao1", "kszdpugong2", "kszdpugong3", "kszdpugong1", "kszdpugong4" };


        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();

            if (!fight)
            {
                // A peaceful talk adds no walk, so it happens wherever the worker currently
                // stands.
                if(Worker.Sex == g_emNpcSex.Female)
                {
                    toils.Add(new ToilIdle(3, false, TFMgr.Get("交流"), anisF[World.RandomRange(0, anisF.Count)]));
                }
                else
                {
                    toils.Add(new ToilIdle(3, false, TFMgr.Get("交流"), anisM[World.RandomRange(0, anisM.Count)]));
                }
            }
            else
            {
                // TouchOnly with the flag set brings the worker into contact with the target
                // before the attack animation.
                toils.Add(ToilGoto.GotoThing(target, g_emPathEndMode.TouchOnly, 0, true));
                toils.Add(new ToilIdle(3, false, TFMgr.Get("打架"), fightanis[World.RandomRange(0, fightanis.Count)]));
            }

            return toils;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            Worker.view.Face2Pos(target.ViewPos);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
