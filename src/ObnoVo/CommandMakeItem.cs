using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Work on the owner building's produce list; ProduceKind picks the workers.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandMakeItem : Command
	{
		[JsonProperty]
		public g_emProduceKind ProduceKind;

		/// <summary>
		/// objs: the produce kind.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			if (objs.Length > 0)
			{
				ProduceKind = (g_emProduceKind)objs[0];
			}
		}
	}
}
