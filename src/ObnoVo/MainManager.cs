using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using ObnoVo.Fight;

namespace ObnoVo
{
	/// <summary>
	/// Registry of the manager modules of one game: creates and inits them, steps them while the
	/// game runs, and writes and reads the save file.
	/// </summary>
	public class MainManager
	{
		public const float Version = 0.95f;

		public static MainManager Instance { get; private set; }

		private List<IManagerModule> m_lisModules = new List<IManagerModule>();

		/// <summary>
		/// True while the game time runs; Pause stops it, Play starts it again.
		/// </summary>
		public bool Runing { get; private set; }

		public float Speed { get; private set; }

		public bool PauseByUI { get; private set; }

		public MainManager()
		{
			Instance = this;
			Speed = 1f;
		}

		public static T GetManager<T>() where T : IManagerModule
		{
			foreach (IManagerModule m in Instance.m_lisModules)
			{
				if (m is T)
				{
					return (T)m;
				}
			}
			return null;
		}

		/// <summary>
		/// Creates every module first, so a module's Init may look up any other, then inits them in
		/// order.
		/// </summary>
		public void Init()
		{
			m_lisModules.Add(new UiSetting());
			m_lisModules.Add(new TerrainMgr());
			m_lisModules.Add(new ThingMgr());
			// The world loads first: the other modules' AfterLoad link to things already on the map.
			m_lisModules.Add(new WorldMgr());
			m_lisModules.Add(new JobMgr());
			m_lisModules.Add(new NpcMgr());
			m_lisModules.Add(new FightMgr());
			m_lisModules.Add(new GameEventMgr());
			m_lisModules.Add(new EsotericaMgr());
			m_lisModules.Add(new PlacesMgr());
			m_lisModules.Add(new SchoolMgr());
			m_lisModules.Add(new TeachMgr());
			m_lisModules.Add(new TeachExMgr());
			m_lisModules.Add(new TestManager());
			foreach (IManagerModule m in m_lisModules)
			{
				m.Init();
			}
			GameEventMgr.Instance.Start();
		}

		public void Step(float dt)
		{
			if (!Runing)
			{
				return;
			}
			dt *= Speed;
			foreach (IManagerModule m in m_lisModules)
			{
				m.Step(dt);
			}
		}

		/// <summary>
		/// Stops the game time. byUI marks a pause held by an open window or mode.
		/// </summary>
		public void Pause(bool byUI = false)
		{
			Runing = false;
			PauseByUI = byUI;
		}

		/// <summary>
		/// Starts the game time; a speed above 0 also sets the speed.
		/// </summary>
		public void Play(float speed = 0f, bool byUI = false)
		{
			if (speed > 0f)
			{
				Speed = speed;
			}
			PauseByUI = false;
			Runing = true;
		}

		private static JsonSerializerSettings JsonSettings()
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.TypeNameHandling = TypeNameHandling.Auto;
			settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
			settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
			return settings;
		}

		public static string SavePath(string name)
		{
			return GFileUtil.LocateFile(string.Format("saves/{0}.save", name));
		}

		/// <summary>
		/// Gathers every module's part into one SL_GAME and writes it to saves/{name}.save.
		/// </summary>
		public void DoSave(string name)
		{
			GameWatch.Instance.Saving = true;
			try
			{
				SL_GAME data = new SL_GAME();
				data.Version = Version;
				foreach (IManagerModule m in m_lisModules)
				{
					m.Save(data);
				}
				string path = SavePath(name);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, JsonConvert.SerializeObject(data, JsonSettings()));
				KLog.Log(KLogLevel.Default, "Saved " + path, new object[0]);
			}
			catch (Exception e)
			{
				KLog.Err(e.ToString());
				Wnd_Message.Show(TFMgr.Get("存档失败") + "\n" + e.Message, 1, null);
			}
			GameWatch.Instance.Saving = false;
		}

		/// <summary>
		/// Reads saves/{name}.save, then runs each module's Load, then AfterLoad, then AfterLoad2.
		/// </summary>
		public IEnumerator Load(string name)
		{
			WorldMgr.Instance.IsLoading = true;
			SL_GAME data;
			try
			{
				data = JsonConvert.DeserializeObject<SL_GAME>(File.ReadAllText(SavePath(name)), JsonSettings());
			}
			catch (Exception e)
			{
				KLog.Err(e.ToString());
				GameWatch.Instance.Error = g_emGameError.LoadFail;
				GameWatch.Instance.FaildMsg = e.Message;
				yield break;
			}
			GameWatch.Instance.LoadVersion = data.Version;
			foreach (IManagerModule m in m_lisModules)
			{
				yield return m.Load(data);
			}
			if (GameWatch.Instance.Error != g_emGameError.None)
			{
				yield break;
			}
			foreach (IManagerModule m in m_lisModules)
			{
				m.AfterLoad(data);
			}
			foreach (IManagerModule m in m_lisModules)
			{
				m.AfterLoad2(data);
			}
		}

		public void Destroy()
		{
			Runing = false;
			foreach (IManagerModule m in m_lisModules)
			{
				m.Destroy();
			}
			m_lisModules.Clear();
			MessageMgr.Instance.Messages.Clear();
			Instance = null;
		}
	}
}
