/*
 * Turns a GetFun command attached to the npc into a fun job chosen by npc.Fun.GetFun, linking the
 * job and the command to each other.
 */
namespace ObnoVo
{
    //获得情绪
    public class BehaviourGetFun : BehaviourBase
    {
        public BehaviourGetFun(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;

            Command cmd = CommandMgr.Instance.FindCommandAtThing("GetFun", npc, npc);
            if (cmd == null)
            {
                return result;
            }

            FunBase fun;
            // WorkParam0 is truncated to an int level. Any health state other than Normal forces
            // level 3, and a level of 3 or more passes true to GetFun. For example, WorkParam0 of
            // 2.7 on a healthy npc gives level 2 and false.
            int level = (int)cmd.WorkParam0;
            if (npc.HealthState != g_emNpcHealthState.Normal) level = 3;
            result = npc.Fun.GetFun(out fun, level >= 3 ? true : false);
            if (result != null)
            {
                // fun is read only when GetFun returned a job.
                result.CMD = cmd;
                cmd.WorkParam1 = fun.ID;
            }
            return result;
        }
    }
}
