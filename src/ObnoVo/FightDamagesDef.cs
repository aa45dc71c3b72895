/*
 * Holds one named damage table from the fight XML, whose Packs are read from li items under a
 * Packs element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 一张战斗伤势表(FaBao、Skill、五行)
    /// </summary>
    public class FightDamagesDef
    {
        [XmlAttribute] public string Name;
        [XmlArray("Packs"), XmlArrayItem("li")] public List<NpcDamagePackUnit> Packs = new List<NpcDamagePackUnit>();
    }
}
