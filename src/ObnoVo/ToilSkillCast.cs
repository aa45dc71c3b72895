/*
 * Runs one cast of the skill queued in the fight body's WaitCast. On entry it takes the queued
 * cast, resolves its target and pays the ling cost up front. Stepping waits out the cast time,
 * then strikes by melee, missile or direct damage and clears WaitCast. None of its fields are
 * serialized.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using ObnoVo.Fight;

namespace ObnoVo
{
	/// <summary>
	/// Casts the fight body's waiting skill: sings for its cast time, pays its ling, then strikes.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilSkillCast : ToilBase
	{
		private SkillCastData cast;
		private Thing target;
		private int targetkey;

		public ToilSkillCast()
		{
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			cast = npc.FightBody.WaitCast;
			if (cast == null)
			{
				unit.IsFinished = true;
				return;
			}
			target = npc.FightBody.GetSkillCastTarget(cast, out targetkey);
			FightSkillDef def = FightMgr.Instance.GetSkillDef(cast.Skill);
			// A missing skill def, or too little ling, drops the queued cast without paying
			// anything.
			if (def == null || npc.LingV < def.LingCost)
			{
				npc.FightBody.WaitCast = null;
				unit.IsFinished = true;
				return;
			}
			// Ling is spent here, before the cast time runs, and nothing in this class gives it
			// back.
			npc.AddLing(-def.LingCost);
			npc.PlayAnimation(def.NormalAtk > 0 ? "kszdpugong4" : "chuangong1", true);
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			float t = FightMgr.Instance.GetSkillCastTime(cast.Skill, npc);
			// A cast time of zero or less shows full progress and strikes on the first step.
			SetProgress(t > 0 ? unit.keeptime / t : 1f);
			if (unit.keeptime < t)
			{
				return;
			}
			FightSkillDef def = FightMgr.Instance.GetSkillDef(cast.Skill);
			npc.FightBody.OnSkillCast(cast.Skill);
			// The target was resolved once on entry. If it is gone or has no fight body,
			// OnSkillCast has still run and WaitCast is still cleared, but no damage is dealt.
			if (target != null && target.FightBody != null)
			{
				// NormalAtk is checked before shape, so a normal attack always resolves as melee,
				// even when its shape is Missile.
				if (def.NormalAtk > 0)
				{
					FightMgr.Instance.MeleeDamage(target.FightBody, npc, def);
				}
				else if (def.Shape == g_emSkillShape.Missile)
				{
					FightMgr.Instance.MissileMgr.AddMissile(def, npc, target.FightBody);
				}
				else
				{
					FightMgr.Instance.SkillDamageApply(target.FightBody, npc, def);
				}
			}
			npc.FightBody.WaitCast = null;
			unit.IsFinished = true;
			m_bDid = true;
		}

		public override string GetDesc()
		{
			return TFMgr.Get("施法");
		}
	}
}
