using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Carry the owner's body to a grave building.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandBuryMe : Command
	{
		[JsonProperty]
		public int BuildingID;

		public BuildingThing Building
		{
			get { return ThingMgr.Instance.FindThingByID(BuildingID) as BuildingThing; }
		}

		/// <summary>
		/// objs: the grave building.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			var b = objs[0] as Thing;
			BuildingID = b == null ? 0 : b.ID;
			WorkParam = b;
		}
	}
}
