/*
 * Sends the worker off the map to explore and brings it back. OnEnterJob sets the exploring and
 * cannot-unequip flags. The plan flies to a reachable cell near a random map edge, then waits in
 * an open-ended toil flagged "Back". Finishing "Leave" registers the exploration and releases the
 * command. Finishing "Back" drains Ling and queues a flight home, either to a drop-off building
 * for loot or to a random life-area cell. OnStepJob ends the job once the worker is home. The
 * backing and point flags are saved with the job.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	[JsonObject(MemberSerialization.OptIn)]
	public class JobLeave2Explore : JobBase
	{

		public JobLeave2Explore()
		{

		}

		protected override void OnInit(params object[] objs)
		{
			// Set here, so the job cannot be interrupted from its first step.
			this.CantInterruptJob = true;
			this.backing = false;
			this.point = false;
		}

		protected override bool OnCheckFaildCondition()
		{
			return true;
		}

		protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
		{
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> list = new List<ToilBase>();
			int targetKey = 0;
			// The edge offset falls between 30% and 60% of the grid size, so a size of 200 gives
			// roughly 60–120. The loop adds 0–3 to it.
			int edgeOffset = World.RandomRange((int)((float)GridMgr.Inst.Size * 0.3f), (int)((float)GridMgr.Inst.Size * 0.6f));
			int firstSide = World.RandomRange(0, 4);
			for (int i = 0; i < 4; i++)
			{
				int side = firstSide + i;
				if (side >= 4)
				{
					// Wraps by 3 rather than 4, so index 0 is reached only when firstSide is 0. Only
					// the last loop result is used.
					side -= 3;
				}
				int edgeKey = 0;
				switch (side)
				{
				case 0:
					// Sides 0 and 1 are the two columns at x = 0 and x = Size − 1, and sides 2 and
					// 3 are the two rows at y = 0 and y = Size − 1. For example, firstSide 2
					// leaves the last pass on side 2 at (offset + 3, 0).
					edgeKey = GridMgr.Inst.P2Key(0, edgeOffset + i, false);
					break;
				case 1:
					edgeKey = GridMgr.Inst.P2Key(GridMgr.Inst.Size - 1, edgeOffset + i, false);
					break;
				case 2:
					edgeKey = GridMgr.Inst.P2Key(edgeOffset + i, 0, false);
					break;
				case 3:
					edgeKey = GridMgr.Inst.P2Key(edgeOffset + i, GridMgr.Inst.Size - 1, false);
					break;
				}
				targetKey = edgeKey;
			}
			if (targetKey > 0)
			{
				// Searches up to 25 around the edge cell and stops at the first cell with a path.
				// If none is found, targetKey stays on the edge cell itself.
				GridMgr.Inst.DoAroundKey(targetKey, 25, (int index, int node) => {
					if (this.Worker.map.CheckPath(this.Worker, node, g_emPathEndMode.OnPos, false, false) > 0)
					{
						targetKey = node;
						return false;
					}
					return true;
				});
				ToilGoto toilGoto = ToilGoto.GotoGrid(targetKey, g_emPathEndMode.OnPos, null);
				toilGoto.justfly = true;
				toilGoto.SetFlag("Leave");
				list.Add(toilGoto);
				toilGoto.FogFind = false;
			}
			// The command must be a CommandGoMapExplore. Its istary flag picks the status text for
			// the waiting toil, whose duration is -1.
			CommandGoMapExplore commandGoMapExplore = this.CMD as CommandGoMapExplore;
			list.Add(new ToilIdle(-1f, false, (!commandGoMapExplore.istary) ? TFMgr.Get("历练中") : TFMgr.Get("驻扎"), null, false, 0f).SetFlag("Back"));
			return list;
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			this.Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.MapExploring);
			this.Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT);
			// Carried award items are dropped when the job ends, with a message under whichever
			// message system is active.
			if (this.Worker.DropAllAwardItem())
			{
				if (MessageMgr.UseOldMessage)
				{
					MsgMgr.Instance.AddMsg(48, this.Worker, null, this.Worker.Key, true, false);
				}
				else
				{
					MessageMgr.Instance.AddMessage(42, new List<Thing>
					{
						this.Worker
					}, null, -1, this.Worker.Key, 0);
				}
			}
		}

		protected override void OnEnterJob(KStateQUnit unit)
		{
			this.Worker.SetSpecialFlag(g_emNpcSpecailFlag.MapExploring, 1);
			this.Worker.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT, 1);
		}

		protected override void OnStepJob(float dt, KStateQUnit unit)
		{
			// When the worker is flying home to a random cell (backing without point), the job
			// ends as soon as it is inside the activity scope. A trip to the drop-off building
			// skips this, so that walk can finish.
			if (!this.point && this.backing && this.Worker.map.IsInActivityScope(this.Worker.Key))
			{
				this.FinishJob();
				this.Worker.PropertyMgr.BodyData.CheckWaitDie();
				return;
			}
			ToilBase curToil = this.GetCurToil();
			if (curToil != null && curToil.Flag == "Back")
			{
				// Each step spent in the "Back" toil calls LeaveMapExplore while the worker is not
				// hidden.
				if (!this.Worker.IsHide)
				{
					this.Worker.LeaveMapExplore();
				}
			}
		}

		protected override void OnToilBegin(ToilBase toil)
		{
			if (toil.Flag == "Backing")
			{
				this.backing = true;
			}
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
			// Toils that fail or are cancelled add nothing to the plan.
			if (state != g_emJobToilState.Succeeded)
			{
				return;
			}
			if (toil.Flag == "Leave")
			{
				this.Worker.EnterMapExplore();
				CommandGoMapExplore commandGoMapExplore = this.CMD as CommandGoMapExplore;
				PlacesMgr.Instance.AddNpcMapExplore(this.Worker, commandGoMapExplore.place, commandGoMapExplore.istary);
				// The command is released here, so leaving the job later does not depend on it.
				this.NeedCMD = false;
				commandGoMapExplore.FinishCommand(false, false);
				return;
			}
			if (!(toil.Flag == "Back"))
			{
				return;
			}
			bool flag = true;
			// Returning costs 10–30% of maximum Ling: with a MaxLing of 100, between 10 and 30 is
			// removed.
			this.Worker.AddLing(-this.Worker.MaxLing * World.RandomRange(0.1f, 0.3f));
			if (this.Worker.AwardItems != null && this.Worker.AwardItems.Count > 0)
			{
				// A worker carrying loot walks to the nearest "ExploreBackPlace" building and sets
				// point, so OnStepJob's early finish does not fire on the way.
				BuildingThing buildingThing = this.Worker.map.Things.FindBuilding(this.Worker, 9999, null, 0, false, true, 0, 9999, null, "ExploreBackPlace", true);
				if (buildingThing != null)
				{
					ToilGoto toilGoto = ToilGoto.GotoGrid(buildingThing.Key, g_emPathEndMode.Touch, TFMgr.Get("放下收获"));
					toilGoto.SetFlag("Backing");
					this.AddToil(toilGoto);
					this.point = true;
					toilGoto.FogFind = false;
					return;
				}
			}
			if (flag)
			{
				int num = this.Worker.map.GetRandomWalkAbleKeyinLifeArea();
				// If the random life-area cell cannot be walked on, the nearest walkable cell
				// within 5 of it is used instead.
				if (!this.Worker.map.CheckGridWalkAble(num, false))
				{
					num = this.Worker.map.GetWalkableAround(num, 5, false, 0, null);
				}
				ToilGoto toilGoto2 = ToilGoto.GotoGrid(num, g_emPathEndMode.Immediately, null);
				toilGoto2.justfly = true;
				toilGoto2.SetFlag("Backing");
				this.AddToil(toilGoto2);
				toilGoto2.FogFind = false;
			}
		}

		[JsonProperty]
		private bool backing;

		[JsonProperty]
		private bool point;
	}
}
