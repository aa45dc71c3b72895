/*
 * Treats one damage on the patient, the Npc that owns the job's command. After a work time set by
 * the healer's efficiency, and only if the work finished, it raises that damage's Treat factor for
 * a fixed duration. It also gives any elixir in hand to the patient and grants medicine
 * experience. The damage is saved by its ID in nP1 and found again on the patient after load.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Treats one damage: after the work, the wound heals faster for a day, the more so the better
	/// the healer's medicine; an elixir in hand is given as well.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilTreat : ToilBase
	{
		/// <summary>
		/// This is not a JSON field; OnGetSaveData and OnAfterLoad carry it through a save as an
		/// ID.
		/// </summary>
		private NpcBodyData.NpcDamage damage;

		public ToilTreat()
		{
		}

		public ToilTreat(NpcBodyData.NpcDamage d)
		{
			damage = d;
		}

		public override string ToilAnimation
		{
			get { return "gain"; }
		}

		private Npc Patient
		{
			get { return Job.CMD.OwnerThing as Npc; }
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			Npc p = Patient;
			if (p != null)
			{
				// If the patient is gone, damage stays null and OnCheckCondition fails.
				damage = p.PropertyMgr.BodyData.GetDamage(data.nP1);
			}
		}

		protected override void OnGetSaveData(SL_Toil data)
		{
			if (damage != null)
			{
				// A null damage leaves nP1 untouched.
				data.nP1 = damage.ID;
			}
		}

		protected override bool OnCheckCondition()
		{
			return damage != null && damage.IsVaild;
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			// When the healer treats itself, it skips turning to face.
			if (npc.view != null && Patient != npc)
			{
				npc.view.Face2Pos(Patient.ViewPos, true);
			}
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// Efficiency 1 gives 20 s; efficiency 2 gives 10 s.
			float num = 20f / npc.GetWorkEfficiency(Job);
			SetProgress(unit.keeptime / num);
			if (unit.keeptime >= num)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			if (!m_bDid)
			{
				return;
			}
			float skill = npc.PropertyMgr.SkillData.GetSkillEvaluate(g_emNpcSkillType.Medicine).x;
			// A medicine evaluation of 5 gives a factor of 1 + 5 × 0.2 = 2.0. The duration is 600
			// whatever the skill.
			damage.Treat = 1f + skill * 0.2f;
			damage.TreatDuration = 600f;
			ItemThing drug = npc.ItemInHand;
			if (drug != null && drug.def.Item.Elixir != null)
			{
				Patient.PropertyMgr.BodyData.AddElixir(drug.def);
				// One unit of the item is used up for each treatment.
				drug.SubCount(1);
			}
			npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Medicine, 10f);
			Job.DoLoveJob();
		}

		public override string GetDesc()
		{
			return string.Format(TFMgr.Get("治疗:{0}"), Patient.GetName());
		}

		public override string GetToilKey()
		{
			return "treat";
		}
	}
}
