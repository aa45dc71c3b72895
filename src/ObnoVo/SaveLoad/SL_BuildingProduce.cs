/*
 * Saved produce state of a building: a Free float, the produce entries and an integer ProduceMID.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_BuildingProduce
	{
		public float Free;
		public List<BuildingProduce.BuildingProduceData> Produce;
		public int ProduceMID;
	}
}
