/*
 * Runs one of two paths, chosen by the current neck's kind. For a thunder or god neck, entering
 * creates a single tribulation cloud and saves its ID, so entering again does not make another.
 * The cloud charges for 60 seconds, then the toil waits until it is gone, and it counts as done
 * only if the npc is still alive and valid. Any other kind just lasts 30 seconds; a golden-core
 * neck also recomputes gold each frame. On leaving after success, BrokenNeck is called, and the
 * gold is stored only for a golden-core neck that raised DaoHang.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using ObnoVo.Fight;

namespace ObnoVo
{
	/// <summary>
	/// Breaks through the bottleneck. A golden-core neck condenses the core (gold rises to the
	/// chosen place's value); a thunder or god neck calls a tribulation cloud, which charges for
	/// waitcloudMax seconds and then strikes until spent; surviving it is the breakthrough.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilBrokenNeck : ToilBase
	{
		/// <summary>
		/// Last computed gold value, saved so OnLeaveToil can still use it after a load.
		/// </summary>
		[JsonProperty]
		public float gold;
		[JsonProperty]
		public float waitcloud;
		[JsonProperty]
		public float waitcloudMax;
		[JsonProperty]
		private int cloudid;

		public ToilBrokenNeck()
		{
		}

		public override string ToilAnimation
		{
			get { return "dazuo"; }
		}

		private g_emGongBottleNeckType Kind
		{
			get { return npc.PropertyMgr.Practice.CurNeck.Kind; }
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			if ((Kind == g_emGongBottleNeckType.Thunder || Kind == g_emGongBottleNeckType.God) && cloudid == 0)
			{
				ItemThing item = ItemRandomMachine.CreateJieCloud();
				FabaoBase cloud = FightMgr.Instance.FabaoMgr.CreateJieCloud(item, npc);
				cloudid = cloud.ID;
				npc.PropertyMgr.Practice.JieCloudID = cloud.ID;
				waitcloudMax = waitcloud = 60f;
			}
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			if (cloudid > 0)
			{
				FabaoBase cloud = FightMgr.Instance.FabaoMgr.GetFaBao(cloudid);
				if (waitcloud > 0)
				{
					waitcloud -= dt;
					if (cloud != null)
					{
						cloud.SetJieCloudProgress(1f - waitcloud / waitcloudMax);
						if (waitcloud <= 0)
						{
							cloud.BeginJieCloud();
						}
					}
					SetProgress(1f - waitcloud / waitcloudMax);
					return;
				}
				// After charging, the toil ends only once the cloud is missing or no longer valid.
				if (cloud == null || !cloud.IsVaild)
				{
					unit.IsFinished = true;
					m_bDid = npc.IsValid && !npc.IsDeath;
				}
				return;
			}
			if (Kind == g_emGongBottleNeckType.Gold)
			{
				NpcPractice p = npc.PropertyMgr.Practice;
				// The last factor ramps up over the first 30 seconds, so at 15 seconds gold is
				// half its full value.
				gold = p.GoldEffectSpeed(npc.Key) * (npc.MaxLing / p.BaseAbsorbEffectGold()) * Mathf.Min(1f, unit.keeptime / 30f);
			}
			SetProgress(unit.keeptime / 30f);
			if (unit.keeptime >= 30f)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			if (m_bDid)
			{
				NpcPractice p = npc.PropertyMgr.Practice;
				// Kind and DaoHang are read before BrokenNeck, so the check compares against the
				// values from before the call.
				bool core = Kind == g_emGongBottleNeckType.Gold;
				int daohang = p.DaoHang;
				p.BrokenNeck(false);
				if (core && p.DaoHang > daohang)
				{
					p.GoldLing = gold;
					p.GoldLevel = (int)GameDefine.GetValueByMap(GameDefine.GoldDanLevel, gold);
				}
			}
		}

		public override string GetDesc()
		{
			return TFMgr.Get("突破");
		}

		public override string GetToilKey()
		{
			return "practice";
		}
	}
}
