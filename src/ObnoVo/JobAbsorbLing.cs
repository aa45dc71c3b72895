/*
 * Builds the toil chain for a CommandAbsorbLing, copying its target, grid key and age on init and
 * again after load. Param 0 and 6 make the worker settle and absorb with no target. The worker
 * enters the target building's work space when there is a target it is not already in; otherwise
 * it walks to the grid key. Other params walk up to the target and absorb from it, adding
 * ToilLockThing steps before and after unless the param or a self-target excludes them. Entering
 * unlocks the command's locks on the target, and leaving finishes the command.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class JobAbsorbLing : JobBase
    {
        Thing target;
        /// <summary>
        /// Grid key used as the destination in the settle branch when no building is entered.
        /// </summary>
        int key;
        int age;
        public JobAbsorbLing() : base()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            CommandAbsorbLing cmdab = CMD as CommandAbsorbLing;
            key = cmdab.targetkey;
            target = cmdab.target;
            age = cmdab.age;
        }
        protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
        {
            CommandAbsorbLing cmdab = CMD as CommandAbsorbLing;
            key = cmdab.targetkey;
            target = cmdab.target;
            age = cmdab.age;
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            if(target != null)
            {
                // Releases locks owned by this command before the toils begin.
                target.Lock.UnLockAllByOwner(CMD);
            }
        }
        protected override bool OnCheckFaildCondition()
        {
            // Returning false fails the job. Only a non-null target that has become invalid
            // triggers it.
            if (target != null && target.IsValid == false)
            {
                return false;
            }
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            if (CMD.def.Param == 0 || CMD.def.Param == 6)//入定向吸灵
            {
                int workThingKey = 0;
                // CheckWorkSpace returns a work-space key that is shared by the lock, the walk and
                // the jump, so all three address the same slot. The lock comes first so the slot
                // is reserved while the worker travels.
                if (target != null && Worker.InBuilding != target)
                {
                    BuildingThing building = target as BuildingThing;
                    workThingKey = building.CheckWorkSpace();
                    toils.Add(new ToilLockWorkSpace(building, workThingKey));
                    toils.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch, workThingKey));

                    toils.Add(new ToilJump2Building(building, workThingKey));
                }
                else
                {
                    // Reached when there is no target or the worker is already inside it. Only the
                    // grid key from the command is used.
                    toils.Add(ToilGoto.GotoGrid(key));
                }
                toils.Add(new ToilAbsorbLing());
                
            }
            else
            {
                // The opening lock is skipped for Param 1 and when the worker targets itself.
                if (CMD.def.Param != 1 && target != Worker)
                {
                    toils.Add(new ToilLockThing(target, 1));
                }
                toils.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch).SetMinDis(1));
                // Only Param 1 holds the target in a "dazuo" face-idle, with the target's ID given
                // first.
                if (CMD.def.Param == 1)
                {
                    toils.Add(new ToilFaceIdle(target.ID, Worker.ID, 99999, TFMgr.Get("被吸灵"), false, "dazuo"));
                }
                //吸取生机
                toils.Add(new ToilAbsorbLing(target));
                // The closing ToilLockThing, called with an extra true, is left out for Param 1,
                // Param 10 and a self-target. Param 10 therefore gets the opening lock but not
                // this one.
                if(CMD.def.Param != 1 && CMD.def.Param != 10  && target != Worker)
                {
                    toils.Add(new ToilLockThing(target, 1, true));
                }
            }
            return toils;
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Finishes the command on leaving, without checking Did.
            CMD.FinishCommand();
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }

        public override string GetDesc()
        {
            MagicDef def = PracticeMgr.Instance.GetMagicDef(CMD.WorkParam3);
            return def.DisplayName;
        }
    }
}
