/*
 * Defines a starting background read from XML, with nested records for the equipment and items it
 * grants. Name and Parent come from attributes; the other values are elements, and the Mutex,
 * Equips, Items, Gongs and Esoterics lists stay null when absent. The int fields start at
 * int.MinValue, while _Base sets all four to 0, gives an empty Desc and has _Init true.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 开局经历：消耗Point，带来装备、物品、功法、秘籍与修正
    /// </summary>
    public class NpcExperienceDef
    {
        public class EquipData
        {
            [XmlAttribute] public string Name;
            [XmlAttribute] public string Stuff;
            /// <summary>
            /// Without attributes, an equip record gets MinRate 0, MaxRate 12 and Quality -1.
            /// </summary>
            [XmlAttribute] public int MinRate = 0;
            [XmlAttribute] public int MaxRate = 12;
            [XmlAttribute] public float Quality = -1;
        }

        public class ItemData
        {
            [XmlAttribute] public string Name;
            [XmlAttribute("Stuff")] public string StuffName;
            [XmlAttribute] public int Count;
            [XmlAttribute] public int Quality;

            /// <summary>
            /// Resolved on every read from StuffName through ThingMgr's Item definitions; a null or
            /// empty StuffName gives null without a lookup.
            /// </summary>
            [XmlIgnore]
            public ThingDef Stuff
            {
                get { return string.IsNullOrEmpty(StuffName) ? null : ThingMgr.Instance.GetDef(g_emThingType.Item, StuffName); }
            }
        }

        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        public string DisplayName = null;
        public string Desc = null;
        public string Group = null;
        public int Point = int.MinValue;
        public int Hide = int.MinValue;
        public int Recommend = int.MinValue;
        public int NpcSlot = int.MinValue;
        public ModifierDef ModifierDef = null;
        [XmlArray("Mutex"), XmlArrayItem("li")] public List<string> Mutex = null;
        [XmlArray("Equips"), XmlArrayItem("li")] public List<EquipData> Equips = null;
        [XmlArray("Items"), XmlArrayItem("li")] public List<ItemData> Items = null;
        [XmlArray("Gongs"), XmlArrayItem("li")] public List<string> Gongs = null;
        [XmlArray("Esoterics"), XmlArrayItem("li")] public List<string> Esoterics = null;

        public static NpcExperienceDef _Base = new NpcExperienceDef()
        {
            DisplayName = TFMgr.Get("经历"),
            Desc = string.Empty,
            Point = 0,
            Hide = 0,
            Recommend = 0,
            NpcSlot = 0,
            _Init = true
        };
    }
}
