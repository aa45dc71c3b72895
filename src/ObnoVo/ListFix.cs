using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoVo
{
	/// <summary>
	/// Gathers list lines by name: lines of the same name are merged, their values added up.
	/// </summary>
	public class ListFix
	{
		public class ListFixItem
		{
			public float value;
			public string des;
			public List<object> datas = new List<object>();
		}

		private bool m_bMerge;
		private Dictionary<string, ListFixItem> m_mapItems = new Dictionary<string, ListFixItem>();
		private List<KeyValuePair<string, ListFixItem>> m_lisItems = new List<KeyValuePair<string, ListFixItem>>();

		/// <summary>
		/// With merge, lines of the same name become one.
		/// </summary>
		public ListFix(bool merge)
		{
			m_bMerge = merge;
		}

		public void AddItem(string name, float value, string des, object data)
		{
			ListFixItem item;
			if (!m_bMerge || !m_mapItems.TryGetValue(name, out item))
			{
				item = new ListFixItem();
				item.des = des;
				m_mapItems[name] = item;
				m_lisItems.Add(new KeyValuePair<string, ListFixItem>(name, item));
			}
			item.value += value;
			item.datas.Add(data);
		}

		/// <summary>
		/// Hands each line to act in the order added, or sorted by sort when given.
		/// </summary>
		public void ItemDid(Action<string, float, string, List<object>> act, Func<KeyValuePair<string, ListFixItem>, float> sort = null)
		{
			IEnumerable<KeyValuePair<string, ListFixItem>> items = m_lisItems;
			if (sort != null)
				items = items.OrderBy(sort);
			foreach (KeyValuePair<string, ListFixItem> kv in items.ToList())
				act(kv.Key, kv.Value.value, kv.Value.des, kv.Value.datas);
		}
	}
}
