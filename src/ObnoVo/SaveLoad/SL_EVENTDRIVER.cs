using System.Collections.Generic;

namespace ObnoVo.SaveLoad
{
	/// <summary>
	/// State of the event driver: the queue of coming events (id, due time, save-data id), their
	/// save data, the weight modifiers and the day each event type last happened.
	/// </summary>
	public class SL_EVENTDRIVER
	{
		public string Driver;
		public int LastTryDay;
		public List<float[]> Events = new List<float[]>();
		public int EventDataID;
		public Dictionary<int, GameEventMgr.EventSaveData> EventData = new Dictionary<int, GameEventMgr.EventSaveData>();
		public List<GameEventMgr.WeightModifier> WeightModifiers = new List<GameEventMgr.WeightModifier>();
		public Dictionary<string, int> LastHappen = new Dictionary<string, int>();

		public int GetLastHappen(string name)
		{
			int day;
			if (LastHappen.TryGetValue(name, out day))
			{
				return day;
			}
			return 0;
		}

		public void SetLastHappen(string name, int day)
		{
			LastHappen[name] = day;
		}
	}
}
