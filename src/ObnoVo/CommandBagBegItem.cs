using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Bring items for a bag request (ThingsBag.GetingData). On a building it asks for any
	/// matching item (the chosen one goes in WorkParam2); on an item it asks for that item.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandBagBegItem : CommandCarry
	{
		[JsonProperty]
		public int GetingID;
		[JsonProperty]
		public ThingsBag.emBegType BegType;

		/// <summary>
		/// objs: the request; or target, count, request when the command sits on the item.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			var g = objs.Length > 0 ? objs[0] as ThingsBag.GetingData : null;
			if (g != null)
			{
				WorkParam1 = OwnerThing;
				TargetID = OwnerThing.ID;
				TotalCount = g.count;
				m_cLock.ChangeTotalCount(TotalCount);
			}
			else
			{
				base.OnInit(objs);
				g = objs.Length > 2 ? objs[2] as ThingsBag.GetingData : null;
			}
			if (g != null)
			{
				GetingID = g.ID;
				BegType = g.BegType;
			}
		}

		public ThingsBag.GetingData Data
		{
			get
			{
				var t = ThingMgr.Instance.FindThingByID(TargetID);
				return t == null || t.Bag == null ? null : t.Bag.GetGetingData(GetingID);
			}
		}

		/// <summary>
		/// A request on a building locks only the command; on an item, the item's slots too.
		/// </summary>
		public override void Lock(Thing t, int count = 1)
		{
			if (OwnerThing != null && OwnerThing.ThingType == g_emThingType.Item)
			{
				base.Lock(t, count);
				return;
			}
			m_cLock.Lock(t, count);
		}

		public override void UnLock(Thing t, int count = 1)
		{
			if (OwnerThing != null && OwnerThing.ThingType == g_emThingType.Item)
			{
				base.UnLock(t, count);
				return;
			}
			m_cLock.UnLock(t, count);
		}
	}
}
