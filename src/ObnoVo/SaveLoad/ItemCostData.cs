/*
 * Plain save record of an item cost: name, count, tag and a min and max level.
 */
namespace ObnoVo.SaveLoad
{
	public class ItemCostData
	{
		public string name;
		public int count;
		public string tag;
		public int minlevel;
		public int maxlevel;
	}
}
