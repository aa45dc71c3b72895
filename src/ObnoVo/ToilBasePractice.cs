/*
 * Builds the worker's foundation each frame at a quarter of its work efficiency per second, and
 * completes after 30 seconds for free practice or 60 otherwise.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Body training: builds up the foundation (ZhuJi) while it lasts.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilBasePractice : ToilBase
	{
		[JsonProperty]
		private bool freepractice;

		public ToilBasePractice()
		{
		}

		public ToilBasePractice(bool free)
		{
			freepractice = free;
		}

		public override string ToilAnimation
		{
			get { return "dazuo"; }
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// Example: efficiency 1 over a full 60-second session adds 15.
			npc.PropertyMgr.Practice.AddZhuJi(npc.GetWorkEfficiency(Job) * 0.25f * dt);
			float len = freepractice ? 30f : 60f;
			SetProgress(unit.keeptime / len);
			if (unit.keeptime >= len)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		public override string GetDesc()
		{
			return TFMgr.Get("练体");
		}

		public override string GetToilKey()
		{
			return "practice";
		}
	}
}
