/*
 * Base class of every map object: it keeps identity, grid position, count, hp, ling and camp, plus
 * the list of commands placed on it, and exposes virtual On* hooks that subclasses override for
 * init, moves, drawing, death and saving. A new thing goes through the constructor and then Init;
 * a loaded one is read by LoadSaveData, then LoadInit relinks its defs, map and locks, then
 * AfterLoad restores the bag and redraws. Defs, stuff and space thing are held both as objects and
 * as saved names or ids, which their setters keep in step. Destroy clears commands, lifts the
 * thing off the ground, runs OnDestroy and marks it invalid, only once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Anything that stands on the map: npc, item, building, plant, storage space. Only
	/// [JsonProperty] members are saved; the defs are saved by name and looked up again.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Thing : SLClassDataAddion<SL_Thing>, ILockUnit
	{
		public static class Cell
		{
			public const g_emEquipType None = g_emEquipType.None;
		}

		[JsonProperty]
		public int ID { get; set; }
		[JsonProperty]
		public g_emThingType ThingType { get; protected set; }
		/// <summary>
		/// Grid key; PickUp sets it to 0, and SetPostion ignores keys at or below 0.
		/// </summary>
		[JsonProperty]
		public int Key { get; protected set; }
		[JsonProperty]
		public g_emThingDir Dir { get; protected set; }
		/// <summary>
		/// True while on a grid; most map queries in this class return null, 0 or false when it is
		/// false.
		/// </summary>
		[JsonProperty]
		public bool AtG { get; protected set; }
		[JsonProperty]
		public int Count { get; protected set; }
		[JsonProperty]
		public int Rate { get; set; }
		[JsonProperty]
		public float Quality { get; protected set; }
		[JsonProperty]
		public float Hp { get; set; }
		[JsonProperty]
		public float LingV { get; protected set; }
		[JsonProperty]
		public g_emFightCamp Camp { get; protected set; }
		[JsonProperty]
		public bool ActDisable { get; set; }
		[JsonProperty]
		public int Priority { get; protected set; }
		[JsonProperty]
		public int StoryCMD { get; set; }
		[JsonProperty]
		public string Author { get; set; }
		[JsonProperty]
		public int LastWalkable { get; set; }
		[JsonProperty]
		public string RoofDef;
		[JsonProperty]
		public string RoofStuff;
		[JsonProperty]
		public float AccommodateAddv { get; set; }
		/// <summary>
		/// The locks are not saved; LoadInit rebuilds both with a total of Count, at least 1.
		/// </summary>
		public LockTool Lock { get; protected set; }
		public LockTool CMDLock { get; protected set; }
		[JsonProperty]
		public ThingsBag Bag { get; protected set; }
		[JsonProperty]
		public FightBody FightBody { get; protected set; }
		[JsonProperty]
		protected bool Hide { get; set; }
		/// <summary>
		/// m_szName, m_szDesc and m_szEquptMod override the def's text only when not empty.
		/// </summary>
		[JsonProperty]
		protected string m_szName;
		[JsonProperty]
		protected string m_szDesc;
		[JsonProperty]
		protected string m_szEquptMod;
		[JsonProperty]
		public int m_nBeauty;
		/// <summary>
		/// A value above 0 overrides the def's max hp; see MaxHp.
		/// </summary>
		[JsonProperty]
		public float m_nMaxHp;
		[JsonProperty]
		public float m_fFlammability;
		/// <summary>
		/// Saved def and stuff names; LoadInit looks the defs up again by these names.
		/// </summary>
		[JsonProperty]
		protected string m_szDefName;
		[JsonProperty]
		protected string m_szStuffName;
		/// <summary>
		/// Saved id of the space thing; the SpaceThing getter resolves it on first read.
		/// </summary>
		[JsonProperty]
		protected int m_nSpaceThingID;

		public ThingDef def { get; protected set; }
		public Map map;
		public TagData TagData { get; protected set; }
		public Vector3 Pos { get; protected set; }
		public bool IsSelected { get; private set; }
		public GameObject SelectObj;
		public int LastRenderKey;
		/// <summary>
		/// Set once OnDraw has run: the first Draw passes true to OnDraw, and ClearDraw calls
		/// OnClearDraw only while this is set.
		/// </summary>
		protected bool m_bFrishRender;
		/// <summary>
		/// Kept from LoadSaveData until AfterLoad hands it to OnAfterLoad and clears it.
		/// </summary>
		protected SL_Thing TempLoadData;
		/// <summary>
		/// Only Destroy sets this false, and nothing sets it back.
		/// </summary>
		private bool m_bValid = true;
		private ThingDef m_cStuffDef;
		private SpaceThing m_cSpaceThing;
		private List<Command> m_lisCommands = new List<Command>();

		public event Action<Thing> EventOnDestroy;

		/// <summary>
		/// Leaves Lock, CMDLock and map unset; for loaded things LoadInit fills them in.
		/// </summary>
		public Thing()
		{
		}

		/// <summary>
		/// Defaults: quality 1, count 1, no camp, and both locks with a total of 1.
		/// </summary>
		public Thing(g_emThingType type, Map _map, g_emThingDir dir)
		{
			ThingType = type;
			map = _map;
			Dir = dir;
			Quality = 1;
			Count = 1;
			Camp = g_emFightCamp.None;
			Lock = new LockTool(1, this);
			CMDLock = new LockTool(1, this);
		}

		public World world
		{
			// Falls back to World.Instance when there is no map or the map has no world.
			get { return map != null && map.World != null ? map.World : World.Instance; }
		}

		public bool IsValid
		{
			get { return m_bValid; }
		}

		public bool IsHide
		{
			get { return Hide; }
		}

		public bool IsPlayerThing
		{
			get { return Camp == g_emFightCamp.Player; }
		}

		public ThingDef StuffDef
		{
			get { return m_cStuffDef; }
			set
			{
				m_cStuffDef = value;
				m_szStuffName = value == null ? null : value.Name;
			}
		}

		public SpaceThing SpaceThing
		{
			get
			{
				// The id is resolved on first read; a space thing found invalid is dropped through
				// the setter, which also zeroes the saved id.
				if (m_cSpaceThing == null && m_nSpaceThingID > 0)
				{
					m_cSpaceThing = ThingMgr.Instance.FindThingByID(m_nSpaceThingID) as SpaceThing;
				}
				if (m_cSpaceThing != null && !m_cSpaceThing.IsValid)
				{
					SpaceThing = null;
				}
				return m_cSpaceThing;
			}
			set
			{
				m_cSpaceThing = value;
				m_nSpaceThingID = value == null ? 0 : value.ID;
			}
		}

		public virtual Vector3 ViewPos
		{
			get { return Pos; }
		}

		public virtual Vector3 ViewHitPos
		{
			get { return ViewPos; }
		}

		public virtual bool Actable
		{
			get { return !ActDisable; }
		}

		public virtual bool IsDeath
		{
			get { return Hp <= 0; }
		}

		public virtual float MaxHp
		{
			// Order: own m_nMaxHp if above 0, else def.MaxHp if above 0, else 100; for example
			// m_nMaxHp 0 and def.MaxHp 0 give 100.
			get { return m_nMaxHp > 0 ? m_nMaxHp : (def != null && def.MaxHp > 0 ? def.MaxHp : 100f); }
		}

		public virtual float MaxLing
		{
			get { return def == null ? 0 : def.LingMax; }
		}

		public virtual g_emElementKind ElementKind
		{
			get { return def == null ? g_emElementKind.None : def.ElementKind; }
		}

		public bool IsArt
		{
			get { return def != null && def.Item != null && def.Item.IsArt > 0; }
		}

		public float Accommodate
		{
			// Without a def the base is 0, so only AccommodateAddv counts.
			get { return (def == null ? 0 : def.Accommodate) + AccommodateAddv; }
		}

		/// <summary>
		/// Ling gained per second from the ground under the thing, faster for an npc with a higher
		/// LingAbsorbSpeed.
		/// </summary>
		public float DynamicLing
		{
			get
			{
				// Zero off the ground, without a map, with no ling cap, or when ling is already at
				// the cap.
				if (!AtG || map == null)
				{
					return 0;
				}
				float max = MaxLing;
				if (max <= 0 || LingV >= max)
				{
					return 0;
				}
				var npc = this as Npc;
				// Example: ground ling 50 and LingAbsorbSpeed 1.5 give 50 * 0.01 * 1.5 = 0.75;
				// negative ground ling counts as 0, and a non-npc uses factor 1.
				return Mathf.Max(0, map.GetLing(Key)) * 0.01f * (npc == null ? 1f : npc.GetProperty("LingAbsorbSpeed"));
			}
		}

		public bool InDark
		{
			get { return AtG && map != null && map.IsInDark(Key); }
		}

		public bool InLight
		{
			get { return AtG && map != null && map.IsInLight(Key); }
		}

		public bool IsInAreaLife
		{
			get { return AtG && map != null && map.IsInActivityScope(Key); }
		}

		public AreaRoom AtRoom
		{
			get
			{
				if (!AtG || AreaMgr.Instance == null)
				{
					return null;
				}
				// Linear search over all areas; the first room whose grids contain Key wins.
				return AreaMgr.Instance.GetAllArea().Find(a => a is AreaRoom && a.m_lisGrids.Contains(Key)) as AreaRoom;
			}
		}

		public void Init(int id, ThingDef _def, bool load = false)
		{
			ID = id;
			def = _def;
			m_szDefName = _def.Name;
			TagData = new TagData(_def.TagData);
			// A new thing takes rate, beauty, flammability and full hp from the def; on load the
			// saved values are kept.
			if (!load)
			{
				Rate = _def.Rate;
				m_nBeauty = _def.Beauty;
				m_fFlammability = _def.Flammability == null ? 0 : _def.Flammability.Value;
				// Set after def is assigned, because MaxHp reads def when m_nMaxHp is not above 0.
				Hp = MaxHp;
			}
			// OnInit runs last, so subclasses already see the def, the tag data and the initial
			// stats.
			OnInit(_def, load);
		}

		public virtual void OnInit(ThingDef def, bool load = false)
		{
		}

		public void ChangeDef(ThingDef newdef)
		{
			// Swaps the def and tag data and reruns OnInit as a fresh init, but Rate, Hp and the
			// other stats from the old def stay as they were.
			def = newdef;
			m_szDefName = newdef.Name;
			TagData = new TagData(newdef.TagData);
			OnInit(newdef, false);
		}

		public virtual string GetName()
		{
			if (!string.IsNullOrEmpty(m_szName))
			{
				return m_szName;
			}
			return def == null ? string.Empty : def.ThingName;
		}

		public void SetName(string name = null)
		{
			m_szName = name;
			// Called with no argument it clears the custom name, so GetName falls back to
			// def.ThingName; ThingUpdate is raised either way.
			EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
		}

		public virtual string GetDesc()
		{
			if (!string.IsNullOrEmpty(m_szDesc))
			{
				return m_szDesc;
			}
			return def == null ? string.Empty : def.Desc;
		}

		public void SetDesc(string desc)
		{
			m_szDesc = desc;
		}

		public string GetEquptMod()
		{
			if (!string.IsNullOrEmpty(m_szEquptMod))
			{
				return m_szEquptMod;
			}
			if (def != null && def.Item != null && def.Item.Equip != null && def.Item.Equip.ModPath != null)
			{
				return def.Item.Equip.ModPath;
			}
			return string.Empty;
		}

		public void SetEquptMod(string mod)
		{
			m_szEquptMod = mod;
		}

		public float GetQuality()
		{
			return Quality;
		}

		public void SetPriority(int p)
		{
			// Also pushes the priority to every current command; AddCommand copies it onto
			// commands added later.
			Priority = p;
			foreach (var cmd in m_lisCommands)
			{
				cmd.Priority = p;
			}
		}

		public void SetCamp(g_emFightCamp camp, bool force = false)
		{
			// Without force, setting the same camp does nothing, and the FightBody is not touched
			// either.
			if (Camp == camp && !force)
			{
				return;
			}
			Camp = camp;
			if (FightBody != null)
			{
				FightBody.SetCamp(camp, force);
			}
		}

		public void SetActable(bool b)
		{
			ActDisable = !b;
			OnSetActable(b);
		}

		protected virtual void OnSetActable(bool b)
		{
		}

		#region count, ling, hp

		/// <summary>
		/// The locks follow the count; with changecmd a pending Carry follows it too.
		/// </summary>
		public void ChangeCount(int count, bool changecmd = true)
		{
			int add = count - Count;
			Count = count;
			// Both lock totals are reset even when the count is unchanged; the Carry command and
			// OnChangeCount only see a nonzero difference, for example count 5 to 3 passes add -2.
			Lock.ChangeTotalCount(count);
			CMDLock.ChangeTotalCount(count);
			if (add == 0)
			{
				return;
			}
			if (changecmd)
			{
				var carry = CheckCommandSingle("Carry", false) as CommandCarry;
				if (carry != null)
				{
					carry.AddCount(add);
				}
			}
			OnChangeCount(add);
		}

		/// <summary>
		/// A stack that runs out is removed from the world.
		/// </summary>
		public void SubCount(int count)
		{
			// Count is floored at 0, and reaching 0 removes a still-valid thing; for example count
			// 3 minus 5 gives 0 and removal.
			ChangeCount(Mathf.Max(0, Count - count));
			if (Count <= 0 && IsValid)
			{
				ThingMgr.Instance.RemoveThing(this, false, false);
			}
		}

		protected virtual void OnChangeCount(int add)
		{
		}

		/// <summary>
		/// With clamp, a gain stops at MaxLing (when the thing has one).
		/// </summary>
		public void AddLing(float v, bool clamp = true)
		{
			// Ling never drops below 0. With clamp, a gain stops at MaxLing, but a value already
			// above the cap is kept: LingV 90 plus 20 gives min(110, max(100, 90)) = 100, while
			// LingV 120 plus 10 gives min(130, max(100, 120)) = 120.
			LingV = Mathf.Max(0, LingV + v);
			if (clamp && v > 0 && MaxLing > 0)
			{
				LingV = Mathf.Min(LingV, Mathf.Max(MaxLing, LingV - v));
			}
		}

		public void AddHealth(float v, g_emDamageSource source = g_emDamageSource.None)
		{
			if (!IsValid)
			{
				return;
			}
			// Hp is capped at MaxHp; at 0 or below it is set to 0 and OnDeath runs, which by
			// default calls RemoveThing.
			Hp = Mathf.Min(MaxHp, Hp + v);
			if (Hp <= 0)
			{
				Hp = 0;
				OnDeath(source);
			}
		}

		public virtual bool ReduceDamage(float v, Npc from = null, g_emElementKind element = g_emElementKind.None, g_emDamageSource source = g_emDamageSource.None, Vector3? hitpos = null)
		{
			// Invalid things and non-positive damage are ignored; the result is true when hp is at
			// or below 0 after the hit.
			if (!IsValid || v <= 0)
			{
				return false;
			}
			AddHealth(-v, source);
			return Hp <= 0;
		}

		/// <summary>
		/// A fight skill hits: its value, raised by addp, as damage of its element. True when it
		/// got through.
		/// </summary>
		public bool ReduceDamage(FightSkillDef skill, Npc from, float addp = 0, string weapon = null)
		{
			// Example: Value 20 and addp 0.5 pass 20 * 1.5 = 30 as damage of the skill's element.
			return ReduceDamage(skill.Value * (1 + addp), from, skill.Element);
		}

		protected virtual void OnDeath(g_emDamageSource source)
		{
			ThingMgr.Instance.RemoveThing(this, false);
		}

		/// <summary>
		/// Copies the make data: material, quality, held ling; then the subclass derives its stats.
		/// </summary>
		public void InheritDataFromMade(ThingDef stuff, int stuffcount, float templing, List<ItemGroup> costitem, float quality)
		{
			StuffDef = stuff;
			// Quality is clamped to the range 0 to 1.
			Quality = Mathf.Clamp01(quality);
			if (templing > 0)
			{
				AddLing(templing);
			}
			// A material stuff with a higher rate raises Rate to the integer average: Rate 2 and
			// stuff rate 5 give (2 + 5) / 2 = 3.
			if (stuff != null && stuff.Item != null && stuff.Item.BeMaterial != null && stuff.Rate > Rate)
			{
				Rate = Mathf.Max(Rate, (Rate + stuff.Rate) / 2);
			}
			OnInheritFromStuff(stuff, stuffcount, costitem, true);
			// Hp is refilled after OnInheritFromStuff, so any max hp set there is used.
			Hp = MaxHp;
		}

		protected virtual void OnInheritFromStuff(ThingDef stuff, int stuffcount, List<ItemGroup> costitem, bool makeart = true)
		{
		}

		#endregion

		#region position

		/// <summary>
		/// Puts the thing on grid key; a thing not yet on the ground is put down.
		/// </summary>
		public void SetPostion(int key, bool draw = false, bool isflagkey = false)
		{
			if (key <= 0)
			{
				return;
			}
			int old = Key;
			bool put = !AtG;
			Key = key;
			Pos = GridMgr.Inst.Grid2Postion(key);
			AtG = true;
			// Only the first put onto the ground takes a map (World.Instance.map when none), calls
			// OnPutToGround and, for an item, FixItem.
			if (put)
			{
				if (map == null)
				{
					map = World.Instance.map;
				}
				OnPutToGround();
				var item = this as ItemThing;
				if (item != null)
				{
					item.FixItem();
				}
			}
			// The map's thing index is marked dirty and OnChangeKey is called only when the key
			// really changes.
			if (old != key)
			{
				map.Things.SetDirty();
			}
			if (old != key)
			{
				OnChangeKey(old);
			}
			if (!Hide)
			{
				Draw();
			}
		}

		/// <summary>
		/// Moves to a free position; the grid key follows.
		/// </summary>
		public void SetPostion(Vector3 pos, bool draw = false)
		{
			int old = Key;
			int key = GridMgr.Inst.Postion2Key(pos);
			// A thing off the ground is first put down through the grid overload, and then Pos is
			// replaced by the exact position.
			if (!AtG && key > 0)
			{
				SetPostion(key);
			}
			Pos = pos;
			// Key changes only for a valid key; a position off the grid leaves Key and AtG as they
			// were.
			if (AtG && key > 0 && key != old)
			{
				Key = key;
				map.Things.SetDirty();
				OnChangeKey(old);
			}
			OnMoved();
			if (!Hide)
			{
				Draw();
			}
		}

		/// <summary>
		/// Takes the thing off the ground (into a hand, a bag, or out of the world).
		/// </summary>
		public void PickUp()
		{
			if (!AtG)
			{
				return;
			}
			// OnPickUp runs before the thing leaves the grid, so overrides still see Key and AtG.
			OnPickUp();
			if (map != null)
			{
				map.Things.SetDirty();
			}
			// Leaving a storage grid gives the whole Count back to it and breaks the link.
			if (SpaceThing != null)
			{
				SpaceThing.PickOutThing(Count);
				SpaceThing = null;
			}
			AtG = false;
			Key = 0;
			ClearDraw();
		}

		protected virtual void OnPickUp()
		{
		}

		protected virtual void OnPutToGround()
		{
		}

		protected virtual void OnChangeKey(int old)
		{
		}

		protected virtual void OnMoved()
		{
		}

		#endregion

		#region step, draw

		public void Step(float dt)
		{
			// Invalid things no longer step.
			if (!IsValid)
			{
				return;
			}
			OnStep(dt);
		}

		protected virtual void OnStep(float dt)
		{
		}

		public void Draw()
		{
			OnDraw(!m_bFrishRender);
			m_bFrishRender = true;
		}

		public void ClearDraw()
		{
			if (m_bFrishRender)
			{
				OnClearDraw();
			}
			m_bFrishRender = false;
		}

		public virtual void OnDraw(bool frist)
		{
		}

		public virtual void OnClearDraw()
		{
		}

		public virtual void Render(float dt)
		{
		}

		/// <summary>
		/// A selected thing shows the selection marker at its position.
		/// </summary>
		public void Selected(bool select)
		{
			IsSelected = select;
			if (select && SelectObj == null)
			{
				// The marker is made from the SelectObj resource and placed at ViewPos when
				// selection happens.
				SelectObj = UnityEngine.Object.Instantiate(Resources.Load("SelectObj")) as GameObject;
				SelectObj.transform.position = ViewPos;
			}
			else if (!select && SelectObj != null)
			{
				UnityEngine.Object.Destroy(SelectObj);
				SelectObj = null;
			}
			OnSelected(select);
		}

		public virtual void OnSelected(bool select = true)
		{
		}

		#endregion

		#region commands

		public List<Command> Commands
		{
			get { return m_lisCommands; }
		}

		public Command AddCommand(string name, params object[] objs)
		{
			var cmd = CommandMgr.Instance.CreateCommand(name, this, objs);
			if (cmd != null)
			{
				// New commands take the thing's current priority; a null from CreateCommand is
				// returned without being stored.
				cmd.Priority = Priority;
				m_lisCommands.Add(cmd);
			}
			return cmd;
		}

		public Command AddCommandIfNotExist(string name, params object[] objs)
		{
			// Only valid commands are checked, so an invalid one of the same name does not block
			// adding another.
			var cmd = CheckCommandSingle(name);
			if (cmd != null)
			{
				return cmd;
			}
			return AddCommand(name, objs);
		}

		public void AttachCommand(Command cmd)
		{
			if (!m_lisCommands.Contains(cmd))
			{
				m_lisCommands.Add(cmd);
			}
		}

		/// <summary>
		/// Valid commands of that name on this thing, or null.
		/// </summary>
		public List<Command> CheckCommand(string name, bool checkvalid = true)
		{
			List<Command> rs = null;
			// Commands with m_bValid false are pruned on every query; with checkvalid, each match
			// must also pass IsValid().
			m_lisCommands.RemoveAll(c => !c.m_bValid);
			foreach (var cmd in m_lisCommands)
			{
				if (cmd.CommandType == name && (!checkvalid || cmd.IsValid()))
				{
					if (rs == null)
					{
						rs = new List<Command>();
					}
					rs.Add(cmd);
				}
			}
			return rs;
		}

		public Command CheckCommandSingle(string name, bool checkvalid = true)
		{
			var rs = CheckCommand(name, checkvalid);
			// Returns the first match in list order.
			return rs == null ? null : rs[0];
		}

		public void RemoveCommand(string name, bool stopjob = true)
		{
			// Matches by type name whatever the validity; each command is taken out of the list
			// first, optionally has its jobs stopped, then is finished with true.
			var rs = m_lisCommands.FindAll(c => c.CommandType == name);
			foreach (var cmd in rs)
			{
				m_lisCommands.Remove(cmd);
				if (stopjob)
				{
					cmd.StopAllLinkJob();
				}
				cmd.FinishCommand(true);
			}
		}

		public void RemoveAllCommand()
		{
			// The list is copied and cleared before finishing, so finishing a command cannot
			// change the list being walked.
			var rs = new List<Command>(m_lisCommands);
			m_lisCommands.Clear();
			foreach (var cmd in rs)
			{
				cmd.StopAllLinkJob();
				cmd.FinishCommand(true);
			}
		}

		/// <summary>
		/// Adds a simple action (an animation of dotime seconds) that npcs come to do at this thing.
		/// </summary>
		public CommandSimpleAction AddSimpleActionCommand(float dotime, string ani, string desc, string flag = null, float lifetime = 0, Command from = null, int maxdid = 0, string icon = null, string cmdname = "SimpleAction")
		{
			var cmd = AddCommand(cmdname) as CommandSimpleAction;
			if (cmd == null)
			{
				return null;
			}
			cmd.Dt = dotime;
			cmd.Ani = ani;
			cmd.Dec = desc;
			cmd.Flag = flag;
			cmd.MaxDid = maxdid;
			// LifeTime becomes an absolute end time: lifetime 30 at TolSecond 100 stores 130, and
			// 0 means no limit.
			cmd.LifeTime = lifetime > 0 ? World.Instance.TolSecond + lifetime : 0;
			cmd.FromCMD = from == null ? 0 : from.ID;
			// Icon is replaced only when one is given.
			if (!string.IsNullOrEmpty(icon))
			{
				cmd.Icon = icon;
			}
			return cmd;
		}

		/// <summary>
		/// Drops the jobs that work on this thing and their locks.
		/// </summary>
		public void DoStopWorking()
		{
			// Walks a copy of the list; the commands themselves stay on the thing.
			foreach (var cmd in new List<Command>(m_lisCommands))
			{
				cmd.StopAllLinkJob();
			}
		}

		public virtual bool CheckWorkingAfterPutdown()
		{
			return AtG && IsValid && !IsHide;
		}

		#endregion

		#region save

		public override SL_Thing GetSaveData()
		{
			var rs = new SL_Thing();
			// Refreshes the def name before subclasses save; a null def keeps the name read
			// earlier.
			m_szDefName = def == null ? m_szDefName : def.Name;
			// A failure in a subclass's save is logged, and the partly filled record is still
			// returned.
			try
			{
				OnGetSaveData(rs);
			}
			catch (Exception e)
			{
				KLog.Err(e.ToString());
			}
			return rs;
		}

		public override void LoadSaveData(SL_Thing data)
		{
			TempLoadData = data;
			OnLoadSaveData(data);
		}

		/// <summary>
		/// After every thing is read: defs, map and lock owners are linked again.
		/// </summary>
		public void LoadInit(Map _map)
		{
			map = _map;
			// A name that is no longer found gives a null def; the tag data then has no parent and
			// OnInit is skipped.
			def = ThingMgr.Instance.GetDef(ThingType, m_szDefName);
			if (!string.IsNullOrEmpty(m_szStuffName))
			{
				m_cStuffDef = ThingMgr.Instance.GetDef(g_emThingType.Item, m_szStuffName);
			}
			TagData = new TagData(def == null ? null : def.TagData);
			// Locks are sized to Count, at least 1.
			Lock = new LockTool(Mathf.Max(1, Count), this);
			CMDLock = new LockTool(Mathf.Max(1, Count), this);
			if (AtG)
			{
				// Pos is not saved, so it is recomputed from the grid key.
				Pos = GridMgr.Inst.Grid2Postion(Key);
			}
			if (def != null)
			{
				OnInit(def, true);
			}
		}

		public void AfterLoad()
		{
			// The bag is restored before OnAfterLoad sees the load data.
			if (Bag != null)
			{
				Bag.AfterLoad(this);
			}
			OnAfterLoad(TempLoadData);
			TempLoadData = null;
			if (AtG && this is ItemThing)
			{
				// An item is put down again: the stock it counts in is not saved.
				OnPutToGround();
			}
			if (AtG && !Hide)
			{
				Draw();
			}
		}

		protected virtual void OnGetSaveData(SL_Thing rs)
		{
		}

		protected virtual void OnLoadSaveData(SL_Thing rs)
		{
		}

		protected virtual void OnAfterLoad(SL_Thing data)
		{
		}

		#endregion

		/// <summary>
		/// Called by ThingMgr when the thing leaves the world.
		/// </summary>
		public void Destroy()
		{
			// A second call does nothing.
			if (!m_bValid)
			{
				return;
			}
			// Commands go first, then the thing is lifted off the ground while still valid, then
			// OnDestroy runs, and only then is it marked invalid and the listeners told.
			RemoveAllCommand();
			PickUp();
			OnDestroy();
			m_bValid = false;
			if (EventOnDestroy != null)
			{
				EventOnDestroy(this);
			}
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>
		/// The thing takes itself out of the world.
		/// </summary>
		public void DestroySelf()
		{
			// The same removal call that SubCount uses when the count reaches zero.
			ThingMgr.Instance.RemoveThing(this, false, false);
		}

		/// <summary>
		/// Hidden things are off the map's view and cannot be acted on.
		/// </summary>
		public void SetHide(bool hide)
		{
			// Hiding always clears the drawing; showing again draws only while on the ground.
			Hide = hide;
			if (hide)
			{
				ClearDraw();
			}
			else if (AtG)
			{
				Draw();
			}
		}

		public virtual string GetDebugLog()
		{
			// One line for logs: id, type, def name, key, count and hp against max hp.
			return string.Format("[{0}]{1} {2} key:{3} count:{4} hp:{5}/{6}", ID, ThingType, def == null ? "" : def.Name, Key, Count, Hp, MaxHp);
		}
	}
}
