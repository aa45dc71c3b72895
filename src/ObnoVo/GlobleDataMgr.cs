using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The player's data kept across games in saves/GlobleData.json: settings, the user key, the
	/// count of new games, the foods already cooked and the sects that reached the top.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class GlobleDataMgr
	{
		public const string FileName = "saves/GlobleData.json";

		private static GlobleDataMgr s_Instance;

		public static GlobleDataMgr Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = Load();
				return s_Instance;
			}
		}

		[JsonProperty] private Dictionary<string, int> m_mapInts = new Dictionary<string, int>();
		[JsonProperty] private HashSet<string> m_setFoods = new HashSet<string>();
		[JsonProperty] private string m_szUserKey;
		[JsonProperty] public int NewCount { get; private set; }
		[JsonProperty] public int PlayerSchoolCount { get; private set; }

		private static GlobleDataMgr Load()
		{
			string path = GFileUtil.LocateFile(FileName);
			if (File.Exists(path))
			{
				try
				{
					GlobleDataMgr data = JsonConvert.DeserializeObject<GlobleDataMgr>(File.ReadAllText(path));
					if (data != null)
						return data;
				}
				catch (Exception ex)
				{
					KLog.Err(path + "\n" + ex);
				}
			}
			return new GlobleDataMgr();
		}

		private void Save()
		{
			string path = GFileUtil.LocateFile(FileName);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
		}

		public int GetInt(string key, int def = 0)
		{
			int v;
			return m_mapInts.TryGetValue(key, out v) ? v : def;
		}

		public void SetInt(string key, int value)
		{
			int old;
			if (m_mapInts.TryGetValue(key, out old) && old == value)
				return;
			m_mapInts[key] = value;
			Save();
		}

		/// <summary>
		/// The player's key, made once.
		/// </summary>
		public string GetUserKey()
		{
			if (string.IsNullOrEmpty(m_szUserKey))
			{
				m_szUserKey = Guid.NewGuid().ToString("N");
				Save();
			}
			return m_szUserKey;
		}

		/// <summary>
		/// The id of a new game; counts the new games.
		/// </summary>
		public string GetSaveID()
		{
			NewCount++;
			string id = GetUserKey() + "_" + NewCount;
			Save();
			return id;
		}

		/// <summary>
		/// True the first time this food is made.
		/// </summary>
		public bool AddNewFood(string name)
		{
			if (!m_setFoods.Add(name))
				return false;
			Save();
			return true;
		}

		public void AddPlayerSchool()
		{
			PlayerSchoolCount++;
			Save();
		}
	}
}
