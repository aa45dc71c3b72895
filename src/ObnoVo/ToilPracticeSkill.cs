/*
 * Adds tree experience at half of kind per second for 60 seconds; kind 1 plays the sitting
 * animation and any other value the casting one.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Practises arts: insight (tree experience) grows while it lasts; kind picks the exercise.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilPracticeSkill : ToilBase
	{
		[JsonProperty]
		private int kind;

		public ToilPracticeSkill()
		{
		}

		public ToilPracticeSkill(int k)
		{
			kind = k;
		}

		public override string ToilAnimation
		{
			get { return kind == 1 ? "dazuo" : "chuangong1"; }
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// Example: kind 2 gives 1 per second, 60 in all; kind 0 gives none.
			npc.PropertyMgr.Practice.AddTreeExp(0.5f * kind * dt);
			SetProgress(unit.keeptime / 60f);
			if (unit.keeptime >= 60f)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		public override string GetDesc()
		{
			return TFMgr.Get("参悟");
		}

		public override string GetToilKey()
		{
			return "practice";
		}
	}
}
