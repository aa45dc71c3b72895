/*
 * Walks the worker up to the plant that owns the command and harvests it, then finishes the
 * command if the job ran.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobHarvest : JobBase
	{
		public JobHarvest()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			// The command's owner thing must be a PlantThing. The assert enforces this before any
			// toil uses Plant.
			this.Plant = (this.CMD.OwnerThing as PlantThing);
			GException.G_Assert(this.Plant != null, null);
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			return new List<ToilBase>
			{
				ToilGoto.GotoGrid(this.Plant.Key, g_emPathEndMode.Touch, null),
				new ToilHarvest(this.Plant)
			};
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (this.Did)
			{
				if (this.CMD != null)
				{
					this.CMD.FinishCommand(false, false);
				}
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}

		private PlantThing Plant;
	}
}
