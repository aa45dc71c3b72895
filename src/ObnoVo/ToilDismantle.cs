/*
 * Dismantles a BuildingThing after a timed wait and calls DoDismantle only if the wait completes.
 * The building is saved by ID and looked up again after load.
 */
using UnityEngine;
using ObnoVo;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// 拆除建筑
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilDismantle : ToilBase
	{
		private BuildingThing m_cBuilding;
		private int loadtempID;

        public ToilDismantle()
        {
        }
        public ToilDismantle(BuildingThing building)
        {
			this.m_cBuilding = building;
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
			this.npc.view.Face2Pos(this.m_cBuilding.ViewPos, true);
        }
        protected override void OnGetSaveData(SL_Toil data)
        {
			data.nP1 = m_cBuilding.ID;

		}
        protected override void OnLoadSaveData(SL_Toil data)
		{
			this.loadtempID = data.nP1;
		}
        protected override void OnAfterLoad(SL_Toil data)
        {
			this.m_cBuilding = ThingMgr.Instance.FindThingByID(loadtempID) as BuildingThing;
		}

        protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// Time is WorkToMake ÷ (efficiency × BuildingRemoveSpeed), capped at 30; for example,
			// 60 ÷ 1 gives 60, which is cut to 30.
			float num = this.m_cBuilding.def.Building.BeMade.WorkToMake / (this.npc.GetWorkEfficiency(this.Job) * this.npc.GetProperty("BuildingRemoveSpeed"));
			num = Mathf.Min(num, 30f);
			SetProgress(unit.keeptime / num);
			if (unit.keeptime >= num)
			{
				unit.IsFinished = true;
				this.m_bDid = true;
			}
		}
        protected override void OnLeaveToil(KStateQUnit unit)
        {
			// An interrupted dismantle leaves the building standing.
			if (this.m_bDid)
            {
				this.m_cBuilding.DoDismantle();
            }
        }
        public override string GetDesc()
		{
            return string.Format(TFMgr.Get("拆除:{0}"), this.m_cBuilding.GetName());
		}
		public override string GetToilKey()
		{
			return "dismantle";
		}
		public override string ToilAnimation
		{
			get
			{
				return "CutStone";
			}
		}
	}
}
