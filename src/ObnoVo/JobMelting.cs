/*
 * Melts an item down into spirit stones. The worker locks all free units of the item, walks to it
 * and works 3 seconds; on completion OnLeaveJob removes the item and drops stones on its grid.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMelting : JobBase
    {
        public JobMelting()
        {
        }

        protected override void OnInit(params object[] objs)
        {
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> TB_List = new List<ToilBase>();

            // The command's owner thing is expected to be an ItemThing.
            ItemThing Item = CMD.OwnerThing as ItemThing;

            TB_List.Add(new ToilLockThing(Item, Item.FreeCount));
            TB_List.Add(ToilGoto.GotoThing(Item, g_emPathEndMode.Touch));
            TB_List.Add(new ToilIdle(3f, false, TFMgr.Get("熔炼中"), "chuangong1"));

            return TB_List;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                UILogicMgr.Instance.ShowMiniHelp(34, true);
                ItemThing Item = CMD.OwnerThing as ItemThing;

                // Melting a FightFabao item of rate 12 or more unlocks an achievement.
                if (Item.def.Item.Lable == g_emItemLable.FightFabao && Item.Rate >= 12)
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2003);
                }

                // The grid is saved before the item is picked up and removed, so the stones land
                // where it lay.
                int key = Item.Key;

                Item.PickUp();
                int LingV = 0;
                // Gives one stone per full 500 LingV, plus rate squared for a FaBao; LingV 1200 at
                // rate 3 gives 2 + 9 = 11.
                LingV = Mathf.FloorToInt(Item.LingV / 500f);

                if (Item.IsFaBao)
                {
                    LingV += Item.Rate * Item.Rate;
                }

                ThingMgr.Instance.RemoveThing(Item);

                // Nothing is dropped when the sum is 0.
                if (LingV > 0)
                {
                    Worker.map.DropItems("Item_LingStone", null, LingV, key, true);
                }

                if (CMD != null)
                {
                    CMD.FinishCommand();
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
