/*
 * Performs one normal magic cast from a CommandMagicNormal. The MagicDef is looked up from the
 * command's WorkParam3 string, both in OnInit and again in OnAfterLoad, because the field holding
 * it is not serialized. GetToilList moves the caster toward the first target key, either a thing
 * or a grid. It uses a touch distance of 1 when the select mode is Area or lower, and keeps a
 * distance of 10 otherwise. It then always ends with ToilMagicNormal. Whether the cast succeeds or
 * fails, OnLeaveJob finishes the command.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;


namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMagicNormal : JobBase
    {
        /// <summary>
        /// Not marked JsonProperty, so OnAfterLoad must fill it again before GetToilList or
        /// OnEnterJob reads it.
        /// </summary>
        private MagicDef magic;
        
        public JobMagicNormal() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            var cmd = CMD as CommandMagicNormal;
            magic = PracticeMgr.Instance.GetMagicDef(cmd.WorkParam3 as string);
        }
        
        protected override void OnAfterLoad(SL_Job data)
        {
            var cmd = CMD as CommandMagicNormal;
            magic = PracticeMgr.Instance.GetMagicDef(cmd.WorkParam3 as string);
        }
        
        protected override void OnEnterJob(KStateQUnit unit)
        {
            var cmd = CMD as CommandMagicNormal;
            // For magic that targets NPCs, the job releases every lock the command holds on its
            // target NPCs as soon as it starts; ids that no longer resolve to an Npc are skipped.
            if (magic.CheckTarget(g_emMagicTarget.Npc))
            {
                foreach (var TID in cmd.keys)
                {
                    var t = ThingMgr.Instance.FindThingByID(TID) as Npc;
                    if (t != null)
                        t.Lock.UnLockAllByOwner(CMD);
                }
            }
        }
        
        protected override bool OnCheckFaildCondition()
        {
            var cmd = CMD as CommandMagicNormal;
            // 只有选一个目标的法术,且目标是Thing的时候需要检查
            if (cmd.keys != null && cmd.keys.Count == 1 && cmd.isthing)
            { 
                // Returns false when the single thing target has been removed or is no longer
                // valid; multi-target casts and grid targets always pass.
                var target = ThingMgr.Instance.FindThingByID(cmd.keys[0]);
                if (target == null || !target.IsValid)
                    return false;
            }
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            var cmd = CMD as CommandMagicNormal;
            List<ToilBase> toilList = new List<ToilBase>();
            // The check depends on enum order: every select mode at or below Area takes the
            // close-range branch.
            if (magic.SelectMode <= g_emMagicSelectMode.Area && cmd.keys != null)
            {
                if (cmd.isthing)
                {
                    var target = ThingMgr.Instance.FindThingByID(cmd.keys[0]);
                    // When the first target is the worker itself or cannot be found, no movement
                    // toil is added and the cast runs in place.
                    if (target != null && target != Worker)
                    {
                        toilList.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch, 0, true).SetMinDis(1));
                        var ani = !string.IsNullOrEmpty(magic.TargetAni) ? magic.TargetAni : "dazuo";
                        // Only NPC targets get a face-idle toil, lasting 99999, using the magic's
                        // TargetAni or "dazuo" when that is empty.
                        if (target.ThingType == g_emThingType.Npc)
                            toilList.Add(new ToilFaceIdle(target.ID, Worker.ID, 99999, TFMgr.Get("被施法"), false, ani));
                    }
                }
                else
                {
                    // A grid target gets the same touch-range approach with a minimum distance of
                    // 1.
                    toilList.Add(ToilGoto.GotoGrid(cmd.keys[0], g_emPathEndMode.Touch).SetMinDis(1));
                }
            }
            else if (cmd.keys != null)
            {
                if (cmd.isthing)
                {
                    var target = ThingMgr.Instance.FindThingByID(cmd.keys[0]);
                    if (target != null && target != Worker)
                    {
                        // Other select modes stop at a minimum distance of 10 and use the OnPos
                        // end mode for things.
                        toilList.Add(ToilGoto.GotoThing(target, g_emPathEndMode.OnPos, 0, true).SetMinDis(10));
                    }
                }
                else
                {
                    toilList.Add(ToilGoto.GotoGrid(cmd.keys[0], g_emPathEndMode.Touch).SetMinDis(10));
                }
            }
            // Added even when keys is null, so the cast toil always runs.
            toilList.Add(new ToilMagicNormal());
            return toilList;
        }
        
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            CMD.FinishCommand();    // 不管成功还是失败都直接结束命令，否则就会继续重复触发了
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }

        public override string GetDesc()
        {
            // Looks the MagicDef up again from CMD instead of reading the magic field.
            var magic = PracticeMgr.Instance.GetMagicDef(CMD.WorkParam3 as string);
            return magic.DisplayName;
        }
    }
}
