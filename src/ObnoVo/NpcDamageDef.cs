/*
 * Describes one kind of injury read from XML: Name and Parent are attributes, the other public
 * values are child elements, and _Init is left out of serialization. Value fields start at
 * float.MinValue, null or None, while the static _Base instance carries concrete defaults (Pain 0,
 * ValueMin 0, ValueMax 1) with _Init already true.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 伤势定义；Previous/Next为好转与恶化后的伤势
    /// </summary>
    public class NpcDamageDef
    {
        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        public string DisplayName = null;
        public g_emDamageLable Lable = g_emDamageLable.None;
        public float Pain = float.MinValue;
        public float TreatConstant = float.MinValue;
        public float Trend = float.MinValue;
        public float ValueMin = float.MinValue;
        public float ValueMax = float.MinValue;
        public string Previous = null;
        public string Next = null;

        public static NpcDamageDef _Base = new NpcDamageDef()
        {
            DisplayName = TFMgr.Get("伤"),
            Pain = 0,
            TreatConstant = 0,
            Trend = 0,
            ValueMin = 0,
            ValueMax = 1,
            _Init = true
        };
    }
}
