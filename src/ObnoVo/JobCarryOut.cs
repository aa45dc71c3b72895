/*
 * Moves items to a free grid near where each one lies. The items are the command owner, a list
 * passed in objs[0], or both. GetToilList first locks every item. Then, for each item, it walks
 * there, locks it again with true, picks it up, walks to a free grid near its key and puts it
 * down. OnLeaveJob finishes the command only on success.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobCarryOut : JobBase
	{
		public JobCarryOut()
		{

		}
		ItemThing Item = null;
		List<ItemThing> Items = null;
		protected override void OnInit(params object[] objs)
		{
			Item = null;
			Items = null;
			if (CMD != null)
			{
				Item = CMD.OwnerThing as ItemThing;
			}
			if (objs.Length > 0)
			{
				Items = (List<ItemThing>)objs[0];
			}
			// At least one of the two sources must be present.
			GException.G_Assert(Item != null || Items != null);
		}
		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> toillist = new List<ToilBase>();
			if (Item != null)
			{
				// Count 0 is used for every lock and pickup in this job.
				toillist.Add(new ToilLockThing(Item, 0));
			}
			if (Items != null)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					ItemThing iitem = Items[i];
					toillist.Add(new ToilLockThing(iitem, 0));
				}
			}
			if (Item != null)
			{
				toillist.Add(ToilGoto.GotoGrid(Item.Key));
				toillist.Add(new ToilLockThing(Item, 0, true));
				toillist.Add(new ToilPickUp(Item, 0));
				toillist.Add(ToilGoto.GotoFreeGrid(Item.Key));
				toillist.Add(new ToilPutDown());
			}
			if (Items != null)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					ItemThing iitem = Items[i];
					toillist.Add(ToilGoto.GotoGrid(iitem.Key));
					toillist.Add(new ToilLockThing(iitem, 0, true));
					toillist.Add(new ToilPickUp(iitem, 0, 0, false));
					toillist.Add(ToilGoto.GotoFreeGrid(iitem.Key));
					toillist.Add(new ToilPutDown());
				}
			}
			return toillist;
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (Did && CMD != null)
			{
				CMD.FinishCommand();
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{

		}
	}
}
