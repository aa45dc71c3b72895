/*
 * Assigns treatment of another npc by turning a TreatHim command into JobTreatHim, after first
 * equipping an acupuncture tool when the npc has none and one can be fitted. Npcs with IsGod never
 * get this job.
 */
using System;

namespace ObnoVo
{
    //治疗其他人
    public class BehaviourTreatHim : BehaviourBase
    {
        public BehaviourTreatHim(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            if( npc.IsGod ) return result;
            // Applied only when the healer is a Disciple, and it tests the rank of the command's
            // owner, not the healer. Owners of other ranks need a command at least 60 seconds old,
            // while Disciple owners pass at once. An owner that is not an Npc makes the cast null,
            // and the Rank read throws.
            Func<Command, bool> check = (Command c) =>
            {
                //1. 非急凝练神念 
                if ((c.OwnerThing as Npc).Rank != g_emNpcRank.Disciple)
                    return World.Instance.TolSecond - c.CreateTime >= 60;
                return true;
            };
            Command cmd = CommandMgr.Instance.FindCommand("TreatHim", npc.Key, seachr, npc, npc.Rank != g_emNpcRank.Disciple ? null : check, null, true);
            if (cmd == null)
            {
                return result;
            }
            ItemThing tool = npc.Equip.FindTool("Item_SysAcupuncture");
            if (tool == null)
            {
                // With no fitting tool within 9999, treatment is given without one.
                var item = npc.map.Things.FindItem(npc, 9999, "Item_SysAcupuncture");
                if (item != null && npc.CheckEquipCell(item) != g_emEquipType.None)
                {
                    Command cmd1 = npc.AddCommand("EquipItem", item);
                    result = JobMgr.Instance.CreateJob("JobEquipItem", cmd1);
                    return result;
                }
            }
            result = JobMgr.Instance.CreateJob("JobTreatHim",  cmd);
            return result;
        }
    }
}
