using System.Collections.Generic;
using XLua;

namespace ObnoVo
{
	/// <summary>
	/// Named tags with a level; a tag not set here is looked up in the parent.
	/// </summary>
	[LuaCallCSharp(GenFlag.No)]
	public class TagData
	{
		private TagData m_Parent;
		private Dictionary<string, int> m_mapTags = new Dictionary<string, int>();

		public TagData(TagData parent)
		{
			m_Parent = parent;
		}

		public void SetTag(string name, int level)
		{
			m_mapTags[name] = level;
		}

		/// <summary>
		/// The tag's level, 0 when absent.
		/// </summary>
		public int CheckTag(string name)
		{
			int level;
			if (m_mapTags.TryGetValue(name, out level))
			{
				return level;
			}
			if (m_Parent != null)
			{
				return m_Parent.CheckTag(name);
			}
			return 0;
		}

		/// <summary>
		/// The tag's level when it lies in [min, max], else 0.
		/// </summary>
		public int CheckTag(string name, int min, int max)
		{
			int level = CheckTag(name);
			return level >= min && level <= max ? level : 0;
		}

		/// <summary>
		/// Checks a list such as "A,B|C,!D": any '|' group may hold, and within it every tag must be present
		/// ('!' means absent). Empty passes.
		/// </summary>
		public bool CheckTagString(string tags)
		{
			if (string.IsNullOrEmpty(tags))
			{
				return true;
			}
			foreach (string group in tags.Split('|'))
			{
				bool ok = true;
				foreach (string t in group.Split(','))
				{
					string tag = t.Trim();
					if (tag.Length == 0)
					{
						continue;
					}
					bool not = tag[0] == '!';
					if (not)
					{
						tag = tag.Substring(1);
					}
					if ((CheckTag(tag) > 0) == not)
					{
						ok = false;
						break;
					}
				}
				if (ok)
				{
					return true;
				}
			}
			return false;
		}
	}
}
