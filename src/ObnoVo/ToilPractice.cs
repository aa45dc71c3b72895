/*
 * Each frame adds ground ling times 0.01 times the absorb speed per second to practice, counting
 * negative ling as 0. It also restores Rest at 0.3 per second and completes after 120 seconds.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Cultivation in meditation: draws ling from the ground into the practice, and rests the body.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilPractice : ToilBase
	{
		public ToilPractice()
		{
		}

		public override string ToilAnimation
		{
			get { return "dazuo"; }
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// Example: ling 50 and speed 1 give 0.5 per second, 60 over the full session.
			float ling = Mathf.Max(0f, npc.map.GetLing(npc.Key)) * 0.01f * npc.GetProperty("LingAbsorbSpeed") * dt;
			npc.PropertyMgr.Practice.AddPractice(ling);
			npc.Needs.AddNeedValue(g_emNeedType.Rest, 0.3f * dt);
			SetProgress(unit.keeptime / 120f);
			if (unit.keeptime >= 120f)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		public override string GetDesc()
		{
			return TFMgr.Get("修炼");
		}

		public override string GetToilKey()
		{
			return "practice";
		}
	}
}
