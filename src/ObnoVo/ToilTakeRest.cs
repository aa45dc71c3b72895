using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Sleeps until rested. The injured (hurt) lie in bed awake instead, so their MoveToBed order
	/// stays until they are well again; its removal ends their job.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilTakeRest : ToilBase
	{
		[JsonProperty]
		private bool hurt;

		public ToilTakeRest()
		{
		}

		public ToilTakeRest(bool h)
		{
			hurt = h;
		}

		public override string ToilAnimation
		{
			get
			{
				if (npc.CheckHealthState(g_emNpcHealthState.Downed) || npc.CheckHealthState(g_emNpcHealthState.Coma))
					return "Down";
				return "Sleep";
			}
		}

		protected override bool OnCheckCondition()
		{
			return npc.IsValid && !npc.IsDeath;
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			npc.IsSleeping = !hurt;
			// A full night (about a third of a 600 second day) restores rest from empty.
			float rest = npc.Needs.AddNeedValue(g_emNeedType.Rest, 0.5f * dt);
			SetProgress(rest / 100f);
			bool done = rest >= 100f;
			if (hurt)
			{
				done = done && npc.CanDoAction && npc.CheckCommandSingle("MoveToBed", false) == null;
			}
			if (done)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			npc.IsSleeping = false;
		}

		public override string GetDesc()
		{
			return TFMgr.Get("休息");
		}

		public override string GetToilKey()
		{
			return "sleep";
		}
	}
}
