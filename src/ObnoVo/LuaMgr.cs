using System;
using System.Collections.Generic;
using XLua;

namespace ObnoVo
{
	/// <summary>
	/// Runs item, story and button scripts in one Lua state; each run gets its own environment table that
	/// falls back to the globals.
	/// </summary>
	public class LuaMgr
	{
		private static LuaMgr s_Instance;

		public static LuaMgr Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new LuaMgr();
				}
				return s_Instance;
			}
		}

		private LuaEnv m_Env = new LuaEnv();

		/// <summary>
		/// Runs script with me = the npc's helper and the given values set; errors are logged.
		/// </summary>
		public object[] NpcDoLua(Npc npc, string script, Dictionary<string, object> values = null)
		{
			LuaTable env = m_Env.NewTable();
			LuaTable meta = m_Env.NewTable();
			meta.Set("__index", m_Env.Global);
			env.SetMetaTable(meta);
			if (npc != null)
			{
				env.Set("me", npc.LuaHelper);
			}
			if (values != null)
			{
				foreach (KeyValuePair<string, object> kv in values)
				{
					env.Set(kv.Key, kv.Value);
				}
			}
			try
			{
				return m_Env.DoString(script, "NpcDoLua", env);
			}
			catch (Exception e)
			{
				KLog.Err(e.ToString());
				return null;
			}
		}
	}
}
