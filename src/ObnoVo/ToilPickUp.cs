/*
 * Picks up part of an item stack into the npc's hand, and into its bag if asked, then plays a
 * fixed 0.2 second pick-up. The split and pick happen at once on entry; the steps only run the
 * timer. The item itself is saved by ID through nP1.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    ///<summary>
    ///把东西拾取到NPC身上
    ///</summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilPickUp : ToilBase
    {
        /// <summary>
        /// A count of 0 means the whole free count when the toil is built.
        /// </summary>
        [JsonProperty]
        int pickcount = 0;
        /// <summary>
        /// Extra units to take on entry if there are enough; the amount is clamped to what is free
        /// then.
        /// </summary>
        [JsonProperty]
        int trypick = 0;
        [JsonProperty]
        bool bag;
        /// <summary>
        /// Not serialized; restored from nP1 in OnAfterLoad, with an error logged if it is gone.
        /// </summary>
        ItemThing item;
        [JsonProperty]
        bool ccmd;

        public ToilPickUp()
        {
        }

        public ToilPickUp(ItemThing _item, int count = 0, int trymore = 0, bool tobag = false, bool notsplitcmd = false)
        {
            pickcount = count;
            if (pickcount == 0)
                pickcount = _item.FreeCount;
            item = _item;
            trypick = trymore;
            ccmd = notsplitcmd;
            bag = tobag;
        }

        public override string ToilAnimation
        {
            get
            {
                if (item != null && item.AtG)
                    return "gain";
                return null;
            }
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (item != null)
                data.nP1 = item.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            item = ThingMgr.Instance.FindThingByID(data.nP1) as ItemThing;
            if (item == null)
                KLog.Err("ToilPickUp OnAfterLoad");
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.view.Face2Pos(item.ViewPos);
            if (trypick > 0)
            {
                // Clamps the extra to what is free. With FreeCount 10, pickcount 6 and trypick 5,
                // trypick becomes 4 and pickcount 10.
                if (item.FreeCount - pickcount < trypick)
                    trypick = item.FreeCount - pickcount;
                pickcount += trypick;
            }
            // The second argument of Split is the inverse of the notsplitcmd flag.
            ItemThing v = item.Split(pickcount, !ccmd);
            GetActor().PickItem(v);
            if (bag) GetActor().MoveItemInHand2Bag();
        }

        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Progress runs from 0 to 1 over a fixed 0.2 seconds.
            SetProgress(unit.keeptime / 0.2f);
            if (unit.keeptime >= 0.2f)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        public override string GetDesc()
        {
            return TFMgr.Get("拾取");
        }
    }
}
