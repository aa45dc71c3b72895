/*
 * Saved relations of an npc: interactive and relation data keyed by integer, a relation cache
 * list, and Ships and BeFavour integer lists keyed by name.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_NpcRelatiomData
	{
		public Dictionary<int, NpcRelation.NpcInteractiveData> Interactive;
		public Dictionary<int, NpcRelation.NpcRelationData> Relation;
		public List<NpcRelation.NpcRelationCache> Cache;
		public Dictionary<string, List<int>> Ships = new Dictionary<string, List<int>>();
		public Dictionary<string, List<int>> BeFavour = new Dictionary<string, List<int>>();
	}
}
