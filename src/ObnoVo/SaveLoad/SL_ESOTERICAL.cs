/*
 * Saved esoterica entries as a list, stored with an integer ID beside them.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_ESOTERICAL
	{
		public int ID;
		public List<EsotericaData> Data = new List<EsotericaData>();
	}
}
