/*
 * Adds no behaviour on enter, leave or step; ModifierDef._Base names this class as its default
 * ClassName.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Normal : ModifierBase
    {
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
