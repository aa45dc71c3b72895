using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The owner paints the charm CharmItemId using the paper ItemId.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandPaintCharm : Command
	{
		[JsonProperty]
		public int ItemId;
		[JsonProperty]
		public int CharmItemId;

		public new Vector3 Pos
		{
			get
			{
				var t = ThingMgr.Instance.FindThingByID(ItemId);
				return t == null ? base.Pos : t.ViewPos;
			}
		}

		/// <summary>
		/// objs: the paper item, the charm item id.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			var t = objs[0] as Thing;
			ItemId = t == null ? 0 : t.ID;
			CharmItemId = objs.Length > 1 ? (int)objs[1] : 0;
		}
	}
}
