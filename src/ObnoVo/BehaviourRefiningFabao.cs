/*
 * Serves two commands on the npc itself, in order. RefiningFabao comes first and needs a free
 * Refining building; with none it returns null, even if PaintCharm is waiting. PaintCharm goes
 * straight to JobPaintCharm.
 */
namespace ObnoVo
{
    //炼宝画符
    public class BehaviourRefiningFabao : BehaviourBase
    {
        public BehaviourRefiningFabao(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("RefiningFabao", npc, npc);
            if (cmd != null)
            {
                // The job refines at a free building tagged Refining, named by WorkParam.
                BuildingThing building = npc.map.Things.FindBuilding(npc, seachr, "Refining", 0, true, true, 0, 9999, null, null, true);
                if (building == null)
                {
                    return null;
                }
                // The building is stored by ID rather than by reference, so the job looks it up
                // again.
                cmd.WorkParam = building.ID;
                return JobMgr.Instance.CreateJob("JobRefiningFabao", cmd);
            }
            cmd = CommandMgr.Instance.FindCommandAtThing("PaintCharm", npc, npc);
            if (cmd != null)
            {
                return JobMgr.Instance.CreateJob("JobPaintCharm", cmd);
            }
            return null;
        }
    }
}
