/*
 * Saved mood state: MID, two float values, the mood list and MoodValueTol floats keyed by name.
 */
using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	public class SL_NpcMoodData
	{
		public int MID;
		public float RValue;
		public float CValue;
		public List<NpcMoodMgr.NpcMood> Moods = new List<NpcMoodMgr.NpcMood>();
		public Dictionary<string, float> MoodValueTol;
	}
}
