/*
 * Saved commands as a list, stored with an integer CMDID beside it.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_CMDS
	{
		public int CMDID;
		public List<Command> cmds = new List<Command>();
	}
}
