/*
 * Carries the owner NPC into the building in WorkParam0, then gives that NPC a JobMoveToBed job.
 * If the NPC is already inside that building, only the ToilDo step is added. Otherwise the job
 * reserves a slot when there is a building, picks the NPC up, carries it to the slot and sets it
 * down. Finally _OnToilDo places the NPC in the slot.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobCarryToBed : JobBase
	{
		public JobCarryToBed()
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
			List<ToilBase> toillist = new List<ToilBase>();
			BuildingThing tomb = CMD.WorkParam0 as BuildingThing;
			Npc npc = CMD.OwnerThing as Npc;
			if (npc.InBuilding != tomb)
			{
				int tombkey = 0;
				if (tomb != null)
				{
					tombkey = tomb.CheckWorkSpace(false);
					toillist.Add(new ToilLockWorkSpace(tomb, tombkey, false));
				}
				toillist.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch));
				toillist.Add(new ToilPickUpNpc(CMD.OwnerThing as Npc, false));
				if (tomb != null)
				{
					toillist.Add(ToilGoto.GotoThing(tomb, g_emPathEndMode.Touch, tombkey));
					toillist.Add(new ToilLockWorkSpace(tomb, tombkey, true));
				}
				toillist.Add(new ToilPickUpNpc(null, true));
				// With no building, the key and ID are both 0; when the lookup in _OnToilDo
				// returns null, the jump is skipped.
				toillist.Add(new ToilDo("_OnToilDo", 0, null, null) { P1 = ExParam.Create(tombkey), P2 = ExParam.Create(tomb != null ? tomb.ID : 0) });
			}
			else
			{
				// No P1 here, so _OnToilDo goes straight to starting JobMoveToBed.
				toillist.Add(new ToilDo("_OnToilDo", 0, null, null));
			}


			return toillist;

		}

		public static void _OnToilDo(ToilDo data, bool did)
		{
			Npc snpc = data.Job.CMD.OwnerThing as Npc;
			if (data.P1 != null)
			{
				int tombkey = data.P1.Get<int>();
				BuildingThing tomb = ThingMgr.Instance.FindThingByID(data.P2.Get<int>()) as BuildingThing;
				if (tomb != null)
				{
					snpc.JumpInBuilding(tomb, tombkey, true);
				}
			}
			// The new job goes to the carried NPC's own job engine, not the worker's.
			snpc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobMoveToBed"));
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
