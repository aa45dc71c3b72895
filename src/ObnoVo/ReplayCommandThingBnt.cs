namespace ObnoVo
{
	/// <summary>
	/// A click on a command button of a thing or an area: the button is found again by its sort
	/// and index.
	/// </summary>
	public class ReplayCommandThingBnt
	{
		public float Time;
		public int ThingID;
		public int AreaID;
		public g_emSelectThingSort Sort;
		public int Index;
		public bool Fight;

		public ReplayCommandThingBnt(Thing t, AreaBase a, g_emSelectThingSort sort, int index, bool fight)
		{
			ThingID = t != null ? t.ID : 0;
			AreaID = a != null ? a.ID : 0;
			Sort = sort;
			Index = index;
			Fight = fight;
		}
	}
}
