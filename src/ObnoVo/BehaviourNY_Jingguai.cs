/*
 * Keeps a linked New Year creature following its lead. It reads the SysNewYearLink modifier, takes
 * the linked npc and makes a JobFaceIdle toward it. Without the modifier or a linked npc, no job
 * is made.
 */
using ObnoVo.Modifier;

namespace ObnoVo
{
    //新年精怪
    public class BehaviourNY_Jingguai : BehaviourBase
    {
        public BehaviourNY_Jingguai(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            // Follows the one it is linked to, keeping the line together.
            Modifier_Link m = npc.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;
            if (m == null)
            {
                return null;
            }
            Npc lead = m.GetLink();
            if (lead == null)
            {
                return null;
            }
            // No command is passed, so the job is built from the lead npc alone.
            return JobMgr.Instance.CreateJob("JobFaceIdle", null, lead, 1f, TFMgr.Get("跟随"));
        }
    }
}
