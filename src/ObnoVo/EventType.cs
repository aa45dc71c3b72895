namespace ObnoVo
{
	/// <summary>
	/// Ids of events in the event tables that the code raises by name.
	/// </summary>
	public static class EventType
	{
		/// <summary>
		/// A disciple settles at the place explored.
		/// </summary>
		public const int JIAOSE_EXPLORE_STAY = 10029;
	}
}
