using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// Records the player's commands with the game second they were given at, for a replay.
	/// </summary>
	public class ReplayMgr
	{
		private static ReplayMgr s_Instance;

		public static ReplayMgr Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new ReplayMgr();
				}
				return s_Instance;
			}
		}

		public List<ReplayCommandThingBnt> Commands = new List<ReplayCommandThingBnt>();

		public void RecordCMD(ReplayCommandThingBnt cmd)
		{
			cmd.Time = World.Instance != null ? World.Instance.TolSecond : 0f;
			Commands.Add(cmd);
		}
	}
}
