using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Move the owner (a packed building item) to the building placeholder MoveToID.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandMoveBuilding : Command
	{
		[JsonProperty]
		public int MoveToID;

		/// <summary>
		/// objs: id of the building waiting for it.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			MoveToID = (int)objs[0];
		}
	}
}
