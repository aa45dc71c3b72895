using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The owner breaks through a bottleneck at grid targetkey, in building buildingID if any.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandBrokenNeck : Command
	{
		[JsonProperty]
		public int targetkey;
		[JsonProperty]
		public int buildingID;

		public new Vector3 Pos
		{
			get { return GridMgr.Inst.Grid2Postion(targetkey); }
		}

		/// <summary>
		/// objs: grid key, building (may be null).
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			targetkey = (int)objs[0];
			var b = objs.Length > 1 ? objs[1] as Thing : null;
			buildingID = b == null ? 0 : b.ID;
		}
	}
}
