/*
 * OnPreStart looks for a walkable cell within 10 of the worker on the current world's map. The
 * plan then moves there, or idles for 5 seconds when the lookup gives a negative key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobGoToWalkable : JobBase
	{
		public JobGoToWalkable()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			this.target = -1;
		}

		protected override void OnPreStart(Npc npc)
		{
			// A negative result keeps GetToilList on the idle branch. The field's default of -1
			// has the same effect.
			this.target = WorldMgr.Instance.curWorld.map.GetWalkableAround(this.Worker.Key, 10, true, 0, null);
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			if (this.target >= 0)
			{
				list.Add(ToilGoto.GotoGrid(this.target, g_emPathEndMode.Immediately, null));
			}
			else
			{
				list.Add(new ToilIdle(5f, false, null, null, false, 0f));
			}
			return list;
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
		}

		private int target = -1;
	}
}
