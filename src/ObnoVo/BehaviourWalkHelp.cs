/*
 * Gathers helper work from four command names, tried in order: WalkerHelp, WalkerAccept,
 * WalkerExpel, then WalkerPersuade. The first one found becomes JobWalkerHelp. Disciple-rank npcs
 * pass the same filter to every lookup, while other ranks search with no filter.
 */
using System;

namespace ObnoVo
{
    //帮助小人
    public class BehaviourWalkHelp : BehaviourBase
    {
        public BehaviourWalkHelp(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            // Passes a command at least 60 seconds old, or one with BindNpc above 0 at any age.
            // The age test runs first, so the cast result is read only for younger commands.
            Func<Command, bool> check = (Command c) =>
            {
                //已绑定目标NPC的帮助行为需要在原NPC附近帮
                CommandWalkerHelp walkerHelp = c as CommandWalkerHelp;
                return World.Instance.TolSecond - c.CreateTime >= 60 || walkerHelp.BindNpc > 0;
            };
            Command cmd = CommandMgr.Instance.FindCommand("WalkerHelp", npc.Key, seachr, npc, npc.Rank != g_emNpcRank.Disciple ? null : check);
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommand("WalkerAccept", npc.Key, seachr, npc, npc.Rank != g_emNpcRank.Disciple ? null : check);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommand("WalkerExpel", npc.Key, seachr, npc, npc.Rank != g_emNpcRank.Disciple ? null : check);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommand("WalkerPersuade", npc.Key, seachr, npc, npc.Rank != g_emNpcRank.Disciple ? null : check);
            }
            if( cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobWalkerHelp",  cmd);
            return result;
        }
    }
}
