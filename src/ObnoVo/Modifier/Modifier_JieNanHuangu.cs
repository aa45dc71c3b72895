/*
 * Every 300 seconds, deals JieNanHuangu damage between 0.1 and 0.5 to a random bone part of the
 * holder; a step where no bone part comes back deals no damage.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_JieNanHuangu : ModifierBase
    {
         /// <summary>
         /// The large start value makes the first step deal damage at once. Because t is saved, it
         /// keeps its progress across loads.
         /// </summary>
         [JsonProperty]float t = 999999;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            t += dt;
            
            if (t >= 300)
            {
                t = 0;
                NpcBodyData.NpcBodyPart part = Mgr.me.PropertyMgr.BodyData.RandomPart(g_emBodyPartKind.Bone);
                if(part != null)
                {
                    Mgr.me.PropertyMgr.BodyData.AddDamage(part, "JieNanHuangu", World.RandomRange(0.1f, 0.5f));
                }
            }
        }
    }
}
