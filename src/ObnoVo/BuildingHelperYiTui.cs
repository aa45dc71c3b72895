using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// A relic shrine: it holds the spirit of the npc NpcID, whom incense can call down.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingHelperYiTui : BuildingHelper
	{
		[JsonProperty]
		public int NpcID;
	}
}
