/*
 * One body part read from XML. Child parts nest in Parts, so a whole body forms a tree.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 身体部位定义，Parts为子部位
    /// </summary>
    public class BodyPartDef
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string DisplayName;
        /// <summary>
        /// Attributes left out of the XML keep these defaults: Kind Any, Rate 1, Deadly 0,
        /// EquipType None.
        /// </summary>
        [XmlAttribute] public g_emBodyPartKind Kind = g_emBodyPartKind.Any;
        [XmlAttribute] public float Rate = 1f;
        [XmlAttribute] public int Deadly = 0;
        [XmlAttribute] public g_emEquipType EquipType = g_emEquipType.None;

        /// <summary>
        /// The lists start empty rather than null, so a part without Links, Function or Parts can
        /// still be iterated.
        /// </summary>
        [XmlArray("Links"), XmlArrayItem("li")] public List<string> Links = new List<string>();
        [XmlArray("Function"), XmlArrayItem("li")] public List<HealthFunctionData> Function = new List<HealthFunctionData>();
        [XmlArray("Parts"), XmlArrayItem("Part")] public List<BodyPartDef> Parts = new List<BodyPartDef>();
    }
}
