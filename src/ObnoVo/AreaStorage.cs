using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class AreaStorage : AreaBase
	{
		/// <summary>
		/// Item names kept out of this storage.
		/// </summary>
		[JsonProperty]
		public List<string> ExcludeItems = new List<string>();

		/// <summary>
		/// Items stored here that the zone no longer takes leave their grids, to be carried elsewhere.
		/// </summary>
		public void CleanExcludeItems()
		{
			foreach (int k in m_lisGrids)
			{
				ItemThing item = World.Instance.map.Things.GetThingAtGrid(k, g_emThingType.Item) as ItemThing;
				if (item != null && item.SpaceThing != null && ExcludeItems.Contains(item.def.Name))
				{
					item.SpaceThing.PickOutThing(item.Count);
					item.SpaceThing = null;
					item.FixItem();
				}
			}
		}
	}
}
