/*
 * Picks a job for an npc's absorb-ling behaviour from commands attached to the npc. Eleven command
 * names are tried in a fixed order, and the first one found becomes a JobAbsorbLing job. Only when
 * all eleven are missing does it fall back to a MagicNormal command, which becomes a
 * JobMagicNormal job instead. With none of these present it returns null.
 */
namespace ObnoVo
{
    //吸收灵
    public class BehaviourAbsorbLing : BehaviourBase
    {
        public BehaviourAbsorbLing(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            // The first name found stops the chain; for example, with both RebornSelf and
            // PlantGrowUp present, RebornSelf is used.
            Command cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbLing_Live", npc, npc);
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("RebornSelf", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbLing_Body", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbLing_Thing", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbLing_Item", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbLing", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("PlantGrowUp", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("BuildPuppet", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("SoulCrystalYouPowerUp", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("SoulCrystalLingPowerUp", npc, npc);
            }
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("ClosedDoor", npc, npc);
            }
            if (cmd != null)
            {
                result = JobMgr.Instance.CreateJob("JobAbsorbLing",  cmd);
            }else
            {
                // This is a fallback only: MagicNormal is never considered while any of the eleven
                // names above has a command.
                cmd = CommandMgr.Instance.FindCommandAtThing("MagicNormal", npc, npc);
                if (cmd != null)
                {
                    result = JobMgr.Instance.CreateJob("JobMagicNormal", cmd);
                    // Returns here so the JobMagicNormal job is not replaced by the JobAbsorbLing
                    // creation below.
                    return result;
                }
            }
            // cmd is null here only when MagicNormal was also missing, so result is null.
            if( cmd == null)
            {
                return result;
            }

            // Reached only when the chain found a command; the job created on this line is the one
            // returned, replacing the one assigned in the branch above.
            result = JobMgr.Instance.CreateJob("JobAbsorbLing",  cmd);
            return result;
        }
    }
}
