/*
 * Repairs a building toward its MaxHp at a rate set by work efficiency and construction speed. It
 * completes when health is full. On leaving, building skill grows by the seconds spent, even if
 * the repair was interrupted.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Repairs a building back to full health.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilFixBuilding : ToilBase
	{
		[JsonProperty]
		private int buildingid;
		private BuildingThing building;

		public ToilFixBuilding()
		{
		}

		public ToilFixBuilding(BuildingThing b)
		{
			building = b;
			buildingid = b.ID;
		}

		public override string ToilAnimation
		{
			get { return "CutStone"; }
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			building = ThingMgr.Instance.FindThingByID(buildingid) as BuildingThing;
		}

		protected override bool OnCheckCondition()
		{
			return building != null && building.IsValid;
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			if (npc.view != null)
			{
				npc.view.Face2Pos(building.ViewPos, true);
			}
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// About a fifth of the building's health per second at normal efficiency.
			float num = npc.GetWorkEfficiency(Job) * npc.GetProperty("ConstructionSpeed") * 0.05f;
			// Example: efficiency 1 and speed 1 give 0.05 of MaxHp per second, so a repair from
			// zero takes 20 seconds; health is capped at MaxHp.
			building.Hp = Mathf.Min(building.MaxHp, building.Hp + building.MaxHp * num * dt);
			// Guards against a MaxHp of 0.
			SetProgress(building.MaxHp > 0 ? building.Hp / building.MaxHp : 1f);
			if (building.Hp >= building.MaxHp)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			// Experience equals the seconds worked.
			npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Building, unit.keeptime);
		}

		public override string GetDesc()
		{
			return string.Format(TFMgr.Get("修理:{0}"), building.GetName());
		}

		public override string GetToilKey()
		{
			return "build";
		}
	}
}
