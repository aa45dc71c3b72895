/*
 * Plans nothing, as its toil list is always empty. When the job is left with Did set and a command
 * attached, it finishes that command.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobGetFun : JobBase
	{
		public JobGetFun()
		{
		}

		protected override void OnInit(params object[] objs)
		{
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			return list;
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
	}
}
