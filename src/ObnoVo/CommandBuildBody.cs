using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Rebuild a body part (PartName) of the npc NpcID.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandBuildBody : CommandAbsorbGong
	{
		[JsonProperty]
		public int NpcID;
		[JsonProperty]
		public string PartName;

		public Npc npc
		{
			get { return ThingMgr.Instance.FindThingByID(NpcID) as Npc; }
		}

		/// <summary>
		/// objs: npc id, part name.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			NpcID = (int)objs[0];
			PartName = objs[1] as string;
			target = npc;
		}
	}
}
