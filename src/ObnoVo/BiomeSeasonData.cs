/*
 * A biome season: length in days and its day and night sounds.
 */
namespace ObnoVo
{
	public class BiomeSeasonData
	{
		/// <summary>
		/// Days.
		/// </summary>
		public int Length;
		public string DaySound;
		public string NightSound;
	}
}
