/*
 * Keeps skill definitions by name. Init loads the fixed skills from the fight XML and keeps as
 * templates those shown in the UI that are not normal attacks. GetDef looks a name up and, for an
 * uncached random-skill name, rebuilds the skill with MakeDef from the level and seed written in
 * the name; RandomNewDef draws a fresh seed. MakeDef seeds System.Random with that seed, so a name
 * yields the same skill while the template list is unchanged, and caches the result. Init must run
 * first: with no templates, MakeDef returns null.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 战技定义：固定战技来自FightDef.xml；随机战技名为"_RS{等级}_{种子}"，由名字重新生成，所以不用存档
    /// </summary>
    public class FightSkilTemplate
    {
        private const string RandomPrefix = "_RS";
        private Dictionary<string, FightSkillDef> m_mapDefs = new Dictionary<string, FightSkillDef>();
        /// <summary>
        /// MakeDef picks a template by index, so the order and content of this list decide what
        /// each random name rebuilds into.
        /// </summary>
        private List<FightSkillDef> m_lisTemplates = new List<FightSkillDef>();

        public void Init()
        {
            m_mapDefs.Clear();
            m_lisTemplates.Clear();
            try
            {
                string content = GFileUtil.ReadTXT("Settings/Fight/FightDef.xml", false);
                XmlSerializer xs = new XmlSerializer(typeof(FightDamagesDefs));
                // DTD processing is ignored and no XmlResolver is set, so the reader does not
                // fetch external entities.
                FightDamagesDefs defs = (FightDamagesDefs)xs.Deserialize(XmlReader.Create(new StringReader(content), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                foreach (var d in defs.Skills)
                {
                    // A later skill with the same name replaces the earlier one in the map, but
                    // both can still sit in the template list.
                    m_mapDefs[d.Name] = d;
                    if (d.ShowInUI > 0 && d.NormalAtk <= 0)
                        m_lisTemplates.Add(d);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged. The maps keep whatever was added before the exception,
                // which is nothing when the read or the deserialize fails.
                KLog.Err(ex.ToString());
            }
        }

        public FightSkillDef GetDef(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            FightSkillDef def;
            if (m_mapDefs.TryGetValue(name, out def))
                return def;
            // Uncached names are parsed as "_RS{level}_{seed}": "_RS4_12345" leaves "4_12345",
            // which splits into level 4 and seed 12345, and the skill is rebuilt and cached.
            if (name.StartsWith(RandomPrefix))
            {
                string[] p = name.Substring(RandomPrefix.Length).Split('_');
                int level, seed;
                if (p.Length == 2 && int.TryParse(p[0], out level) && int.TryParse(p[1], out seed))
                    return MakeDef(name, level, seed);
            }
            // Unknown names, and random names whose rest does not split into exactly two ints,
            // give null.
            return null;
        }

        /// <summary>
        /// 按境界随机一个新战技：以一个固定战技为模板，数值随等级放大
        /// </summary>
        public FightSkillDef RandomNewDef(int glevel)
        {
            string name;
            do
            {
                // The loop retries only while the generated name is already in the map, so a new
                // random skill never takes a cached name.
                name = string.Format("{0}{1}_{2}", RandomPrefix, glevel, World.RandomRange(1, 999999999));
            }
            while (m_mapDefs.ContainsKey(name));
            // The seed is read back from the text after the last underscore. This is the same
            // number just formatted into the name, so GetDef later rebuilds the same skill.
            return MakeDef(name, glevel, int.Parse(name.Substring(name.LastIndexOf('_') + 1)));
        }

        private FightSkillDef MakeDef(string name, int glevel, int seed)
        {
            // Without templates no random skill can be made, and both GetDef and RandomNewDef
            // return null.
            if (m_lisTemplates.Count == 0)
                return null;
            // The draws must stay in this order: template index, then scale, then element for
            // damage skills. Reordering them would change what every existing random name rebuilds
            // into.
            System.Random r = new System.Random(seed);
            FightSkillDef t = m_lisTemplates[r.Next(m_lisTemplates.Count)];
            // k grows by 0.25 per level and gets a spread from 0.8 up to below 1.2. At level 4, 1
            // + 4 * 0.25 = 2, so k lies between 1.6 and 2.4.
            float k = (1f + glevel * 0.25f) * (0.8f + (float)r.NextDouble() * 0.4f);
            // Value scales by k, and LingCost by 1 + 0.1 per level (1.4 times at level 4). Damage
            // skills draw an element from 1 to EARTH's value, while others keep the template's
            // element. NormalAtk is not copied, so it stays 0.
            FightSkillDef def = new FightSkillDef()
            {
                Name = name,
                DisplayName = t.DisplayName,
                Desc = t.Desc,
                Icon = t.Icon,
                Kind = t.Kind,
                Element = t.Kind == g_emFightSkillKind.Damage ? (g_emElementKind)(1 + r.Next((int)g_emElementKind.EARTH)) : t.Element,
                Shape = t.Shape,
                SelectType = t.SelectType,
                TargetCamp = t.TargetCamp,
                Value = t.Value * k,
                Value2 = t.Value2,
                CD = t.CD,
                LingCost = t.LingCost * (1f + glevel * 0.1f),
                SingTime = t.SingTime,
                Radius = t.Radius,
                MissileSpeed = t.MissileSpeed,
                HitEffect = t.HitEffect,
                ShowInUI = t.ShowInUI,
            };
            // Caching lets GetDef skip rebuilding, and it stops RandomNewDef from reusing this
            // name.
            m_mapDefs[name] = def;
            return def;
        }

        public void RemoveDef(string name)
        {
            // Only random names are removed, and fixed skills stay. A removed random name is still
            // rebuilt on its next GetDef.
            if (!string.IsNullOrEmpty(name) && name.StartsWith(RandomPrefix))
                m_mapDefs.Remove(name);
        }

        public void Save(SL_GAME data)
        {
        }

        public IEnumerator Load(SL_GAME data)
        {
            yield break;
        }

        public void AfterLoad(SL_GAME data)
        {
        }

        /// <summary>
        /// Both maps are emptied, so Init must run again before any lookup or random skill works.
        /// </summary>
        public void Destroy()
        {
            m_mapDefs.Clear();
            m_lisTemplates.Clear();
        }
    }
}
