/*
 * Registers a death handler when constructed; when a Wisdom-race npc with relation data dies, each
 * valid, living npc in its relationship lists gets a RelationDeath mood naming it. Destroy
 * unregisters the same handler.
 */
namespace ObnoVo
{
    /// <summary>
    /// 人物事件的处理：有人死去时，与其有关系的人得到心情
    /// </summary>
    public class NpcEvent
    {
        public NpcEvent()
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.NpcDeath, OnNpcDeath);
        }

        private void OnNpcDeath(Thing thing, object[] objs)
        {
            Npc dead = thing as Npc;
            if (dead == null || dead.Race.RaceType != g_emNpcRaceType.Wisdom || dead.PropertyMgr.RelationData == null)
                return;
            foreach (var kv in dead.PropertyMgr.RelationData.m_mapRelationShips)
            {
                // An npc found in several relationship lists gets AddMood once per list it appears
                // in.
                foreach (Npc npc in kv.Value)
                {
                    if (npc != null && npc.IsValid && !npc.IsDeath)
                    {
                        npc.AddMood("RelationDeath", dead.GetName());
                    }
                }
            }
        }

        public void Destroy()
        {
            EventMgr.Instance.RemoveEvent(g_emEvent.NpcDeath, OnNpcDeath);
        }
    }
}
