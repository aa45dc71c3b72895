using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Sow PlantName on the owner space.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandPlant : Command
	{
		[JsonProperty]
		public string PlantName;

		/// <summary>
		/// objs: the plant def name.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			PlantName = objs.Length > 0 ? objs[0] as string : null;
		}
	}
}
