using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The owner takes over the body of the npc NpcID.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandRobBody : Command
	{
		[JsonProperty]
		public int NpcID;

		/// <summary>
		/// objs: the npc id.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			NpcID = objs[0] is int ? (int)objs[0] : ((Thing)objs[0]).ID;
		}
	}
}
