using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// A hall zone, bound to one hall of the sect by its ID (0 = none).
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class AreaTang : AreaBase
	{
		[JsonProperty]
		public int BindTang;

		public void SetTang(SchoolMgr.Tang tang)
		{
			BindTang = tang == null ? 0 : tang.Id;
			EventMgr.Instance.EventTrigger(g_emEvent.AreaUpdate, null, this);
		}
	}
}
