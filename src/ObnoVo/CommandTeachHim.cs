using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The owner teaches the npc NpcID what Data names.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandTeachHim : Command
	{
		[JsonProperty]
		public int NpcID;
		[JsonProperty]
		public ExParam Data;

		public new Vector3 Pos
		{
			get
			{
				var t = ThingMgr.Instance.FindThingByID(NpcID);
				return t == null ? base.Pos : t.ViewPos;
			}
		}

		/// <summary>
		/// objs: npc id, what to teach.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			NpcID = (int)objs[0];
			Data = ExParam.Create(objs.Length > 1 ? objs[1] : null);
		}

		protected override void OnFinished(bool did)
		{
			var him = ThingMgr.Instance.FindThingByID(NpcID) as Npc;
			if (did && him != null)
				him.PropertyMgr.Practice.LearnByTeach(Data.Get<string>());
		}
	}
}
