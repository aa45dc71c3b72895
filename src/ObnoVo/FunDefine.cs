/*
 * Loads fun definitions from Settings/Fun through ModsMgr and indexes them by ID, with Instance
 * pointing at the object whose Init ran last.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// The funs read from Settings/Fun/*.xml, by ID.
	/// </summary>
	[XmlRoot("FunDefs")]
	public class FunDefine
	{
		public static FunDefine Instance { get; private set; }

		[XmlArray("List")]
		[XmlArrayItem("Fun")]
		public List<FunBase> List;

		[XmlIgnore]
		public Dictionary<int, FunBase> FunDefs = new Dictionary<int, FunBase>();

		public void Init()
		{
			Instance = this;
			FunDefs.Clear();
			ModsMgr.Instance.LoadXmlDefs<FunDefine>("Settings/Fun", (defs, flag) =>
			{
				foreach (var f in defs.List)
				{
					// A later entry with the same ID replaces the earlier one.
					FunDefs[f.ID] = f;
				}
			});
		}
	}
}
