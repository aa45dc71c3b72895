/*
 * Groups an npc's saved body, mood and relation records in one object.
 */
namespace ObnoVo.SaveLoad
{
	public class SL_NpcPropertyMgr
	{
		public SL_NpcBodyData BodyData;
		public SL_NpcMoodData MoodData;
		public SL_NpcRelatiomData RelationData;
	}
}
