/*
 * Finishes on its first step. It puts down up to count units from the hand, limited to the free
 * units. The target decides where they go: a building takes them into its bag, any other target
 * gets them dropped on its grid, and with no target they are dropped at the worker's grid. Finally
 * it clears the worker's carry flag.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Puts what is in hand down: on the ground nearby, onto a storage grid, or into a building.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilPutDown : ToilBase
	{
		[JsonProperty]
		private int count;
		[JsonProperty]
		private int targetid;
		private Thing target;
		private ThingsBag.GetingData getdata;

		public ToilPutDown()
		{
		}

		public ToilPutDown(int c, Thing t = null, ThingsBag.GetingData data = null)
		{
			count = c;
			target = t;
			targetid = t == null ? 0 : t.ID;
			getdata = data;
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			if (targetid > 0)
			{
				target = ThingMgr.Instance.FindThingByID(targetid);
			}
		}

		protected override bool OnCheckCondition()
		{
			// With no target set, the condition always holds.
			return targetid == 0 || (target != null && target.IsValid);
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// Set first so the toil also ends when the hand is empty, without being marked done.
			unit.IsFinished = true;
			ItemThing item = npc.ItemInHand;
			if (item == null)
			{
				return;
			}
			if (count > item.FreeCount)
			{
				count = item.FreeCount;
			}
			item = npc.PutDownItem(count);
			if (target != null && target.ThingType == g_emThingType.Building)
			{
				// Goes through ThingsBag.AddItem, so the units can fill that building's beg
				// requests.
				target.Bag.AddItem(item);
			}
			else if (target != null)
			{
				npc.map.DropItem(item, target.Key, false, true, true);
			}
			else
			{
				npc.map.DropItem(item, npc.Key, true, true, true);
			}
			npc.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.None);
			m_bDid = true;
		}

		public override string GetDesc()
		{
			return TFMgr.Get("放下");
		}
	}
}
