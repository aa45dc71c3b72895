/*
 * Times a floor removal at one grid cell. If the work runs to completion, it sets that cell's
 * terrain to whatever GetTerrainUnder reports for the cell.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Takes up the floor on a grid, leaving the ground that was under it.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilRemoveFloor : ToilBase
	{
		/// <summary>
		/// With OptIn serialization, only this grid key is saved with the toil.
		/// </summary>
		[JsonProperty]
		private int key;

		public ToilRemoveFloor()
		{
		}

		public ToilRemoveFloor(int k)
		{
			key = k;
		}

		public override string ToilAnimation
		{
			get { return "CutStone"; }
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// The duration is 20 / (efficiency × BuildingRemoveSpeed), capped at 30. Efficiency 2
			// and speed 1 give 10 s. A product of zero gives float infinity, which the cap turns
			// into 30.
			float num = Mathf.Min(30f, 20f / (npc.GetWorkEfficiency(Job) * npc.GetProperty("BuildingRemoveSpeed")));
			SetProgress(unit.keeptime / num);
			if (unit.keeptime >= num)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			if (m_bDid)
			{
				npc.map.Terrain.SetTerrain(key, npc.map.Terrain.GetTerrainUnder(key), false);
			}
		}

		public override string GetDesc()
		{
			return TFMgr.Get("移除地板");
		}

		public override string GetToilKey()
		{
			return "dismantle";
		}
	}
}
