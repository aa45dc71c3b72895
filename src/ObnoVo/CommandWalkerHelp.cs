using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Deal with a wandering visitor (the owner): help, accept, expel or persuade; BindNpc is the
	/// disciple sent for it.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandWalkerHelp : Command
	{
		[JsonProperty]
		public int BindNpc;

		protected override bool CouldBeFind(Npc npc)
		{
			return (BindNpc == 0 || BindNpc == npc.ID) && base.CouldBeFind(npc);
		}
	}
}
