using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The owner eats the item ItemId.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandEatItem : Command
	{
		[JsonProperty]
		public int ItemId;

		/// <summary>
		/// objs: the item.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			var t = objs[0] as Thing;
			ItemId = t == null ? 0 : t.ID;
		}
	}
}
