/*
 * Save record for a building, holding only its produce state in Produce.
 */
namespace ObnoVo.SaveLoad
{
	public class SL_Building
	{
		public SL_BuildingProduce Produce;
	}
}
