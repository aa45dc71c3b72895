/*
 * Single-step toil that moves the item in the npc's hand into its bag, then finishes at once as
 * done.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilMoveItemToBag : ToilBase
    {
        public ToilMoveItemToBag()
        {

        }

        public ToilMoveItemToBag(BuildingThing _building)
        {

        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.MoveItemInHand2Bag();

            unit.IsFinished = true;
            m_bDid = true;
        }
    }
}
