using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The owner leaves the map to explore place; istary keeps it there.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandGoMapExplore : Command
	{
		[JsonProperty]
		public string place;
		[JsonProperty]
		public bool istary;

		/// <summary>
		/// objs: place name, stay.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			place = objs[0] as string;
			istary = objs.Length > 1 && objs[1] is bool && (bool)objs[1];
		}
	}
}
