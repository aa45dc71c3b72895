/*
 * Moves an item to a stockpile space or into a building, and can gather more of the same kind in
 * one trip. OnInit reads the item, the target (WorkParam1) and an optional bag request. OnPreStart
 * sizes the main load and fills MoreCarry: nearby open carry commands for spaces, or extra item
 * IDs for buildings. GetToilList locks everything, picks up the main item and each extra, and puts
 * the total down at the target. LockCommand and UnLockCommand reserve and release counts on the
 * commands, and OnLeaveJob credits finished counts. Flags set in OnToilFinish change how release
 * and failure checks behave after pickup.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobCarry : JobBase
	{
		public JobCarry()
		{ }
		/// <summary>
		/// One extra load for the same trip: either another carry command to serve or a bare item
		/// ID, plus the count to take from it.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		public class JobCarryMoreCarry
		{
			Command _cmd;
			[JsonProperty]
			public int count;
			[JsonProperty]
			public int itemID;
			[JsonProperty]
			int cmdID;

			public JobCarryMoreCarry()
			{ }
			/// <summary>
			/// Only cmdID is serialized; after loading, the getter resolves the command by ID on
			/// first access. A cmdID of 0 means none, and setting null clears both fields.
			/// </summary>
			public Command cmd
			{
				get
				{
					if (_cmd == null && cmdID != 0)
					{
						_cmd = CommandMgr.Instance.FindCommandByID(cmdID);
					}
					return _cmd;
				}
				set
				{
					if (value == null)
					{
						cmdID = 0;
						_cmd = null;
						return;
					}
					_cmd = value;
					cmdID = _cmd.ID;
				}
			}

		}

		/// <summary>
		/// Count taken from the main item; m_nTolCarrycount adds every MoreCarry count to it.
		/// </summary>
		[JsonProperty]
		private int m_nCarrycount;
		[JsonProperty]
		private int m_nTolCarrycount;
		/// <summary>
		/// Set once the UnlockMain step succeeds; UnLockCommand then releases through m_cLock
		/// instead of CMD.UnLock.
		/// </summary>
		[JsonProperty]
		public bool unlock;
		[JsonProperty]
		public List<JobCarryMoreCarry> MoreCarry = new List<JobCarryMoreCarry>();
		/// <summary>
		/// Starts as Item.Actable and is cleared after pickup; while true, the job fails if the
		/// item stops being Actable.
		/// </summary>
		[JsonProperty]
		public bool Begintouch = true;

		/// <summary>
		/// Passed to every ToilPickUp; nonzero only for the building case set in OnPreStart.
		/// </summary>
		int moretry;
		List<int> m_lisMoreItem;
		ItemThing Item;
		SpaceThing Space;
		BuildingThing Building;

        /// <summary>
        /// Bag request from objs[0]; it is saved as owner ID and request ID in nP1 and nP2 and
        /// found again in OnAfterLoad.
        /// </summary>
        public ThingsBag.GetingData getdata
        {
			get;
			private set;
        }

        protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
        {
            if (getdata!=null)
            {
                data.nP1 = getdata.OwnerID;
                data.nP2 = getdata.ID;
            }
        }

		protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
		{
			// An owner ID of 0 or less means there was no request. A missing owner logs an error
			// and leaves getdata null.
			if (data.nP1 > 0 )
			{
				Thing th = ThingMgr.Instance.FindThingByID(data.nP1);

				if (th == null)
				{
					KLog.Err("JobCarry Error!");
					return;
				}
				getdata = th.Bag.GetGetingData(data.nP2);
			}
		}

		protected override void OnInit(params object[] objs)
		{
			Begintouch = true;
			unlock = false;
			m_nCarrycount = m_nTolCarrycount = 0;
			MoreCarry = new List<JobCarryMoreCarry>();
			getdata = null;
			moretry = 0;
			m_lisMoreItem = null;
			Item = null;
			Space = null;
			Building = null;
			// The item is the command owner, or WorkParam2 when the owner is not an item.
			Item = CMD.OwnerThing as ItemThing;
			if (Item == null)
			{
				Item = CMD.WorkParam2 as ItemThing;
			}
			GException.G_Assert(Item != null);
			Begintouch = Item.Actable;
			Thing Whatwork = CMD.WorkParam1 as Thing;
			if (objs.Length > 0 )
			{
				getdata = objs[0] as ThingsBag.GetingData;
			}

			if (CMD._WP3 != null)
			{
				m_lisMoreItem = CMD._WP3.GetOtherValue<List<int>>();
			}
			// Only Space and Building targets set a field; any other type leaves both null, and
			// GetToilList then adds no put-down step.
			if (Whatwork.ThingType == g_emThingType.Space)
			{
				Space = (SpaceThing)Whatwork;
			}
			else if (Whatwork.ThingType == g_emThingType.Building)
			{
				Building = (BuildingThing)Whatwork;
			}
		}
		protected override void OnPreStart(Npc npc)
		{
			CommandCarry CarryCmd = CMD as CommandCarry;
			// The main load is the smallest of the stack limit, the worker's capacity, the item's
			// free count, the command's free count and the space's free lock count (9999 without a
			// space). For example, 50, 30, 40, 100 and 20 give 20.
			m_nCarrycount = Mathf.Min(Item.def.MaxStack, Worker.GetCarryCount(Item.def), Item.FreeCount, CarryCmd.FreeCount, Space == null ? 9999 : Space.Lock.FreeCount);
			m_nTolCarrycount = m_nCarrycount;
			Thing Whatwork = CMD.WorkParam1 as Thing;
			if (Whatwork.ThingType == g_emThingType.Space)
			{
				// Room left after the main load. With the numbers above, min(20-20, 30-20, 50-20)
				// = 0, so nothing extra is gathered.
				int moreCount = Mathf.Min(Space.Lock.FreeCount - m_nCarrycount, Worker.GetCarryCount(Item.def) - m_nCarrycount, Item.def.MaxStack - m_nCarrycount);
				// Items with LingPower or YouPower above zero are never batched.
				if (moreCount > 0 && Item.LingPower <= 0 && Item.YouPower <= 0)
				{
					// Other Carry commands near the item's key qualify when their target is a
					// space or null and their item has the same def and no LingPower or YouPower.
					// The current command is excluded.
					List<Command> lisUnfinish = CommandMgr.Instance.FindCommandList("Carry", CMD.OwnerThing.Key, 5, npc, 5, (Command cmd) => 
					{
						if (cmd == CMD)
						{
							return false;
						}
						CommandCarry ccar = cmd as CommandCarry;
						Thing th = ccar.WorkParam1 as Thing;
						ItemThing other_item = ccar.OwnerThing as ItemThing;
						if ((th != null && th.ThingType != g_emThingType.Space) || ccar.OwnerThing.def != CarryCmd.OwnerThing.def || other_item.LingPower > 0 || other_item.YouPower > 0)
						{
							return false;
						}
						return true;
					});
					if (lisUnfinish != null)
					{
						for (int i = 0; i < lisUnfinish.Count; i++)
						{
							CommandCarry cmdCarry = (CommandCarry)lisUnfinish[i];
							if (cmdCarry == null)
							{
								break;
							}
							ItemThing old_item = cmdCarry.OwnerThing as ItemThing;
							// Each extra takes what remains of moreCount, capped by that command's
							// and item's free count and the stack size. The loop stops once
							// moreCount reaches zero.
							int nCount = Mathf.Min(cmdCarry.FreeCount , moreCount, old_item.FreeCount, Item.def.MaxStack);
							MoreCarry.Add(new JobCarryMoreCarry { cmd = cmdCarry, count = nCount});
							moreCount -= nCount;
							m_nTolCarrycount += nCount;	
							if (moreCount <= 0)
							{
								break;
							}
						}
					}
				}
			}
			if (Whatwork.ThingType == g_emThingType.Building)
			{
				if (m_lisMoreItem != null)
				{
					CommandBagBegItem begcmd = CarryCmd as CommandBagBegItem;
					// For buildings, the command is treated as a CommandBagBegItem and the
					// remaining room comes from its free count.
					int moreCount = Mathf.Min(begcmd.FreeCount - m_nCarrycount, Worker.GetCarryCount(Item.def) - m_nCarrycount, Item.def.MaxStack - m_nCarrycount);
					if (moreCount > 0)
					{
						for (int i = 0; i < m_lisMoreItem.Count; i++)
						{
							ItemThing otheritem = ThingMgr.Instance.FindThingByID(m_lisMoreItem[i]) as ItemThing;
							// A missing extra item logs an error and interrupts the job.
							if (otheritem == null || Item == null)
							{
								KLog.Err("citem == null || Item == null");
								InterruptJob("Error");
								return;
							}
							int nCount = Mathf.Min(moreCount, otheritem.FreeCount , Item.def.MaxStack);
							MoreCarry.Add(new JobCarryMoreCarry { itemID = otheritem.ID, count = nCount });
							moreCount -= nCount;
							m_nTolCarrycount += nCount;
							if (moreCount <= 0)
							{
								break;
							}
						}
					}
				}
				if (Whatwork.ThingType == g_emThingType.Building)
				{
					// For multi-cell or virtual buildings in a state up to Building_Op, moretry is
					// the larger of half a stack and five loads. For example, stack 50 and load 8
					// give max(25, 40) = 40.
					if (Whatwork.def.Building.BuildMode != g_emSelectMode.Single || Whatwork.def.Building.IsVirtualBuilding > 0)
					{
						if ((int)(Whatwork as BuildingThing).BuildingState <= (int)g_emBuildingState.Building_Op)
						{
							moretry = Mathf.Max(Item.def.MaxStack / 2, m_nCarrycount * 5);
						}
					}
				}
			}
				
		}

		/// <summary>
		/// Returns false, failing the job, when the target is gone or invalid, the bag request is
		/// no longer valid, or the item stopped being Actable before pickup.
		/// </summary>
		protected override bool OnCheckFaildCondition()
		{
			Thing Whatwork = CMD.WorkParam1 as Thing;
			if (Whatwork == null || !Whatwork.IsValid)
			{
				return false;
			}
            if (getdata != null )
            {
                if (!getdata.IsVaild)
                {
                    return false;
                }
            }

			if (Begintouch && Item!=null && !Item.Actable)
			{
				return false;
			}
			return true;
		}
		protected override void OnEnterJob(KStateQUnit unit)
		{
			// Registers the worker on each extra command; OnLeaveJob removes it again.
			for (int i = 0; i < MoreCarry.Count; i++)
			{
				if (MoreCarry[i].cmd != null)
				{
					MoreCarry[i].cmd.AddWorkOn(Worker);
				}
			}
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> toillist = new List<ToilBase>();
			// All locks come first: the main item, the space for the full total, then each extra
			// item. Each item is locked again with true on arrival.
			toillist.Add(new ToilLockThing(Item, m_nCarrycount));
			if (Space != null)
			{
				toillist.Add(new ToilLockThing(Space, m_nTolCarrycount, false, Item.def));
			}
			for (int i = 0; i < MoreCarry.Count; i++)
			{
				int iitem = MoreCarry[i].itemID;
				if (MoreCarry[i].cmd != null)
				{
					iitem = MoreCarry[i].cmd.OwnerThing.ID;
				}
				toillist.Add(new ToilLockThing(iitem, MoreCarry[i].count));
			}

			toillist.Add(ToilGoto.GotoGrid(Item.Key));
			toillist.Add(new ToilLockThing(Item, m_nCarrycount, true));
			Thing Whatwork = CMD.WorkParam1 as Thing;
			if (Whatwork.ThingType != g_emThingType.Building)
			{
				// Non-building targets release the owner's CMDLock for the main count right after
				// arrival, before pickup.
				toillist.Add(new ToilDo("_UnlockMain", 0, null, null) { P1 = ExParam.Create(m_nCarrycount) }.SetFlag("UnlockMain"));
			}
			// The last argument is false for bag requests.
			toillist.Add(new ToilPickUp(Item, m_nCarrycount, moretry, false, !(CMD is CommandBagBegItem)).SetFlag("PickUp"));
			for (int i = 0; i < MoreCarry.Count; i++)
			{
				int iitem = MoreCarry[i].itemID;
				if (MoreCarry[i].cmd != null)
				{
					iitem = MoreCarry[i].cmd.OwnerThing.ID;
				}
				ItemThing othitem = ThingMgr.Instance.FindThingByID(iitem) as ItemThing;
				toillist.Add(ToilGoto.GotoGrid(othitem.Key));
				toillist.Add(new ToilLockThing(iitem, MoreCarry[i].count, true));
				// _UnlockMore gets the MoreCarry index, releases that command and clears its cmd,
				// so later unlocks and finish counts skip it.
				toillist.Add(new ToilDo("_UnlockMore", 0, null, null) { P1 = ExParam.Create(i) });
				toillist.Add(new ToilPickUp(othitem, MoreCarry[i].count, moretry, false));
			}
			if (Space != null)
			{
				toillist.Add(ToilGoto.GotoGrid(Space.Key, g_emPathEndMode.OnPos));
				toillist.Add(new ToilLockThing(Space, m_nTolCarrycount, true));
				toillist.Add(new ToilPutDown(m_nTolCarrycount, Space));
			}
			else if (Building != null)
			{
				toillist.Add(ToilGoto.GotoThing(Building));
				toillist.Add(new ToilPutDown(m_nTolCarrycount, Building, getdata));
			}
			return toillist;
		}
		public static void _UnlockMain(ToilDo data, bool did)
		{
			data.Job.CMD.OwnerThing.CMDLock.UnLock(data.npc, data.P1.Get<int>());

		}

		public static void _UnlockMore(ToilDo data, bool did)
		{
			JobCarry.JobCarryMoreCarry cm = (data.Job as JobCarry).MoreCarry[data.P1.Get<int>()];
			if (cm.cmd != null)
			{
				cm.cmd.UnLock(data.npc, cm.count);
				cm.cmd.RemoveWorkOn(data.npc);
				cm.cmd = null;
			}
		}
		protected override void LockCommand()
		{
			if (CMD != null)
			{
				Thing Whatwork = CMD.WorkParam1 as Thing;
				// Building targets reserve the total on the command, other targets only the main
				// count; bag requests also fire BagBegUpdate for the owner.
				if (Whatwork.ThingType == g_emThingType.Building)
				{
					CMD.Lock(Worker, m_nTolCarrycount);
				}
				else
				{
					CMD.Lock(Worker, m_nCarrycount);
				}
				if (CMD is CommandBagBegItem)
				{
					EventMgr.Instance.EventTrigger(g_emEvent.BagBegUpdate, CMD.OwnerThing);
				}
			}

			for (int i = 0; i < MoreCarry.Count; i++)
			{
				if (MoreCarry[i].cmd != null)
				{
					MoreCarry[i].cmd.Lock(Worker, MoreCarry[i].count);
				}
			}
		}
		/// <summary>
		/// Releases the same counts LockCommand reserved.
		/// </summary>
		protected override void UnLockCommand()
		{
			if (CMD != null)
			{
				Thing th = CMD.WorkParam1 as Thing;
				if (th.ThingType == g_emThingType.Building)
				{
					if (unlock)
					{
						CMD.m_cLock.UnLock(Worker, m_nTolCarrycount);
					}
					else
					{
						CMD.UnLock(Worker, m_nTolCarrycount);
					}

				}
				else
				{
					if (unlock)
					{
						CMD.m_cLock.UnLock(Worker, m_nCarrycount);
					}
					else
					{
						CMD.UnLock(Worker, m_nCarrycount);
					}

				}

			}
			for (int i = 0; i < MoreCarry.Count; i++)
			{
				if (MoreCarry[i].cmd != null)
				{
					MoreCarry[i].cmd.UnLock(Worker, MoreCarry[i].count);
				}
			}

		}
		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
			if (state == g_emJobToilState.Succeeded)
			{
				// After a successful pickup, the failure check on Actable stops applying and
				// NeedCMD is cleared.
				if (toil.Flag == "PickUp")
				{
					Begintouch = false;
					NeedCMD = false;
				}
				if (toil.Flag == "UnlockMain")
				{
					unlock = true;
				}
			}
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			for (int i = 0; i < MoreCarry.Count; i++)
			{
				if (MoreCarry[i].cmd != null)
				{
					MoreCarry[i].cmd.RemoveWorkOn(Worker);
				}
			}
			if (Did && CMD != null)
			{
				Thing th = CMD.WorkParam1 as Thing;
				CommandCarry cco = CMD as CommandCarry;
				// For spaces each command is credited its own count; for buildings the one command
				// gets the total, since extras there are bare items.
				if (th.ThingType == g_emThingType.Space)
				{

					cco.FinishCount(m_nCarrycount);
					for (int i = 0; i < MoreCarry.Count; i++)
					{
						if (MoreCarry[i].cmd != null)
						{
							(MoreCarry[i].cmd as CommandCarry).FinishCount(MoreCarry[i].count);
						}
					}
				}
				if (th.ThingType == g_emThingType.Building)
				{
					cco.FinishCount(m_nTolCarrycount);
				}
			}
			// On failure with a bag request, WorkParam2 is cleared and ClearRealItem is called on
			// the request.
			if (!Did && getdata != null)
			{
                CMD.WorkParam2 = null;
				getdata.ClearRealItem();
			}
		}


	}
}
