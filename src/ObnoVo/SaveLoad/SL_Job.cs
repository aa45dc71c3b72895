/*
 * Saved state of one job: its CMD, its state, its toil list and two integer parameters.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_Job
	{
		public int CMD;
		public KStateQ State;
		public List<ToilBase> Toils = new List<ToilBase>();
		public int nP1;
		public int nP2;
	}
}
