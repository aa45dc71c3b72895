/*
 * Saved places: the found places keyed by name and the list of map exploration data.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_PlACE
	{
		public Dictionary<string, PlacesMgr.PlaceData> Founded;
		public List<PlacesMgr.MapExploreData> MapExplors;
	}
}
