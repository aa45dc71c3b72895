using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class AreaPlant : AreaBase
	{
		[JsonProperty]
		public string PlantName;

		/// <summary>
		/// The zone's space things, one per grid, where they exist.
		/// </summary>
		public List<SpaceThing> m_lisSpace
		{
			get
			{
				List<SpaceThing> list = new List<SpaceThing>();
				foreach (int k in m_lisGrids)
				{
					SpaceThing s = World.Instance.map.Things.GetThingAtGrid(k, g_emThingType.Space) as SpaceThing;
					if (s != null)
					{
						list.Add(s);
					}
				}
				return list;
			}
		}
	}
}
