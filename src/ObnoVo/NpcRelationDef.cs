/*
 * Relation definition read from XML; every numeric field starts at its type's MinValue, so a value
 * absent from the XML stays distinguishable from an explicit 0, and the static _Base supplies
 * concrete values for all of them. GetRelationName picks the form of address by sex and relative
 * age.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 人物关系定义
    /// </summary>
    public class NpcRelationDef
    {
        public enum em_RelationSingleType
        {
            None,
            Only,
            SexOnly,
        }

        /// <summary>
        /// Not read from XML; _Base is the only instance set true here.
        /// </summary>
        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        public string DisplayName = null;
        public string MaleName = null;
        public string FemaleName = null;
        public string YoungMaleName = null;
        public string YoungFemaleName = null;
        public string Opposite = null;
        public string Favour = null;
        public em_RelationSingleType SingleType = em_RelationSingleType.None;
        public int Hide = int.MinValue;
        public int AgeMin = int.MinValue;
        public int AgeOffsetMin = int.MinValue;
        public int AgeOffsetMax = int.MinValue;
        public int OppositeSex = int.MinValue;
        public int AutoGentrate = int.MinValue;
        public int FailInLove = int.MinValue;
        public float InCache = float.MinValue;
        public float ChangeName = float.MinValue;
        [XmlArray("BanRelation"), XmlArrayItem("li")] public List<string> BanRelation = null;
        [XmlArray("FitRelation"), XmlArrayItem("li")] public List<string> FitRelation = null;
        [XmlArray("Links"), XmlArrayItem("li")] public List<NpcRelationLinkData> Links = null;

        /// <summary>
        /// him在me眼中的称呼
        /// </summary>
        public string GetRelationName(Npc me, Npc him)
        {
            // Equal ages count as old.
            return GetRelationName(me, him.Sex, him.Age >= me.Age);
        }

        public string GetRelationName(Npc me, g_emNpcSex sex, bool old)
        {
            string name = null;
            if (sex == g_emNpcSex.Female)
            {
                // The young name falls back to the adult one, and an empty result to DisplayName.
                // Example: a younger female with both female names empty gets DisplayName.
                name = old ? FemaleName : (string.IsNullOrEmpty(YoungFemaleName) ? FemaleName : YoungFemaleName);
            }
            else
            {
                name = old ? MaleName : (string.IsNullOrEmpty(YoungMaleName) ? MaleName : YoungMaleName);
            }
            return string.IsNullOrEmpty(name) ? DisplayName : name;
        }

        /// <summary>
        /// Built once at type initialization, so DisplayName is translated then.
        /// </summary>
        public static NpcRelationDef _Base = new NpcRelationDef()
        {
            DisplayName = TFMgr.Get("相识"),
            Hide = 0,
            AgeMin = 0,
            AgeOffsetMin = -1000,
            AgeOffsetMax = 1000,
            OppositeSex = 0,
            AutoGentrate = 0,
            FailInLove = 0,
            InCache = 0,
            ChangeName = 0,
            _Init = true
        };
    }
}
