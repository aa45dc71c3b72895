/*
 * When this modifier leaves a holder that is not a player thing, it sets FLAG_ANIMAL_LEAVEMAP to 1
 * on that holder; entering and stepping do nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_GodMonster : ModifierBase
    {
        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
            if (!Mgr.me.IsPlayerThing)
            {
                Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_ANIMAL_LEAVEMAP, 1);
            }
        }

        protected override void OnStep(float dt)
        {
        }
    }
}
