using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using UnityEngine;
using UnityEngine.Audio;

namespace ObnoVo
{
	/// <summary>
	/// Lives for the whole run: the choices made in the main menu, the loading tips, audio state,
	/// achievements and telemetry, and the switch between the menu and a running game.
	/// </summary>
	public class GameWatch : MonoBehaviour
	{
		/// <summary>
		/// Local achievement counters; the platform backend is not reached.
		/// </summary>
		public class AchievementData
		{
			public Dictionary<g_emAchievementCountKind, float> Counts = new Dictionary<g_emAchievementCountKind, float>();
			public Dictionary<g_emAchievementCountKind, List<string>> Names = new Dictionary<g_emAchievementCountKind, List<string>>();
			public HashSet<int> UnLocked = new HashSet<int>();

			public void AddCount(g_emAchievementCountKind kind, float count = 1f)
			{
				float v;
				Counts.TryGetValue(kind, out v);
				Counts[kind] = v + count;
			}

			/// <summary>
			/// Keeps the highest value reached for the kind and the names met with it; add sums the
			/// value instead.
			/// </summary>
			public void CheckAchievement(g_emAchievementCountKind kind, float value, string name = null, bool add = false)
			{
				float v;
				Counts.TryGetValue(kind, out v);
				Counts[kind] = add ? v + value : Mathf.Max(v, value);
				if (!string.IsNullOrEmpty(name))
				{
					List<string> list;
					if (!Names.TryGetValue(kind, out list))
					{
						list = new List<string>();
						Names[kind] = list;
					}
					if (!list.Contains(name))
					{
						list.Add(name);
					}
				}
			}

			public void UnLockAchievement(int id)
			{
				if (UnLocked.Add(id))
				{
					KLog.Log(KLogLevel.Default, "Achievement " + id, new object[0]);
				}
			}
		}

		private static GameWatch s_Instance;

		public static GameWatch Instance
		{
			get
			{
				if (s_Instance == null)
				{
					GameObject obj = new GameObject("GameWatch");
					UnityEngine.Object.DontDestroyOnLoad(obj);
					s_Instance = obj.AddComponent<GameWatch>();
				}
				return s_Instance;
			}
		}

		public bool NormalBegin;
		public g_emGameMode Mode;
		public bool NewbeeMode;
		/// <summary>
		/// The feng-shui challenge the next new game plays (1 or 2), 0 for none.
		/// </summary>
		public int Challenge;
		public bool RealMode;
		public string DriverName = "Normal";
		public float LoadVersion;
		public string TempMods;
		public string FaildMsg;
		public g_emGameError Error;
		public string TipTitle;
		public string CoroutineTip;
		public bool Saving;
		public bool isSubmitting;
		public AchievementData Achievement = new AchievementData();
		public AudioMixer AudioMixer = new AudioMixer();
		public string Under2;
		public string BGM;
		public bool BGMLoop;
		public bool Mute;
		public string LastUIAudio;
		public GameObject GameRoot;

		private void Awake()
		{
			s_Instance = this;
			// the windows' loaders show things, thing ids, web pictures and sprites
			UIObjectFactory.SetLoaderExtension(typeof(GMyLoader));
		}

		/// <summary>
		/// Starts a game: a new world when name is null, otherwise the save saves/{name}.save.
		/// </summary>
		public void StartGame(string name = null)
		{
			Error = g_emGameError.None;
			FaildMsg = string.Empty;
			GameRoot = new GameObject("GameMain");
			GameMain main = GameRoot.AddComponent<GameMain>();
			main.LoadGame = name != null;
			main.LoadName = name;
		}

		/// <summary>
		/// Ends the running game, closes its windows and shows the main menu again.
		/// </summary>
		public void Back2Menu()
		{
			// The selection is dropped and the windows close first, while the managers they use
			// still exist; the selection mode outlives the game.
			// A load that failed never showed the game's main window: nothing is selected.
			if (UILogicMode_Select.Instance != null && Wnd_GameMain.Instance.isShowing)
			{
				UILogicMode_Select.Instance.ClearSelect();
			}
			UILogicMgr.HideAllWindow();
			if (MainManager.Instance != null)
			{
				MainManager.Instance.Destroy();
			}
			UILogicMgr.DisposeAllWindow();
			if (GameRoot != null)
			{
				UnityEngine.Object.Destroy(GameRoot);
				GameRoot = null;
			}
			TipTitle = null;
			CoroutineTip = null;
			PlayUnder2("bgm2");
			Wnd_MainMenu.Show();
		}

		public Coroutine StartMonoCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		public void PlayUnder2(string name)
		{
			Under2 = name;
		}

		public void PlayBGM(string name, bool loop = true, bool fade = true)
		{
			BGM = name;
			BGMLoop = loop;
		}

		public bool IsPlayingBGM()
		{
			return !string.IsNullOrEmpty(BGM);
		}

		public void PlaySound(Vector3 pos, string name)
		{
			LastUIAudio = name;
		}

		public void PlayUIAudio(string name)
		{
			LastUIAudio = name;
		}

		public void SetAudioMute(bool mute)
		{
			Mute = mute;
		}

		/// <summary>
		/// Telemetry: only written to the log.
		/// </summary>
		public void BuryingPoint(BuryingPointType type, object value)
		{
			string text = value as string;
			IDictionary<string, object> dict = value as IDictionary<string, object>;
			if (dict != null)
			{
				List<string> parts = new List<string>();
				foreach (KeyValuePair<string, object> kv in dict)
				{
					parts.Add(kv.Key + "=" + kv.Value);
				}
				text = string.Join(",", parts.ToArray());
			}
			else if (text == null)
			{
				text = Convert.ToString(value);
			}
			KLog.Log(KLogLevel.Default, "BuryingPoint " + type + ": " + text, new object[0]);
		}

		/// <summary>
		/// Writes the report to BugReport/ under the game folder; with withSave a save of the
		/// running game is written beside it. The upload server is not reached.
		/// </summary>
		public void CreateBugReport(string title, string desc, bool withSave, string contact)
		{
			isSubmitting = true;
			string dir = GFileUtil.LocateFile("BugReport");
			Directory.CreateDirectory(dir);
			string name = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
			if (withSave && MainManager.Instance != null && World.Instance != null)
			{
				Saving = true;
				MainManager.Instance.DoSave("BugReport " + name);
				Saving = false;
			}
			File.WriteAllText(Path.Combine(dir, name + ".txt"), string.Format("{0}\n{1}\n{2}\n", title, desc, contact));
			isSubmitting = false;
			if (Wnd_Bug.Instance.contentPane != null)
			{
				Wnd_Bug.Instance.FinishSubmitting();
			}
		}
	}
}
