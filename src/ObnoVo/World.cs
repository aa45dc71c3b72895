using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.Fight;
using UnityEngine;
using XLua;

namespace ObnoVo
{
	/// <summary>
	/// The running game: clock, map, weather, warehouse and the mode flags. A day lasts DaySecond of
	/// TolSecond; DayCount starts at 1.
	/// </summary>
	[LuaCallCSharp(GenFlag.No)]
	[JsonObject(MemberSerialization.OptIn)]
	public class World
	{
		public const float DaySecond = 600f;

		public static World Instance { get; private set; }

		[JsonProperty]
		public Map map;
		[JsonProperty]
		public float TolSecond;
		[JsonProperty]
		public int YearDayBegin;
		[JsonProperty]
		public g_emGameMode GameMode;
		[JsonProperty]
		public bool NewBee;
		[JsonProperty]
		public bool RealMode;
		[JsonProperty]
		public string SaveID;
		[JsonProperty]
		public string UserID;
		[JsonProperty]
		public bool Fengshui = true;
		[JsonProperty]
		public bool KongMing;
		[JsonProperty]
		public bool LingViewOpened;
		[JsonProperty]
		public float Newborn;
		[JsonProperty]
		public float OurPlaceX = 500;
		[JsonProperty]
		public float OurPlaceY = 500;
		[JsonProperty]
		public WeatherMapData Weather = new WeatherMapData();
		public WorldWarehouse Warehouse = new WorldWarehouse();
		[JsonProperty]
		public List<int> ReincarnateSee = new List<int>();
		[JsonProperty]
		public Dictionary<string, float> FuValues = new Dictionary<string, float>();
		[JsonProperty]
		public Dictionary<g_emWorldFlag, int> Flags = new Dictionary<g_emWorldFlag, int>();
		[JsonProperty]
		public List<SecretData> Secrets = new List<SecretData>();
		/// <summary>
		/// Snow on plants, buildings and roofs, kept by RenderPool.
		/// </summary>
		[JsonProperty]
		public float[] RenderSnow;

		public int FrameCount = 1;
		public bool IsStart;
		private int m_nLastDay;

		public World()
		{
			World.Instance = this;
		}

		/// <summary>
		/// Takes over the state of a world read back from a save.
		/// </summary>
		public World(World data) : this()
		{
			map = data.map;
			TolSecond = data.TolSecond;
			YearDayBegin = data.YearDayBegin;
			GameMode = data.GameMode;
			NewBee = data.NewBee;
			RealMode = data.RealMode;
			SaveID = data.SaveID;
			UserID = data.UserID;
			Fengshui = data.Fengshui;
			KongMing = data.KongMing;
			LingViewOpened = data.LingViewOpened;
			Newborn = data.Newborn;
			OurPlaceX = data.OurPlaceX;
			OurPlaceY = data.OurPlaceY;
			Weather = data.Weather ?? new WeatherMapData();
			ReincarnateSee = data.ReincarnateSee ?? new List<int>();
			FuValues = data.FuValues ?? new Dictionary<string, float>();
			Flags = data.Flags ?? new Dictionary<g_emWorldFlag, int>();
			Secrets = data.Secrets ?? new List<SecretData>();
			m_nLastDay = DayCount;
		}

		/// <summary>
		/// Where the player's land lies on the world map.
		/// </summary>
		public Vector2 OurPlace
		{
			get { return new Vector2(OurPlaceX, OurPlaceY); }
		}

		public bool IsRealMode
		{
			get { return RealMode; }
		}

		public int DayCount
		{
			get { return (int)(TolSecond / DaySecond) + 1; }
		}

		/// <summary>
		/// Hour of the day, 0 to 24.
		/// </summary>
		public float DayHour
		{
			get { return TolSecond % DaySecond / DaySecond * 24f; }
		}

		public int YearLength
		{
			get { return Mathf.Max(1, Weather.YearLength); }
		}

		public int YearDayCount
		{
			get { return (DayCount - 1 + YearDayBegin) % YearLength; }
		}

		public int YearCount
		{
			get { return (DayCount - 1 + YearDayBegin) / YearLength; }
		}

		public float YearSecond
		{
			get { return YearDayCount * DaySecond + TolSecond % DaySecond; }
		}

		public static int RandomRange(int min, int max)
		{
			return UnityEngine.Random.Range(min, max);
		}

		public static float RandomRange(float min, float max)
		{
			return UnityEngine.Random.Range(min, max);
		}

		public static bool RandomRate(float rate)
		{
			return UnityEngine.Random.Range(0f, 1f) < rate;
		}

		public static void SetRandomSeed(int seed)
		{
			UnityEngine.Random.InitState(seed);
		}

