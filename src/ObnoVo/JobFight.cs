/*
 * Puts the worker into combat mode on entry and out of it on leave, optionally fixing an initial
 * target and, when hunting, recording that target in KillNpc. Its toils are sub-jobs: an
 * intelligent, equip-capable, non-zombie worker who is unarmed or holds a normal weapon first runs
 * an equip job for a weapon found on the map, then the fighting job runs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.Fight;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFight : JobBase
    {
        [JsonProperty("TargetID")]
        int TargetID = 0;

        [JsonProperty]
        bool hunting = false;

        public JobFight()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            TargetID = 0;
            hunting = false;
            // objs[0] is the target thing ID and objs[1] the hunting flag; both are optional and
            // default to zero and false.
            if (objs.Length > 0)
            {
                TargetID = (int)objs[0];
            }
            if (objs.Length > 1)
            {
                hunting = (bool)objs[1];
            }
        }

        protected override void OnPreStart(Npc npc)
        {

        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            Worker.FightBody.FightBegin();
            // ID zero means no initial target, leaving target choice to the fighting job.
            if (TargetID > 0)
            {
                Worker.FightBody.SetTarget(ThingMgr.Instance.FindThingByID(TargetID));
            }
            if (hunting)
            {
                Worker.KillNpc = TargetID;
            }
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();

            //给输出的武器辟个道 脱掉不是输出的武器
            if (Worker.Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                if (Worker.Race.HasEquip > 0 && !Worker.IsZombie)
                {
                    ItemThing wp = Worker.Equip.GetEquip(g_emEquipType.Weapon);
                    if (wp == null || Worker.Equip.IsNormalWeapon(wp))
                    {
                        // Searches the map for an item matching "_LableWeapon"; when one exists an
                        // EquipItem command and its job are queued before fighting.
                        ItemThing use_wp = Worker.map.Things.FindItem(Worker, 10, null, 0, false, "_LableWeapon", 0, 9999, null, false);
                        if (use_wp != null)
                        {
                            Command undress_cmd = Worker.AddCommand("EquipItem", new object[] { use_wp });
                            toils.Add(new ToilDoJob(JobMgr.Instance.CreateJob("JobEquipItem", undress_cmd)));
                        }
                    }
                }
            }

            toils.Add(new ToilDoJob(JobMgr.Instance.CreateJob("JobFighting", null)));
            return toils;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.FightBody.FightEnd();
        }
    }
}
