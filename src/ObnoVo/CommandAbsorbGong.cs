using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// A gong magic cast by the owner on a target; def.Param picks the effect.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandAbsorbGong : CommandCanSeeBase
	{
		[JsonProperty]
		public int TargetID;

		public Npc target
		{
			get { return ThingMgr.Instance.FindThingByID(TargetID) as Npc; }
			set { TargetID = value == null ? 0 : value.ID; }
		}

		/// <summary>
		/// objs: the target thing.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			if (objs.Length > 0)
			{
				target = objs[0] as Npc;
			}
		}
	}
}
