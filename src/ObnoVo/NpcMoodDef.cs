/*
 * Defines a mood read from XML: Name and Parent are attributes, element values start at
 * float.MinValue, int.MinValue or null, and MutexFeatures stays null when absent. _Base supplies
 * concrete defaults, including Duration 1, MaxStack 1, StackRatio 1 and DeeponMax 1, with _Init
 * true.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 心情定义；Duration以天(600秒)计，小于等于0为永久
    /// </summary>
    public class NpcMoodDef
    {
        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        public string DisplayName = null;
        public string Desc = null;
        public string Group = null;
        public string StoryDesc = null;
        public float Value = float.MinValue;
        public float Duration = float.MinValue;
        public int MaxStack = int.MinValue;
        public float StackRatio = float.MinValue;
        public float HappenChance = float.MinValue;
        public float Deepen = float.MinValue;
        public int DeeponMax = int.MinValue;
        [XmlArray("MutexFeatures"), XmlArrayItem("li")] public List<string> MutexFeatures = null;

        public static NpcMoodDef _Base = new NpcMoodDef()
        {
            DisplayName = TFMgr.Get("心情"),
            Desc = string.Empty,
            Value = 0,
            Duration = 1,
            MaxStack = 1,
            StackRatio = 1,
            HappenChance = 0,
            Deepen = 0,
            DeeponMax = 1,
            _Init = true
        };
    }
}
