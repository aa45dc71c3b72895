/*
 * Has an NPC eat or drink an item over a short timed wait. The item comes from the constructor,
 * from the NPC's hand or, failing both, from a water or mud item added to the bag. On success one
 * unit is consumed; otherwise the held item is dropped onto the map. The item is saved by ID and
 * resolved after load.
 */
using UnityEngine;
using ObnoVo;
using ObnoVo.SaveLoad;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// 食用一个道具抽
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilEatItem : ToilBase
	{
		private ItemThing item;
		[JsonProperty]
		private bool notfood;
		[JsonProperty]
		private bool drink;
		[JsonProperty]
		private bool clear;
		
        public ToilEatItem()
        {
        }
        public ToilEatItem(ItemThing t= null, bool d=false, bool c=false)
        {
            item = t;
			drink = d;
			clear = c;
        }

		public override string ToilAnimation
		{
			get
			{
				if (this.drink) return "Drink";
				return null;
			}
		}
        protected override void OnGetSaveData(SL_Toil data)
        {
			if (item != null) data.nP1 = item.ID;
		}
        protected override void OnAfterLoad(SL_Toil data)
        {
			item = ThingMgr.Instance.FindThingByID(data.nP1) as ItemThing;
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
            if (item == null)
            {
				item = this.npc.ItemInHand;
			}
			if (item == null)
			{
				if (this.drink)
				{
					// clear picks clean water; otherwise the NPC drinks dirty water.
					item = this.npc.Bag.AddItem(!this.clear ? "Item_DirtyWater" : "Item_Water", 1);
					this.npc.PickItem(item, false);
				}
				else
				{
					Debug.Log(TFMgr.Get("老子好饿，只能吃土了！"));
					item = npc.Bag.AddItem("Item_GuanyinMud", 1);
					this.npc.PickItem(item, false);
					this.npc.PlayAnimation("EatSmall", true);
					// The help and achievement apply only to a player's own NPC that is not a
					// visitor.
					if(npc.IsPlayerThing && !this.npc.IsVistor)
					{
						UILogicMgr.Instance.ShowMiniHelp(0x19, true);
						//修仙submit
						GameWatch.Instance.Achievement.UnLockAchievement(2021);
						GameWatch.Instance.BuryingPoint(BuryingPointType.Eat, 2);
					}
				}
			}else if (item.TagData.CheckTag("BowlFood") > 0)
			{
				// These calls run after the base class has started ToilAnimation, so they replace
				// the Drink animation.
				this.npc.PlayAnimation("Eat", true);
			}
			else
			{
				this.npc.PlayAnimation("EatSmall", true);
			}
		}
        protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// BowlFood items take 15 seconds and others 1.5; for example, keeptime 3 on a bowl
			// gives progress 0.2.
			float m_iNeedTime = (item.TagData.CheckTag("BowlFood") <= 0) ? 1.5f : 15f;
			SetProgress(unit.keeptime / m_iNeedTime);
			if (unit.keeptime >= m_iNeedTime)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // EatItem must also return true for a unit to be used; otherwise the hand item is put
            // down and dropped at the NPC's cell.
            if (m_bDid && npc.EatItem(item))
            {
				item.SubCount(1);
			}
			else
			{
				ItemThing itd = this.npc.PutDownItem(0);
				this.npc.map.DropItem(itd, this.npc.Key, true, true, false, false, 0f);
			}
			// Any units left are moved from the hand back to the bag.
			if (this.item.FreeCount > 0)
			{
				this.npc.MoveItemInHand2Bag();
			}
			npc.JumpOutFromBuilding(false);

		}

		public override string GetToilKey()
        {
			if (drink) return "drink";
			return "eat";
        }

        protected override void OnNpcStoryTrigger()
        {
			if (drink) NpcMgr.Instance.TriggerNpcStory("Drink", this.npc, null, this.item.GetName(), false, false);
			else NpcMgr.Instance.TriggerNpcStory("Eat", this.npc, null, this.item.GetName(), false, false);
		}
        public override string GetDesc()
		{
            return string.Format(TFMgr.Get("享用:{0}"), this.item.GetName());
		}
	}
}
