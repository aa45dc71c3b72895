/*
 * Saved jobs as a list, stored with an integer JobID beside it.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_JOBS
	{
		public int JobID;
		public List<JobBase> jobs = new List<JobBase>();
	}
}
