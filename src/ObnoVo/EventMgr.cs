using System;
using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// The game's event dispatcher: handlers registered per g_emEvent are called by EventTrigger.
	/// </summary>
	public class EventMgr
	{
		public delegate void EventHandler(Thing thing, object[] objs);

		private static EventMgr s_Instance;

		public static EventMgr Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = new EventMgr();
				return s_Instance;
			}
		}

		private Dictionary<g_emEvent, List<EventHandler>> m_mapHandlers = new Dictionary<g_emEvent, List<EventHandler>>();

		public void RegisterEvent(g_emEvent e, EventHandler handler)
		{
			List<EventHandler> list;
			if (!m_mapHandlers.TryGetValue(e, out list))
			{
				list = new List<EventHandler>();
				m_mapHandlers[e] = list;
			}
			list.Add(handler);
		}

		public void RemoveEvent(g_emEvent e, EventHandler handler)
		{
			List<EventHandler> list;
			if (m_mapHandlers.TryGetValue(e, out list))
				list.Remove(handler);
		}

		/// <summary>
		/// Calls the handlers of e in the order they registered; a handler that throws is logged
		/// and the others still run.
		/// </summary>
		public void EventTrigger(g_emEvent e, Thing thing = null, params object[] objs)
		{
			List<EventHandler> list;
			if (!m_mapHandlers.TryGetValue(e, out list) || list.Count == 0)
				return;
			foreach (EventHandler h in list.ToArray())
			{
				try
				{
					h(thing, objs);
				}
				catch (Exception ex)
				{
					KLog.Err(e + "\n" + ex);
				}
			}
		}
	}
}
