/*
 * One name and value pair, both kept as strings, read from the attributes of an li item.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 种族的一条基础属性(RaceDef.BaseP)
    /// </summary>
    public class RacePropertyData
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Value;
    }
}
