/*
 * An XML body def: Name and Parent are attributes, Part is the root of the part tree, and Groups
 * reads li items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 身体定义：部位树与功能组
    /// </summary>
    public class BodyDef
    {
        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        public BodyPartDef Part = null;
        [XmlArray("Groups"), XmlArrayItem("li")] public List<BodyDefGroupDef> Groups = null;

        /// <summary>
        /// _Base starts with _Init set, whereas parsed defs start false because the XML ignores
        /// _Init.
        /// </summary>
        public static BodyDef _Base = new BodyDef()
        {
            _Init = true
        };
    }
}
