/*
 * Saved body of an npc: part groups and elixir data keyed by name, the health value, dying and
 * dead flags, the names of removed parts and the damage list.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_NpcBodyData
	{
		public int DID;
		public Dictionary<string, NpcBodyData.PartGroupData> Groups;
		public float HealthValue;
		public bool Dying;
		public bool Dead;
		public Dictionary<string, NpcBodyData.ElixirTreatTreatData> Elixirs;
		public List<string> RemoveParts = new List<string>();
		public List<NpcBodyData.NpcDamage> Damages = new List<NpcBodyData.NpcDamage>();
	}
}
