/*
 * Feeds the worker's hand item to another npc. The worker faces him, then waits three seconds. On
 * leaving, one unit is used only if feeding finished and EatItem accepted it. Whatever is still in
 * hand with free units goes back to the bag, even after an interrupted feed.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Feeds what is in the worker's hand to someone who cannot eat by himself.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilFeed : ToilBase
	{
		[JsonProperty]
		private int himid;
		private Npc him;

		public ToilFeed()
		{
		}

		public ToilFeed(Npc h)
		{
			him = h;
			himid = h.ID;
		}

		public override string ToilAnimation
		{
			get { return "gain"; }
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			him = ThingMgr.Instance.FindThingByID(himid) as Npc;
		}

		protected override bool OnCheckCondition()
		{
			// Requires something in hand as well as a living, valid target.
			return him != null && him.IsValid && !him.IsCorpse && npc.ItemInHand != null;
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			if (npc.view != null)
			{
				npc.view.Face2Pos(him.ViewPos, true);
			}
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			SetProgress(unit.keeptime / 3f);
			if (unit.keeptime >= 3f)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			ItemThing item = npc.ItemInHand;
			if (m_bDid && item != null && him.EatItem(item))
			{
				item.SubCount(1);
			}
			// Runs whether or not the feed succeeded.
			if (npc.ItemInHand != null && npc.ItemInHand.IsValid && npc.ItemInHand.FreeCount > 0)
			{
				npc.MoveItemInHand2Bag();
			}
		}

		public override string GetDesc()
		{
			return string.Format(TFMgr.Get("喂食:{0}"), him.GetName());
		}
	}
}
