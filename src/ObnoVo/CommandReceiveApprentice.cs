using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The owner takes the npc NpcID as apprentice.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandReceiveApprentice : Command
	{
		[JsonProperty]
		public int NpcID;

		/// <summary>
		/// objs: the npc (or its id).
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			NpcID = objs[0] is int ? (int)objs[0] : ((Thing)objs[0]).ID;
		}
	}
}
