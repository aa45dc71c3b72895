/*
 * Defines a character trait read from XML: Name, Parent and Type (Normal unless given) are
 * attributes, and the rest are elements. Its string lists and MoodBranch pairs stay null when
 * absent, and _Base supplies a DisplayName, an empty Desc, HideInUI 0 and _Init true.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 人物特性定义；ModifierDef为特性附带的属性修正
    /// </summary>
    public class NpcFeatureDef
    {
        /// <summary>
        /// One Old/New pair of mood names, both read as attributes.
        /// </summary>
        public class MoodBranchData
        {
            [XmlAttribute] public string Old;
            [XmlAttribute] public string New;
        }

        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;
        [XmlAttribute] public g_emNpcFeatureType Type = g_emNpcFeatureType.Normal;

        public string DisplayName = null;
        public string Desc = null;
        public int HideInUI = int.MinValue;
        public ModifierDef ModifierDef = null;
        [XmlArray("Mutex"), XmlArrayItem("li")] public List<string> Mutex = null;
        [XmlArray("BanRelations"), XmlArrayItem("li")] public List<string> BanRelations = null;
        [XmlArray("Opposition"), XmlArrayItem("li")] public List<string> Opposition = null;
        [XmlArray("Close"), XmlArrayItem("li")] public List<string> Close = null;
        [XmlArray("MoodBranch"), XmlArrayItem("li")] public List<MoodBranchData> MoodBranch = null;

        public static NpcFeatureDef _Base = new NpcFeatureDef()
        {
            DisplayName = TFMgr.Get("特性"),
            Desc = string.Empty,
            HideInUI = 0,
            _Init = true
        };
    }
}
