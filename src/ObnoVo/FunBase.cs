using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A kind of fun an npc can seek: the job that does it and what it gives.
	/// </summary>
	public class FunBase
	{
		[XmlAttribute]
		public int ID;
		[XmlAttribute]
		public string Name;
		public string DisplayName;
		public string JobName;
		public g_emNpcSex SexNeed;
		public int Level;
		public float Value;
		public float Tired;
		public g_emFunLookSkyType LookType;
	}
}
