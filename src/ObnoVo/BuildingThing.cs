/*
 * Takes a building through its life and runs it once it stands. AddMatNeed turns the def's costs
 * into build requests in the bag and sets WaitMats, or sets WaitBuild and adds a Build command
 * when nothing is needed. OnStep moves WaitMats on to WaitBuild once the bag's request list is
 * empty. Build then adds work until WorkToMake is reached, and BuildFinish empties the bag, fills
 * Hp and sets Working. While Working, OnStep steps the produce machine and the helper. Owners,
 * npcs inside and work space locks are kept as npc ids and resolved through ThingMgr on each use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// A building: it asks for its materials (bag requests), is built by workers (a Build
	/// command), then works: work spaces npcs lock and jump into, owners, produce list, helper.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingThing : Thing
	{
		/// <summary>
		/// Set only through ChangeState, which also marks the map's things dirty.
		/// </summary>
		[JsonProperty]
		public g_emBuildingState BuildingState { get; private set; }
		[JsonProperty]
		public float BuildValue;
		[JsonProperty]
		public float Incense;
		[JsonProperty]
		public g_emFengshuiRank FengShui = g_emFengshuiRank.Funny;
		[JsonProperty]
		public string ExDesc;
		[JsonProperty]
		public g_emBuildingPermission Permission;
		[JsonProperty]
		public BuildingHelper Helper;
		/// <summary>
		/// Ids rather than npcs; Owners resolves them on each read and drops any id that no longer
		/// finds an Npc.
		/// </summary>
		[JsonProperty]
		private List<int> m_lisOwnerIDs = new List<int>();
		/// <summary>
		/// Work space grid key to the id of the npc holding it.
		/// </summary>
		[JsonProperty]
		private Dictionary<int, int> m_mapWorkSpaceLock = new Dictionary<int, int>();
		[JsonProperty]
		private List<int> m_lisNpcIn = new List<int>();
		/// <summary>
		/// Id of the placeholder building this one is to move to while in WaitMove; QuitWaitMove
		/// sets it back to 0.
		/// </summary>
		[JsonProperty]
		private int m_nMoveToID;

		/// <summary>
		/// Not saved; the Collier property builds it lazily from the current Dir, and OnPutToGround
		/// clears it.
		/// </summary>
		private CollierData m_cCollier;
		public BuildingProduce ProduceMachine { get; private set; }
		public BuildingView View { get; private set; }

		public BuildingThing()
		{
		}

		public BuildingThing(Map _map, g_emThingDir dir) : base(g_emThingType.Building, _map, dir)
		{
		}

		public bool IsVirtualBuilding
		{
			get { return def.Building.IsVirtualBuilding > 0; }
		}

		public float BuildPercentage
		{
			// With WorkToMake 50 and BuildValue 20 this gives 0.4; the floor of 1 on the divisor
			// keeps a WorkToMake of 0 from dividing by zero.
			get { return Mathf.Clamp01(BuildValue / Mathf.Max(1f, def.Building.BeMade.WorkToMake)); }
		}

		public float PracticeEffectiveness
		{
			get { return def.Building.PracticeEffectiveness; }
		}

		public List<Npc> Owners
		{
			get { return m_lisOwnerIDs.ConvertAll(id => ThingMgr.Instance.FindThingByID(id) as Npc).FindAll(n => n != null); }
		}

		public override float MaxHp
		{
			get
			{
				float hp = base.MaxHp;
				if (StuffDef != null && StuffDef.MaxHp > 0)
				{
					// StuffDef.MaxHp is read as a percentage: base 200 with stuff 150 gives 300.
					hp *= StuffDef.MaxHp / 100f;
				}
				return hp;
			}
		}

		public override g_emElementKind ElementKind
		{
			get
			{
				// A def with no element takes the element of the material it is made of.
				if (def.ElementKind == g_emElementKind.None && StuffDef != null)
				{
					return StuffDef.ElementKind;
				}
				return def.ElementKind;
			}
		}

		private CollierData Collier
		{
			get
			{
				if (m_cCollier == null)
				{
					m_cCollier = new CollierData();
					// Without a Collider the data keeps empty lists, so obstacles and work spaces
					// fall back to Key.
					if (def.Collider != null)
					{
						m_cCollier.Init(def.Collider.GetGridsData(Dir), def.Collider.Offset);
					}
				}
				return m_cCollier;
			}
		}

		public List<int> GetObstacleKeys()
		{
			var rs = Collier.GetObstacle(Key);
			// An empty footprint still yields Key while AtG is true, so fengshui and touch grids
			// have a grid to work on.
			if (rs.Count == 0 && AtG)
			{
				rs.Add(Key);
			}
			return rs;
		}

		#region state

		public void ChangeState(g_emBuildingState state)
		{
			BuildingState = state;
			if (map != null)
			{
				map.Things.SetDirty();
			}
		}

		private bool NeedMats
		{
			// A non-null CostItems counts even when the list is empty.
			get { return def.Building.BeMade.CostStuffCount > 0 || def.Building.BeMade.CostItems != null; }
		}

		/// <summary>
		/// Asks for the materials; a building that needs none waits for its builder at once.
		/// </summary>
		public void AddMatNeed()
		{
			// Old requests and progress are cleared first, so calling this again does not ask
			// twice.
			Bag.RemoveBeg(ThingsBag.emBegType.Build);
			BuildValue = 0;
			if (!NeedMats)
			{
				ChangeState(g_emBuildingState.WaitBuild);
				AddCommandIfNotExist("Build");
				return;
			}
			ChangeState(g_emBuildingState.WaitMats);
			var made = def.Building.BeMade;
			if (made.CostStuffCount > 0 && StuffDef != null)
			{
				// The stuff's BeMaterial can change the count; without it the def's count is asked
				// as is.
				int c = StuffDef.Item.BeMaterial == null ? made.CostStuffCount : StuffDef.Item.BeMaterial.GetCostCount(made.CostStuffCount);
				Bag.AddBegItem(StuffDef.Name, c, ThingsBag.emBegType.Build, null, 0, 9999, g_emBehaviourWorkKind.Build);
			}
			if (made.CostItems != null)
			{
				foreach (var i in made.CostItems)
				{
					Bag.AddBegItem(i.name, i.count, ThingsBag.emBegType.Build, i.tag, i.minlevel, i.maxlevel > 0 ? i.maxlevel : 9999, g_emBehaviourWorkKind.Build);
				}
			}
		}

		/// <summary>
		/// Work on the building; true once it is finished.
		/// </summary>
		public bool Build(float speed, float dt, float rate = 1)
		{
			// States at or past Working in the enum report done without adding work.
			if (BuildingState >= g_emBuildingState.Working)
			{
				return true;
			}
			// With speed 2, dt 0.5 and rate 1 this adds 1 per step, so WorkToMake 50 takes 50
			// steps.
			BuildValue += speed * dt * rate;
			if (BuildValue >= def.Building.BeMade.WorkToMake)
			{
				BuildFinish(true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The building stands: materials are used up, and it starts working.
		/// </summary>
		public void BuildFinish(bool bywork)
		{
			RemoveCommand("Build");
			Bag.RemoveBeg(ThingsBag.emBegType.Build);
			// Delivered materials are used up by emptying the whole bag.
			Bag.DelAll();
			// Set to the full amount, so BuildPercentage reads 1 even when bywork is false.
			BuildValue = def.Building.BeMade.WorkToMake;
			Hp = MaxHp;
			// Rated before the state turns Working, so UpdateFengShui does not register it;
			// InitWorking does.
			UpdateFengShui();
			ChangeState(g_emBuildingState.Working);
			InitWorking();
			if (def.Building.IsRoof > 0)
			{
				// Only buildings sharing this grid key that can make a room take this roof's def
				// and stuff names.
				foreach (var t in map.Things.GetThingsAtGrid(Key))
				{
					if (t != this && t.ThingType == g_emThingType.Building && t.def.Building.CanMakeRoom > 0)
					{
						t.RoofDef = def.Name;
						t.RoofStuff = StuffDef == null ? null : StuffDef.Name;
					}
				}
			}
		}

		private void InitWorking()
		{
			// Called from both BuildFinish and OnAfterLoad; it creates each part only when it is
			// still null.
			if (ProduceMachine == null && def.Building.ProduceKind != g_emProduceKind.None)
			{
				ProduceMachine = new BuildingProduce(this, def.Building.Produces);
			}
			if (Helper == null && !string.IsNullOrEmpty(def.Building.Helper))
			{
				// The helper type is found by name in the ObnoVo namespace and bound to this
				// building.
				Helper = (BuildingHelper)Activator.CreateInstance(Type.GetType("ObnoVo." + def.Building.Helper));
				Helper.Init(this);
			}
			if (def.Building.NoFengshui <= 0)
			{
				SchoolMgr.Instance.SetUnitFengshui(ID, FengShui);
			}
		}

		public void DoDismantle()
		{
			// Key is read before removal. Half the stuff is dropped, at least 1: 5 gives 2, 1
			// gives 1.
			int key = Key;
			ThingMgr.Instance.RemoveThing(this, true, true);
			if (def.Building.BeMade.CostStuffCount > 0 && StuffDef != null)
			{
				map.DropItems(StuffDef.Name, null, Mathf.Max(1, def.Building.BeMade.CostStuffCount / 2), key);
			}
		}

		/// <summary>
		/// The building will move to the placeholder to. Moved by hand (not packed in an item),
		/// the command sits on the building itself.
		/// </summary>
		public void WaitMove(BuildingThing to, bool byitem = true)
		{
			m_nMoveToID = to.ID;
			ChangeState(g_emBuildingState.WaitMove);
			// Only a move by hand puts a MoveBuilding command, carrying the target id, on this
			// building.
			if (!byitem)
			{
				AddCommand("MoveBuilding", to.ID);
			}
		}

		public void QuitWaitMove()
		{
			m_nMoveToID = 0;
			ChangeState(g_emBuildingState.Working);
		}

		public void ShowRoof()
		{
			if (View != null)
			{
				View.EnterRoom();
			}
		}

		protected override void OnStep(float dt)
		{
			// An empty getting list means every request has been met.
			if (BuildingState == g_emBuildingState.WaitMats && Bag.m_lisGetingList.Count == 0)
			{
				ChangeState(g_emBuildingState.WaitBuild);
				AddCommandIfNotExist("Build");
			}
			if (BuildingState == g_emBuildingState.Working)
			{
				if (ProduceMachine != null)
				{
					ProduceMachine.Step(dt);
				}
				if (Helper != null)
				{
					Helper.Step(dt);
				}
			}
		}

		protected override void OnPutToGround()
		{
			// Clearing the cached footprint makes the next use rebuild it from the current Dir.
			m_cCollier = null;
			UpdateFengShui();
		}

		/// <summary>
		/// Rates the building by the share of its element over its grids, from the built things
		/// around it; once it works, the sect counts the new rank.
		/// </summary>
		public void UpdateFengShui()
		{
			if (def.Building.NoFengshui <= 0 && map != null)
			{
				var keys = GetObstacleKeys();
				float f = 0;
				foreach (var k in keys)
				{
					f += map.GetElementPower(k, ElementKind, this);
				}
				// The element power is averaged over the grids: three grids summing to 6 give 2.
				FengShui = GameDefine.GetBuildingFengshui(f / Mathf.Max(1, keys.Count));
				if (BuildingState == g_emBuildingState.Working)
				{
					SchoolMgr.Instance.SetUnitFengshui(ID, FengShui);
				}
			}
		}

		#endregion

		#region work spaces

		/// <summary>
		/// Grid keys of the work spaces; a building without any is worked on its own grid.
		/// </summary>
		public List<int> GetWorkSpaces()
		{
			// A new list is returned, so adding Key leaves the cached footprint as it was.
			var rs = Collier.GetWorkspaces(Key);
			if (rs.Count == 0)
			{
				rs.Add(Key);
			}
			return rs;
		}

		public bool IsWorkBuilding()
		{
			return def.Building.ProduceKind != g_emProduceKind.None || (def.Collider != null && !string.IsNullOrEmpty(def.Collider.Workspaces));
		}

		public bool CheckWorkSpaceVaild(int key)
		{
			// The building's own grid counts even though the building blocks it.
			return GetWorkSpaces().Contains(key) && (key == Key || map.CheckGridWalkAble(key));
		}

		public bool CheckWorkSpaceOK()
		{
			foreach (var k in GetWorkSpaces())
			{
				if (CheckWorkSpaceVaild(k))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A free work space key (a random one when rand), or -1.
		/// </summary>
		public int CheckWorkSpace(bool rand = true)
		{
			// Grids locked by any npc or no longer valid are left out.
			var free = GetWorkSpaces().FindAll(k => !m_mapWorkSpaceLock.ContainsKey(k) && CheckWorkSpaceVaild(k));
			if (free.Count == 0)
			{
				return -1;
			}
			return rand ? free[World.RandomRange(0, free.Count)] : free[0];
		}

		public void LockWorkSpace(Npc npc, int key, bool unlock = false)
		{
			if (unlock)
			{
				int id;
				// Only the npc that holds the space can unlock it; a lock by another npc
				// overwrites the holder.
				if (m_mapWorkSpaceLock.TryGetValue(key, out id) && id == npc.ID)
				{
					m_mapWorkSpaceLock.Remove(key);
				}
				return;
			}
			m_mapWorkSpaceLock[key] = npc.ID;
		}

		public Vector3 GetWorkSpacePos(int key)
		{
			return GridMgr.Inst.Grid2Postion(key);
		}

		/// <summary>
		/// The angle an npc in the work space turns to; 0 means toward the building. On the
		/// building's own grid it follows the building's facing.
		/// </summary>
		public float GetWorkSpaceAng(int key)
		{
			if (key != Key)
			{
				return 0;
			}
			switch (Dir)
			{
				// Down and any other facing fall through to 180.
				case g_emThingDir.Up: return 360;
				case g_emThingDir.Left: return 270;
				case g_emThingDir.Right: return 90;
			}
			return 180;
		}

		/// <summary>
		/// The nearest walkable grid touching the building, seen from okey; 0 when none.
		/// Through a building that blocks, only the grids around it count.
		/// </summary>
		public int GetWalkAbleTouchGrid(int okey, bool nopass = true, bool checkwalk = true, bool fogfind = false)
		{
			var keys = GetObstacleKeys();
			int best = 0;
			// best stays 0 when no grid passes the filters.
			int bestd = int.MaxValue;
			foreach (var k in keys)
			{
				var around = new List<int>(GridMgr.Inst.GetNeighbor(k));
				if (!nopass)
				{
					around.Add(k);
				}
				foreach (var a in around)
				{
					// Grids are skipped when in the footprint (with nopass), not walkable (with
					// checkwalk), or dark (unless fogfind).
					if ((nopass && keys.Contains(a)) || (checkwalk && !map.CheckGridWalkAble(a)) || (!fogfind && map.IsInDark(a)))
					{
						continue;
					}
					int d = GridMgr.Inst.sqrDistance(a, okey);
					if (d < bestd)
					{
						bestd = d;
						best = a;
					}
				}
			}
			return best;
		}

		public void NpcJumpIn(Npc npc, int key)
		{
			if (!m_lisNpcIn.Contains(npc.ID))
			{
				m_lisNpcIn.Add(npc.ID);
			}
		}

		public void NpcJumpOut(Npc npc, int key)
		{
			m_lisNpcIn.Remove(npc.ID);
			// Leaving also frees the work space the npc held at key.
			LockWorkSpace(npc, key, true);
		}

		public List<Npc> NpcsInBuilding()
		{
			return m_lisNpcIn.ConvertAll(id => ThingMgr.Instance.FindThingByID(id) as Npc).FindAll(n => n != null);
		}

		#endregion

		#region owners

		public void AddOwner(Npc npc)
		{
			if (!m_lisOwnerIDs.Contains(npc.ID))
			{
				m_lisOwnerIDs.Add(npc.ID);
			}
		}

		public void RemoveOwner(Npc npc)
		{
			m_lisOwnerIDs.Remove(npc.ID);
		}

		public bool HaveFreeOwner()
		{
			// An OwnerCount of 0 or below still allows one owner.
			return m_lisOwnerIDs.Count < Mathf.Max(1, def.Building.OwnerCount);
		}

		/// <summary>
		/// Drops owners that are gone or no longer sleep here.
		/// </summary>
		public void FixBed()
		{
			m_lisOwnerIDs.RemoveAll(id =>
			{
				var n = ThingMgr.Instance.FindThingByID(id) as Npc;
				// An owner is dropped when its id finds no Npc, when it is dead, or when its bed
				// is another building.
				return n == null || n.IsDeath || n.MyBed != this;
			});
		}

		#endregion

		/// <summary>
		/// A damaged working building asks to be repaired.
		/// </summary>
		public override bool ReduceDamage(float v, Npc from = null, g_emElementKind element = g_emElementKind.None, g_emDamageSource source = g_emDamageSource.None, Vector3? hitpos = null)
		{
			bool rs = base.ReduceDamage(v, from, element, source, hitpos);
			// Only a valid, working building still below MaxHp after the hit gets a FixBuilding
			// command, added once.
			if (IsValid && BuildingState == g_emBuildingState.Working && Hp < MaxHp)
			{
				AddCommandIfNotExist("FixBuilding");
			}
			return rs;
		}

		/// <summary>
		/// A building at no Hp stands as a ruin until rebuilt.
		/// </summary>
		protected override void OnDeath(g_emDamageSource source)
		{
			// Returns at once if already a ruin, so a second death does nothing more.
			if (BuildingState == g_emBuildingState.Destroied)
			{
				return;
			}
			RemoveCommand("FixBuilding");
			foreach (var n in NpcsInBuilding())
			{
				// Npcs inside are thrown out before the state turns Destroied.
				n.JumpOutFromBuilding(true);
			}
			ChangeState(g_emBuildingState.Destroied);
		}

		public override bool CheckWorkingAfterPutdown()
		{
			return base.CheckWorkingAfterPutdown() && BuildingState == g_emBuildingState.Working;
		}

		public override void OnInit(ThingDef def, bool load = false)
		{
			// The bag is created only when missing, so a loaded bag is kept.
			if (Bag == null)
			{
				Bag = new ThingsBag(this);
			}
		}

		public override void OnDraw(bool frist)
		{
			if (frist)
			{
				// The view is made only on the first draw; later draws just move it to Pos.
				View = ResourceLoader.Inst.NewGameObject("Building/BuildingTemplate").GetComponent<BuildingView>();
				View.Building = this;
				View.ChangeSpr(def.GetTexPath(-1), StuffDef, def.Name, false, false);
				if (!string.IsNullOrEmpty(ExDesc))
				{
					View.SendViewMessage("SetTitle", ExDesc);
				}
			}
			View.transform.position = Pos;
		}

		public override void OnClearDraw()
		{
			if (View != null)
			{
				UnityEngine.Object.Destroy(View.gameObject);
				View = null;
			}
		}

		protected override void OnDestroy()
		{
			foreach (var n in NpcsInBuilding())
			{
				n.JumpOutFromBuilding(true);
			}
			foreach (var n in Owners)
			{
				// Owners sleeping here lose their bed; owners with another bed keep theirs.
				if (n.MyBed == this)
				{
					n.SetBed(null);
				}
			}
			if (Bag != null)
			{
				Bag.RemoveBeg();
			}
			// The sect stops counting this building's fengshui.
			SchoolMgr.Instance.RemoveUnitFengshui(ID);
		}

		protected override void OnGetSaveData(SL_Thing rs)
		{
			// Only produce state goes here; the rest travels in the JsonProperty fields.
			rs.Building = new SL_Building();
			if (ProduceMachine != null)
			{
				ProduceMachine.OnGetSaveData(rs.Building);
			}
		}

		protected override void OnLoadSaveData(SL_Thing rs)
		{
		}

		protected override void OnAfterLoad(SL_Thing data)
		{
			// The machine is rebuilt, then its saved state is loaded into it; Helper is saved, so
			// InitWorking does not make a new one.
			if (BuildingState == g_emBuildingState.Working)
			{
				InitWorking();
				if (ProduceMachine != null && data != null && data.Building != null && data.Building.Produce != null)
				{
					ProduceMachine.OnLoadSaveData(data.Building);
					ProduceMachine.OnAfterLoad(data.Building);
				}
			}
		}
	}
}
