/*
 * Sends the worker to an Npc target and runs ToilAbsorbGong on it, holding the target in a
 * ToilFaceIdle animation first when the target is another Npc. The target is read from the
 * CommandAbsorbGong both on init and after load, because the field itself is not serialized.
 * Entering the job releases the locks this command holds on the target, and leaving the job
 * finishes the command.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class JobAbsorbGong : JobBase
    {
        /// <summary>
        /// Not a JsonProperty, so OnInit and OnAfterLoad both copy it from the command again.
        /// </summary>
        Npc target;

        public JobAbsorbGong() : base()
        { 
        }

        protected override void OnInit(params object[] objs)
        {
            CommandAbsorbGong cmdab = CMD as CommandAbsorbGong;
            target = cmdab.target;
        }
        protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
        {
            CommandAbsorbGong cmdab = CMD as CommandAbsorbGong;
            target = cmdab.target;
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            if (target != null)
            {
                // Releases every lock owned by this command, so the target is no longer held while
                // the toils run.
                target.Lock.UnLockAllByOwner(CMD);
            }
        }
        protected override bool OnCheckFaildCondition()
        {
            // Returning false fails the job. A null target is not checked here and passes.
            if(target != null && target.IsValid == false)
            {
                return false;
            }
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            // The approach and face-idle steps are skipped when there is no target or the worker
            // targets itself. ToilAbsorbGong is still added in both cases.
            if(target != null && target != Worker)
            {
                toils.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch).SetMinDis(1));
                string state = "dazuo";
                // Param 2 picks an animation from the target's sex and the matching flag. A female
                // without FLAG_OPPOSITESEXANI_F gets "ksShowme@F" and one with it gets
                // "Bodybuilding". A male is the reverse: he gets "ksShowme@F" only when
                // FLAG_OPPOSITESEXANI_M is set.
                if(CMD.def.Param == 2)
                {
                    bool isopposite;
                    if(target.Sex == g_emNpcSex.Female)
                    {
                        isopposite = target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_F);
                        state = !isopposite ? "ksShowme@F" : "Bodybuilding";
                    }
                    else
                    {
                        isopposite = target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M);
                        state = isopposite ? "ksShowme@F" : "Bodybuilding";
                    }
                }
                // 亲匀乱舞
                if (CMD.def.Param == 4)
                {
                    // Param 4 overrides the default "dazuo" state.
                    state = "kszdbeiji";
                }
                // The target's ID comes before the worker's, and the label is fetched through
                // TFMgr. The state chosen above becomes the animation.
                toils.Add(new ToilFaceIdle(target.ID, Worker.ID, 99999, TFMgr.Get("被施法"), false, state));
            }
            //吸取天赋
            toils.Add(new ToilAbsorbGong(target));
            return toils;
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            CMD.FinishCommand();
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }

        public override string GetDesc()
        {
            // The job's label is the DisplayName of the MagicDef looked up by the command's
            // WorkParam3.
            MagicDef def = PracticeMgr.Instance.GetMagicDef(CMD.WorkParam3);
            return def.DisplayName;
        }
    }
}
