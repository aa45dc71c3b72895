using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The owner equips (or takes off) the item ItemId.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandEquipItem : Command
	{
		[JsonProperty]
		public int ItemId;

		/// <summary>
		/// objs: the item.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			var t = objs.Length > 0 ? objs[0] as Thing : null;
			ItemId = t == null ? 0 : t.ID;
		}
	}
}
