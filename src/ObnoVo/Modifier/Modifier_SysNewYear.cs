/*
 * Every 6 seconds while attached, plays an effect at the holder's position for 5 seconds. The dd
 * timer has no JsonProperty, so a loaded modifier starts it again from zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_SysNewYear : ModifierBase
    {
        float dd;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            dd += dt;
            if(dd >= 6)
            {
                EffectPool.Instance.GetEffect(100005, Mgr.me.Pos, 5f, false);
                dd = 0;
            }
        }
    }
}
