/*
 * Keeps running stock totals of items on the ground, both by item name and by item label. Each
 * total is a two-slot array whose first slot is the count. ChangeItemCount is the only writer: it
 * adds a signed amount to the name's array and to its label's array, records the label, and then
 * raises WarehouseItemChange. Readers return null or 0 for anything never counted. Building counts
 * are not stored; they are computed on each call.
 */
using System.Collections.Generic;
using System.Text;

namespace ObnoVo
{
	/// <summary>
	/// Stock of the found items lying on the map, by item name and by label: [count, locked count].
	/// Buildings are counted straight from the things.
	/// </summary>
	public class WorldWarehouse
	{
		public class LableCountData
		{
			public string name;
			public int count;
			public int need;
		}

		public Dictionary<string, int[]> m_mapItemsAtGround = new Dictionary<string, int[]>();
		private Dictionary<g_emItemLable, int[]> m_mapLables = new Dictionary<g_emItemLable, int[]>();
		/// <summary>
		/// Holds the last label seen for each name. GetLableCount walks this map, so it lists every
		/// name ever counted, including those whose stock is now zero.
		/// </summary>
		private Dictionary<string, g_emItemLable> m_mapItemLable = new Dictionary<string, g_emItemLable>();

		public int FoodCount
		{
			get
			{
				int[] data = GetItemLableData(g_emItemLable.Food);
				return data == null ? 0 : data[0];
			}
		}

		public void AddItem(ItemThing item)
		{
			ChangeItemCount(item, item.Count);
		}

		public void ChangeItemCount(ItemThing item, int add)
		{
			string name = item.def.Name;
			int[] data;
			if (!m_mapItemsAtGround.TryGetValue(name, out data))
			{
				data = new int[2];
				m_mapItemsAtGround[name] = data;
			}
			// A negative add lowers the total. For example, adding a stack of 5 and then calling
			// ChangeItemCount(item, -2) leaves 3 under both the name and its label.
			data[0] += add;
			g_emItemLable lable = item.def.Item.Lable;
			m_mapItemLable[name] = lable;
			if (!m_mapLables.TryGetValue(lable, out data))
			{
				data = new int[2];
				m_mapLables[lable] = data;
			}
			data[0] += add;
			// The event fires after both totals are updated, so listeners read the new counts.
			EventMgr.Instance.EventTrigger(g_emEvent.WarehouseItemChange, null, name);
		}

		public int[] GetItemData(string name)
		{
			int[] data;
			m_mapItemsAtGround.TryGetValue(name, out data);
			return data;
		}

		public int[] GetItemLableData(g_emItemLable lable)
		{
			int[] data;
			m_mapLables.TryGetValue(lable, out data);
			return data;
		}

		public int GetItemCount(string name)
		{
			int[] data = GetItemData(name);
			return data == null ? 0 : data[0];
		}

		public int GetItemCount(ThingDef def)
		{
			return def == null ? 0 : GetItemCount(def.Name);
		}

		/// <summary>
		/// The stock of every item under the labels, each against the count needed.
		/// </summary>
		public List<LableCountData> GetLableCount(List<g_emItemLable> lables, int count)
		{
			List<LableCountData> list = new List<LableCountData>();
			foreach (KeyValuePair<string, g_emItemLable> kv in m_mapItemLable)
			{
				if (lables.Contains(kv.Value))
				{
					list.Add(new LableCountData { name = kv.Key, count = GetItemCount(kv.Key), need = count });
				}
			}
			return list;
		}

		/// <summary>
		/// Whether one item under the labels is in stock count times.
		/// </summary>
		public bool CheckLableCount(List<g_emItemLable> lables, int count)
		{
			// Each name's stock is checked on its own and is not summed with the others, so 3 and
			// 3 against a need of 5 gives false. If no name falls under the labels, the result is
			// false.
			foreach (LableCountData data in GetLableCount(lables, count))
			{
				if (data.count >= count)
				{
					return true;
				}
			}
			return false;
		}

		public int GetBuildingCount(string name)
		{
			int n = 0;
			foreach (Thing t in ThingMgr.Instance.GetThingList(g_emThingType.Building))
			{
				// Virtual buildings are not counted, and every thing in the Building list is cast
				// to BuildingThing.
				if (t.IsValid && t.def.Name == name && !((BuildingThing)t).IsVirtualBuilding)
				{
					n++;
				}
			}
			return n;
		}

		public int GetBuildingCountByTag(string tag)
		{
			int n = 0;
			foreach (Thing t in ThingMgr.Instance.GetThingList(g_emThingType.Building))
			{
				if (t.IsValid && t.TagData.CheckTag(tag) > 0 && !((BuildingThing)t).IsVirtualBuilding)
				{
					n++;
				}
			}
			return n;
		}

		public string GetGroundDEBUG()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, int[]> kv in m_mapItemsAtGround)
			{
				sb.Append(kv.Key).Append(':').Append(kv.Value[0]).Append(' ');
			}
			return sb.ToString();
		}
	}
}
