/*
 * Schedules and runs random world events from data tables. Init loads the driver, event and
 * weather definitions, and Start hooks the day-change handler. On each qualifying day that handler
 * picks an event type by weight or by overdue interval, draws a concrete event of that kind with
 * RandomEvent, and queues it with a fire time through AddEvent. Step then fires due queue entries
 * one per call through TriggerEvent and expires timed weight modifiers. The state that persists
 * (driver name, queue, per-event payloads, modifiers, day bookkeeping) lives in Data, which Save
 * hands out and Load replaces, after which the in-memory weight bonuses are rebuilt from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	public class GameEventMgr : IManagerModule
	{
		/// <summary>
		/// One row of an event table: Kind groups rows for RandomEvent, Weight is the base draw
		/// weight, UnLockLevel is compared against the school unlock level, and a non-empty
		/// ClassName routes checking and entering through a cached EventBase instance.
		/// </summary>
		public class EventData
		{
			public int ID;

			public string Kind;

			public string Name;

			public string Desc;

			public float Weight;

			public bool Poptip;

			public int UnLockLevel;

			public string ClassName;

			public float fParam1;

			public string sParam1;

			public float fParam2;

			public string sParam2;
		}

		/// <summary>
		/// A timed bonus added to the draw weight of each listed event ID until TolSecond reaches
		/// EndTime; it is kept in saved data so Load can replay it.
		/// </summary>
		public class WeightModifier
		{
			public List<int> IDs = new List<int>();

			public float Value;

			public float EndTime;
		}

		/// <summary>
		/// Extra payload attached to a queued event; TriggerEvent takes it once and uses txt as the
		/// popup text when the caller passes none.
		/// </summary>
		public class EventSaveData
		{
			public string txt;

			public int param1;
		}

		public Dictionary<string, EventDriverDef> m_mapDrives = new Dictionary<string, EventDriverDef>();

		/// <summary>
		/// Event ID to row; a later table row with the same ID replaces the earlier one.
		/// </summary>
		private Dictionary<int, EventData> m_mapEvents = new Dictionary<int, EventData>();

		/// <summary>
		/// Kind to the event IDs that RandomEvent chooses among.
		/// </summary>
		private Dictionary<string, List<int>> m_mapKind2Ids = new Dictionary<string, List<int>>();

		private Dictionary<string, WeatherDef> m_mapWeathers = new Dictionary<string, WeatherDef>();

		private EventDriverDef CurDriver;

		/// <summary>
		/// Net weight bonus per event ID, derived from Data.WeightModifiers and not saved itself;
		/// entries that sum to zero are dropped.
		/// </summary>
		private Dictionary<int, float> WeightAddtion = new Dictionary<int, float>();

		/// <summary>
		/// One shared EventBase instance per class name, filled lazily by GetEventClass.
		/// </summary>
		private Dictionary<string, EventDriver.EventBase> mapEventClass = new Dictionary<string, EventDriver.EventBase>();

		/// <summary>
		/// What persists: the driver name, the event queue, save payloads, weight modifiers and day
		/// bookkeeping; Load replaces the whole object.
		/// </summary>
		private SL_EVENTDRIVER Data = new SL_EVENTDRIVER();

		/// <summary>
		/// Scratch list for expired modifiers, so Step does not remove from Data.WeightModifiers
		/// while it is enumerating it.
		/// </summary>
		private List<WeightModifier> lisremove = new List<WeightModifier>();

		public static GameEventMgr Instance { get; private set; }

		public override void Save(SL_GAME data)
		{
			data.EventDriver = Data;
		}

		public override IEnumerator Load(SL_GAME data)
		{
			// A save without driver data keeps the state built by Init.
			if (data.EventDriver != null)
			{
				Data = data.EventDriver;
			}
			// TriggerEvent and AddEvent index the payload table directly, so it must exist even
			// when the save lacks it.
			if (Data.EventData == null)
			{
				Data.EventData = new Dictionary<int, EventSaveData>();
			}
			// Bonuses are rebuilt from the saved modifiers, and null entries are skipped; two live
			// modifiers giving event 7 +5 and −5 leave no entry for 7.
			WeightAddtion.Clear();
			foreach (WeightModifier weightModifier in Data.WeightModifiers)
			{
				if (weightModifier == null)
				{
					continue;
				}
				foreach (int id in weightModifier.IDs)
				{
					AddWeight(id, weightModifier.Value);
				}
			}
			return base.Load(data);
		}

		public override void AfterLoad(SL_GAME data)
		{
			// For saves whose LoadVersion lies in the given positive range, at day 3000 or later,
			// a queue longer than 10 entries is discarded.
			if (GameWatch.Instance.LoadVersion <= 0.94902 && GameWatch.Instance.LoadVersion > 0f && World.Instance.DayCount >= 3000 && Data.Events != null && Data.Events.Count > 10)
			{
				Data.Events.Clear();
			}
			base.AfterLoad(data);
		}

		public EventDriver.EventBase GetEventClass(string name)
		{
			EventDriver.EventBase value = null;
			if (!mapEventClass.TryGetValue(name, out value))
			{
				// Event classes are resolved by name in the ObnoVo.EventDriver namespace,
				// case-insensitively, and throw if the type is missing; one instance per name is
				// cached and shared.
				Type type = Type.GetType("ObnoVo.EventDriver." + name, true, true);
				value = (EventDriver.EventBase)Activator.CreateInstance(type);
				mapEventClass[name] = value;
			}
			return value;
		}

		public override void Init()
		{
			// The driver name comes from the game setup and is written into Data here; Load may
			// later replace it with the saved one.
			Data.Driver = GameWatch.Instance.DriverName;
			GameMain.Instance.EventDriver = GameWatch.Instance.DriverName;
			Instance = this;
			InitDriver();
			InitEvents();
			InitWeather();
		}

		/// <summary>
		/// Returns one random pending queue entry ({id, fire time, save id}), or null when nothing
		/// is queued.
		/// </summary>
		public float[] GetRandomWillHappen()
		{
			if (Data.Events.Count == 0)
			{
				return null;
			}
			return Data.Events[World.RandomRange(0, Data.Events.Count)];
		}

		private void InitWeather()
		{
			KLog.Log(KLogLevel.Default, "Load WeatherDef");
			Instance = this;
			// Weather defs from all sources are merged by name, and a later definition with an
			// existing name replaces the earlier one.
			ModsMgr.Instance.LoadXmlDefs("Settings/Weather", delegate(WeatherDefs weathers, int flag)
			{
				foreach (WeatherDef weather in weathers.Weathers)
				{
					if (!m_mapWeathers.ContainsKey(weather.Name))
					{
						m_mapWeathers.Add(weather.Name, weather);
					}
					else
					{
						m_mapWeathers[weather.Name] = weather;
					}
				}
			}, "*.xml");
			// Localized text is applied to the merged map after all sources are read.
			ModsMgr.Instance.DoXmlDefsLanguage("Settings/Weather", m_mapWeathers);
			KLog.Log(KLogLevel.Default, "Load WeatherDef Count:" + m_mapWeathers.Count);
		}

		public EventData GetEventData(int id)
		{
			// Throws KeyNotFoundException for an unknown ID.
			return m_mapEvents[id];
		}

		private void InitEvents()
		{
			ModsMgr.Instance.LoadTable("Settings/World/Events/", delegate(KTabObject tab, int index, string filepath)
			{
				// Rows before 3 are skipped and a row with ID 0 is ignored; a failing row is
				// logged with its file and row number, and the remaining rows are still read.
				for (int i = 3; i <= tab.Row; i++)
				{
					try
					{
						EventData eventData = new EventData();
						eventData.ID = tab.GetValue<int>(i, "ID", 0);
						if (eventData.ID != 0)
						{
							eventData.Kind = tab.GetValue<string>(i, "Kind", null);
							eventData.Name = tab.GetValue<string>(i, "Name", null);
							eventData.UnLockLevel = tab.GetValue<int>(i, "UnLockLevel", 0);
							eventData.Desc = tab.GetValue<string>(i, "Desc", null);
							eventData.Weight = tab.GetValue<float>(i, "Weight", 0f);
							eventData.Poptip = tab.GetValue<int>(i, "PopTip", 0) > 0;
							eventData.ClassName = tab.GetValue<string>(i, "ClassName", null);
							eventData.fParam1 = tab.GetValue<float>(i, "fParam1", 0f);
							eventData.sParam1 = tab.GetValue<string>(i, "sParam1", null);
							eventData.fParam2 = tab.GetValue<float>(i, "fParam2", 0f);
							eventData.sParam2 = tab.GetValue<string>(i, "sParam2", null);
							m_mapEvents[eventData.ID] = eventData;
							if (!m_mapKind2Ids.ContainsKey(eventData.Kind))
							{
								m_mapKind2Ids[eventData.Kind] = new List<int>();
							}
							m_mapKind2Ids[eventData.Kind].Add(eventData.ID);
						}
					}
					catch (Exception ex)
					{
						KLog.Err(filepath + "\nROW:" + i + "\n" + ex);
					}
				}
			}, "*.txt");
			// This table only patches events that are already loaded. Name and Desc default to
			// their current values, sParam1 and sParam2 are replaced only by non-empty text, and
			// unknown IDs are skipped.
			KTabObject kTabObject = ModsMgr.Instance.OpenTableLanguage("Settings/World/EventList.txt", Encoding.UTF8);
			if (kTabObject == null)
			{
				return;
			}
			for (int i = 3; i <= kTabObject.Row; i++)
			{
				try
				{
					int value = kTabObject.GetValue<int>(i, "ID", 0);
					if (value == 0)
					{
						continue;
					}
					EventData value2 = null;
					if (m_mapEvents.TryGetValue(value, out value2))
					{
						value2.Name = kTabObject.GetValue<string>(i, "Name", value2.Name);
						value2.Desc = kTabObject.GetValue<string>(i, "Desc", value2.Desc);
						string value3 = kTabObject.GetValue<string>(i, "sParam1", null);
						if (!string.IsNullOrEmpty(value3))
						{
							value2.sParam1 = value3;
						}
						string value4 = kTabObject.GetValue<string>(i, "sParam2", null);
						if (!string.IsNullOrEmpty(value4))
						{
							value2.sParam2 = value4;
						}
					}
				}
				catch (Exception ex2)
				{
					KLog.Err("Settings/World/EventList.txt\nROW:" + i + "\n" + ex2);
				}
			}
		}

		private void InitDriver()
		{
			KLog.Log(KLogLevel.Default, "Load GameEventDrivers");
			string text = GFileUtil.ReadTXT(GFileUtil.LocateFile("Settings/World/EventDriver.xml"), true);
			// Empty text leaves no drivers registered.
			if (text.Length == 0)
			{
				return;
			}
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(EventDriverDefs));
				EventDriverDefs eventDriverDefs = (EventDriverDefs)xmlSerializer.Deserialize(new StringReader(text));
				foreach (EventDriverDef driver in eventDriverDefs.Drivers)
				{
					// Dictionary.Add throws on a duplicate name; the catch logs it, and drivers
					// after it in the file are not registered.
					m_mapDrives.Add(driver.Name, driver);
				}
			}
			catch (Exception ex)
			{
				KLog.Err(ex.ToString());
			}
			KLog.Log(KLogLevel.Default, "Load GameEventDrivers Count:" + m_mapDrives.Count);
		}

		public EventDriverDef GetCurDriver()
		{
			// Resolved from Data.Driver on the first call and cached afterwards.
			if (CurDriver == null)
			{
				CurDriver = GeDriverDef(Data.Driver);
			}
			return CurDriver;
		}

		/// <summary>
		/// Asserts that the name is known. On first use the def is merged with its Parent, resolved
		/// recursively, or with _Base when it has none, and the merged result is marked initialized
		/// and returned.
		/// </summary>
		public EventDriverDef GeDriverDef(string name)
		{
			GException.G_Assert(m_mapDrives.ContainsKey(name));
			EventDriverDef eventDriverDef = m_mapDrives[name];
			if (!eventDriverDef._Init)
			{
				EventDriverDef parent = EventDriverDef._Base;
				if (!string.IsNullOrEmpty(eventDriverDef.Parent))
				{
					parent = GeDriverDef(eventDriverDef.Parent);
				}
				eventDriverDef = GameUlt.InheritClass(eventDriverDef, parent);
				eventDriverDef._Init = true;
			}
			return eventDriverDef;
		}

		/// <summary>
		/// Same parent-merging lookup as GeDriverDef, except that an empty name returns null
		/// instead of asserting.
		/// </summary>
		public WeatherDef GeWeatherDef(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			GException.G_Assert(m_mapWeathers.ContainsKey(name));
			WeatherDef weatherDef = m_mapWeathers[name];
			if (!weatherDef._Init)
			{
				WeatherDef parent = WeatherDef._Base;
				if (!string.IsNullOrEmpty(weatherDef.Parent))
				{
					parent = GeWeatherDef(weatherDef.Parent);
				}
				weatherDef = GameUlt.InheritClass(weatherDef, parent);
				weatherDef._Init = true;
			}
			return weatherDef;
		}

		public void Start()
		{
			// Paired with the removal in Destroy.
			EventMgr.Instance.RegisterEvent(g_emEvent.DayChange, OnDayChange);
		}

		/// <summary>
		/// Runs on each day change and may queue up to three events.
		/// </summary>
		private void OnDayChange(Thing t, object[] objs)
		{
			if (GameMain.Instance.NoEvent)
			{
				return;
			}
			int dayCount = World.Instance.DayCount;
			EventDriverDef eventDriverDef = GeDriverDef(Data.Driver);
			// Rolls only when at least AverageTimePerEvent days have passed since the last try;
			// with a value of 5, a try on day 100 blocks days 101 to 104.
			if (dayCount - Data.LastTryDay < eventDriverDef.AverageTimePerEvent)
			{
				return;
			}
			int draws = 1;
			// Triple is tried only when the double roll fails.
			if (World.RandomRate(eventDriverDef.DoubleRate))
			{
				draws = 2;
			}
			else if (World.RandomRate(eventDriverDef.TripleRate))
			{
				draws = 3;
			}
			for (int i = 0; i < draws; i++)
			{
				string name = string.Empty;
				// A blank draw also counts as a try for the AverageTimePerEvent gate.
				Data.LastTryDay = dayCount;
				Dictionary<string, float> weights = new Dictionary<string, float>();
				// The empty key carries BlankWeight, and winning it means no event for this draw.
				weights.Add(string.Empty, eventDriverDef.BlankWeight);
				float totalWeight = eventDriverDef.BlankWeight;
				List<string> overdue = new List<string>();
				foreach (EventDriverTypeData type in eventDriverDef.Types)
				{
					// A type is skipped until the day reaches ProtectTime and the school unlock
					// level reaches the type's level. Its interval is counted from ProtectTime at
					// the earliest: with ProtectTime 100, last happen 0, day 130 and IntervalMin
					// 20, 130 − 100 = 30 ≥ 20, so the type joins the draw.
					if (type.ProtectTime > (uint)dayCount || SchoolMgr.Instance.UnLockLevel < type.UnLockLevel)
					{
						continue;
					}
					int lastHappenDay = Data.GetLastHappen(type.Name);
					lastHappenDay = Mathf.Max(lastHappenDay, (int)type.ProtectTime);
					if (dayCount - lastHappenDay >= type.IntervalMin)
					{
						// Past IntervalMax the type is overdue.
						if (dayCount - lastHappenDay >= type.IntervalMax)
						{
							overdue.Add(type.Name);
						}
						weights.Add(type.Name, type.Weight);
						totalWeight += type.Weight;
					}
				}
				// When any type is overdue, one of them is taken uniformly at random and the
				// weights are bypassed.
				if (overdue.Count > 0)
				{
					name = overdue[World.RandomRange(0, overdue.Count)];
				}
				if (string.IsNullOrEmpty(name))
				{
					// Weighted pick: the first entry whose running sum reaches the roll wins. With
					// blank 50, A 30 and B 20, a roll of 65 passes blank (50) and stops at A (80).
					float roll = World.RandomRange(0f, totalWeight);
					float runningWeight = 0f;
					foreach (KeyValuePair<string, float> item in weights)
					{
						runningWeight += item.Value;
						if (runningWeight >= roll)
						{
							name = item.Key;
							break;
						}
					}
				}
				if (!string.IsNullOrEmpty(name))
				{
					KLog.Dbg(name + " happen " + dayCount);
					// RandomEvent returns -1 when no event of that kind passes its filters; the
					// type's last-happen day is still updated below.
					int eventId = RandomEvent(name);
					if (eventId >= 0)
					{
						// Fires 2.1 to 2.9 days away, which is 1260 to 1740 seconds.
						float delay = (World.RandomRange(0.1f, 0.9f) + 2f) * World.DaySecond;
						EventData eventData = AddEvent(eventId, World.Instance.TolSecond + delay);
						if (eventData != null && World.Instance.GetFlag(g_emWorldFlag.Magic_Prophesy) > 0)
						{
							// The popup and message appear only when AddEvent returned a row and
							// the world flag is above 0.
							Wnd_StorySelect.Select(TFMgr.Get("周天神算"), string.Format(TFMgr.Get("{0}可能会发生事件:\n[color=#D06508]{1}[/color]"), GameUlt.Second2String(delay), eventData.Name));
							if (!MessageMgr.UseOldMessage)
							{
								MessageMgr.Instance.AddMessage(44, null, string.Format("{0}[{1}]", GameUlt.Second2String(delay), eventData.Name));
							}
							else
							{
								MsgMgr.Instance.AddMsg(57, null, string.Format("{0}[{1}]", GameUlt.Second2String(delay), eventData.Name));
							}
						}
					}
					Data.SetLastHappen(name, dayCount);
				}
			}
		}

		/// <summary>
		/// Queues {id, fire time t, save id}, with both ids stored as floats and cast back to int
		/// by Step. A given sdata is stored under the incremented EventDataID; 0 in the entry means
		/// no payload, which matches the sdataid &gt; 0 check in TriggerEvent.
		/// </summary>
		public EventData AddEvent(int id, float t, EventSaveData sdata = null)
		{
			int saveDataId = 0;
			if (sdata != null)
			{
				Data.EventData.Add(++Data.EventDataID, sdata);
				saveDataId = Data.EventDataID;
			}
			float[] entry = new float[3] { id, t, saveDataId };
			Data.Events.Add(entry);
			// Keeps the queue ordered by fire time, so Step reaches the earliest due entry first.
			Data.Events.Sort(delegate(float[] vs1, float[] vs2)
			{
				return vs1[1].CompareTo(vs2[1]);
			});
			// Throws for an ID missing from the tables, after the entry is already queued.
			EventData result = m_mapEvents[id];
			KLog.Dbg(string.Format("after{0} happen {1}", entry[1] - World.Instance.TolSecond, result.Name));
			return result;
		}

		private void AddWeight(int id, float value)
		{
			if (!WeightAddtion.ContainsKey(id))
			{
				WeightAddtion[id] = value;
			}
			else
			{
				WeightAddtion[id] += value;
			}
			// Zero sums are removed so the table holds only live bonuses; adding +5 and then −5
			// drops the entry.
			if (WeightAddtion[id] == 0f)
			{
				WeightAddtion.Remove(id);
			}
		}

		/// <summary>
		/// Adds value to each ID's bonus and records a modifier that Step reverses once keeptime
		/// has passed. With remove set, the value is negated and nothing is recorded. Every ID must
		/// exist in the event table, or the lookup throws.
		/// </summary>
		public void SetWeightModifier(List<int> ids, float value, float keeptime, bool remove = false)
		{
			if (remove)
			{
				value = 0f - value;
			}
			foreach (int id in ids)
			{
				EventData eventData = m_mapEvents[id];
				AddWeight(id, value);
			}
			if (!remove)
			{
				Data.WeightModifiers.Add(new WeightModifier
				{
					IDs = ids,
					Value = value,
					EndTime = World.Instance.TolSecond + keeptime
				});
			}
		}

		/// <summary>
		/// Shows an event's popup text without running any class logic; ids of 0 or less return
		/// null.
		/// </summary>
		public Wnd_StorySelect PopEvent(int id, Npc npc = null, string txt = null)
		{
			if (id <= 0)
			{
				return null;
			}
			EventData eventData = m_mapEvents[id];
			return Wnd_StorySelect.Select(eventData.Name, GameDefine.GetFixedStory(npc, eventData.Desc, null, txt));
		}

		/// <summary>
		/// Returns whether the event ran. Build mode reports success without doing anything, while
		/// an unknown ID or any exception (logged with the id) returns false.
		/// </summary>
		public bool TriggerEvent(int id, Npc npc = null, string txt = null, Func<int, string> cb = null, bool jsutpop = false, int sdataid = 0)
		{
			if (World.Instance.GameMode == g_emGameMode.Build)
			{
				return true;
			}
			try
			{
				KLog.Dbg("EventID:" + id);
				if (!m_mapEvents.ContainsKey(id))
				{
					return false;
				}
				EventData eventData = m_mapEvents[id];
				EventSaveData eventSaveData = null;
				// A payload is removed from the save table when used, so each save id serves only
				// once; its txt fills in when the caller gave none.
				if (sdataid > 0)
				{
					eventSaveData = Data.EventData[sdataid];
					Data.EventData.Remove(sdataid);
					if (string.IsNullOrEmpty(txt))
					{
						txt = eventSaveData.txt;
					}
				}
				// Class events run only when Check passes, and the popup, with cb, appears only
				// when Enter succeeds and Poptip is set.
				if (!string.IsNullOrEmpty(eventData.ClassName))
				{
					EventDriver.EventBase eventClass = GetEventClass(eventData.ClassName);
					if (eventClass.Check(eventData))
					{
						bool entered = eventClass.Enter(eventData, eventSaveData);
						if (entered && eventData.Poptip)
						{
							Wnd_StorySelect.Select(eventData.Name, GameDefine.GetFixedStory(npc, eventData.Desc, null, txt), cb);
						}
						return entered;
					}
					return false;
				}
				// Events without a class always succeed, with an optional popup.
				if (eventData.Poptip)
				{
					Wnd_StorySelect.Select(eventData.Name, GameDefine.GetFixedStory(npc, eventData.Desc, null, txt));
				}
				return true;
			}
			catch (Exception ex)
			{
				KLog.Err(ex.ToString() + string.Format("\n{0}", id));
				return false;
			}
		}

		public override void Step(float dt)
		{
			// Expired modifiers are collected first and removed afterwards, because
			// Data.WeightModifiers is being enumerated here.
			foreach (WeightModifier weightModifier in Data.WeightModifiers)
			{
				if (weightModifier != null && weightModifier.EndTime <= World.Instance.TolSecond)
				{
					lisremove.Add(weightModifier);
				}
			}
			foreach (WeightModifier item in lisremove)
			{
				if (item == null)
				{
					continue;
				}
				// With remove set, the same value that was added is subtracted and no new modifier
				// is recorded.
				SetWeightModifier(item.IDs, item.Value, 0f, true);
				Data.WeightModifiers.Remove(item);
			}
			lisremove.Clear();
			// At most one due entry fires per call; the rest wait for later steps.
			for (int i = 0; i < Data.Events.Count; i++)
			{
				float[] entry = Data.Events[i];
				if (World.Instance.TolSecond < entry[1])
				{
					continue;
				}
				EventData eventData = m_mapEvents[(int)entry[0]];
				string kind = eventData.Kind;
				// When the event fails, up to 5 redraws from the same kind are tried, each
				// followed by another trigger, for at most 6 attempts; an event with an empty Kind
				// gets no retry. Entries with only 2 fields carry no save id. The entry is removed
				// whether or not any attempt succeeded.
				for (int retries = 5; !TriggerEvent((int)entry[0], null, null, null, false, (entry.Length <= 2) ? 0 : ((int)entry[2])) && retries > 0 && !string.IsNullOrEmpty(kind); retries--)
				{
					entry[0] = RandomEvent(kind);
				}
				Data.Events.RemoveAt(i);
				break;
			}
		}

		/// <summary>
		/// Weighted draw among a kind's events that skips any above the school unlock level or
		/// failing their class Check; each weight is the base plus any bonus. Returns -1 when
		/// nothing qualifies, and an unknown kind throws.
		/// </summary>
		private int RandomEvent(string kind)
		{
			List<int> list = m_mapKind2Ids[kind];
			List<float[]> list2 = new List<float[]>();
			float num = 0f;
			foreach (int item in list)
			{
				EventData eventData = m_mapEvents[item];
				if (eventData.UnLockLevel > SchoolMgr.Instance.UnLockLevel)
				{
					continue;
				}
				if (!string.IsNullOrEmpty(eventData.ClassName))
				{
					EventDriver.EventBase eventClass = GetEventClass(eventData.ClassName);
					if (!eventClass.Check(eventData))
					{
						continue;
					}
				}
				float num2 = eventData.Weight;
				if (WeightAddtion.ContainsKey(item))
				{
					num2 += WeightAddtion[item];
				}
				num += num2;
				list2.Add(new float[2]
				{
					num2,
					item
				});
			}
			// Same running-sum pick as OnDayChange: with weights 10 and 30, a roll of 25 gives the
			// second ID.
			float num3 = World.RandomRange(0f, num);
			float num4 = 0f;
			int result = -1;
			foreach (float[] item2 in list2)
			{
				num4 += item2[0];
				if (num4 >= num3)
				{
					result = (int)item2[1];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Clears the singleton and unhooks the handler registered in Start.
		/// </summary>
		public override void Destroy()
		{
			Instance = null;
			EventMgr.Instance.RemoveEvent(g_emEvent.DayChange, OnDayChange);
		}
	}
}
