/*
 * Hunts the command's target. The work runs as a nested JobFight, and once the target can no
 * longer fight, the worker kills it if needed and slaughters it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobHunting : JobBase
	{
		public JobHunting()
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
			return new List<ToilBase>
			{
				new ToilDoJob(JobMgr.Instance.CreateJob("JobFight", null, new object[]
				{
					this.CMD.OwnerThing.ID,
					true
				})).SetFlag("Fight")
			};
		}

		protected override void OnEnterJob(KStateQUnit unit)
		{
			// Message 28 is posted when the worker has no weapon and withdrawn when it has one,
			// under the new message system only.
			if (this.Worker.Equip.NoWeapon())
			{
				if (!MessageMgr.UseOldMessage)
				{
					MessageMgr.Instance.AddMessage(28, new List<Thing>
					{
						this.Worker
					}, null, -1, 0, 0);
				}
			}
			else if (!MessageMgr.UseOldMessage)
			{
				MessageMgr.Instance.RemoveMessage(28, new List<Thing>
				{
					this.Worker
				});
			}
			base.OnEnterJob(unit);
		}

		/// <summary>
		/// Static handler whose name matches the "_Kill" string given to ToilDo below. It triggers
		/// the "Hunting" story and kills the prey with a death text naming the worker.
		/// </summary>
		public static void _Kill(ToilDo data, bool did)
		{
			Npc prey = data.Job.CMD.OwnerThing as Npc;
			NpcMgr.Instance.TriggerNpcStory("Hunting", data.Job.Worker, prey, prey.GetName(), false, false);
			prey.PropertyMgr.BodyData.Kill(string.Format(TFMgr.Get("被{0}屠宰"), data.Job.Worker.GetName()), false);
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (this.Did)
			{
				if (this.CMD != null)
				{
				}
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
			if (toil.Flag == "Fight")
			{
				// Once the fight succeeds and the target's fight body is no longer valid, the
				// command is released first. The go-to, optional kill and slaughter toils are then
				// appended to the running job.
				if (state == g_emJobToilState.Succeeded && !this.CMD.OwnerThing.FightBody.FB_IsVaild(null, true))
				{
					this.NeedCMD = false;
					this.CMD.FinishCommand(false, false);
					ToilGoto toilGoto = ToilGoto.GotoThing(this.CMD.OwnerThing, g_emPathEndMode.Touch, 0, false, TFMgr.Get("前往"));
					this.AddToil(toilGoto);
					toilGoto.FogFind = false;
					if (!this.CMD.OwnerThing.IsDeath)
					{
						this.AddToil(new ToilDo("_Kill", 2f, TFMgr.Get("击杀"), "kszdpugong4"));
					}
					this.AddToil(new ToilSlaughter(this.CMD.OwnerThing as Npc));
				}
			}
		}
	}
}
