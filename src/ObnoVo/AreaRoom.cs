using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// A room: grids closed in by walls, found again by AreaMgr whenever walls change. Its values are
	/// worked out from what stands inside.
	/// </summary>
	public class AreaRoom : AreaBase
	{
		public List<int> m_lisWalls = new List<int>();
		public List<Thing> m_lisThingsInRoom = new List<Thing>();
		public List<Npc> m_lisOwner = new List<Npc>();
		public Dictionary<g_emRoomKind, int> RoomFengshuiRs = new Dictionary<g_emRoomKind, int>();
		public bool IsConnected;
		public bool FengshuiOut;
		public g_emRoomKind RoomKind;
		public float BeautyValue;
		public float LayoutValue;
		public float ImpressionValue;
		public g_emFengshuiRank FengShui;

		/// <summary>
		/// Rooms hold a little warmth against the outside: half way towards 20 degrees.
		/// </summary>
		public float Temperature
		{
			get
			{
				float outside = World.Instance.map.GetGlobleTemperature();
				return IsConnected ? Mathf.Lerp(outside, 20f, 0.3f) : Mathf.Lerp(outside, 20f, 0.5f);
			}
		}

		/// <summary>
		/// Collects what stands inside and the owners of its beds, and rates its beauty, its layout
		/// (the share of grids free of built feng-shui buildings) and its feng shui: the mean rank of
		/// those buildings (Funny when none), a rank worse for a crowded or empty layout and one
		/// worse for a leak (more than one door).
		/// </summary>
		public void UpdateRoom()
		{
			Map map = World.Instance.map;
			m_lisThingsInRoom.Clear();
			m_lisOwner.Clear();
			float beauty = 0;
			int taken = 0;
			foreach (int k in m_lisGrids)
			{
				beauty += map.GetBaseBeauty(k);
				if (map.Things.GetThingsAtGrid(k).Exists(IsRated))
				{
					taken++;
				}
				foreach (Thing t in map.Things.GetThingsAtGrid(k))
				{
					if (!m_lisThingsInRoom.Contains(t))
					{
						m_lisThingsInRoom.Add(t);
					}
					BuildingThing b = t as BuildingThing;
					if (b != null && b.Owners != null)
					{
						foreach (Npc npc in b.Owners)
						{
							AddOwner(npc);
						}
					}
				}
			}
			BeautyValue = m_lisGrids.Count > 0 ? beauty / m_lisGrids.Count : 0;
			LayoutValue = 1f - taken / Mathf.Max(1f, m_lisGrids.Count);
			ImpressionValue = BeautyValue + m_lisThingsInRoom.Count / Mathf.Max(1f, m_lisGrids.Count);
			float fs = 0;
			int n = 0;
			foreach (Thing t in m_lisThingsInRoom)
			{
				if (IsRated(t))
				{
					BuildingThing b = (BuildingThing)t;
					b.UpdateFengShui();
					fs += (int)b.FengShui;
					n++;
				}
			}
			int rank = n > 0 ? Mathf.RoundToInt(fs / n) : (int)g_emFengshuiRank.Funny;
			rank += (GameDefine.GetValueByMap<float>(GameDefine.LayoutValueLevel, LayoutValue) > 0 ? 0 : 1) + (FengshuiOut ? 1 : 0);
			FengShui = (g_emFengshuiRank)Mathf.Min(rank, (int)g_emFengshuiRank.Worst);
		}

		/// <summary>
		/// A built building that takes part in feng shui.
		/// </summary>
		private static bool IsRated(Thing t)
		{
			BuildingThing b = t as BuildingThing;
			return b != null && b.def.Building.NoFengshui <= 0 && b.BuildingState == g_emBuildingState.Working;
		}

		public void AddOwner(Npc npc)
		{
			if (npc != null && !m_lisOwner.Contains(npc))
			{
				m_lisOwner.Add(npc);
			}
		}

		public void RemoveOwner(Npc npc)
		{
			m_lisOwner.Remove(npc);
		}

		public BuildingThing FindBuilding(Npc npc, int range, string tag, int key = 0, bool reach = false, bool free = false, int minlevel = 0, int maxlevel = 9999, Func<BuildingThing, bool> con = null, string name = null)
		{
			return World.Instance.map.Things.FindBuilding(npc, range, tag, key, reach, free, minlevel, maxlevel, b => m_lisGrids.Contains(b.Key) && (con == null || con(b)), name);
		}
	}
}
