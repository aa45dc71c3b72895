/*
 * Equips the chosen item after one second, and counts as done only if equipping succeeds.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilEquipItem : ToilBase
	{
		[JsonProperty]
		private int itemid;
		private ItemThing item;

		public ToilEquipItem()
		{
		}

		public ToilEquipItem(ItemThing t)
		{
			item = t;
			itemid = t.ID;
		}

		public override string ToilAnimation
		{
			get { return "gain"; }
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			// Null when the ID is gone, and the condition check then fails.
			item = ThingMgr.Instance.FindThingByID(itemid) as ItemThing;
		}

		protected override bool OnCheckCondition()
		{
			return item != null && item.IsValid;
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// Since the toil lasts one second, keeptime is itself the progress.
			SetProgress(unit.keeptime);
			if (unit.keeptime >= 1f)
			{
				unit.IsFinished = true;
				m_bDid = npc.EquipItem(item);
			}
		}

		public override string GetDesc()
		{
			return string.Format(TFMgr.Get("装备:{0}"), item.GetName());
		}
	}
}
