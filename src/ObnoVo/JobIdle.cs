/*
 * Holds the worker in one idle toil with a given duration and animation. The job reports the given
 * description as its text and finishes its command when it ends after running.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobIdle : JobBase
	{
		public JobIdle()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			// Expects three arguments in order: a float duration, an animation name and a
			// description. Their casts throw on any other types.
			this.keep = (float)objs[0];
			this.ani = (string)objs[1];
			this.desc = (string)objs[2];
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			return new List<ToilBase>
			{
				new ToilIdle(this.keep, false, null, this.ani, true, 0f)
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

		public override string GetDesc()
		{
			return this.desc;
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
		}

		[JsonProperty]
		public float keep;

		[JsonProperty]
		public string ani;

		[JsonProperty]
		public string desc;
	}
}
