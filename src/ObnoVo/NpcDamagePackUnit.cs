/*
 * XML-bound record for one random injury; omitted attributes leave Kind Any, Rate 1 and Value 1.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 一条随机伤势：以Rate的概率对Kind类部位造成Damage伤势，程度乘Value
    /// </summary>
    public class NpcDamagePackUnit
    {
        [XmlAttribute] public string Damage;
        [XmlAttribute] public g_emBodyPartKind Kind = g_emBodyPartKind.Any;
        [XmlAttribute] public float Rate = 1f;
        [XmlAttribute] public float Value = 1f;
    }
}
