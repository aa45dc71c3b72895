using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The owner refines the item ItemId into a treasure of label kind.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandRefiningFabao : Command
	{
		[JsonProperty]
		public int ItemId;
		[JsonProperty]
		public g_emItemLable kind;

		public new Vector3 Pos
		{
			get
			{
				var t = ThingMgr.Instance.FindThingByID(ItemId);
				return t == null ? base.Pos : t.ViewPos;
			}
		}

		/// <summary>
		/// objs: treasure label, material item.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			kind = (g_emItemLable)objs[0];
			var t = objs[1] as Thing;
			ItemId = t == null ? 0 : t.ID;
		}
	}
}
