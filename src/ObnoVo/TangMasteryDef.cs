using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A hall mastery (Settings/School/TangMastery.xml): its modifier, and the skill its master's level is read from.
	/// </summary>
	public class TangMasteryDef
	{
		[XmlAttribute]
		public string Name;
		public string DisplayName;
		public string Desc;
		public string Icon;
		public string Modifier;
		public g_emNpcSkillType Skill;

		/// <summary>
		/// The master's level in the mastery's skill.
		/// </summary>
		public int GetLevel(Npc npc)
		{
			return npc.PropertyMgr.SkillData.GetSkillLevel(Skill);
		}

		/// <summary>
		/// What the hall gains under this master: the mastery's text and the master's level in it.
		/// </summary>
		public string GetPowerDesc(Npc npc)
		{
			if (npc == null)
			{
				return Desc;
			}
			return string.Format(TFMgr.Get("{0}：{1}级\n{2}"), DisplayName, GetLevel(npc), Desc);
		}
	}
}
