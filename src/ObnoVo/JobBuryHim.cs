/*
 * Carries a dead NPC (CMD.OwnerThing) to a tomb building (CMD.WorkParam) and buries it there.
 * GetToilList reserves a slot on the tomb and walks to the body. It then picks the body up,
 * carries it to that slot, runs the static _OnToilDo, and ends with a flagged idle step. _OnToilDo
 * names and describes the tomb and raises fertility around the body. OnToilFinish reacts to the
 * flagged step by placing the body inside the tomb. OnLeaveJob, on success, clears the NPC's
 * messages, may add a worship action, and finishes the command.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{ 
	[JsonObject(MemberSerialization.OptIn)]
	public class JobBuryHim : JobBase
	{
		/// <summary>
		/// Slot key on the tomb chosen in GetToilList; serialized so OnToilFinish uses the same
		/// slot after a save and load.
		/// </summary>
		[JsonProperty]
		int tombkey;

		public JobBuryHim()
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
			BuildingThing tomb = CMD.WorkParam as BuildingThing;
			// The same key goes to the lock, the second goto and the ToilDo, so every step targets
			// one slot.
			tombkey = tomb.CheckWorkSpace(false);
			toillist.Add(new ToilLockWorkSpace(tomb, tombkey, false));
			toillist.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, true));
			toillist.Add(new ToilPickUpNpc(CMD.OwnerThing as Npc, false ));
			toillist.Add(ToilGoto.GotoThing(tomb, g_emPathEndMode.Touch, tombkey));
			// The tomb is passed by ID because _OnToilDo is static and looks it up again.
			toillist.Add(new ToilDo("_OnToilDo", 0,null,null) { P1 = ExParam.Create(tombkey), P2 = ExParam.Create(tomb.ID) });
			toillist.Add(new ToilPickUpNpc(null, true));
			// The Bury flag is how OnToilFinish recognises this step.
			toillist.Add(new ToilIdle(10f, false, TFMgr.Get("埋葬"), "wakeng").SetFlag("Bury")) ;

			return toillist;
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
			// state is not checked, so this runs whenever the Bury step finishes.
			if (toil.Flag == "Bury")
			{
				Npc him = CMD.OwnerThing as Npc;
				BuildingThing tomb = CMD.WorkParam as BuildingThing;
				tomb.LockWorkSpace(Worker, tombkey, true);
				him.JumpInBuilding(tomb, tombkey, true);
                tomb.AddOwner(him);
				him.PickUp();
				him.InTomb = true;
				tomb.View.SendViewMessage("SetTitle", tomb.GetName());
			}
		}

		public static void _OnToilDo(ToilDo data, bool did)
		{
			Npc him = data.Job.CMD.OwnerThing as Npc;
			int tombkey = data.P1.Get<int>();
			BuildingThing tomb = ThingMgr.Instance.FindThingByID(data.P2.Get<int>()) as BuildingThing;
            //土地肥力
			if (him.Race.RaceType != g_emNpcRaceType.Puppet)
			{
				// For any race but Puppet, adds 0.2 fertility at each key DoAroundKey visits
				// within 2 of the body.
				GridMgr.Inst.DoAroundKey(him.Key, 2, (int i, int k) =>
				{
					him.map.AddFertilityAddtion(k, 0.2f);
					return true;
				});
			}

            him.SetPostion(tombkey,false,true);
			tomb.SetName(string.Format(TFMgr.Get("{0}之墓"), him.GetName()));
			// Age is shown with no decimals; a null or empty DieCause falls back to a localized
			// placeholder.
			string desc = string.Format(TFMgr.Get("{0}\n享年{1:N0}岁\n死因:{2}"), him.GetName(), him.Age, (string.IsNullOrEmpty(him.DieCause) ? TFMgr.Get("未知") : him.DieCause));
			tomb.SetDesc(desc);

            // Only a non-player NPC of the Wisdom race adds 20 to GoodScore.
            if (!him.IsPlayerThing && him.Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                SchoolMgr.Instance.GoodScore += 20;
            }

           
			tomb.Lock.UnLockAllByOwner(data.Job.CMD);
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (Did && CMD != null)
			{
                Npc npc = CMD.OwnerThing as Npc;

                if (!MessageMgr.UseOldMessage)
                {
                    npc.InvokeMessageRemoveEven();
                }
                else
                {
                    MsgMgr.Instance.RemoveMsgByThing(npc);
                }

				if (npc.IsPlayerThing && npc.Race.RaceType == g_emNpcRaceType.Wisdom)
                {
                    // && binds tighter than ||, so this passes for a body that is neither puppet
                    // nor zombie, or for any body whose PuppetFrom flag is 1.
                    if (npc.IsPuppet == false && npc.IsZombie==false || npc.CheckSpecialFlag(g_emNpcSpecailFlag.PuppetFrom) == 1)
                    {
                        BuildingThing tomb = CMD.WorkParam as BuildingThing;

                        SimpleActionCommand cmd = tomb.AddSimpleActionCommand(15f, null, TFMgr.Get("祭拜"), "Bury", 600);

                        cmd.P1 = ExParam.Create(npc.ID);
                    }
                }
				CMD.FinishCommand();
			}

		}
	}
}
