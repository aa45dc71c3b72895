using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// Map stories (Settings/MapStory) and the secrets of the world map (Settings/MapStory/Secrets.xml):
	/// picks and runs a story, whose selections are Lua scripts run with a StoryLuaHelper as "story".
	/// </summary>
	public class MapStoryMgr
	{
		[XmlRoot("Secrets")]
		public class SecretDefs
		{
			[XmlArray("List")]
			[XmlArrayItem("Secret")]
			public List<SecretDef> Secrets = new List<SecretDef>();
		}

		private static MapStoryMgr s_Instance;

		public static MapStoryMgr Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new MapStoryMgr();
					s_Instance.Load();
				}
				return s_Instance;
			}
		}

		/// <summary>
		/// The open secrets, kept with the world so they are saved with it.
		/// </summary>
		public List<SecretData> lisSecrets
		{
			get { return World.Instance.Secrets; }
		}

		private Dictionary<string, MapStoryDef> m_mapStories = new Dictionary<string, MapStoryDef>();
		private Dictionary<int, SecretDef> m_mapSecrets = new Dictionary<int, SecretDef>();

		private void Load()
		{
			ModsMgr.Instance.LoadXmlDefs<MapStoryDefs>("Settings/MapStory", delegate(MapStoryDefs defs, int flag)
			{
				foreach (MapStoryDef def in defs.Stories)
				{
					m_mapStories[def.Name] = def;
				}
			}, "Stories*.xml");
			ModsMgr.Instance.LoadXmlDefs<SecretDefs>("Settings/MapStory", delegate(SecretDefs defs, int flag)
			{
				foreach (SecretDef def in defs.Secrets)
				{
					m_mapSecrets[def.ID] = def;
				}
			}, "Secrets*.xml");
		}

		public IEnumerable<string> StoryNames
		{
			get { return m_mapStories.Keys; }
		}

		public MapStoryDef GetStoryDef(string name)
		{
			MapStoryDef def;
			m_mapStories.TryGetValue(name, out def);
			return def;
		}

		public SecretDef GetSecretDef(int id)
		{
			SecretDef def;
			m_mapSecrets.TryGetValue(id, out def);
			return def;
		}

		public void AddSecret(int id)
		{
			SecretDef def = GetSecretDef(id);
			if (def == null || lisSecrets.Exists(s => s.ID == id))
			{
				return;
			}
			lisSecrets.Add(new SecretData { ID = id, Place = def.Place, End = def.Duration > 0 ? World.Instance.TolSecond + def.Duration * World.DaySecond : 0 });
			EventMgr.Instance.EventTrigger(g_emEvent.SecretUpdate, null);
		}

		public void RemoveSecret(SecretData data)
		{
			if (lisSecrets.Remove(data))
			{
				EventMgr.Instance.EventTrigger(g_emEvent.SecretUpdate, null);
			}
		}

		/// <summary>
		/// Secrets with an end time (a Duration in days) vanish once it has passed.
		/// </summary>
		public void RemoveEndedSecrets()
		{
			if (lisSecrets.RemoveAll(s => s.End > 0 && World.Instance.TolSecond >= s.End) > 0)
			{
				EventMgr.Instance.EventTrigger(g_emEvent.SecretUpdate, null);
			}
		}

		/// <summary>
		/// Auto secrets open on their own: on day Begin, then every Interval days unless Once.
		/// </summary>
		public void StartAutoSecrets(int day)
		{
			foreach (SecretDef def in m_mapSecrets.Values)
			{
				int since = day - (int)def.Begin;
				if (def.Auto && since >= 0 && (since == 0 || (!def.Once && def.Interval > 0 && since % (int)def.Interval == 0)))
				{
					AddSecret(def.ID);
				}
			}
		}

		public SecretData GetSecretByPlace(string place)
		{
			return lisSecrets.Find(s => s.Place == place);
		}

		public SecretDef GetRandomSecretExist()
		{
			if (lisSecrets.Count == 0)
			{
				return null;
			}
			return GetSecretDef(lisSecrets[World.RandomRange(0, lisSecrets.Count)].ID);
		}

		/// <summary>
		/// A random story of the kind, or null if there is none.
		/// </summary>
		public string RandomStory(g_emExploreKind kind)
		{
			List<string> names = new List<string>();
			foreach (MapStoryDef def in m_mapStories.Values)
			{
				if (def.Kind == kind)
				{
					names.Add(def.Name);
				}
			}
			return names.Count == 0 ? null : names[World.RandomRange(0, names.Count)];
		}

		/// <summary>
		/// Runs the story as a test; false when it does not exist.
		/// </summary>
		public bool TestStory(string story, Npc npc, string place = null)
		{
			if (GetStoryDef(story) == null)
			{
				return false;
			}
			TriggerStorySelection(story, npc, place);
			return true;
		}

		/// <summary>
		/// Shows the story with the selections whose DisplayCondition holds. The chosen one runs its
		/// OKResult when its Condition holds (else NOResult), then the story's global OK or NO result; a
		/// text that a result returns is shown next. cb(false) follows the choice.
		/// </summary>
		public void TriggerStorySelection(string story, Npc npc, string place = null, SecretData secret = null, Action<bool> cb = null)
		{
			MapStoryDef def = GetStoryDef(story);
			if (def == null)
			{
				KLog.Warn("MapStory not found: " + story);
				if (cb != null)
				{
					cb(true);
				}
				return;
			}
			StoryLuaHelper helper = new StoryLuaHelper { Place = place, Secret = secret, DamageCache = def.DamageCache, ItemCache = def.ItemCache, ItemCache2 = def.ItemCache2, ItemCache3 = def.ItemCache3, ItemCache4 = def.ItemCache4, ItemCache5 = def.ItemCache5 };
			Dictionary<string, object> env = new Dictionary<string, object> { { "story", helper } };
			List<MapStoryDef.MapStorySelection> shown = new List<MapStoryDef.MapStorySelection>();
			List<string> names = new List<string>();
			if (def.Selections != null)
			{
				foreach (MapStoryDef.MapStorySelection sel in def.Selections)
				{
					if (string.IsNullOrEmpty(sel.DisplayCondition) || LuaTrue(npc, sel.DisplayCondition, env))
					{
						shown.Add(sel);
						names.Add(GameDefine.GetFixedStory(npc, sel.Display));
					}
				}
			}
			Wnd_StorySelect.Select(def.DisplayName, GameDefine.GetFixedStory(npc, def.Desc), names, delegate(int index)
			{
				bool ok = true;
				string next = null;
				if (index >= 0 && index < shown.Count)
				{
					MapStoryDef.MapStorySelection sel = shown[index];
					ok = string.IsNullOrEmpty(sel.Condition) || LuaTrue(npc, sel.Condition, env);
					next = RunResult(npc, ok ? sel.OKResult : sel.NOResult, env);
				}
				string global = RunResult(npc, ok ? def.GlobleOKResult : def.GlobleNOResult, env);
				if (cb != null)
				{
					cb(false);
				}
				return string.IsNullOrEmpty(next) ? global : next;
			});
		}

		private bool LuaTrue(Npc npc, string condition, Dictionary<string, object> env)
		{
			object[] rs = LuaMgr.Instance.NpcDoLua(npc, "return " + condition, env);
			return rs != null && rs.Length > 0 && rs[0] != null && !false.Equals(rs[0]);
		}

		private string RunResult(Npc npc, string script, Dictionary<string, object> env)
		{
			if (string.IsNullOrEmpty(script))
			{
				return null;
			}
			object[] rs = LuaMgr.Instance.NpcDoLua(npc, script, env);
			return rs != null && rs.Length > 0 ? GameDefine.GetFixedStory(npc, rs[0] as string) : null;
		}
	}
}
