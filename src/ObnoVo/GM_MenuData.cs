using System;
using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// An entry of the GM menu: either an action or a list of child entries.
	/// </summary>
	public class GM_MenuData
	{
		public string name;
		public Action<GM_MenuData> Action;
		public List<GM_MenuData> Childs;
		public object data;

		public GM_MenuData(string name, Action<GM_MenuData> action)
		{
			this.name = name;
			this.Action = action;
		}
	}
}
