using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// What eating an item gives: needs, fun, moods, damages and a modifier.
	/// </summary>
	public class FoodData
	{
		public float Nutrition;
		public float Water;
		public float PracticeNutrition;
		public float FunAddion;
		public int EatDirectable;
		public string Modifier;
		[XmlArrayItem("li")]
		public List<string> Moods;
		[XmlArrayItem("li")]
		public List<string> Damages;
	}
}
