/*
 * On each change of game day, moves the holder's whole ZhuJiValue to the NPC with ID npcid as
 * practice and tree experience. It then subtracts the same amount from the holder, adds a mood to
 * the holder and adds a modifier to the NPC.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_AbsorbGong_6 : ModifierBase
    {
        [JsonProperty]public int npcid;
        [JsonProperty]public int day;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            // The first step only records the day. Checks and transfers happen only on later day
            // changes, so an invalid target is noticed only then.
            if (day == 0)
            {
                day = Mgr.me.world.DayCount;
            }
            else if (day != Mgr.me.world.DayCount)
            {
                day = Mgr.me.world.DayCount;
                Npc npc = ThingMgr.Instance.FindThingByID(this.npcid) as Npc;

                if (npc == null || npc.IsDeath || !npc.AtG || !npc.IsDisciple || Mgr.me.Rank == g_emNpcRank.Disciple)
                {
                    this.IsVaild = false;
                    return;
                }

                if (!npc.IsHide)
                {
                    npc.PropertyMgr.Practice.AddPractice(Mgr.me.PropertyMgr.Practice.ZhuJiValue);
                    npc.PropertyMgr.Practice.AddTreeExp(Mgr.me.PropertyMgr.Practice.ZhuJiValue);
                    // The amount is read before this subtraction. With ZhuJiValue 50, the NPC gets
                    // 50 of each and the holder loses 50.
                    Mgr.me.PropertyMgr.Practice.AddZhuJi(-Mgr.me.PropertyMgr.Practice.ZhuJiValue);
                    Mgr.me.AddMood("AfterAbsorbGong_6", string.Empty);
                    npc.AddModifier("Gong_HunTin_Self");
                }
            }
        }
    }
}
