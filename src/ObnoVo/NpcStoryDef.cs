/*
 * Describes a character story for XmlSerializer: the def's own Rate plus a list of StoryData
 * entries, each with its own Rate, Rank, JustHot and MapStory attributes and its story text taken
 * from the element body.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 人物故事：以Rate的概率触发，按权重从Events里选一条
    /// </summary>
    public class NpcStoryDef
    {
        public class StoryData
        {
            [XmlAttribute] public float Rate = 1f;
            [XmlAttribute] public g_emNpcRank Rank = g_emNpcRank.None;
            [XmlAttribute] public int JustHot = 0;
            [XmlAttribute] public string MapStory;
            [XmlText] public string Story;
        }

        /// <summary>
        /// Never read from the file; only _Base sets it true here.
        /// </summary>
        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        /// <summary>
        /// float.MinValue is what an absent Rate element leaves, which tells it apart from the 1
        /// held by _Base.
        /// </summary>
        public float Rate = float.MinValue;
        [XmlArray("Events"), XmlArrayItem("li")] public List<StoryData> Events = null;

        public static NpcStoryDef _Base = new NpcStoryDef()
        {
            Rate = 1,
            _Init = true
        };
    }
}
