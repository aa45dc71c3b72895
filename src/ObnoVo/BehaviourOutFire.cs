/*
 * Assigns fire fighting by wrapping an OutFire command in JobOutFire. The candidate filter applies
 * only to Disciple-rank npcs. For scoring, commands inside the map's activity scope get 0 and
 * those outside get 100000.
 */
using System;

namespace ObnoVo
{
    //灭火
    public class BehaviourOutFire : BehaviourBase
    {
        public BehaviourOutFire(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;

            Func<Command, bool> check = (Command c) =>
            {
                // Ignores the command itself. It passes when DOutFire is positive and still ahead
                // of world.TolSecond, or when the map has at least 40 fire spreads. Because &&
                // binds before ||, DOutFire 0 with 45 fires still passes.
                return npc.DOutFire > 0 && npc.DOutFire - npc.world.TolSecond > 0 || npc.map.Spread.GetSpreadCount(g_emSpreadKind.Fire) >= 40;
            };
            // Non-Disciple npcs pass null, so they search with no filter.
            Command cmd = CommandMgr.Instance.FindCommand("OutFire", npc.Key, seachr, npc, npc.Rank != g_emNpcRank.Disciple ? null : check, (Command c) =>
           {
               return npc.map.IsInActivityScope(c.GridKey) ? 0 : 100000;
           });
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobOutFire",  cmd);
            return result;
        }
    }
}
