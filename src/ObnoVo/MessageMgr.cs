using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// The game's message log: each message is an id (what happened), the things it is about and
	/// its parameters. The main window lists Messages; UseOldMessage switches the game to the older
	/// log, MsgMgr.
	/// </summary>
	public class MessageMgr
	{
		public class Message
		{
			public int ID;
			public List<Thing> Things;
			public string Text;
			public int Param;
			public int Key;
			public int Other;
			public float Time;
		}

		public static bool UseOldMessage = false;

		private static MessageMgr s_Instance;

		public static MessageMgr Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = new MessageMgr();
				return s_Instance;
			}
		}

		public List<Message> Messages = new List<Message>();

		private Dictionary<int, string> m_mapTxt;

		/// <summary>
		/// Adds a message; one with the same id and things is replaced.
		/// </summary>
		public void AddMessage(int id, List<Thing> things = null, string text = null, int param = -1, int key = 0, int other = 0)
		{
			Message msg = Messages.Find(m => m.ID == id && m.Other == other && SameThings(m.Things, things));
			if (msg == null)
			{
				msg = new Message();
				Messages.Add(msg);
			}
			msg.ID = id;
			msg.Things = things;
			msg.Text = text;
			msg.Param = param;
			msg.Key = key;
			msg.Other = other;
			msg.Time = World.Instance != null ? World.Instance.TolSecond : 0f;
			KLog.Dbg("Message {0}: {1}", id, text);
		}

		public void AddMessage(g_emNpcMessage id, List<Thing> things = null, string text = null)
		{
			AddMessage((int)id, things, text);
		}

		/// <summary>
		/// Removes the messages of this id about any of things, or all of this id when things is null.
		/// </summary>
		public void RemoveMessage(int id, List<Thing> things = null)
		{
			Messages.RemoveAll(m => m.ID == id && (things == null || (m.Things != null && m.Things.Exists(t => things.Contains(t)))));
		}

		public void RemoveMessage(g_emNpcMessage id, List<Thing> things = null)
		{
			RemoveMessage((int)id, things);
		}

		public void RemoveMessageByOther(int id, int other)
		{
			Messages.RemoveAll(m => m.ID == id && m.Other == other);
		}

		/// <summary>
		/// The message's line of Settings/MessagePresetParam.txt, {0} the names of its things and {1} its
		/// Text; null when its id has no line.
		/// </summary>
		public string GetText(Message msg)
		{
			if (m_mapTxt == null)
				m_mapTxt = UILogicMgr.LoadTxt("Settings/MessagePresetParam.txt", "Id");
			string txt;
			if (!m_mapTxt.TryGetValue(msg.ID, out txt))
				return null;
			List<string> names = new List<string>();
			if (msg.Things != null)
			{
				foreach (Thing t in msg.Things)
					names.Add(t.GetName());
			}
			return string.Format(txt, string.Join("、", names.ToArray()), msg.Text);
		}

		private static bool SameThings(List<Thing> a, List<Thing> b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; i++)
			{
				if (!b.Contains(a[i]))
					return false;
			}
			return true;
		}
	}
}
