/*
 * On leaving, plays an effect at the holder's view position for 10 seconds, posts a message about
 * the holder through whichever message system is active, and calls the holder's PickUp. While
 * attached, it cuts Duration to 1 once the holder's LingV is 1 or lower.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Jiangling : ModifierBase
    {
        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
            EffectPool.Instance.GetEffect(100003, Mgr.me.ViewPos, 10f, false);
            if (MessageMgr.UseOldMessage)
            {
                MsgMgr.Instance.AddMsg(55, null, Mgr.me.GetName(), Mgr.me.Key);
            }
            else
            {
                MessageMgr.Instance.AddMessage(14, new List<Thing> { Mgr.me }, Mgr.me.GetName(), 1, Mgr.me.Key, 0);
            }
            Mgr.me.PickUp();
        }

        protected override void OnStep(float dt)
        {
            if (Mgr.me.LingV <= 1)
            {
                this.Duration = 1;
            }
        }
    }
}
