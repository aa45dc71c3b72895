/*
 * Saved state of one toil: its state plus one integer and one string parameter.
 */
namespace ObnoVo.SaveLoad
{
	public class SL_Toil
	{
		public KStateQ State;
		public int nP1;
		public string sP1;
	}
}
