using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The owner casts a magic (WorkParam3 names it) on keys: thing ids when isthing, else grids.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandMagicNormal : Command
	{
		[JsonProperty]
		public List<int> keys;
		[JsonProperty]
		public bool isthing;

		/// <summary>
		/// objs: keys, isthing, magic name.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			keys = objs[0] as List<int>;
			isthing = objs.Length > 1 && objs[1] is bool && (bool)objs[1];
			if (objs.Length > 2)
			{
				WorkParam3 = objs[2];
			}
		}
	}
}
