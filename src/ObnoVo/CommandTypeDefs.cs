using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// One file of Settings/CommandDef.
	/// </summary>
	public class CommandTypeDefs
	{
		[XmlArray("List")]
		[XmlArrayItem("Command")]
		public List<CommandTypeDef> Defs;
	}
}
