/*
 * Searches a plant: it works for a time set by the plant's DropWork and the worker's cutting
 * speed. If finished, it has the plant drop its contents and then removes the plant. Only plantid
 * is serialized, and the plant reference is rebuilt from it after load.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Searches an object-kind plant, turning out whatever it holds, and clears it away.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilSeach : ToilBase
	{
		[JsonProperty]
		private int plantid;
		private PlantThing plant;

		public ToilSeach()
		{
		}

		public ToilSeach(PlantThing p)
		{
			plant = p;
			plantid = p.ID;
		}

		public override string ToilAnimation
		{
			get { return "gain"; }
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			// If the id no longer finds a PlantThing, plant stays null and OnCheckCondition then
			// fails the toil.
			plant = ThingMgr.Instance.FindThingByID(plantid) as PlantThing;
		}

		protected override bool OnCheckCondition()
		{
			return plant != null && plant.IsValid;
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// DropWork 10 with efficiency 2 and CuttingSpeed 1 gives 5 s. A DropWork of 0 would
			// give 0, so the 1 s floor sets the shortest search.
			float num = Mathf.Max(1f, plant.def.Harvest.DropWork / (npc.GetWorkEfficiency(Job) * npc.GetProperty("CuttingSpeed")));
			SetProgress(unit.keeptime / num);
			if (unit.keeptime >= num)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			if (m_bDid)
			{
				// The drop multiplier is 1 plus the current event driver's DropAddp, so a DropAddp
				// of 0.5 gives 1.5. The drop happens before CutRemove takes the plant away.
				plant.DoDrop(npc, true, 1f + GameEventMgr.Instance.GetCurDriver().DropAddp);
				plant.CutRemove();
			}
		}

		public override string GetDesc()
		{
			return string.Format(TFMgr.Get("搜索:{0}"), plant.GetName());
		}
	}
}
