/*
 * While attached, drops an Item_Shit item at intervals, with the holder named as its author, on
 * the holder's grid of its map; the timer t is saved with the modifier.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObnoVo.Modifier
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Item_Laxative : ModifierBase
    {
        [JsonProperty] private float t;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
        }

        protected override void OnStep(float dt)
        {
            t += dt;
            // The threshold is rolled again between 30 and 150 on every step, so each drop comes
            // at a random moment rather than on a fixed interval.
            if (t >= World.RandomRange(30, 150))
            {
                t = 0;
                ItemThing shit = ThingMgr.Instance.AddItemThing(0, "Item_Shit", Mgr.me.map);
                shit.Author = Mgr.me.GetName();
                Mgr.me.map.DropItem(shit, Mgr.me.Key);
            }
        }
    }
}
