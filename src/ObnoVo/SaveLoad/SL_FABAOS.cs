/*
 * Save record for fabaos: one MID integer and a list of per-fabao records, each with a float-array
 * position, integer owner, item and target, a state, a mode and a cloud value.
 */
using System.Collections.Generic;
using ObnoVo.Fight;

namespace ObnoVo.SaveLoad
{
	public class SL_FABAOS
	{
		public class SL_FABAO
		{
			public int ID;
			public float[] Pos;
			public int Owner;
			public int Item;
			public g_emFaBaoState State;
			public g_emFaBaoMode Mode;
			public float Cloud;
			public int Target;
		}

		public int MID;
		public List<SL_FABAO> Fabaos = new List<SL_FABAO>();
	}
}
