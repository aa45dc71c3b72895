/*
 * One stage of a technique as read by XmlSerializer: name, required Value and Level as attributes,
 * a Desc element, and a Necks list of Neck items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 功法的一个境界：Value为修满所需修为
    /// </summary>
    public class GongStage
    {
        [XmlAttribute] public string DisplayName;
        [XmlAttribute] public float Value = 1000f;
        [XmlAttribute] public g_emGongStageLevel Level;
        public string Desc;
        [XmlArray("Necks"), XmlArrayItem("Neck")] public List<GongStageNeck> Necks = new List<GongStageNeck>();
    }
}
