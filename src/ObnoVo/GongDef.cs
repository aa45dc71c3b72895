/*
 * Describes an XML-read def with an element kind, ordered stages and lists of skill and tree
 * names, and tells whether a skill is listed.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 功法：五行、境界序列与可用的能力(如jiangdao)
    /// </summary>
    public class GongDef
    {
        [XmlAttribute] public string Name;
        public string DisplayName;
        public string Desc;
        public g_emElementKind ElementKind = g_emElementKind.None;
        /// <summary>
        /// Each &lt;Stage&gt; child of &lt;Stages&gt; becomes one entry, in document order.
        /// </summary>
        [XmlArray("Stages"), XmlArrayItem("Stage")] public List<GongStage> Stages = new List<GongStage>();
        [XmlArray("Skills"), XmlArrayItem("li")] public List<string> Skills = new List<string>();
        [XmlArray("Tree"), XmlArrayItem("li")] public List<string> Tree = new List<string>();

        /// <summary>
        /// Exact, case-sensitive match; a null Skills list gives false.
        /// </summary>
        public bool CheckSkill(string name)
        {
            return Skills != null && Skills.Contains(name);
        }
    }
}
