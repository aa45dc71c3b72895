/*
 * Chooses the job for an npc's absorb-gong behaviour. Check asks CommandMgr.FindCommandAtThing,
 * with the npc passed as both arguments, for each of a fixed list of command names in turn. The
 * first command found is wrapped in a JobAbsorbGong job. When no name yields a command, Check
 * returns null.
 */
namespace ObnoVo
{
    //吸收功
    public class BehaviourAbsorbGong : BehaviourBase
    {
        public BehaviourAbsorbGong(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        /// <summary>
        /// seachr and tryfind are not read here; every lookup passes the npc itself rather than a
        /// search range.
        /// </summary>
        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            Command cmd = null;

            // cmd starts null, so this first lookup always runs. Each later line runs only while
            // nothing has been found: if both AbsorbGong_9 and Healing_Damage exist, AbsorbGong_9
            // wins and Healing_Damage is never queried.
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_9", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("BuildBody", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("SeachSoul", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("MakePuppet", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_16", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("Healing_Damage", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("Healing_Physique", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("Healing_Intelligence", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("Healing_Charisma", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("Healing_Perception", npc, npc);
            // AbsorbGong_8 is tried before 1 to 7, and 9 and 16 sit near the top, so the numeric
            // suffix is not the priority; moving any line changes which job is picked.
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_8", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_1", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_2", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_3", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_4", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_5", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_6", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_7", npc, npc);

            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_10", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_11", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_12", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_13", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_14", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("AbsorbGong_15", npc, npc);
            if (cmd == null) cmd = CommandMgr.Instance.FindCommandAtThing("MakeSoulCrystal", npc, npc);

            // No listed command exists, so result is still null here.
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobAbsorbGong",  cmd);
            return result;
        }
    }
}
