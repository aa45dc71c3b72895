using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObnoVo
{
	/// <summary>
	/// Keeps the one instance of each window, the map input modes and the mini helps; the map
	/// events of the world layer go to the current mode.
	/// </summary>
	public class UILogicMgr
	{
		private static UILogicMgr s_Instance;
		private static Dictionary<Type, Window> s_mapWindows = new Dictionary<Type, Window>();

		public static UILogicMgr Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new UILogicMgr();
				}
				return s_Instance;
			}
		}

		public static T GetWindow<T>() where T : Window, new()
		{
			Window wnd;
			if (!s_mapWindows.TryGetValue(typeof(T), out wnd))
			{
				wnd = new T();
				wnd.name = typeof(T).Name;
				s_mapWindows[typeof(T)] = wnd;
			}
			return (T)wnd;
		}

		public static void HideAllWindow()
		{
			// A window's OnHide may open another one, so the list is copied first.
			foreach (Window wnd in new List<Window>(s_mapWindows.Values))
			{
				if (wnd.isShowing)
				{
					wnd.Hide();
				}
			}
		}

		/// <summary>
		/// Drops the windows of an ended game: their handlers hold that game's managers.
		/// </summary>
		public static void DisposeAllWindow()
		{
			foreach (Window wnd in s_mapWindows.Values)
			{
				wnd.Dispose();
			}
			s_mapWindows.Clear();
		}

		/// <summary>
		/// While set, map clicks and drags are ignored (a teaching mask is up).
		/// </summary>
		public bool NoClick;

		public int CurMiniHelp { get; private set; }
		public HashSet<int> ShownMiniHelps = new HashSet<int>();

		private Dictionary<g_emUILogicMode, UILogicModeBase> m_mapModes = new Dictionary<g_emUILogicMode, UILogicModeBase>();
		private UILogicModeBase m_cCurMode;
		private Dictionary<int, string> m_mapTeacher;
		private Dictionary<int, string> m_mapMiniHelp;

		// Pointer state of the map when no world layer passes the pointer events.
		private bool m_bPress;
		private bool m_bDrag;
		private int m_nPressKey;
		private int m_nPressBnt;
		private Vector3 m_vPressPos;

		public UILogicMgr()
		{
			m_mapModes[g_emUILogicMode.Select] = new UILogicMode_Select();
			m_mapModes[g_emUILogicMode.Build] = new UILogicMode_Build();
			m_mapModes[g_emUILogicMode.Area] = new UILogicMode_Area();
			m_mapModes[g_emUILogicMode.IndividualCommand] = new UILogicMode_IndividualCommand();
			m_mapModes[g_emUILogicMode.MagicCommand] = new UILogicMode_MagicCommand();
		}

		public UILogicModeBase GetCurMode()
		{
			return m_cCurMode;
		}

		/// <summary>
		/// Leaves the current mode and enters the given one with objs; data is the menu entry that
		/// asked for it.
		/// </summary>
		public void ChangeMode(g_emUILogicMode mode, UIMainMenuListDef_Data data = null, bool updateToggle = false, params object[] objs)
		{
			if (m_cCurMode != null)
			{
				m_cCurMode.OnModeLeave();
			}
			m_cCurMode = m_mapModes[mode];
			m_cCurMode.MenuData = data;
			m_cCurMode.OnModeEnter(objs);
		}

		public void OnMapClick(Vector3 pos, int key, int bnt)
		{
			if (!NoClick && m_cCurMode != null)
			{
				m_cCurMode.OnClickMap(pos, key, bnt);
			}
		}

		public void OnMapDragBegin(Vector3 pos, int key, int bnt)
		{
			if (!NoClick && m_cCurMode != null)
			{
				m_cCurMode.OnDragBegin(pos, key, bnt);
			}
		}

		public void OnMapDraging(Vector3 pos, int key, int bnt)
		{
			if (!NoClick && m_cCurMode != null)
			{
				m_cCurMode.OnDraging(pos, key, bnt);
			}
		}

		public void OnMapDragEnd(Vector3 pos, int key, int bnt)
		{
			if (!NoClick && m_cCurMode != null)
			{
				m_cCurMode.OnDragEnd(pos, key, bnt);
			}
		}

		public void OnScroll(Vector2 delta)
		{
			if (m_cCurMode != null)
			{
				m_cCurMode.OnScroll(delta);
			}
		}

		/// <summary>
		/// Steps the current mode with the cell under the mouse (the world layer's, when it is
		/// open). No uGUI event system runs headless, so the mouse buttons are turned into map
		/// clicks and drags here.
		/// </summary>
		public void OnUpdate(float dt)
		{
			if (m_cCurMode == null || World.Instance == null)
			{
				return;
			}
			Vector3 pos;
			int key;
			if (UI_WorldLayer.Instance != null)
			{
				pos = UI_WorldLayer.Instance.MousePostion;
				key = UI_WorldLayer.Instance.MouseGridKey;
			}
			else
			{
				pos = MapCamera.Instance.MainCamera.ScreenToWorldPoint(Input.mousePosition);
				pos.z = 0f;
				key = GridMgr.Inst.Postion2Key(pos, true);
			}
			UpdatePointer(pos, key);
			if (m_cCurMode != null)
			{
				m_cCurMode.OnModeStep(key, dt);
			}
			if (Input.GetKeyDown(KeyCode.Escape) && m_cCurMode != null && m_cCurMode.Mode != g_emUILogicMode.Select)
			{
				ChangeMode(g_emUILogicMode.Select);
			}
		}

		private void UpdatePointer(Vector3 pos, int key)
		{
			bool blocked = GRoot.inst.hasAnyPopup || GRoot.inst.hasModalWindow;
			if (Input.mouseScrollDelta.y != 0 && UI_WorldLayer.Instance != null)
			{
				UI_WorldLayer.Instance.OnScroll(null, new PointerEventData(null) { scrollDelta = Input.mouseScrollDelta });
			}
			for (int bnt = 0; bnt < 2; bnt++)
			{
				if (!m_bPress && Input.GetMouseButtonDown(bnt) && !blocked && !Stage.isTouchOnUI)
				{
					m_bPress = true;
					m_bDrag = false;
					m_nPressKey = key;
					m_nPressBnt = bnt;
					m_vPressPos = pos;
				}
			}
			if (!m_bPress)
			{
				return;
			}
			if (!m_bDrag && key != m_nPressKey)
			{
				m_bDrag = true;
				OnMapDragBegin(m_vPressPos, m_nPressKey, m_nPressBnt);
			}
			if (m_bDrag)
			{
				OnMapDraging(pos, key, m_nPressBnt);
			}
			if (Input.GetMouseButtonUp(m_nPressBnt))
			{
				m_bPress = false;
				if (m_bDrag)
				{
					OnMapDragEnd(pos, key, m_nPressBnt);
				}
				else if (!blocked)
				{
					OnMapClick(pos, key, m_nPressBnt);
				}
			}
		}

		/// <summary>
		/// Shows a mini help once; one asked for while another is open waits until that is closed,
		/// and force shows it over the open one, which then waits.
		/// </summary>
		public void ShowMiniHelp(int id, bool force = false)
		{
			List<int> waiting = Wnd_MiniHelp.Instance.Waiting;
			if (ShownMiniHelps.Contains(id) || waiting.Contains(id))
			{
				return;
			}
			if (Wnd_MiniHelp.Instance.isShowing)
			{
				if (!force)
				{
					waiting.Add(id);
					return;
				}
				ShownMiniHelps.Remove(CurMiniHelp);
				waiting.Insert(0, CurMiniHelp);
			}
			ShownMiniHelps.Add(id);
			CurMiniHelp = id;
			if (m_mapMiniHelp == null)
			{
				m_mapMiniHelp = LoadTxt("Settings/MiniHelp.txt", "ID");
			}
			string txt;
			if (m_mapMiniHelp.TryGetValue(id, out txt))
			{
				Wnd_MiniHelp.Instance.Show(txt);
			}
		}

		public void ShowMiniHelp(g_emMiniHelpType type, bool force = false)
		{
			ShowMiniHelp((int)type, force);
		}

		private void LoadTeacher()
		{
			m_mapTeacher = LoadTxt("Settings/Teacher.txt", "ID");
		}

		/// <summary>
		/// The texts of a table (column Txt) by their ids (column idcol).
		/// </summary>
		public static Dictionary<int, string> LoadTxt(string path, string idcol)
		{
			Dictionary<int, string> map = new Dictionary<int, string>();
			KTabObject tab = KTabReader.Open(path, null, false);
			for (int i = 2; i <= tab.Row; i++)
			{
				int id = tab.GetValue<int>(i, idcol, -1);
				if (id >= 0)
				{
					map[id] = TFMgr.Get(tab.GetValue<string>(i, "Txt", null));
				}
			}
			return map;
		}

		/// <summary>
		/// The words of the mysterious teacher with this id.
		/// </summary>
		public string GetTeacherData(int id)
		{
			if (m_mapTeacher == null)
			{
				LoadTeacher();
			}
			string txt;
			m_mapTeacher.TryGetValue(id, out txt);
			return txt;
		}

		/// <summary>
		/// Any of the teacher's words that are not a lesson (ids from 20000 on).
		/// </summary>
		public string GetRandomTeacher()
		{
			if (m_mapTeacher == null)
			{
				LoadTeacher();
			}
			List<string> list = new List<string>();
			foreach (KeyValuePair<int, string> kv in m_mapTeacher)
			{
				if (kv.Key >= 20000)
				{
					list.Add(kv.Value);
				}
			}
			if (list.Count == 0)
			{
				return null;
			}
			return list[World.RandomRange(0, list.Count)];
		}
	}
}
