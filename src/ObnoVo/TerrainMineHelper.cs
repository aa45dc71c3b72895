namespace ObnoVo
{
	/// <summary>
	/// Map-making placeholder: an ore or rock (Mine, placed as a plant thing) standing on Ground.
	/// </summary>
	public class TerrainMineHelper : TerrainDef
	{
		public string Mine;
		public TerrainDef Ground;

		public TerrainMineHelper()
		{
			_Init = true;
			Fertility = 0;
			PathCost = 100;
			TagData = new TagData(null);
		}

		public override bool Abstract
		{
			get { return true; }
		}
	}
}
