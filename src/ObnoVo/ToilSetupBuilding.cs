/*
 * Times the assembly of a packed building the worker carries, at a target thing found by id. The
 * condition checks that both the target and the packed item still exist. On entry the worker turns
 * to face the target. The toil finishes once the work time passes, but it only marks m_bDid;
 * nothing here places the building.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Assembles the packed building in hand at the site it is moved to; the job puts it in place.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilSetupBuilding : ToilBase
	{
		/// <summary>
		/// The target is looked up through ThingMgr each time rather than held as a reference, so
		/// this id is all that is saved.
		/// </summary>
		[JsonProperty]
		private int movetoid;

		public ToilSetupBuilding()
		{
		}

		public ToilSetupBuilding(int id)
		{
			movetoid = id;
		}

		public override string ToilAnimation
		{
			get { return "assemble"; }
		}

		protected override bool OnCheckCondition()
		{
			Thing moveto = ThingMgr.Instance.FindThingByID(movetoid);
			// PackBuilding on the hand item doubles as the packed building's thing id; zero or
			// less fails the condition.
			return moveto != null && moveto.IsValid && npc.ItemInHand != null && npc.ItemInHand.PackBuilding > 0;
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			Thing moveto = ThingMgr.Instance.FindThingByID(movetoid);
			if (npc.view != null && moveto != null)
			{
				npc.view.Face2Pos(moveto.ViewPos, true);
			}
		}

		private float WorkTime()
		{
			BuildingThing building = ThingMgr.Instance.FindThingByID(npc.ItemInHand.PackBuilding) as BuildingThing;
			// Falls back to 5 s when the packed building can't be found or has no BeMade
			// definition.
			if (building == null || building.def.Building.BeMade == null)
			{
				return 5f;
			}
			// WorkToMake 60 with efficiency and ConstructionSpeed both 1 gives 60, which is capped
			// to 30.
			return Mathf.Min(30f, building.def.Building.BeMade.WorkToMake / (npc.GetWorkEfficiency(Job) * npc.GetProperty("ConstructionSpeed")));
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// WorkTime is recomputed on every step, so a change in efficiency mid-work moves the
			// finishing time.
			float num = WorkTime();
			SetProgress(unit.keeptime / num);
			if (unit.keeptime >= num)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		public override string GetDesc()
		{
			return TFMgr.Get("安装建筑");
		}

		public override string GetToilKey()
		{
			return "build";
		}
	}
}
