/*
 * Defines a favour entry read from XML, with Name and Parent as attributes, element values
 * starting at sentinel minimums or null, and _Base holding concrete defaults. GetRealDef lets an
 * entry stand in for another favour definition depending on a relation value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 好感定义；Reals按关系值给出替代的好感(取Value不大于当前关系值的最后一条)
    /// </summary>
    public class NpcFavourDef
    {
        public class FavourRealData
        {
            [XmlAttribute] public float Value;
            [XmlAttribute] public string Name;
        }

        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        public string DisplayName = null;
        public string Desc = null;
        public float Value = float.MinValue;
        public float Duration = float.MinValue;
        public int MaxStack = int.MinValue;
        public int RecordBeFavour = int.MinValue;
        [XmlArray("MutexFeatures"), XmlArrayItem("li")] public List<string> MutexFeatures = null;
        [XmlArray("Reals"), XmlArrayItem("li")] public List<FavourRealData> Reals = null;

        public NpcFavourDef GetRealDef(float value)
        {
            NpcFavourDef ret = this;
            if (Reals != null)
            {
                // Each entry whose Value is not above value overwrites ret, so the last match in
                // list order wins, not the highest: Reals [0→A, 50→B, 20→C] with value 60 gives C.
                // With no match or null Reals, this def is returned.
                for (int i = 0; i < Reals.Count; i++)
                {
                    if (value >= Reals[i].Value)
                    {
                        ret = NpcMgr.Instance.GetFavourDef(Reals[i].Name);
                    }
                }
            }
            return ret;
        }

        public static NpcFavourDef _Base = new NpcFavourDef()
        {
            DisplayName = TFMgr.Get("好感"),
            Desc = string.Empty,
            Value = 0,
            Duration = 1,
            MaxStack = 1,
            RecordBeFavour = 0,
            _Init = true
        };
    }
}
