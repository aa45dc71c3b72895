using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// A zone of grids of one kind (room, storage, plant field, hall).
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class AreaBase
	{
		[JsonProperty]
		public int ID;
		[JsonProperty]
		public string DefName;
		[JsonProperty]
		public string Name;
		[JsonProperty]
		public List<int> m_lisGrids = new List<int>();

		public AreaMgr.AreaDef def;
		public bool Showing;

		public Vector3 Center
		{
			get
			{
				if (m_lisGrids.Count == 0)
				{
					return Vector3.zero;
				}
				Vector3 v = Vector3.zero;
				foreach (int k in m_lisGrids)
				{
					v += GridMgr.Inst.Grid2Postion(k);
				}
				return v / m_lisGrids.Count;
			}
		}

		public void AddGrid(int key)
		{
			if (!m_lisGrids.Contains(key))
			{
				m_lisGrids.Add(key);
				AreaMgr.Instance.SetDirty();
				if (!string.IsNullOrEmpty(def.SpaceDef))
				{
					ThingMgr.Instance.AddSpaceThing(key, def.SpaceDef, World.Instance.map, this);
				}
				EventMgr.Instance.EventTrigger(g_emEvent.AreaUpdate, null, this);
			}
		}

		/// <summary>
		/// Takes away the zone's space thing on key.
		/// </summary>
		private void RemoveSpace(int key)
		{
			SpaceThing s = World.Instance.map.Things.GetThingAtGrid(key, g_emThingType.Space) as SpaceThing;
			if (s != null && s.AreaID == ID)
			{
				ThingMgr.Instance.RemoveThing(s, false, false);
			}
		}

		public void RemoveAllGrid()
		{
			foreach (int k in m_lisGrids)
			{
				RemoveSpace(k);
			}
			m_lisGrids.Clear();
			AreaMgr.Instance.RemoveArea(this);
			EventMgr.Instance.EventTrigger(g_emEvent.AreaUpdate, null, this);
		}

		public void ChangeName(string name)
		{
			Name = name;
			EventMgr.Instance.EventTrigger(g_emEvent.AreaUpdate, null, this);
		}

		/// <summary>
		/// Marks the zone shown or not on the map; select keeps it highlighted as the selection.
		/// </summary>
		public void Show(bool show, bool select)
		{
			Showing = show;
		}

		public void AfterLoad()
		{
		}
	}
}
