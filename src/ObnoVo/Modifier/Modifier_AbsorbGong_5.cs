/*
 * Every second, feeds practice and tree experience from the holder (Mgr.me) to the NPC with ID
 * npcid, and on each change of game day gives that NPC the Gong_TaHua_Self1 modifier. It marks
 * itself invalid once that NPC is missing, dead, not AtG or not a disciple, or once the holder
 * ranks as Disciple.
 */
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_AbsorbGong_5 : ModifierBase
    {
        [JsonProperty] public int npcid;
        [JsonProperty] public int day;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }
        /// <summary>
        /// Starting at 1 makes the very first step reach the one-second tick.
        /// </summary>
        float t = 1;
        protected override void OnStep(float dt)
        {
            t += dt;
            if (t >= 1)
            {
                t = 0;
                Npc npc = ThingMgr.Instance.FindThingByID(this.npcid) as Npc;

                if (npc == null || npc.IsDeath || !npc.AtG || !npc.IsDisciple || Mgr.me.Rank == g_emNpcRank.Disciple)
                {
                    this.IsVaild = false;
                    return;
                }

                if (!npc.IsHide)
                {
                    // Mood outside 60..160 raises the gain. Charisma 10 and mood 200 give 10 *
                    // max(40, -140, 1) * 0.007 = 2.8, while mood 100 falls to the floor of 1 and
                    // gives 0.07.
                    float xb = Mgr.me.PropertyMgr.Charisma * Mathf.Max(Mgr.me.PropertyMgr.MoodData.RealMoodValue - 160,60 - Mgr.me.PropertyMgr.MoodData.RealMoodValue,1) * 0.007f;
                    npc.PropertyMgr.Practice.AddPractice(xb);
                    npc.PropertyMgr.Practice.AddTreeExp(xb);
                }
                
                // Zero means no day is recorded yet, so the first tick only stores the day, and
                // that tick adds no modifier.
                if (day == 0)
                {
                    day = Mgr.me.world.DayCount;
                }
                else if (day != Mgr.me.world.DayCount)
                {
                    day = Mgr.me.world.DayCount;
                    npc.AddModifier("Gong_TaHua_Self1");
                }
            }
        }
    }
}
