/*
 * XML data for one relation link: attributes naming the From and To relations and a RemoveWay that
 * defaults to None.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 关系传递：我的From关系者成为对方的To关系者
    /// </summary>
    public class NpcRelationLinkData
    {
        public enum em_RemoveWay
        {
            None,
            Single,
            Double,
        }

        [XmlAttribute] public string From;
        [XmlAttribute] public string To;
        [XmlAttribute] public em_RemoveWay RemoveWay = em_RemoveWay.None;
    }
}
