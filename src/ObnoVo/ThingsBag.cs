/*
 * Keeps the stacks a thing holds and its beg requests, each request waiting on a number of units
 * that carriers bring through a command linked by ID. Items and requests are saved as IDs and
 * plain fields. AfterLoad must run before the bag is used, because it rebuilds the item list and
 * each request's LockTool, and neither is saved. AddItem hands each incoming stack to matching
 * requests in the order they were made. It unlocks units, drops finished requests with their
 * commands, and records which task an item was brought for. That record lets the finders and
 * DropAllTask pick only one task's items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The items a thing holds, and its "beg" requests: items it wants brought to it, each served
	/// by a BagBegItem command that carriers take.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ThingsBag
	{
		/// <summary>
		/// Request kind; RemoveBeg treats None as "every type", and requests for a fixed item are
		/// made with None.
		/// </summary>
		public enum emBegType
		{
			None = 0,
			Drive,
			MakeItem,
			Build
		}

		/// <summary>
		/// One request: a def name, or item labels (optionally restricted to some defs).
		/// locktool counts the units still awaited.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		public class GetingData
		{
			/// <summary>
			/// Taken from the bag's saved counter, so it stays unique in this bag across saves;
			/// GetGetingData looks it up.
			/// </summary>
			[JsonProperty]
			public int ID;
			[JsonProperty]
			public int OwnerID;
			[JsonProperty]
			public string name;
			[JsonProperty]
			public List<g_emItemLable> lables;
			[JsonProperty]
			public List<string> restricts;
			[JsonProperty]
			public string tag;
			[JsonProperty]
			public int minlevel;
			/// <summary>
			/// With minlevel 0 these defaults let any Rate pass.
			/// </summary>
			[JsonProperty]
			public int maxlevel = 9999;
			[JsonProperty]
			public int count;
			[JsonProperty]
			public int TaskID;
			[JsonProperty]
			public emBegType BegType;
			[JsonProperty]
			public g_emBehaviourWorkKind Work;
			[JsonProperty]
			public int CmdID;
			/// <summary>
			/// Saved copy of locktool.LockCount, which is not saved itself; AfterLoad locks this
			/// many units again.
			/// </summary>
			[JsonProperty]
			public int Left;

			/// <summary>
			/// Has no JsonProperty, so it is null after loading until AfterLoad rebuilds it.
			/// </summary>
			public LockTool locktool;

			/// <summary>
			/// Looked up by CmdID on every read; null when that command is gone or is not a
			/// CommandBagBegItem.
			/// </summary>
			public CommandBagBegItem cmd
			{
				get { return CommandMgr.Instance.FindCommandByID(CmdID) as CommandBagBegItem; }
			}

			public bool IsVaild
			{
				get { return locktool != null && locktool.LockCount > 0 && ThingMgr.Instance.FindThingByID(OwnerID) != null; }
			}

			/// <summary>
			/// Whether the item may serve this request.
			/// </summary>
			public bool Match(ItemThing item)
			{
				// Order matters: the level range is checked first, then a set name decides alone
				// and ignores restricts, labels and tag. Restricts come next, then labels, and the
				// tag counts only when there are no labels. Example: no name, restricts ["A"],
				// labels [X], item of def "A" with label X gives true, whatever the tag.
				if (item.Rate < minlevel || item.Rate > maxlevel)
				{
					return false;
				}
				if (!string.IsNullOrEmpty(name))
				{
					return item.def.Name == name;
				}
				if (restricts != null && !restricts.Contains(item.def.Name))
				{
					return false;
				}
				if (lables != null)
				{
					return lables.Contains(item.def.Item.Lable);
				}
				return string.IsNullOrEmpty(tag) || item.TagData.CheckTag(tag) > 0;
			}

			/// <summary>
			/// The carry that was to bring the chosen item failed: a new one may be chosen.
			/// </summary>
			public void ClearRealItem()
			{
				var c = cmd;
				// For a request made on a fixed item the command sits on that item, so WorkParam2
				// is left as it is.
				if (c != null && c.OwnerThing != null && c.OwnerThing.ThingType != g_emThingType.Item)
				{
					c.WorkParam2 = null;
				}
			}
		}

		/// <summary>
		/// Result of FindItemsByLables; Count is the units taken from that stack (at most its
		/// FreeCount), Flag is the caller's flag.
		/// </summary>
		public class ItemPackage
		{
			public ExParam Item;
			public int Count;
			public int Flag;
		}

		[JsonProperty]
		public List<GetingData> m_lisGetingList = new List<GetingData>();
		/// <summary>
		/// Saved mirror of m_lisItems, kept in step by AddItem and RemoveItem.
		/// </summary>
		[JsonProperty]
		private List<int> m_lisItemIDs = new List<int>();
		/// <summary>
		/// Item ID to the TaskID of the last request it served; Fit and DropAllTask read it.
		/// </summary>
		[JsonProperty]
		private Dictionary<int, int> m_mapItemTask = new Dictionary<int, int>();
		[JsonProperty]
		private int m_nGetingID;

		/// <summary>
		/// Not saved; AfterLoad rebuilds it from m_lisItemIDs and skips IDs it cannot find.
		/// </summary>
		public List<ItemThing> m_lisItems = new List<ItemThing>();
		public Thing Owner { get; private set; }

		public ThingsBag()
		{
		}

		public ThingsBag(Thing owner)
		{
			Owner = owner;
		}

		public void AfterLoad(Thing owner)
		{
			Owner = owner;
			m_lisItems.Clear();
			foreach (var id in m_lisItemIDs)
			{
				var item = ThingMgr.Instance.FindThingByID(id) as ItemThing;
				if (item != null)
				{
					item.InWhoseBag = owner.ID;
					m_lisItems.Add(item);
				}
			}
			foreach (var g in m_lisGetingList)
			{
				// Same pattern as NewGeting, but it locks the saved Left instead of the full
				// count.
				g.locktool = new LockTool(g.count, owner);
				g.locktool.Lock(owner, g.Left);
			}
		}

		#region items

		public bool ItemInBag(ItemThing item)
		{
			return m_lisItems.Contains(item);
		}

		/// <summary>
		/// Puts the item in the bag; what it brings is taken off the matching requests.
		/// </summary>
		public void AddItem(ItemThing item)
		{
			// A null item or one already in the bag changes nothing, and no event is fired.
			if (item == null || ItemInBag(item))
			{
				return;
			}
			if (item.AtG)
			{
				item.PickUp();
			}
			item.InWhoseBag = Owner.ID;
			m_lisItems.Add(item);
			m_lisItemIDs.Add(item.ID);
			// Units of this stack not yet given to a request.
			int n = item.Count;
			// Runs over a copy because finished requests are removed inside the loop. Example: a
			// stack of 5 and two matching requests awaiting 3 and 4. The first takes 3 and is
			// finished; the second takes 2 and keeps Left 2.
			foreach (var g in new List<GetingData>(m_lisGetingList))
			{
				if (n <= 0)
				{
					break;
				}
				if (g.locktool.LockCount <= 0 || !g.Match(item))
				{
					continue;
				}
				int c = Mathf.Min(n, g.locktool.LockCount);
				g.locktool.UnLock(Owner, c);
				g.Left = g.locktool.LockCount;
				n -= c;
				if (g.TaskID != 0)
				{
					// When several requests with a task share one stack, the last one wins.
					m_mapItemTask[item.ID] = g.TaskID;
				}
				if (g.Left <= 0)
				{
					m_lisGetingList.Remove(g);
					var cmd = g.cmd;
					if (cmd != null)
					{
						cmd.FinishCommand(false);
					}
				}
			}
			// Fired even when no request took anything.
			EventMgr.Instance.EventTrigger(g_emEvent.BagBegUpdate, Owner);
		}

		public ItemThing AddItem(string name, int count)
		{
			// If creation gives null, AddItem ignores it and null is returned.
			var item = ThingMgr.Instance.AddItemThing(0, name, Owner.map, count);
			AddItem(item);
			return item;
		}

		/// <summary>
		/// Leaves requests alone: units already unlocked for this item stay unlocked.
		/// </summary>
		public void RemoveItem(ItemThing item)
		{
			if (m_lisItems.Remove(item))
			{
				m_lisItemIDs.Remove(item.ID);
				m_mapItemTask.Remove(item.ID);
				item.InWhoseBag = 0;
			}
		}

		/// <summary>
		/// key 0 or less means the owner's own grid; an invalid item is still taken out of the bag
		/// but not put on the map.
		/// </summary>
		public void DropItem(ItemThing item, int key)
		{
			RemoveItem(item);
			if (item.IsValid)
			{
				Owner.map.DropItem(item, key > 0 ? key : Owner.Key);
			}
		}

		public void DropAll()
		{
			// Copy, since DropItem removes from m_lisItems.
			foreach (var item in new List<ItemThing>(m_lisItems))
			{
				DropItem(item, Owner.Key);
			}
		}

		/// <summary>
		/// Drops what was brought for a produce task.
		/// </summary>
		public void DropAllTask(int taskid)
		{
			// Only items whose recorded task equals taskid are dropped; items brought without a
			// task stay.
			foreach (var item in new List<ItemThing>(m_lisItems))
			{
				int t;
				if (m_mapItemTask.TryGetValue(item.ID, out t) && t == taskid)
				{
					DropItem(item, Owner.Key);
				}
			}
		}

		public void DelAll()
		{
			foreach (var item in new List<ItemThing>(m_lisItems))
			{
				// Taken out of the bag before being removed from the world.
				RemoveItem(item);
				ThingMgr.Instance.RemoveThing(item, false, false);
			}
		}

		/// <summary>
		/// taskid 0 accepts any item; otherwise the item must have been brought for that task.
		/// </summary>
		private bool Fit(ItemThing item, int minlevel, int maxlevel, int taskid)
		{
			if (!item.IsValid || item.Rate < minlevel || item.Rate > maxlevel)
			{
				return false;
			}
			if (taskid != 0)
			{
				int t;
				return m_mapItemTask.TryGetValue(item.ID, out t) && t == taskid;
			}
			return true;
		}

		/// <summary>
		/// Stacks of the def (or with the tag) that make up count; left is what is still missing.
		/// freeze counts only unlocked units.
		/// </summary>
		public List<ItemThing> FindItem(string name, int count, out int left, bool freeze = false, string tag = null, int minlevel = 0, int maxlevel = 9999, int taskid = 0)
		{
			// Stays null when nothing fits, so callers get null, not an empty list.
			List<ItemThing> rs = null;
			left = count;
			foreach (var item in m_lisItems)
			{
				if (left <= 0)
				{
					break;
				}
				if (!Fit(item, minlevel, maxlevel, taskid))
				{
					continue;
				}
				// A name decides alone; with no name and no tag, every fitting item qualifies.
				if (!string.IsNullOrEmpty(name) ? item.def.Name != name : (!string.IsNullOrEmpty(tag) && item.TagData.CheckTag(tag) <= 0))
				{
					continue;
				}
				int have = freeze ? item.FreeCount : item.Count;
				if (have <= 0)
				{
					continue;
				}
				if (rs == null)
				{
					rs = new List<ItemThing>();
				}
				rs.Add(item);
				// Whole stacks are added, so the last one may overshoot. Example: count 5 with
				// stacks of 3 and 4 returns both, and left goes from -2 to 0.
				left -= have;
			}
			left = Mathf.Max(0, left);
			return rs;
		}

		public ItemThing FindItemByTag(string tag, bool freeze = false, int minlevel = 0, int maxlevel = 9999, Func<ItemThing, bool> con = null)
		{
			foreach (var item in m_lisItems)
			{
				// First match in bag order; freeze also requires free units.
				if (Fit(item, minlevel, maxlevel, 0) && item.TagData.CheckTag(tag) > 0 && (!freeze || item.FreeCount > 0) && (con == null || con(item)))
				{
					return item;
				}
			}
			return null;
		}

		public int GetItemCountByTag(string tag, int minlevel = 0, int maxlevel = 9999, Func<ItemThing, bool> con = null)
		{
			int c = 0;
			foreach (var item in m_lisItems)
			{
				if (Fit(item, minlevel, maxlevel, 0) && item.TagData.CheckTag(tag) > 0 && (con == null || con(item)))
				{
					// Counts locked units too.
					c += item.Count;
				}
			}
			return c;
		}

		/// <summary>
		/// count free units of one def carrying one of the labels, as packages; null when no def
		/// has enough.
		/// </summary>
		public List<ItemPackage> FindItemsByLables(List<g_emItemLable> lables, int count, List<string> restricts = null, Func<ItemThing, bool> con = null, int minlevel = 0, int maxlevel = 9999, int flag = 0, int taskid = 0, string stuffname = null)
		{
			// Grouped by def so a result never mixes defs.
			var bydef = new Dictionary<string, List<ItemThing>>();
			foreach (var item in m_lisItems)
			{
				if (!Fit(item, minlevel, maxlevel, taskid) || item.FreeCount <= 0 || !lables.Contains(item.def.Item.Lable))
				{
					continue;
				}
				if ((restricts != null && !restricts.Contains(item.def.Name)) || (stuffname != null && item.def.Name != stuffname) || (con != null && !con(item)))
				{
					continue;
				}
				List<ItemThing> l;
				if (!bydef.TryGetValue(item.def.Name, out l))
				{
					l = new List<ItemThing>();
					bydef[item.def.Name] = l;
				}
				l.Add(item);
			}
			// Defs are tried in dictionary order, and the first whose free units reach count wins;
			// a def that falls short gives nothing. Example count 5: def A with stacks 2 and 2
			// fails, def B with one stack of 6 returns one package of 5.
			foreach (var l in bydef.Values)
			{
				var rs = new List<ItemPackage>();
				int need = count;
				foreach (var item in l)
				{
					int c = Mathf.Min(need, item.FreeCount);
					rs.Add(new ItemPackage { Item = ExParam.Create(item), Count = c, Flag = flag });
					need -= c;
					if (need <= 0)
					{
						return rs;
					}
				}
			}
			return null;
		}

		#endregion

		#region beg

		/// <summary>
		/// Left and the lock both start at the full count, and the request is listed before its
		/// command is created.
		/// </summary>
		private GetingData NewGeting(int count, emBegType type, g_emBehaviourWorkKind work)
		{
			var g = new GetingData();
			g.ID = ++m_nGetingID;
			g.OwnerID = Owner.ID;
			g.count = count;
			g.Left = count;
			g.BegType = type;
			g.Work = work;
			g.locktool = new LockTool(count, Owner);
			g.locktool.Lock(Owner, count);
			m_lisGetingList.Add(g);
			return g;
		}

		private void LinkCmd(GetingData g, Command cmd)
		{
			// Without a command CmdID stays 0.
			if (cmd != null)
			{
				g.CmdID = cmd.ID;
			}
		}

		/// <summary>
		/// Asks for count of the def name brought here.
		/// </summary>
		public GetingData AddBegItem(string name, int count, emBegType type, string tag = null, int minlevel = 0, int maxlevel = 9999, g_emBehaviourWorkKind work = g_emBehaviourWorkKind.Carry)
		{
			var g = NewGeting(count, type, work);
			g.name = name;
			g.tag = tag;
			g.minlevel = minlevel;
			g.maxlevel = maxlevel;
			LinkCmd(g, Owner.AddCommand("BagBegItem", g));
			return g;
		}

		public GetingData AddBegItemByLables(List<g_emItemLable> lables, int count, emBegType type, List<string> restricts = null, string tag = null, int minlevel = 0, int maxlevel = 9999, g_emBehaviourWorkKind work = g_emBehaviourWorkKind.Carry)
		{
			var g = NewGeting(count, type, work);
			g.lables = lables;
			g.restricts = restricts;
			g.tag = tag;
			g.minlevel = minlevel;
			g.maxlevel = maxlevel;
			LinkCmd(g, Owner.AddCommand("BagBegItem", g));
			return g;
		}

		/// <summary>
		/// Asks for that very item: the command (cmdname) sits on the item and points here.
		/// </summary>
		public GetingData AddBegItem(ItemThing item, int count, string cmdname)
		{
			var g = NewGeting(count, emBegType.None, g_emBehaviourWorkKind.Carry);
			g.name = item.def.Name;
			// The command is placed on the item itself, with the owner and count passed to it.
			LinkCmd(g, item.AddCommand(cmdname, Owner, count, g));
			return g;
		}

		public GetingData GetGetingData(int id)
		{
			// Null when no request has that ID.
			return m_lisGetingList.Find(g => g.ID == id);
		}

		/// <summary>
		/// Drops the requests of the type (all for None) and of the task (all for 0).
		/// </summary>
		public void RemoveBeg(emBegType type = emBegType.None, int taskid = 0)
		{
			// Both filters must hold, so the defaults remove every request; linked jobs are
			// stopped before each command is finished.
			foreach (var g in new List<GetingData>(m_lisGetingList))
			{
				if ((type == emBegType.None || g.BegType == type) && (taskid == 0 || g.TaskID == taskid))
				{
					m_lisGetingList.Remove(g);
					var cmd = g.cmd;
					if (cmd != null)
					{
						cmd.StopAllLinkJob();
						cmd.FinishCommand(true);
					}
				}
			}
		}

		#endregion
	}
}