		public static float RandomNumberInNormalDistribution(float mu, float sigma)
		{
			float u1 = 1f - UnityEngine.Random.Range(0f, 1f);
			float u2 = UnityEngine.Random.Range(0f, 1f);
			return mu + sigma * Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Sin(2f * Mathf.PI * u2);
		}

		public Vector3 Key2Position(int key)
		{
			return GridMgr.Inst.Grid2Postion(key);
		}

		public int Position2GridKey(Vector3 pos)
		{
			return GridMgr.Inst.Postion2Key(pos);
		}

		/// <summary>
		/// Builds a new size x size map of the default biome.
		/// </summary>
		public IEnumerator MakeMap(int size)
		{
			GridMgr.Inst.Init(size);
			AreaMgr.Instance.LoadSaveData(null);
			Map m = new Map();
			MapMaker maker = new MapMaker();
			yield return maker.Make("Normal", size, size, this, m);
			maker.Destroy();
			MapRender.Instance.Fog.Cover(m);
		}

		/// <summary>
		/// Sets the clock of a new world: the first day at hour, yearday days into the year.
		/// </summary>
		public void Start(int hour, int yearday)
		{
			TolSecond = hour / 24f * DaySecond;
			YearDayBegin = yearday;
			m_nLastDay = DayCount;
			Weather.ChangeDay();
		}

		/// <summary>
		/// The new world's people are placed: the clock may run.
		/// </summary>
		public void PlayerReady()
		{
			IsStart = true;
			// A beginner's world has the 神秘修行者 near the disciples, one lesson waiting.
			if (NewBee)
			{
				Npc teacher = NpcMgr.Instance.AddNpc(NpcRandomMechine.RandomNpc("Human"), map.GetWalkableAround(map.Things.GetPlayerActiveNpcs()[0].Key), map, g_emFightCamp.Friend);
				teacher.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_ISTEACHER);
				teacher.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, 1);
			}
		}

		/// <summary>
		/// After a load: reconnect the weather to the map and run the clock.
		/// </summary>
		public void LoadStart()
		{
			Weather.LoadInit(map);
			Weather.ChangeDay();
			m_nLastDay = DayCount;
			IsStart = true;
		}

		public void Step(float dt)
		{
			FrameCount++;
			if (!IsStart)
			{
				return;
			}
			TolSecond += dt;
			if (Newborn > 0)
			{
				Newborn -= dt;
			}
			if (DayCount != m_nLastDay)
			{
				m_nLastDay = DayCount;
				Weather.ChangeDay();
				MapStoryMgr.Instance.RemoveEndedSecrets();
				MapStoryMgr.Instance.StartAutoSecrets(DayCount);
				EventMgr.Instance.EventTrigger(g_emEvent.DayChange, null);
			}
			Weather.Step(dt);
			map.Step(dt);
			ThingMgr.Instance.Step(dt);
		}

		public void Render(float dt)
		{
			Weather.Update(dt);
			ThingMgr.Instance.Render(dt);
		}

		public void Destroy()
		{
			if (World.Instance == this)
			{
				World.Instance = null;
			}
		}

		public void AddReincarnateSee(int id)
		{
			if (!ReincarnateSee.Contains(id))
			{
				ReincarnateSee.Add(id);
			}
		}

		public bool CheckReincarnateSee(int id)
		{
			return ReincarnateSee.Contains(id);
		}

		public int GetFlag(g_emWorldFlag flag)
		{
			int v;
			Flags.TryGetValue(flag, out v);
			return v;
		}

		/// <summary>
		/// Best score a charm of this name was drawn with, 0 if never.
		/// </summary>
		public float GetFuValue(string name)
		{
			float v;
			FuValues.TryGetValue(name, out v);
			return v;
		}

		public void SaveFuValue(string name, float value)
		{
			if (value > GetFuValue(name))
			{
				FuValues[name] = value;
			}
		}

		public void OpenLingView()
		{
			LingViewOpened = true;
		}

		/// <summary>
		/// Every player NPC but him loses (remove) or gains the favour towards him.
		/// </summary>
		public void AddFavour2AllPlayerNpc(string name, Npc him, bool remove = true)
		{
			foreach (Npc npc in map.Things.GetPlayerActiveNpcs())
			{
				if (npc == him)
				{
					continue;
				}
				if (remove)
				{
					npc.PropertyMgr.RelationData.RemoveFavour(him, name);
				}
				else
				{
					npc.AddFavour(him, name);
				}
			}
		}

		public void AddMood2AllPlayerNpc(string name, string ex = "")
		{
			foreach (Npc npc in map.Things.GetPlayerActiveNpcs())
			{
				npc.AddMood(name, ex);
			}
		}
	}
}
