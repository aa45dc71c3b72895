/*
 * Holds a race definition as read by XmlSerializer. Value fields start as null or MinValue so that
 * a missing element can be told apart from a real value, and _Base supplies concrete values such
 * as AdultAge 18 and WarningRange 5. BaseP holds base properties as name and value string pairs;
 * BaseProperties is XmlIgnore, so it is never read from the file.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 种族定义，Parent链上的空值从父类继承
    /// </summary>
    public class RaceDef
    {
        /// <summary>
        /// Never read from the file; only _Base sets it true here.
        /// </summary>
        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        /// <summary>
        /// The enum has no MinValue member, so int.MinValue is cast to it as the unset marker.
        /// </summary>
        public g_emNpcRaceType RaceType = (g_emNpcRaceType)int.MinValue;
        public string DisplayName = null;
        public string MaleName = null;
        public string FemaleName = null;
        public string Template = null;
        public string Mod = null;
        public string Flag = null;
        public string NormalAttack = null;
        public string Body = null;
        public string NameGeneratorPrefix = null;
        public string NameGeneratorMaleSuffix = null;
        public string NameGeneratorFemaleSuffix = null;
        public float AdultAge = float.MinValue;
        public float ChildhoodAge = float.MinValue;
        public float YearSkillPoint = float.MinValue;
        public float FreeLength = float.MinValue;
        public float WarningRange = float.MinValue;
        public int AutoAniSpeed = int.MinValue;
        /// <summary>
        /// These int fields are set to 0 or 1 in _Base, with int.MinValue left when they are
        /// absent.
        /// </summary>
        public int HasEquip = int.MinValue;
        public int HasGenders = int.MinValue;
        public int Revive = int.MinValue;
        public int WinterHide = int.MinValue;

        /// <summary>
        /// Both lists stay null rather than empty when the file has no such element.
        /// </summary>
        [XmlArray("SlaughterItems"), XmlArrayItem("li")] public List<DropItemData> SlaughterItems = null;
        [XmlArray("BaseP"), XmlArrayItem("li")] public List<RacePropertyData> BaseP = null;
        [XmlIgnore] public Dictionary<string, string> BaseProperties;

        /// <summary>
        /// The TFMgr.Get calls run once, when the class is first initialized, not on each lookup.
        /// </summary>
        public static RaceDef _Base = new RaceDef()
        {
            RaceType = g_emNpcRaceType.None,
            DisplayName = TFMgr.Get("人"),
            MaleName = TFMgr.Get("男"),
            FemaleName = TFMgr.Get("女"),
            Template = "NpcBase",
            Body = "Human",
            AdultAge = 18,
            ChildhoodAge = 6,
            YearSkillPoint = 1,
            FreeLength = 0,
            WarningRange = 5,
            AutoAniSpeed = 0,
            HasEquip = 1,
            HasGenders = 1,
            Revive = 0,
            WinterHide = 0,
            _Init = true
        };
    }
}
