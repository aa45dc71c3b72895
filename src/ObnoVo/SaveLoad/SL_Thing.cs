/*
 * Extra save data of one thing; the base Thing.GetSaveData leaves both the npc and building parts
 * null.
 */
namespace ObnoVo.SaveLoad
{
	public class SL_Thing
	{
		public SL_Npc Npc;
		public SL_Building Building;
	}
}
