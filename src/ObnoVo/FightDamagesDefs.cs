/*
 * Root of the fight XML file: a FightDamages list of Damages tables and a Skills list of Skill
 * definitions, each filled from its named element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// Settings/Fight/FightDef.xml：战斗伤势表与战技
    /// </summary>
    [XmlRoot("FightDamagesDefs")]
    public class FightDamagesDefs
    {
        [XmlArray("FightDamages"), XmlArrayItem("Damages")] public List<FightDamagesDef> FightDamages = new List<FightDamagesDef>();
        [XmlArray("Skills"), XmlArrayItem("Skill")] public List<FightSkillDef> Skills = new List<FightSkillDef>();
    }
}
