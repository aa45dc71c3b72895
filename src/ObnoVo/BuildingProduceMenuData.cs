using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// One entry of a building's produce menu: the item def made and how many a run gives.
	/// </summary>
	public class BuildingProduceMenuData
	{
		[XmlAttribute]
		public string ThingDef;
		[XmlAttribute]
		public int Count = 1;
	}
}
