/*
 * Butchers a target Npc. The worker faces it on entry and works for a time set by its own
 * efficiency. If finished, the target runs DoSlaughter with the worker. Only targetid is saved,
 * and the Npc reference is rebuilt from it after load.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Butchers a corpse into its race's slaughter items.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilSlaughter : ToilBase
	{
		[JsonProperty]
		private int targetid;
		private Npc target;

		public ToilSlaughter()
		{
		}

		public ToilSlaughter(Npc t)
		{
			target = t;
			targetid = t.ID;
		}

		public override string ToilAnimation
		{
			get { return "CutStone"; }
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			// An id that no longer finds an Npc leaves target null, and OnCheckCondition then
			// fails.
			target = ThingMgr.Instance.FindThingByID(targetid) as Npc;
		}

		protected override bool OnCheckCondition()
		{
			return target != null && target.IsValid;
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			if (npc.view != null)
			{
				npc.view.Face2Pos(target.ViewPos, true);
			}
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// This evaluates as (5 / efficiency) × 4, that is 20 / efficiency; efficiency 2 gives
			// 10 s.
			float num = 5f / npc.GetWorkEfficiency(Job) * 4f;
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
				// Runs only when the work finished; leaving early does nothing to the target.
				target.DoSlaughter(npc);
			}
		}

		public override string GetDesc()
		{
			return string.Format(TFMgr.Get("屠宰:{0}"), target.GetName());
		}

		public override string GetToilKey()
		{
			return "slaughter";
		}
	}
}
