/*
 * Saved npc extras: facing angle, integer links such as building, hand item and bed, equipment,
 * fun values by name and need levels by type.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_Npc
	{
		public float Ang;
		public int InBuilding;
		public int ItemInHand;
		public int NpcInHand;
		public int Bed;
		public int Practice;
		public SL_NpcEquip Equip;
		public Dictionary<string, float> Fun;
		public Dictionary<g_emNeedType, float> Needs = new Dictionary<g_emNeedType, float>();
	}
}
