/*
 * A bottleneck within a stage, read from XML. It holds the bottleneck's kind, its position, a
 * countdown, story text, and optional item and resource costs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 境界中的瓶颈；Location为在境界进度条上的位置(0-1)，NeckCountdown以天计
    /// </summary>
    public class GongStageNeck
    {
        /// <summary>
        /// One resource cost of a bottleneck, read from an li element as a kind and an amount.
        /// </summary>
        public class BottleNeckCost
        {
            [XmlAttribute] public g_emPracticeResourceType kind;
            [XmlAttribute] public float value;
        }

        [XmlAttribute] public g_emGongBottleNeckType Kind;
        [XmlAttribute] public string DisplayName;
        [XmlAttribute] public float Location = 1f;
        [XmlAttribute] public float NeckCountdown;
        [XmlAttribute] public float ExploreValue;
        [XmlAttribute] public string Story;
        public string Desc;
        /// <summary>
        /// Unlike GongStage.Necks, these two lists have no initializer, so they stay null when the
        /// XML has no such element. Callers must check for null.
        /// </summary>
        [XmlArray("ItemCost"), XmlArrayItem("li")] public List<ItemCostData> ItemCost;
        [XmlArray("ResourceCost"), XmlArrayItem("li")] public List<BottleNeckCost> ResourceCost;
    }
}
