using System;
using System.Collections.Generic;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Creates the commands (work orders) on things, finds them for workers and saves them. The
	/// command names come from Settings/CommandDef/*.xml. ThingMgr makes it at Init.
	/// </summary>
	public class CommandMgr
	{
		public static CommandMgr Instance { get; private set; }

		private Dictionary<string, CommandTypeDef> m_mapDefs = new Dictionary<string, CommandTypeDef>();
		private Dictionary<int, Command> m_mapCommands = new Dictionary<int, Command>();
		private Dictionary<string, List<Command>> m_mapByType = new Dictionary<string, List<Command>>();
		private int m_nCMDID;

		public void Init()
		{
			Instance = this;
			m_mapDefs.Clear();
			m_mapCommands.Clear();
			m_mapByType.Clear();
			m_nCMDID = 0;
			ModsMgr.Instance.LoadXmlDefs<CommandTypeDefs>("Settings/CommandDef", (defs, flag) =>
			{
				foreach (var d in defs.Defs)
				{
					m_mapDefs[d.Name] = d;
				}
			});
			KLog.Log(KLogLevel.Default, "Load CommandDef Count:" + m_mapDefs.Count);
		}

		public CommandTypeDef GetDef(string name)
		{
			CommandTypeDef def;
			m_mapDefs.TryGetValue(name, out def);
			return def;
		}

		/// <summary>
		/// A new command of that name owned by t; null when the name is unknown.
		/// </summary>
		public Command CreateCommand(string name, Thing t, params object[] objs)
		{
			var def = GetDef(name);
			if (def == null)
			{
				KLog.Err("Unknown command:" + name);
				return null;
			}
			var type = Type.GetType("ObnoVo." + (string.IsNullOrEmpty(def.Class) ? "Command" : def.Class));
			var cmd = (Command)Activator.CreateInstance(type);
			cmd.CommandType = name;
			cmd.ID = ++m_nCMDID;
			cmd.InitParam(def);
			cmd.Init(t, objs);
			Add(cmd);
			cmd.SetIcon();
			return cmd;
		}

		private void Add(Command cmd)
		{
			m_mapCommands[cmd.ID] = cmd;
			List<Command> list;
			if (!m_mapByType.TryGetValue(cmd.CommandType, out list))
			{
				list = new List<Command>();
				m_mapByType[cmd.CommandType] = list;
			}
			list.Add(cmd);
		}

		/// <summary>
		/// The live commands of a name; finished ones are dropped on the way.
		/// </summary>
		private List<Command> GetList(string name)
		{
			List<Command> list;
			if (!m_mapByType.TryGetValue(name, out list))
			{
				return new List<Command>();
			}
			list.RemoveAll(c =>
			{
				if (c.m_bValid)
				{
					return false;
				}
				m_mapCommands.Remove(c.ID);
				return true;
			});
			return list;
		}

		public Command FindCommandByID(int id)
		{
			Command cmd;
			m_mapCommands.TryGetValue(id, out cmd);
			return cmd;
		}

		/// <summary>
		/// A command on a map grid (fire to put out): its owner is a bare marker thing at key that
		/// goes with the command.
		/// </summary>
		public Command AddSingleCMD(string name, int key)
		{
			foreach (var c in GetList(name))
			{
				if (c.GridKey == key)
				{
					return c;
				}
			}
			var mark = ThingMgr.Instance.AddMarkThing(key, World.Instance.map);
			var cmd = mark.AddCommand(name);
			if (cmd != null && cmd.WorkParam2 == null)
			{
				cmd.WorkParam2 = 0;
			}
			LinkMark(cmd);
			return cmd;
		}

		private void LinkMark(Command cmd)
		{
			if (cmd == null)
			{
				return;
			}
			var mark = cmd.OwnerThing;
			cmd.EventOnFinished += del => ThingMgr.Instance.RemoveThing(mark, false, false);
		}

		/// <summary>
		/// A command of that name on owner that npc may take.
		/// </summary>
		public Command FindCommandAtThing(string name, Thing owner, Npc npc)
		{
			if (owner == null)
			{
				return null;
			}
			foreach (var c in owner.Commands)
			{
				if (c.CommandType == name && c.CheckCouldBeFind(npc))
				{
					return c;
				}
			}
			return null;
		}

		/// <summary>
		/// The commands of a name within seachr grids of key that npc may take, nearest first: the
		/// squared distance plus cost, a higher Priority first.
		/// </summary>
		private List<Command> Collect(string name, int key, int seachr, Npc npc, Func<Command, int> cost, bool notself)
		{
			var rs = new List<KeyValuePair<float, Command>>();
			float maxd = (float)seachr * seachr;
			foreach (var c in GetList(name))
			{
				if (notself && c.OwnerThing == npc)
				{
					continue;
				}
				int ck = c.GridKey;
				if (ck <= 0)
				{
					continue;
				}
				float d = GridMgr.Inst.sqrDistance(key, ck);
				if (d > maxd || !c.CheckCouldBeFind(npc))
				{
					continue;
				}
				rs.Add(new KeyValuePair<float, Command>(d + (cost == null ? 0 : cost(c)) - c.Priority * 10000f, c));
			}
			rs.Sort((a, b) => a.Key.CompareTo(b.Key));
			return rs.ConvertAll(p => p.Value);
		}

		private bool Reach(Npc npc, Command c, bool fogfind)
		{
			return npc.map.CheckPath(npc, c.GridKey, g_emPathEndMode.Touch, false, fogfind) > 0;
		}

		/// <summary>
		/// The first command, nearest first, that passes check and that npc can reach. check runs
		/// in that order and stops at the one returned.
		/// </summary>
		public Command FindCommand(string name, int key, int seachr, Npc npc, Func<Command, bool> check = null, Func<Command, int> cost = null, bool notself = false, bool checkpath = true, bool fogfind = true)
		{
			foreach (var c in Collect(name, key, seachr, npc, cost, notself))
			{
				if ((check == null || check(c)) && (!checkpath || Reach(npc, c, fogfind)))
				{
					return c;
				}
			}
			return null;
		}

		public List<Command> FindCommandList(string name, int key, int seachr, Npc npc, int maxcount, Func<Command, bool> check = null)
		{
			var rs = new List<Command>();
			foreach (var c in Collect(name, key, seachr, npc, null, false))
			{
				if (rs.Count >= maxcount)
				{
					break;
				}
				if ((check == null || check(c)) && Reach(npc, c, true))
				{
					rs.Add(c);
				}
			}
			return rs;
		}

		public SL_CMDS GetSaveData()
		{
			var data = new SL_CMDS();
			data.CMDID = m_nCMDID;
			foreach (var c in m_mapCommands.Values)
			{
				if (c.m_bValid)
				{
					data.cmds.Add(c);
				}
			}
			return data;
		}

		public void LoadSaveData(SL_CMDS data)
		{
			m_mapCommands.Clear();
			m_mapByType.Clear();
			m_nCMDID = data.CMDID;
			foreach (var c in data.cmds)
			{
				if (c != null)
				{
					Add(c);
				}
			}
		}

		/// <summary>
		/// The things are loaded: each command gets a fresh lock and goes back on its owner.
		/// </summary>
		public void AfterLoad()
		{
			foreach (var c in new List<Command>(m_mapCommands.Values))
			{
				if (c.m_cLock == null || c.m_cLock.Owner == null)
				{
					c.m_cLock = new LockTool(1, c);
				}
				if (c.OwnerThing != null)
				{
					c.OwnerThing.AttachCommand(c);
					if (c.OwnerThing.ThingType == g_emThingType.None)
					{
						LinkMark(c);
					}
					if (c.CommandType == "CleanFloor")
					{
						ThingMgr.Instance.LinkDust(c.OwnerThing, c);
					}
				}
				c.OnAfterLoad();
			}
		}

		public void AfterLoad2()
		{
			foreach (var c in new List<Command>(m_mapCommands.Values))
			{
				c.OnAfterLoad2();
			}
		}
	}
}
