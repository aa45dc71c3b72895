/*
 * Chains holders together through their SysNewYearLink modifiers. Link stores the ID of the next
 * NPC and Follow the ID of the NPC that points here, and GetLastLink walks Link from the holder to
 * the end of the chain.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Link : ModifierBase
    {
        [JsonProperty] public int Link;

        [JsonProperty] public int Follow;

        /// <summary>
        /// Returns null and clears Link when the stored ID no longer resolves to a valid, present,
        /// living NPC, so the chain is cut at that point.
        /// </summary>
        public Npc GetLink()
        {
            Npc npc = ThingMgr.Instance.FindThingByID(Link) as Npc;
            if (npc == null || !npc.IsValid || !npc.AtG || npc.IsDeath)
            {
                Link = 0;
                return null;
            }

            return npc;
        }

        public void SetLink(Npc npc)
        {
            if (npc == null || !npc.IsValid || !npc.AtG || npc.IsDeath)
                return;
            
            Link = npc.ID;
            Modifier_Link m = npc.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;
            // Writes the back reference into the target's own SysNewYearLink modifier, so the
            // target must already carry one.
            m.Follow = Mgr.me.ID;
        }

        public Npc GetLastLink()
        {
            Npc npc = Mgr.me;

            if (this.Link <= 0)
            {
                return npc;
            }

            Npc lin = GetLink();

            if (lin == null)
            {
                return npc;
            }

            Npc last = lin;
            Modifier_Link m = lin.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;

            while(m != null && m.GetLink() != null)
            {
                last = m.GetLink();
                m = last.PropertyMgr.FindModifier("SysNewYearLink") as Modifier_Link;
            }

            // If the last NPC has a SysNewYearLink modifier, the result is that modifier's holder;
            // otherwise it is last itself.
            return m == null ? last : m.Mgr.me;
        }

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
        }
    }
}
