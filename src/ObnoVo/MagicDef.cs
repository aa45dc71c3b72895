using System.Collections.Generic;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 神通：消耗灵气/寿元/修为，Normal类走CMD命令，Class类由MagicBase子类(ClassName)处理
    /// </summary>
    public class MagicDef
    {
        /// <summary>
        /// Normal magic issues the CMD command. Class magic is handled by the MagicBase subclass
        /// named in ClassName.
        /// </summary>
        public enum MagicType
        {
            Normal,
            Class,
        }

        /// <summary>
        /// Name is read from an XML attribute. The other fields are read from child elements.
        /// </summary>
        [XmlAttribute] public string Name;
        public string DisplayName;
        public string Desc;
        public string Icon;
        public MagicType Type = MagicType.Normal;
        public string ClassName;
        public string CMD;
        public g_emMagicSelectMode SelectMode = g_emMagicSelectMode.None;
        public g_emIndividualCommandType SelectType = g_emIndividualCommandType.Null;
        public g_emNpcSpecailFlag CheckFlag;
        public g_emNpcSpecailFlag EnableFlag;
        public int MaxArea;
        public string TargetDesc;
        public string Ani;
        public string TargetAni;
        public string Mood;
        public string TargetMood;
        public float CostLing;
        public float CostAge;
        public float CostGong;
        public float Penalty;
        public float ScoreBase;
        public float ScoreBad;
        public float ScoreGood;
        public float Param1;
        public float Param2;
        public float Param3;
        public float Param4;
        public float Param5;
        public string sParam1;
        /// <summary>
        /// Each list is read as &lt;li&gt; entries under its named element. If the element is
        /// absent, the list stays null.
        /// </summary>
        [XmlArray("ItemCost"), XmlArrayItem("li")] public List<ItemCostData> ItemCost;
        [XmlArray("Targets"), XmlArrayItem("li")] public List<g_emMagicTarget> Targets;

        public bool CheckTarget(g_emMagicTarget target)
        {
            // A def with no Targets list accepts no target at all, so every check returns false.
            return Targets != null && Targets.Contains(target);
        }
    }
}
