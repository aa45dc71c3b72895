/*
 * Holds one node of the skill tree as read by XmlSerializer: single values come from attributes,
 * while Need and MutexUnit are string lists read from li items under their own elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 功法参悟树的一个节点：Level为行(从1起)，Index为行内位置，Esoteriac为参悟得到的系统秘籍
    /// </summary>
    public class NpcSkillTreeDef
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string DisplayName;
        /// <summary>
        /// Level stays 1 when the attribute is absent, because XmlSerializer only overwrites fields
        /// it finds.
        /// </summary>
        [XmlAttribute] public int Level = 1;
        [XmlAttribute] public int Index;
        [XmlAttribute] public string Line;
        [XmlAttribute] public string Esoteriac;
        [XmlArray("Need"), XmlArrayItem("li")] public List<string> Need;
        [XmlArray("MutexUnit"), XmlArrayItem("li")] public List<string> MutexUnit;
    }
}
