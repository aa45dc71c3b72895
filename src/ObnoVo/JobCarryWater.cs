/*
 * Fetches water and delivers it to the command owner. WorkParam0 selects the source: 1 means a
 * terrain key in WorkParam1, 2 means a building in WorkParam1. From a building named WaterTank,
 * the worker locks existing water items in its bag and takes them. Elsewhere, _OnToilDo creates
 * water in the worker's bag after the ToilDo wait. The water is then carried to the owner and put
 * down, optionally against a bag request. Lock and finish counts depend on whether the command is
 * a CommandCarryWater or a CommandBagBegItem.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo;
using System.Collections.Generic;


namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobCarryWater : JobBase
	{
		/// <summary>
		/// Units to deliver: 60 by default, or the command's free count when a bag request is
		/// passed. Only this field is serialized; OnInit rebuilds the others.
		/// </summary>
		[JsonProperty]
		int WaterCount;
		int where;
		int terrainkey;
		BuildingThing building;

        /// <summary>
        /// Saved as owner ID and request ID in nP1 and nP2 and found again in OnAfterLoad, as in
        /// JobCarry.
        /// </summary>
        public ThingsBag.GetingData getdata;

        public JobCarryWater()
		{ }

        protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
        {
            if (getdata != null)
            {
                data.nP1 = getdata.OwnerID;
                data.nP2 = getdata.ID;
            }
        }
        protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
        {
            if (data.nP1 > 0 && data.nP2 > 0 && data.nP2 > 0)
            {
                Thing th = ThingMgr.Instance.FindThingByID(data.nP1);
                if (th == null || th.Bag == null)
                {
                    return;
                }
                getdata = th.Bag.GetGetingData(data.nP2);
            }
        }

		protected override void OnInit(params object[] objs)
		{
			where = 0;
			terrainkey = 0;
			building = null;
			getdata = null;
			WaterCount = 60;
			if (objs.Length > 0)
			{
				getdata = objs[0] as ThingsBag.GetingData;
				WaterCount = (CMD as CommandCarry).FreeCount;
			}
			where = (int)CMD.WorkParam0;
			if (where == 1)
			{
				terrainkey = (int)CMD.WorkParam1;
			}
			else if (where == 2)
			{
				building = (BuildingThing)CMD.WorkParam1;
			}
		}
		protected override void OnPreStart(Npc npc)
		{     
			// For a WaterTank, subtracts the icount FindItem reports; for example, 60 with icount
			// 20 leaves 40.
			if (where == 2 && building.def.Name == "WaterTank")//取水点
			{
				int icount;

				List<ItemThing> isuitable = building.Bag.FindItem("Item_Water", WaterCount, out icount, false);
				if (icount > 0)
				{
					WaterCount -= icount;

				}
			}
		}

		protected override void LockCommand()
		{
			// A CommandCarryWater reserves one unit; any other command is treated as
			// CommandBagBegItem and reserves WaterCount.
			CommandCarryWater cmdbagbeg = CMD as CommandCarryWater;
			if (cmdbagbeg != null)
			{
				cmdbagbeg.Lock(Worker, 1);
			}
			else
			{
				CommandBagBegItem icomand = CMD as CommandBagBegItem;
				icomand.Lock(Worker, WaterCount);
			}
		}
		protected override void UnLockCommand()
		{
			CommandCarryWater cmdbagbeg = CMD as CommandCarryWater;
			if (cmdbagbeg != null)
			{
				cmdbagbeg.UnLock(Worker, 1);
			}
			else
			{
				CommandBagBegItem icomand = CMD as CommandBagBegItem;
				icomand.UnLock(Worker, WaterCount);
			}

		}

		protected override bool OnCheckFaildCondition()
		{
			if (!CMD.OwnerThing.IsValid)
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

			return true;

		}
		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> toillist = new List<ToilBase>();
			int workspacekey = 0;
			List<ItemThing> ichecklist = null;
			float waittime=10;
			if (where == 2)
			{
				// The building must yield a positive work-space key.
				workspacekey = building.CheckWorkSpace(false);
				GException.G_Assert(workspacekey > 0);
				if (building.def.Name == "WaterTank")
				{
					waittime = 2;
					int icount;
					// Locks items in order, each for the lesser of its free count and what
					// remains, until enough is locked. For example, 40 wanted from items with 25
					// and 30 free locks 25, then 15.
					ichecklist = building.Bag.FindItem("Item_Water", WaterCount, out icount, true);
					GException.G_Assert(ichecklist != null);
					int w_count = WaterCount;
					if (icount > 0)
					{
						w_count -= icount;
					}
					WaterCount = w_count;
					for (int i = 0; i < ichecklist.Count; i++)
					{
						int checkcount = Mathf.Min(ichecklist[i].FreeCount, w_count);
						toillist.Add(new ToilLockThing(ichecklist[i], checkcount));
						w_count -= checkcount;
						if (w_count <= 0)
						{
							break;
						}
					}
				}
				toillist.Add(new ToilLockWorkSpace(building, workspacekey, false));
			}
			if (where == 1)
			{
				toillist.Add(ToilGoto.GotoGrid(terrainkey));
			}

			if (where == 2)
			{
				toillist.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workspacekey));
				toillist.Add(new ToilJump2Building(building, workspacekey, false));
			}
			// Item IDs go into P1 because the callback is static and looks the items up again.
			List<int> ilistkey =null;
			if (ichecklist != null)
			{
				ilistkey = new List<int>();
                foreach (var item in ichecklist)
                {
					ilistkey.Add(item.ID);
                }
				
			}
			toillist.Add(new ToilDo("_OnToilDo", waittime, TFMgr.Get("打水"), "assemble") { P1 = ExParam.Create(ilistkey) });
			toillist.Add(new ToilJump2Building(building, workspacekey, true));

			toillist.Add(ToilGoto.GotoThing(CMD.OwnerThing));
			toillist.Add(new ToilPutDown(0, CMD.OwnerThing,getdata));
			return toillist;
		}

		public static void _OnToilDo(ToilDo data, bool did)
		{
			Npc worker = data.npc;
			JobCarryWater ntd = data.Job as JobCarryWater;
			if (ntd.where == 2 && ntd.building.def.Name == "WaterTank")
			{

				List<int>il = data.P1.GetOtherValue<List<int>>();

				int nCarryCount = ntd.WaterCount;
				for (int i = 0; i < il.Count; i++)
				{
					Thing iitem = ThingMgr.Instance.FindThingByID(il[i]);
					// Each item's locks held by this NPC are released, and the released count is
					// split off into the worker's hand until WaterCount is covered.
					int nLockCount = iitem.Lock.UnLockAllByOwner((ILockUnit)data.npc);
					ItemThing itemthing = (iitem as ItemThing).Split(nLockCount);
					worker.PickItem(itemthing);
					nCarryCount -= nLockCount;
					if (nCarryCount <= 0)
					{
						break;
					}
				}
			}
			else
			{
				// Other sources create WaterCount water directly in the worker's bag.
				ItemThing newitem = worker.Bag.AddItem("Item_Water", ntd.WaterCount);
				worker.PickItem(newitem);
			}
			data.npc.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.Water);
		}
		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (Did && CMD != null)
			{
				CommandCarryWater cmdbeg = CMD as CommandCarryWater;
				if (cmdbeg != null)
				{
					cmdbeg.FinishCount(1);
				}
				else
				{
					CommandBagBegItem comBeg = CMD as CommandBagBegItem;
					comBeg.FinishCount(WaterCount);
				}
			}
			// On failure, any item still in hand is put down and removed from the world.
			if (!Did)
			{
				if (Worker.ItemInHand != null)
				{
					ItemThing sitem = Worker.PutDownItem(0);
					ThingMgr.Instance.RemoveThing(sitem);
				}
			}
			// The carry flag is reset whether or not the job succeeded.
			Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.None);
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{

		}



	}
}
