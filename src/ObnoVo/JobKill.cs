/*
 * Walks up to a given NPC and, unless it is already a corpse, kills it with a 1.1-second attack
 * toil. The command is finished when the job ends after running.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobKill : JobBase
	{
		public JobKill()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			this.npc = (objs[0] as Npc);
			// Only the ID is serialized, and npc itself is not. _Kill looks the target up again by
			// Npcid.
			this.Npcid = this.npc.ID;
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			list.Add(ToilGoto.GotoThing(this.npc, g_emPathEndMode.Touch, 0, false, TFMgr.Get("前往")));
			if (!this.npc.IsCorpse)
			{
				list.Add(new ToilDo("_Kill", 1.1f, TFMgr.Get("击杀"), "kszdpugong4"));
			}
			return list;
		}

		/// <summary>
		/// Static handler whose name matches the "_Kill" ToilDo above. If the target can no longer
		/// be found by ID, nothing happens; otherwise LastHit and DieCause are set before the body
		/// is killed.
		/// </summary>
		public static void _Kill(ToilDo data, bool did)
		{
			Npc npc = ThingMgr.Instance.FindThingByID((data.Job as JobKill).Npcid) as Npc;
			if (npc != null)
			{
				npc.FightBody.LastHit = data.npc.ID;
				npc.DieCause = string.Format(TFMgr.Get("被{0}击杀"), data.Job.Worker.GetName());
				npc.PropertyMgr.BodyData.Kill(null, false);
			}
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

		private Npc npc;

		[JsonProperty]
		public int Npcid;
	}
}
