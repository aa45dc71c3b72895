using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class AreaStorage : AreaBase
	{
		/// <summary>
		/// Item names kept out of this storage.
		/// </summary>
		[JsonProperty]
		public List<string> ExcludeItems = new List<string>();

		public void CleanExcludeItems()
		{
			ExcludeItems.Clear();
			EventMgr.Instance.EventTrigger(g_emEvent.AreaUpdate, null, this);
		}
	}
}
