using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	public class BiomeNeedData
	{
		/// <summary>
		/// Loss per second for each need level (level 1 first).
		/// </summary>
		[XmlArrayItem("li")]
		public List<float> SubSpeed;
		/// <summary>
		/// Damage taken when the need runs out.
		/// </summary>
		public string Damage;
	}
}
