using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// A command whose target npc watches the caster while it works (npc.WantSee).
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandCanSeeBase : Command
	{
		public Npc Caster;
	}
}
