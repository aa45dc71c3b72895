using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Carry an item into a building's bag; Pos marks the building.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandBagCarryItem : CommandBagBegItem
	{
		public new Vector3 Pos
		{
			get
			{
				var t = ThingMgr.Instance.FindThingByID(TargetID);
				return t == null ? base.Pos : t.ViewPos;
			}
		}
	}
}
