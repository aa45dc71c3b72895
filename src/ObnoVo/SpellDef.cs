/*
 * Spell definition mapped from XML: only Name is an attribute, the other fields are child
 * elements, and Item falls back to Item_Fu when absent.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 符咒：Template为画符比对用的图，Item为画成的符的物品
    /// </summary>
    public class SpellDef
    {
        [XmlAttribute] public string Name;
        public string DisplayName;
        public string Desc;
        public string Template;
        public string Item = "Item_Fu";
        public int UnLock;
    }
}
