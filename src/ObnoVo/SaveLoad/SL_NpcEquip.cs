/*
 * Saved equipment: an integer Normal and an int-to-int Equips map.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_NpcEquip
	{
		public int Normal;
		public Dictionary<int, int> Equips = new Dictionary<int, int>();
	}
}
