/*
 * Runs an NPC's free time: wandering, idling and a few special cases for puppets, zombies and
 * runaways. OnInit reads an optional runaway flag. OnEnterJob sets the free and speed state, and
 * OnLeaveJob undoes it. GetToilList builds one short plan: a walk target if one passes its checks,
 * then an idle or lantern toil. OnToilBegin, OnToilFinish and OnStepJob raise the Fun need as the
 * plan runs. OnCheckFaildCondition polls every five seconds for another job whose BehavioursSort
 * is lower.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObnoVo
{

	[JsonObject(MemberSerialization.OptIn)]
	public class JobFree : JobBase
	{
		/// <summary>
		/// Set only from OnInit's first argument. Switches wandering to the wider 3–10 cell range,
		/// skips the speed cap and Room checks, and adds the FLAG_RUNAWAY counter for the length of
		/// the job.
		/// </summary>
		[JsonProperty]
		protected bool runaway;

		/// <summary>
		/// Grid key of the last hot point chosen as a walk target. It is not cleared when a later
		/// plan picks another spot, so OnStepJob also checks IsHotPoint before using it.
		/// </summary>
		[JsonProperty]
		protected int hotp;

		/// <summary>
		/// Set when a toil flagged "Idle" begins, and cleared again on each OnEnterJob.
		/// </summary>
		[JsonProperty]
		protected bool idle;

		/// <summary>
		/// Grid key of the puppet or zombie wander target from the last plan, or 0 if there is
		/// none. A positive value also means the 0.5 speed cap may apply, which OnLeaveJob removes.
		/// </summary>
		[JsonProperty]
		protected int puppetwalk;

		/// <summary>
		/// Not serialized, so after a load it starts at 0 and the first check runs at once.
		/// </summary>
		private float newjobT;

		public JobFree()
		{
		}

		protected override void OnInit(params object[] objs)
		{
			this.runaway = false;
			this.newjobT = 0f;
			this.puppetwalk = 0;
			if (objs.Length > 0)
			{
				this.runaway = (bool)objs[0];
			}
		}

		protected override void OnPreStart(Npc npc)
		{
		}

		/// <summary>
		/// Sets up a worship action at a "Bury" building whose first occupant has a Normal relation
		/// with the worker, and binds the action to the worker.
		/// </summary>
		private void AddBaiFeng()
		{
			Npc tnpc = null;
			BuildingThing buildingThing = this.Worker.map.Things.FindBuilding(this.Worker, 9999, "Bury", 0, false, false, 0, 9999, (BuildingThing bd) => {
				// Half of all candidates are skipped at random, so the building chosen is not
				// always the nearest match.
				if (World.RandomRate(0.5f))
				{
					return false;
				}
				List<Npc> list = bd.NpcsInBuilding();
				if (list.Count > 0)
				{
					Npc item = list[0];
					string text = string.Empty;
					g_emRelationLevel maxRelationLevel = item.PropertyMgr.RelationData.GetMaxRelationLevel(this.Worker, out text);
					if (maxRelationLevel == g_emRelationLevel.Enemy || maxRelationLevel != g_emRelationLevel.Normal)
					{
						return false;
					}
					// Captured for the command's parameter below. It holds the occupant of the
					// building this filter last accepted.
					tnpc = item;
					return true;
				}
				return false;
			}, (string)null, false);
			if (buildingThing != null)
			{
				CommandSimpleAction simpleAction = buildingThing.AddSimpleActionCommand(20f, null, TFMgr.Get("祭拜"), "Bury", 1200f, null, 0, null, "SimpleAction");
				simpleAction.P1 = ExParam.Create(tnpc.ID);
				simpleAction.BindNpc = this.Worker.ID;
			}
		}

		protected override void OnEnterJob(KStateQUnit unit)
		{
			this.idle = false;
			this.Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT);
			this.Worker.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_ISFREE, 1);
			this.Worker.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Quiet);
			// Carry kind 5 is set for body puppets and zombies. OnLeaveJob resets it to 0 only for
			// body puppets.
			if (this.Worker.BodyPuppet || this.Worker.IsZombie)
			{
				this.Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 5);
			}
			if (!this.Worker.IsPuppet && !this.Worker.IsZombie)
			{
				if (!this.runaway)
				{
					// Caps walking speed at 2 without raising slower walkers: a speed of 3.5
					// becomes 2, while 1.2 stays 1.2.
					this.Worker.PropertyMgr.SetPropertyOverwrite("MoveSpeed", Mathf.Min(this.Worker.GetSpeed(), 2f));
					// A 0.1% chance on each entry to add a worship action.
					if (World.RandomRate(0.001f))
					{
						this.AddBaiFeng();
					}
				}
				else
				{
					this.Worker.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_RUNAWAY, 1);
				}
			}
			// puppetwalk still holds the value from the last plan or the saved state. OnInit
			// resets it to 0, so a fresh job skips this cap.
			if (this.puppetwalk > 0)
			{
				this.Worker.PropertyMgr.SetPropertyOverwrite("MoveSpeed", Mathf.Min(this.Worker.GetSpeed(), 0.5f));
			}
			this.Worker.ClearHand();
		}

		protected override bool OnCheckFaildCondition()
		{
			// The job search is throttled by newjobT to once per 5 seconds of world time. In
			// between, only CanDoAction decides the result.
			if (World.Instance.TolSecond - this.newjobT >= 5f)
			{
				this.newjobT = World.Instance.TolSecond;
				JobBase next = this.Worker.JobEngine.TryFindJob();
				// Returns false when the job found has a lower BehavioursSort than this one.
				// Otherwise the result depends only on CanDoAction.
				if (next != null && next.BehavioursSort < this.BehavioursSort)
				{
					return false;
				}
			}
			if (!this.Worker.CanDoAction)
			{
				return false;
			}
			return true;
		}

		protected override List<ToilBase> GetToilList()
		{
			List<ToilBase> toilBases = new List<ToilBase>();
			// Puppets and zombies get their own plan, and the walk and idle logic below is skipped
			// for them.
			if (this.Worker.IsPuppet || this.Worker.IsZombie)
			{
				BuildingThing res = null;
				if (this.Worker.IsPuppet)
				{
					res = this.Worker.map.Things.GetThingAtGrid(this.Worker.Key, g_emThingType.Building) as BuildingThing;
					// A puppet that is not already on a building tagged "PuppetPlace" may wander
					// within 0–3 cells, but only if it is a body puppet and wins a coin flip.
					if (res == null || res.TagData.CheckTag("PuppetPlace") <= 0)
					{
						if (this.Worker.BodyPuppet && World.RandomRate(0.5f))
						{
							this.puppetwalk = this.Worker.map.Terrain.RandomTerrain(this.Worker.Key, null, true, 0, 3);
						}
						else
						{
							this.puppetwalk = 0;
						}
					}
					else
					{
						this.puppetwalk = 0;
					}
				}
				else
				{
					// Zombies always try to wander, within 0–5 cells.
					this.puppetwalk = this.Worker.map.Terrain.RandomTerrain(this.Worker.Key, null, true, 0, 5);
				}
				if (this.puppetwalk > 0)
				{
					toilBases.Add(ToilGoto.GotoGrid(this.puppetwalk, g_emPathEndMode.OnPos, TFMgr.Get("游荡")));
					toilBases.Add(new ToilIdle(5f, false, null, null, false, 0f));
				}
				else if (this.Worker.IsZombie)
				{
					toilBases.Add(new ToilIdle(5f, false, TFMgr.Get("嗷~"), null, false, 0f));
				}
				else if (this.Worker.IsPuppet)
				{
					// A puppet outside a PuppetPlace building looks for one within 20 cells. It
					// locks a work space there, walks to it and jumps in. Then it idles for 5
					// seconds and jumps back out.
					if (this.Worker.InBuilding == null || this.Worker.InBuilding.TagData.CheckTag("PuppetPlace") <= 0)
					{
						res = this.Worker.map.Things.FindBuilding(this.Worker, 20, "PuppetPlace", 0, true, true, 0, 9999, null, null, true);
						if (res != null)
						{
							int idx = res.CheckWorkSpace(false);
							toilBases.Add(new ToilLockWorkSpace(res, idx, false));
							toilBases.Add(ToilGoto.GotoThing(res, g_emPathEndMode.Touch, idx, false, null));
							toilBases.Add(new ToilJump2Building(res, idx, false));
						}
					}
					toilBases.Add(new ToilIdle(5f, false, null, null, false, 0f));
					toilBases.Add(new ToilJump2Building(null, 0, true));
				}
			}
			else if (this.runaway || World.RandomRate(0.4f) || this.Worker.map.Things.GetNpcByKey(this.Worker.Key).Count > 1)
			{
				int walkpos = 0;
				bool hotpoint = false;
				if (!this.runaway && this.Worker.IsPlayerThing)
				{
					// For a player NPC that is not running away, half the time the target is a hot
					// point. It falls back to a random activity-scope cell if there is no hot
					// point or no path to it.
					if (World.RandomRate(0.5f))
					{
						walkpos = this.Worker.map.GetRandomHotPoint();
						if (walkpos <= 0 || this.Worker.map.CheckPath(this.Worker, walkpos, g_emPathEndMode.AroundTouchOnly, false, true) <= 0)
						{
							List<int> area = this.Worker.map.GetActivityScope();
							walkpos = area[World.RandomRange(0, area.Count)];
						}
						else
						{
							// A hot point is approached with AroundTouchOnly rather than stood on,
							// and hotp is kept so that idling there adds Fun.
							hotpoint = true;
							this.hotp = walkpos;
						}
					}
					else
					{
						List<int> area2 = this.Worker.map.GetActivityScope();
						walkpos = area2[World.RandomRange(0, area2.Count)];
					}
				}
				else
				{
					int k = this.Worker.Key;
					// Non-player humans wander around their birth grid instead of their current
					// cell.
					if (this.Worker.Race.RaceType == g_emNpcRaceType.Human && !this.Worker.IsPlayerThing)
					{
						k = this.Worker.BornGrid;
					}
					if (this.Worker.IsPlayerThing && World.RandomRate(0.6f))
					{
						List<int> area3 = this.Worker.map.GetActivityScope();
						walkpos = area3[World.RandomRange(0, area3.Count)];
					}
					else
					{
						// The distance range is 0–3 cells normally and 3–10 when running away.
						walkpos = this.Worker.map.Terrain.RandomTerrain(k, null, true, (!this.runaway) ? 0 : 3, (!this.runaway) ? 3 : 10);
					}
					if (!this.runaway)
					{
						if (AreaMgr.Instance.CheckArea(walkpos, "Room") != null)
						{
							walkpos = 0;
						}
					}
				}
				// A target is dropped (set to 0) if a building stands on it or it lies in a Room
				// owned by others. A room with no owners is allowed.
				if (!this.runaway)
				{
					Thing buildingAtPos = this.Worker.map.Things.GetThingAtGrid(walkpos, g_emThingType.Building);
					if (buildingAtPos != null)
					{
						walkpos = 0;
					}
					else
					{
						AreaRoom room = AreaMgr.Instance.CheckArea(walkpos, "Room") as AreaRoom;
						if (room != null && room.m_lisOwner.Count > 0 && !room.m_lisOwner.Contains(this.Worker))
						{
							walkpos = 0;
						}
					}
				}
				if (!this.Worker.CheckKeyStayOK(walkpos))
				{
					walkpos = 0;
				}
				if (walkpos != 0)
				{
					// Fog finding is used only for player NPCs that are not running away. The last
					// CheckPath argument gets the same value.
					if (this.Worker.map.CheckPath(this.Worker, walkpos, hotpoint ? g_emPathEndMode.AroundTouchOnly : g_emPathEndMode.OnPos, false, this.Worker.IsPlayerThing && !this.runaway) != 0)
					{
						toilBases.Add(ToilGoto.GotoGrid(walkpos, (!hotpoint) ? g_emPathEndMode.OnPos : g_emPathEndMode.AroundTouchOnly, null).SetMoveLock(true).SetFogFind(this.Worker.IsPlayerThing && !this.runaway));
						// After the walk, a runaway gets no idle or lantern toil, so the plan ends
						// at the target.
						if (!this.runaway && !this.CheckKongMing(walkpos, toilBases))
						{
							toilBases.Add(this.GetFreeIdle());
						}
					}
					else if (!this.CheckKongMing(this.Worker.Key, toilBases))
					{
						toilBases.Add(this.GetFreeIdle());
					}
				}
				else if (!this.CheckKongMing(this.Worker.Key, toilBases))
				{
					toilBases.Add(this.GetFreeIdle());
				}
			}
			else if (!this.CheckKongMing(this.Worker.Key, toilBases))
			{
				toilBases.Add(this.GetFreeIdle());
			}
			return toilBases;
		}

		/// <summary>
		/// Adds a 10-second lantern idle flagged "Kongming" and returns true, so callers skip the
		/// plain idle. It applies only to player Wisdom-race NPCs that are not running away. The
		/// world's KongMing flag must be on, light must be at most 40, the weather must be None,
		/// and the cell must not be in a Room.
		/// </summary>
		private bool CheckKongMing(int key, List<ToilBase> toils)
		{
			if (this.runaway || !this.Worker.IsPlayerThing || this.Worker.Race.RaceType != g_emNpcRaceType.Wisdom)
			{
				return false;
			}
			if (this.Worker.world.KongMing && this.Worker.world.Weather.GetLight() <= 40f && AreaMgr.Instance.CheckArea(key, "Room") == null && this.Worker.world.Weather.CurWeather == g_emWeatherKind.None)
			{
				toils.Add(new ToilIdle(10f, false, TFMgr.Get("放灯"), "gain", true, 0f).SetFlag("Kongming"));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Every result is flagged "Idle", so OnToilBegin marks the job idle. Non-Wisdom races with
		/// a FreeLength of, for example, 3 have a 30% chance of playing "Free" for 3–5 seconds.
		/// </summary>
		private ToilBase GetFreeIdle()
		{
			if (this.Worker.Race.RaceType == g_emNpcRaceType.Wisdom)
			{
				return new ToilIdle(World.RandomRange(2f, 5f), false, null, this.GetFreeAni(), false, 0f).SetFlag("Idle");
			}
			if (this.Worker.Race.FreeLength <= 0f || World.RandomRate(0.7f))
			{
				return new ToilIdle(World.RandomRange(2f, 5f), false, null, "Idle", false, 0f).SetFlag("Idle");
			}
			return new ToilIdle(World.RandomRange(this.Worker.Race.FreeLength, this.Worker.Race.FreeLength + 2f), false, null, "Free", false, this.Worker.Race.FreeLength).SetFlag("Idle");
		}

		/// <summary>
		/// Each special case wins only on a coin flip, so a cold, tired worker sneezes half the
		/// time and plays the rest animation a quarter of the time.
		/// </summary>
		private string GetFreeAni()
		{
			float temperature = this.Worker.map.GetTemperature(this.Worker.Key);
			float comfyMin = this.Worker.GetProperty("ComfyTMin");
			if (temperature < comfyMin && World.RandomRate(0.5f))
			{
				return "Sneeze";
			}
			if (this.Worker.Needs.GetNeedLevel(g_emNeedType.Rest) >= 3 && World.RandomRate(0.5f))
			{
				return "ksPLSZ";
			}
			if (this.Worker.Needs.GetNeedLevel(g_emNeedType.Fun) >= 2 && World.RandomRate(0.5f))
			{
				return "fadai3";
			}
			return Freeanis[World.RandomRange(0, Freeanis.Length)];
		}

		protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
		{
			// Fun gain shrinks as Free tiredness builds up: with tiredness read back as 0.25 the
			// gain is 1 × 0.75 × 2 = 1.5, and at 1 it is zero.
			this.Worker.Fun.AddTired("Free", 0.012f, -1);
			float tired = this.Worker.Fun.GetTired("Free");
			this.Worker.Needs.AddNeedValue(g_emNeedType.Fun, 1f * (1f - tired) * 2f);
		}

		protected override void OnLeaveJob(KStateQUnit unit)
		{
			if (this.Worker.BodyPuppet)
			{
				this.Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 0);
			}
			this.Worker.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_ISFREE, 1);
			this.Worker.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);
			// Puppets keep their speed overwrite unless they wandered. Other workers clear it or
			// drop their runaway flag, depending on which one OnEnterJob set.
			if (!this.Worker.IsPuppet)
			{
				if (!this.runaway)
				{
					this.Worker.PropertyMgr.RemovePropertyOverwrite("MoveSpeed");
				}
				else
				{
					this.Worker.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_RUNAWAY, 1);
				}
			}
			else if (this.puppetwalk > 0)
			{
				this.Worker.PropertyMgr.RemovePropertyOverwrite("MoveSpeed");
			}
			// Runs on every exit, so a puppet that jumped into a PuppetPlace building is released
			// even if its plan was cut short.
			this.Worker.JumpOutFromBuilding(false);
		}

		protected override void OnToilBegin(ToilBase toil)
		{
			if (toil.Flag == "Idle")
			{
				this.idle = true;
			}
			if (toil.Flag == "Kongming")
			{
				// The lantern object spawns one unit above the worker.
				ResourceLoader.Inst.NewGameObject("kongming", this.Worker.Pos + Vector3.up, Quaternion.identity, string.Empty);
			}
		}

		protected override void OnStepJob(float dt, KStateQUnit unit)
		{
			// While idling at a hot point that still exists, Fun rises by 1 per second, so 5
			// seconds of idling adds 5.
			if (this.idle && !this.runaway && this.hotp > 0 && this.Worker.map.IsHotPoint(this.hotp))
			{
				this.Worker.Needs.AddNeedValue(g_emNeedType.Fun, 1f * dt);
			}
		}

		private static string[] Freeanis = new string[] { "fadai2", "ksYH", "ksLRDL", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
	}
}
