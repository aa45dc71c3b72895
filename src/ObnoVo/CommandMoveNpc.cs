using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Carry the owner npc to grid Target.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandMoveNpc : Command
	{
		[JsonProperty]
		public int Target;

		public new Vector3 Pos
		{
			get { return GridMgr.Inst.Grid2Postion(Target); }
		}

		/// <summary>
		/// objs: the grid key.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			Target = (int)objs[0];
		}
	}
}
