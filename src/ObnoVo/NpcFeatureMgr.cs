/*
 * Loads NPC feature definitions from the XML files under Settings/Npc/Features into a map keyed by
 * name. A separate list holds the names of Normal-type features, and GetRandomFeature draws from
 * it. GetDef resolves parent inheritance the first time a definition is requested. DebugPrint logs
 * one tab-separated row for each Normal feature.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    public class NpcFeatureMgr
    {
        private Dictionary<string, NpcFeatureDef> m_mapFeatureDefs = new Dictionary<string, NpcFeatureDef>();
        /// <summary>
        /// Holds each Normal-type name once, so each one has the same chance in GetRandomFeature.
        /// </summary>
        private List<string> m_lisNormalFeatures = new List<string>();

        public NpcFeatureMgr()
        {
            m_mapFeatureDefs.Clear();
            m_lisNormalFeatures.Clear();
            ModsMgr.Instance.LoadXmlDefs<NpcFeatureDefs>("Settings/Npc/Features",
                (races, flag) =>
                {
                    foreach (var race in races.Defs)
                    {
                        if (!m_mapFeatureDefs.ContainsKey(race.Name))
                        {
                            m_mapFeatureDefs.Add(race.Name, race);
                        }
                        else
                        {
                            m_mapFeatureDefs[race.Name] = race;
                            // A replaced name is taken out of the list, so the replacing
                            // definition's Type alone decides whether it is listed, and no
                            // duplicate is added.
                            m_lisNormalFeatures.Remove(race.Name);
                        }
                        if (race.Type == g_emNpcFeatureType.Normal)
                        {
                            m_lisNormalFeatures.Add(race.Name);
                        }
                    }
                },
                "*.xml");
            ModsMgr.Instance.DoXmlDefsLanguage("Settings/Npc/Features", m_mapFeatureDefs);
        }

        /// <summary>
        /// 获取一个NpcFeatureDef的定义
        /// </summary>
        public NpcFeatureDef GetDef(string name)
        {
            // A missing name fails the assertion instead of returning null.
            GException.G_Assert(m_mapFeatureDefs.ContainsKey(name), name);
            NpcFeatureDef ndef = m_mapFeatureDefs[name];
            if (!ndef._Init)
            {
                NpcFeatureDef dfParent = NpcFeatureDef._Base;
                if (!string.IsNullOrEmpty(ndef.Parent))
                {
                    dfParent = GetDef(ndef.Parent);
                }
                // The parent chain is resolved recursively through GetDef, with _Base used when
                // there is no Parent, and the merge happens once per flagged object.
                ndef = GameUlt.InheritClass(ndef, dfParent);
                ndef._Init = true;
            }
            return ndef;
        }

        public string GetRandomFeature()
        {
            if (m_lisNormalFeatures.Count > 0)
            {
                // Uniform pick from the Normal list; returns null when the list is empty.
                return m_lisNormalFeatures[World.RandomRange(0, m_lisNormalFeatures.Count)];
            }
            return null;
        }

        public void DebugPrint()
        {
            string feaData = string.Empty;
            foreach (var k in m_lisNormalFeatures)
            {
                var def = GetDef(k);
                string mutex = string.Empty;
                if (def.Mutex != null)
                {
                    // Joins the Mutex entries with commas, so entries A and B become "A,B".
                    foreach (var m in def.Mutex)
                    {
                        if (string.IsNullOrEmpty(mutex))
                        {
                            mutex = m;
                        }
                        else
                        {
                            mutex = mutex + "," + m;
                        }
                    }
                }
                // Columns are name, display name, BaseFive or empty when there is no ModifierDef,
                // mutex list and description, one feature per line.
                feaData += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\n", def.Name, def.DisplayName, def.ModifierDef == null ? string.Empty : def.ModifierDef.BaseFive, mutex, def.Desc);
            }
            UnityEngine.Debug.Log(feaData);
        }
    }
}
