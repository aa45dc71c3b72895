/*
 * Raises the Fun need for up to 30 seconds, scaled down by the npc's tiredness of this pastime,
 * whose key is built from its ID. It ends early once the need value returned reaches 100.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Enjoys a pastime: fun rises while it lasts, less the more tired of it the npc already is.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilGetFun : ToilBase
	{
		[JsonProperty]
		private int funid;
		[JsonProperty]
		private g_emFunLookSkyType looktype;
		private FunBase fun;

		public ToilGetFun()
		{
		}

		public ToilGetFun(FunBase f)
		{
			fun = f;
			funid = f.ID;
		}

		public ToilGetFun(FunBase f, g_emFunLookSkyType type) : this(f)
		{
			looktype = type;
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			fun = npc.Fun.GetFunBase(funid);
		}

		private string TiredKey
		{
			get { return "Fun" + funid; }
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			float tired = npc.Fun.GetTired(TiredKey);
			// Example: tiredness 3 gives a factor of 0.7, so 0.28 per second; tiredness 9 or more
			// hits the floor of 0.1.
			float v = npc.Needs.AddNeedValue(g_emNeedType.Fun, 0.4f * dt * Mathf.Max(0.1f, 1f - 0.1f * tired));
			SetProgress(unit.keeptime / 30f);
			if (unit.keeptime >= 30f || v >= 100f)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			// A full 30-second session adds 1 tiredness; shorter ones add a fraction.
			npc.Fun.AddTired(TiredKey, unit.keeptime / 30f);
		}

		public override string GetToilKey()
		{
			return "fun";
		}

		public override string GetDesc()
		{
			return TFMgr.Get("娱乐");
		}
	}
}
