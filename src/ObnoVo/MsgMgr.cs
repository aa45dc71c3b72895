using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// The older message log, used when MessageMgr.UseOldMessage is set: each message is an id
	/// about at most one thing.
	/// </summary>
	public class MsgMgr
	{
		public class Msg
		{
			public int ID;
			public Thing Thing;
			public string Text;
			public int Key;
			public bool Tip;
			public float Time;
		}

		/// <summary>
		/// The ids of each kind: Zhuangtai are the health states Downed, Coma and Dying.
		/// </summary>
		public static Dictionary<g_emMsgKind, int[]> KindIds = new Dictionary<g_emMsgKind, int[]>()
		{
			{ g_emMsgKind.Zhuangtai, new int[] { 9, 10, 11 } }
		};

		private static MsgMgr s_Instance;

		public static MsgMgr Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = new MsgMgr();
				return s_Instance;
			}
		}

		public List<Msg> Msgs = new List<Msg>();

		/// <summary>
		/// Adds a message; with only, one of the same id about the same thing is replaced. Tip
		/// asks the window to pop it up.
		/// </summary>
		public void AddMsg(int id, Thing thing = null, string text = null, int key = 0, bool only = true, bool tip = false)
		{
			Msg msg = only ? Msgs.Find(m => m.ID == id && m.Thing == thing) : null;
			if (msg == null)
			{
				msg = new Msg();
				Msgs.Add(msg);
			}
			msg.ID = id;
			msg.Thing = thing;
			msg.Text = text;
			msg.Key = key;
			msg.Tip = tip;
			msg.Time = World.Instance != null ? World.Instance.TolSecond : 0f;
			KLog.Dbg("Msg {0}: {1}", id, text);
		}

		/// <summary>
		/// Removes the messages of this id about thing, or all of this id when thing is null.
		/// </summary>
		public void RemoveMsg(int id, Thing thing = null)
		{
			Msgs.RemoveAll(m => m.ID == id && (thing == null || m.Thing == thing));
		}

		public void RemoveMsgByThing(Thing thing)
		{
			Msgs.RemoveAll(m => m.Thing == thing);
		}

		public void RemoveMsgByType(g_emMsgKind kind, Thing thing)
		{
			int[] ids;
			if (!KindIds.TryGetValue(kind, out ids))
				return;
			Msgs.RemoveAll(m => m.Thing == thing && System.Array.IndexOf(ids, m.ID) >= 0);
		}

		public void ChangeMsgOwner(Thing from, Thing to)
		{
			foreach (Msg m in Msgs)
			{
				if (m.Thing == from)
					m.Thing = to;
			}
		}
	}
}
