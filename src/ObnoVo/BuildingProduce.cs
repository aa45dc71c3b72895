/*
 * Runs a building's production queue: a menu of producible items built from menu data, and an
 * ordered task list whose head (index 0) is the task being worked. Adding a task gives it an ID
 * from ProduceMID and posts material requests to the building's bag under that ID, with their
 * commands disabled. Step enables the head task's requests and, once all materials can be found,
 * locks them onto the task and creates a MakeItem command. Making is then fed work amounts: on its
 * first call it consumes the locked materials, and when the work reaches the item's making time it
 * drops the output, requeues looped tasks and calls Step(0). Removing or reordering tasks cancels
 * the command, unlocks held items and clears the task's bag requests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
	public class BuildingProduce
	{
		/// <summary>
		/// Next task ID handed out by AddProduce with a post-increment, so the first task gets 1
		/// and the next 2. It is saved and restored so that new tasks continue numbering from the
		/// saved value.
		/// </summary>
		public int ProduceMID = 1;
		/// <summary>
		/// Producible entries, each with ID set to its index in the constructor's input list.
		/// MenuId on queued tasks indexes into this list.
		/// </summary>
		public List<BuildingProduceData> m_lisProduceMenu = new List<BuildingProduceData> { };
		/// <summary>
		/// Queued tasks in order; only element 0 is enabled, gathered for and worked by Step and
		/// Making.
		/// </summary>
		public List<BuildingProduceData> m_lisProduceList = new List<BuildingProduceData> { };
		/// <summary>
		/// Set once FreeTime reaches 600 in Step while ShowFree &gt; 0; this class does not reset
		/// it.
		/// </summary>
		bool setzz;
		/// <summary>
		/// A null Produces leaves the menu empty, and the requeue paths then clone tasks with
		/// AddTask(old) instead of rebuilding them from the menu.
		/// </summary>
		public BuildingProduce(BuildingThing b, List<BuildingProduceMenuData> Produces)
		{
			this.Building = b;
			if (Produces != null)
			{
				for (int i = 0; i < Produces.Count; i++)
				{
					BuildingProduceMenuData data = Produces[i];
					ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, data.ThingDef);
					m_lisProduceMenu.Add(new BuildingProduceData { name = def.ThingName, Count = data.Count, thingDef = def ,ID = i});
				}
			}
		}

		public BuildingThing Building { get; private set; }
		public float FreeTime { get; private set; }
		/// <summary>
		/// Stores the live task list itself rather than a copy, together with the idle time and the
		/// ID counter.
		/// </summary>
		public void OnGetSaveData(SaveLoad.SL_Building data)
		{
			SaveLoad.SL_BuildingProduce p = new SaveLoad.SL_BuildingProduce();
			data.Produce = p;
			p.Free = FreeTime;
			p.Produce = m_lisProduceList;
			p.ProduceMID = ProduceMID;
		}
		/// <summary>
		/// Loading happens in two steps: this restores the counter and idle time, and OnAfterLoad
		/// restores the task list when the save has produce data.
		/// </summary>
		public void OnLoadSaveData(SaveLoad.SL_Building data)
		{
			ProduceMID = data.Produce.ProduceMID;
			FreeTime = data.Produce.Free;
		}
		public void OnAfterLoad(SaveLoad.SL_Building data)
		{
			if (data.Produce != null)
			{
				m_lisProduceList = data.Produce.Produce;
			}
		}
		/// <summary>
		/// Clones a task without going through the menu, so MenuId and StuffDef are not carried
		/// over; it is used only when the menu is empty.
		/// </summary>
		public BuildingProduceData AddTask(BuildingProduceData old, int top = -1)
		{
			BuildingProduceData d = new BuildingProduceData();
			d.thingDef = old.thingDef;
			d.name = old.name;
			d.Count = old.Count;
			d.Maker = old.Maker;
			d.Param = old.Param;
			AddProduce(d, top);
			return d;
		}
		/// <summary>
		/// Copies name, Count and thingDef from menu entry index. The stuff argument overrides the
		/// menu's StuffDef. MenuId records the index so the task can later be rebuilt by
		/// UpdateAfterMove, UpTask and looping in Making. Only this overload resets FreeTime and
		/// fires BuildingAddTask.
		/// </summary>
		public BuildingProduceData AddTask(int index,int top =-1,ThingDef stuff = null)
		{
			BuildingProduceData menu = this.m_lisProduceMenu[index];
			BuildingProduceData data = new BuildingProduceData { name = menu.name, Count = menu.Count, thingDef = menu.thingDef };
			BuildingProduceData produceData = data;
			produceData.StuffDef = stuff == null ? menu.StuffDef : stuff;
			produceData.MenuId = index;
			this.AddProduce(produceData, top);
			FreeTime = 0;
			EventMgr.Instance.EventTrigger(g_emEvent.BuildingAddTask, Building);
			return produceData;
		}
		public int GetTaskCount()
		{
			return this.m_lisProduceList.Count;
		}
		public BuildingProduceData GetTask(int index)
		{
			return m_lisProduceList[index];
		}
		/// <summary>
		/// Rebuilds every queued task from its menu entry (a plain clone when the menu is empty) so
		/// material requests are issued again. Tasks are removed and their held items unlocked; Loop
		/// is kept and progress is lost.
		/// </summary>
		public void UpdateAfterMove()
		{
			// Snapshot first because RemoveTask mutates m_lisProduceList; removing index 0 once
			// per snapshot entry empties the list.
			List<BuildingProduceData> tmp = new List<BuildingProduceData>(m_lisProduceList);
			for (int i = 0; i < tmp.Count; i++)
			{
				RemoveTask(0);
			}
			for (int i = 0; i < tmp.Count; i++)
			{
				var t = tmp[i];
				var d = this.m_lisProduceMenu.Count == 0 ? AddTask(t) : AddTask(t.MenuId,-1,t.StuffDef);
				d.Loop = t.Loop;
			}

		}
		/// <summary>
		/// The ID is assigned before insertion so that UpdateTaskBeg tags requests with it. A top
		/// of 0 or more inserts at that position (0 puts the task ahead of the current head); a
		/// negative top appends.
		/// </summary>
		public void AddProduce(BuildingProduceData task, int top = -1)
		{
			task.ID = ProduceMID++;
			if (top >= 0)
			{
				m_lisProduceList.Insert(top, task);
			}
			else
			{
				m_lisProduceList.Add(task);
			}
			UpdateTaskBeg(task);

		}
		/// <summary>
		/// Calls RemoveBeg with type None for this task ID, then posts MakeItem requests. Stuff
		/// makes one request: by the chosen StuffDef's name with a count from GetCostCount, or by
		/// labels when no stuff is chosen. Each CostItems entry makes one more. Every request
		/// carries TaskID and has its cmd.ActDisable set, which for a Command makes
		/// CheckCouldBeFind reject it until EnableTaskBeg clears the flag.
		/// </summary>
		public void UpdateTaskBeg(BuildingProduceData task)
		{
			this.Building.Bag.RemoveBeg(ThingsBag.emBegType.None, task.ID);
			List<g_emItemLable> lables = null;
			// Label names come from StuffCategories; a null or empty category list leaves lables
			// null, so no stuff request is posted.
			if (task.thingDef.Item.BeMade.StuffCategories != null)
			{
				foreach (var s in task.thingDef.Item.BeMade.StuffCategories)
				{
					if (lables == null)
					{
						lables = new List<g_emItemLable>();
					}
					lables.Add(s.name);
				}
			}
			if (lables != null)
			{
				if (task.StuffDef != null)
				{
					var g = this.Building.Bag.AddBegItem(task.StuffDef.Name, task.StuffDef.Item.BeMaterial.GetCostCount(task.thingDef.Item.BeMade.CostStuffCount), ThingsBag.emBegType.MakeItem, null
						, 0, 9999, GameDefine.ProdeceLinkWork[this.Building.def.Building.ProduceKind]);
					g.TaskID = task.ID;
					g.cmd.ActDisable = true;
				}
				else
				{
					var g = this.Building.Bag.AddBegItemByLables(lables, task.thingDef.Item.BeMade.CostStuffCount, ThingsBag.emBegType.MakeItem, null
						, null, 0, 9999, GameDefine.ProdeceLinkWork[this.Building.def.Building.ProduceKind]);
					g.TaskID = task.ID;
					g.cmd.ActDisable = true;
				}
				
			}
			if (task.thingDef.Item.BeMade.CostItems != null)
			{
				for (int i = 0; i < task.thingDef.Item.BeMade.CostItems.Count; i++)
				{
					var item = task.thingDef.Item.BeMade.CostItems[i];
					var g = this.Building.Bag.AddBegItem(item.name, item.count, ThingsBag.emBegType.MakeItem, item.tag
						, item.minlevel, item.maxlevel, GameDefine.ProdeceLinkWork[this.Building.def.Building.ProduceKind]);
					g.TaskID = task.ID;
					g.cmd.ActDisable = true;
				}

			}

		}
		/// <summary>
		/// Runs once per task, guarded by getting. It clears ActDisable on every bag request tagged
		/// with this task's ID. The getting flag is later read by Step and UpTask as "materials
		/// already requested".
		/// </summary>
		void EnableTaskBeg(int index)
		{
			BuildingProduceData task = m_lisProduceList[index];
			if (task.getting)
			{
				return;
			}
			foreach (var g in this.Building.Bag.m_lisGetingList)
			{
				if (g.TaskID == task.ID)
				{
					g.cmd.ActDisable = false;
				}
			}
			task.getting = true;
		}
		/// <summary>
		/// Matches the first menu entry whose def name equals name and queues a copy at the end; no
		/// match does nothing. Unlike the index overload, it neither resets FreeTime nor fires the
		/// event.
		/// </summary>
		public void AddTask(string name)
		{
			BuildingProduceData data = this.m_lisProduceMenu.Find(delegate (BuildingProduceData item)
			{
				return item.thingDef.Name == name;
			});
			if (data != null)
			{
				BuildingProduceData produceData = new BuildingProduceData { name = data.name, Count = data.Count, thingDef = data.thingDef,StuffDef = data.StuffDef, MenuId = data.ID };
				AddProduce(produceData);
			}
		}
		/// <summary>
		/// Out-of-range indexes are ignored. The making command is ended with FinishCommand(false),
		/// marking it finished rather than deleted.
		/// </summary>
		public void RemoveTask(int index, bool unlock = true)
		{
			if (index < 0 || index >= this.m_lisProduceList.Count)
			{
				return;
			}
			BuildingProduceData data = this.m_lisProduceList[index];
			if (data.makecmd != null)
			{
				var cmd = data.makecmd.Get<Command>();
				if (cmd != null)
				{
					cmd.FinishCommand(false);
				}
			}
			// Held items are unlocked only while value is 0. Once work has been added, Making has
			// already unlocked and subtracted them and replaced each package's Item with a name
			// string.
			if (unlock && data.Items != null && data.value == 0)
			{
				for (int i = 0; i < data.Items.Count; i++)
				{
					if (data.Items[i].Item != null && data.Items[i].Item.GetT() == ExParam.ParamType.THING)
					{
						var t = data.Items[i].Item.Get<ItemThing>();
						if (t != null)
						{
							t.Lock.UnLock(Building, data.Items[i].Count);
						}
					}
				}
			}
			// The task is dropped from the queue, then its MakeItem requests and the bag's tasks
			// for its ID are cleared.
			this.m_lisProduceList.Remove(data);
			this.Building.Bag.RemoveBeg(ThingsBag.emBegType.MakeItem, data.ID);
			this.Building.Bag.DropAllTask(data.ID);
		}
		/// <summary>
		/// Moves a task to the head. If the current head has already started (progress or requests
		/// active), it is cancelled and re-added at position 1 from its menu entry (a plain clone when
		/// the menu is empty), so its progress is discarded but its Loop count is kept.
		/// </summary>
		public void UpTask(int index)
		{
			if (index == 0)
			{
				return;
			}
			// index > 0, so after RemoveAt the old head is still at 0.
			var d = m_lisProduceList[index];
			m_lisProduceList.RemoveAt(index);
			if (m_lisProduceList[0].progress == 0 && !m_lisProduceList[0].getting)
			{
				this.m_lisProduceList.Insert(0, d);
			}
			else
			{
				var d1 = m_lisProduceList[0];
				RemoveTask(0);
				this.m_lisProduceList.Insert(0, d);
				// The old head comes back at position 1 under a new ID, with freshly posted
				// requests and its getting flag cleared.
				var d2 = this.m_lisProduceMenu.Count == 0 ? AddTask(d1, 1) : AddTask(d1.MenuId, 1,d1.StuffDef);
				d2.Loop = d1.Loop;
			}
		}
		/// <summary>
		/// Loop -1 repeats forever, and n &gt; 1 requeues n-1 more times after each completion in
		/// Making; 0 or 1 runs once. Out-of-range indexes are ignored.
		/// </summary>
		public void LoopTask(int index,int count)
		{
			if (index < 0 || index >= this.m_lisProduceList.Count)
			{
				return;
			}
			BuildingProduceData data = this.m_lisProduceList[index];
			data.Loop = count;
		}
		/// <summary>
		/// Adds value work to the head task; the queue must be non-empty. It returns the progress
		/// fraction while the task is running, 1 when the task finishes and output drops, and -1
		/// when it finishes but World.RandomRate(rate) fails, in which case materials are spent and
		/// nothing drops.
		/// </summary>
		public float Making(float value, Npc npc, g_emProduceKind kind, float rate = 1, float countfix = 1)
		{
			FreeTime = 0;
			BuildingProduceData data = this.m_lisProduceList[0];
			// The first call (value still 0) consumes the materials: each package is unlocked,
			// subtracted from its item, added to templing, and its Item is overwritten with the
			// def name, which later reads take with Get<string>().
			if (data.value == 0 && data.Items != null)
			{
				for (int i = 0; i < data.Items.Count; i++)
				{
					var item = data.Items[i].Item.Get<ItemThing>();
					// buildRate comes from the first material only; a material without BeMaterial
					// gives 1.
					if (data.buildRate == 0)
					{
						data.buildRate = item.def.Item.BeMaterial == null ? 1 : item.def.Item.BeMaterial.WorktoBuildRate;
					}
					item.Lock.UnLock(this.Building, data.Items[i].Count);
					item.SubCount(data.Items[i].Count);
					data.templing += item.LingV * (item.def.Item.BeMaterial == null ? 1 : item.def.Item.BeMaterial.LingNumberRate);
					data.Items[i].Item.Set(item.def.Name);
				}
			}
			
			data.value += value;
			// For example, WorkToMake 100 with buildRate 1.5 needs 150 work. Calls of 60 give
			// progress 0.4, then 0.8, and the third call finishes (180 >= 150). Any excess work is
			// discarded.
			float time =data.thingDef.Item.BeMade.WorkToMake;
			if (data.Items != null)
			{
				time *= data.buildRate;
			}
			if (data.value >= time)
			{
				data.value = 0;
				data.makecmd = null;
				this.m_lisProduceList.Remove(data);
				data.progress = 1f;
				// A looping task is requeued at the front (top 0) with a new ID, Loop -1 stays -1,
				// and Loop 3 becomes 2, then 1, then stops. With an empty menu, AddTask(old)
				// appends it to the end instead.
				if (data.Loop == -1 || data.Loop > 1)
				{
					BuildingProduceData nd = null;
					if (this.m_lisProduceMenu.Count == 0)
					{
						nd = AddTask(data);
					}
					else
					{
						nd = AddTask(data.MenuId, 0, data.StuffDef);
					}
					if (data.Loop == -1)
					{
						nd.Loop = -1;
					}
					else
					{
						nd.Loop = data.Loop - 1;
					}
				}
				if (World.Instance.NewBee)
				{
                    if (data.thingDef.Name == "Item_Dan_JingYuan")
                    {
						TeachMgr.Instance.FinishTask(25);
					}
				}
				if (World.RandomRate(rate))
				{
					// Output count is max(1, floor(Count*countfix)). For example, Count 3 with
					// countfix 0.5 gives 1, and Count 1 with countfix 0.4 also gives 1.
					var drops = Building.map.DropOriginalItems(data.thingDef.Name, Mathf.Max(1, Mathf.FloorToInt(data.Count * countfix)),
						0, true, true, 0, true);
					GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.MakeItem, 0, data.thingDef.Name);
					// Names and counts of materials with Flag 0, passed to every drop.
					List<ItemGroup> tag = new List<ItemGroup>();
					if (data.Items != null)
					{
						for (int i = 0; i < data.Items.Count; i++)
						{
							var item = data.Items[i];
							if (item.Flag == 0)
							{
								tag.Add(new ItemGroup { Name = item.Item.Get<string>(), Count = item.Count });
							}
						}
					}
					// Quality is MadeQualityAddValue plus ManufactureExpectQuality scaled by a
					// random value between the npc's min and max percent. Smithing, Handwork and
					// Sew add their own property plus a feng shui term indexed by the building's
					// FengShui.
					float qulifit = npc.GetProperty("MadeQualityAddValue") + npc.GetProperty("ManufactureExpectQuality") * World.RandomRange(npc.GetProperty("ManufactureRealQualityPercentMin"), npc.GetProperty("ManufactureRealQualityPercentMax"));
					if (kind == g_emProduceKind.Smithing)
					{
						qulifit += npc.GetProperty("SmithingQualityAddValue") + GameDefine.BuildingFengshui2Q[(int)Building.FengShui];
					}
					else if (kind == g_emProduceKind.Handwork)
					{
						qulifit += npc.GetProperty("HandworkQualityAddValue") + GameDefine.BuildingFengshui2Q[(int)Building.FengShui];
					}
					else if (kind == g_emProduceKind.Sew)
					{
						qulifit += npc.GetProperty("TailoringQualityAddValue") + GameDefine.BuildingFengshui2Q[(int)Building.FengShui];
					}
					for (int i = 0; i < drops.Count; i++)
					{
						// Step puts stuff packages before CostItems packages, so Items[0] is the
						// stuff material when the item uses stuff.
						if (data.thingDef.Item.BeMade.StuffCategories != null && data.thingDef.Item.BeMade.StuffCategories.Count > 0
							&& data.Items != null && data.Items.Count > 0)
						{
							drops[i].InheritDataFromMade(ThingMgr.Instance.GetDef(g_emThingType.Item, data.Items[0].Item.Get<string>()), data.Items[0].Count, data.templing, tag,qulifit);
						}
						else
						{
							drops[i].InheritDataFromMade(null, 0, data.templing,tag, qulifit);
						}
						if (drops[i].IsArt)
						{
							drops[i].Author = npc.GetName();
						}
						if (kind == g_emProduceKind.RefiningDan)
						{
							SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Danyao, drops[i].Count);
							GameWatch.Instance.BuryingPoint(BuryingPointType.MAKE_DAN, new Dictionary<string, object> { { "Name", drops[i].def.Name }, { "Count", drops[i].Count } });
							drops[i].Author = npc.GetName();
							// Experience is max(1, Rate-5)^3 * 50. For example, Rate 7 gives 400,
							// and any Rate up to 6 gives 50.
							npc.PropertyMgr.Practice.AddTreeExp(Mathf.Pow(Mathf.Max(1, drops[i].Rate - 5), 3) * 50);
						}
						if (drops[i].TagData.CheckTag("_INCENSE") > 0)
						{
							// Incense output is removed and credited to the building as count +
							// 0.05*count*Rate. For example, 10 items at Rate 4 add 12.
							Building.Incense += drops[i].Count * 1f + 0.05f * drops[i].Count * drops[i].Rate;
							ThingMgr.Instance.RemoveThing(drops[i]);
						}
						else
						{
							npc.map.DropItem(drops[i], Building.Key, true, true, false, true);
							if (kind == g_emProduceKind.Cooking && World.Instance.GameMode == g_emGameMode.HardCore)
							{
								if (drops[i].TagData.CheckTag("Food") != 0)
								{
									if (GlobleDataMgr.Instance.AddNewFood(drops[i].GetName()))
									{
										GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Food_Count);
									}
								}
							}
							EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, drops[i]);
						}
					}
					// Stepping immediately lets the new head task enable its requests without
					// waiting for the next tick.
					Step(0);
					return 1f;
				}
				else
				{
					Step(0);
					return -1f;
				}
			}
			data.progress = data.value / time;
			return data.progress;

		}
		/// <summary>
		/// Interrupts npcs whose current job is the head task's making command; an empty queue or a
		/// task without a command does nothing.
		/// </summary>
		public void InterruptCurJob()
		{
			if (m_lisProduceList.Count == 0)
			{
				return;
			}
			var d = m_lisProduceList[0];
			if (d.makecmd != null)
			{
				d.makecmd.Get<Command>().StopAllLinkJob();
			}
		}
		/// <summary>
		/// dt counts toward FreeTime only when the building def's ShowFree &gt; 0. For the head
		/// task, the first call only enables its requests; later calls try to gather and lock all
		/// materials until a make command exists.
		/// </summary>
		public void Step(float dt)
		{
			if (Building.def.Building.ShowFree > 0)
			{
				FreeTime += dt;
				if (FreeTime >= 600 && !setzz)
				{
					setzz = true;
				}
			}
			if (m_lisProduceList.Count > 0)
			{
				BuildingProduceData data = m_lisProduceList[0];
				List<g_emItemLable> lables = null;
				if (data.thingDef.Item.BeMade.StuffCategories != null)
				{
					foreach (var s in data.thingDef.Item.BeMade.StuffCategories)
					{
						if (lables == null)
						{
							lables = new List<g_emItemLable>();
						}
						lables.Add(s.name);
					}
				}
				if (!data.getting)
				{
					EnableTaskBeg(0);
				}
				else
				{
					if (data.makecmd == null)
					{
						List<ThingsBag.ItemPackage> ps = null;
						if (lables != null)
						{
							// Searches for stuff under this task ID, limited to the chosen
							// StuffDef name when one is set. A null result means not enough yet,
							// so nothing is locked and the task waits.
							ps = this.Building.Bag.FindItemsByLables(lables, data.thingDef.Item.BeMade.CostStuffCount, null, null, 0, 9999, 1, data.ID,data.StuffDef==null?null:data.StuffDef.Name);
							if (ps == null)
							{
								return;
							}
							for (int i = 0; i < ps.Count; i++)
							{
								ps[i].Item.Get<ItemThing>().Lock.Lock(Building, ps[i].Count);
							}
						}
						if (data.thingDef.Item.BeMade.CostItems != null)
						{
							for (int i = 0; i < data.thingDef.Item.BeMade.CostItems.Count; i++)
							{
								var li = data.thingDef.Item.BeMade.CostItems[i];
								int free = 0;
								var items = this.Building.Bag.FindItem(li.name, li.count, out free, false, null, 0, 9999, data.ID);
								// If any cost item is short, every package collected so far in ps,
								// both stuff and earlier cost items, is unlocked, so a partial set
								// is never held.
								if (items == null || free > 0)
								{
									data.Items = null;
									if (ps != null)
									{
										for (int j = 0; j < ps.Count; j++)
										{
											ps[j].Item.Get<ItemThing>().Lock.UnLock(Building, ps[j].Count);
										}
									}
									return;
								}
								else
								{
									if (ps == null)
									{
										ps = new List<ThingsBag.ItemPackage>();
									}
									// Locks from each found item up to its FreeCount until
									// li.count is covered. For example, needing 5 from items with
									// 3 and 4 free locks 3, then 2.
									int mark = li.count;
									for (int k = 0; k < items.Count; k++)
									{
										int c = Mathf.Min(items[k].FreeCount, mark);
										ps.Add(new ThingsBag.ItemPackage { Item = ExParam.Create(items[k]), Count=c});
										items[k].Lock.Lock(this.Building, c);
										mark -= c;
										if (mark <= 0)
										{
											break;
										}
									}
								}
							}
						}
						if (ps != null)
						{
							data.Items = ps;
						}
						// Requested only after all materials are locked. A non-null makecmd stops
						// later Steps from gathering again.
						data.makecmd = ExParam.Create(Building.AddCommandIfNotExist("MakeItem", Building.def.Building.ProduceKind));
					}
				}
			}
		}
		/// <summary>
		/// Per-task state. value is accumulated work, progress is value/time, getting means
		/// requests are enabled, Items holds the locked material packages, templing is summed
		/// material LingV, and buildRate scales WorkToMake.
		/// </summary>
		public class BuildingProduceData
		{
			public int Loop;
			public int ID;
			public float Count;
			public ThingDef thingDef;
			public bool getting;
			public float value;
			public float progress;
			public ExParam makecmd;
			public List<ThingsBag.ItemPackage> Items;
			public string name;
			public ThingDef StuffDef;

			public float templing = 0;
			public float buildRate;
			public int Maker;//制造者
			public string Param;

			public int MenuId;
		}
	}
}
