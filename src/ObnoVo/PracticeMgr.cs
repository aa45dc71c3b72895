/*
 * Builds name-keyed lookup tables of practice definitions the first time Instance is read, by
 * loading Settings/Practice files matching *.xml through ModsMgr and filing each entry under its
 * Name. The getters return null for a null, empty or unknown name instead of throwing. MagicBase
 * objects are created by reflection from a def's ClassName and cached per name. Charm items are
 * made from a SpellDef, with a rank worked out from drawing quality.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 修行的定义(Settings/Practice)：功法、神通、符咒、丹方与参悟树，第一次使用时读入
    /// </summary>
    public class PracticeMgr
    {
        /// <summary>
        /// 参悟树：节点按名字查，按功法列出
        /// </summary>
        public class NpcSkillTree
        {
            /// <summary>
            /// Filled by Init from the SkillTree units; a node processed later with the same Name
            /// replaces the earlier one.
            /// </summary>
            public Dictionary<string, NpcSkillTreeDef> m_mapDefs = new Dictionary<string, NpcSkillTreeDef>();

            public NpcSkillTreeDef GetDef(string name)
            {
                NpcSkillTreeDef def = null;
                if (!string.IsNullOrEmpty(name))
                    m_mapDefs.TryGetValue(name, out def);
                return def;
            }

            /// <summary>
            /// The tree list lives on the GongDef, so this goes through the Instance singleton; it
            /// returns null when the gong is unknown.
            /// </summary>
            public List<string> GetGongTree(string gongname)
            {
                GongDef gong = Instance.GetGongDef(gongname);
                return gong == null ? null : gong.Tree;
            }
        }

        private static PracticeMgr s_Instance;

        public static PracticeMgr Instance
        {
            get
            {
                // Init runs before the instance is returned, so the caller that triggers creation
                // already sees filled tables.
                if (s_Instance == null)
                {
                    s_Instance = new PracticeMgr();
                    s_Instance.Init();
                }
                return s_Instance;
            }
        }

        private Dictionary<string, GongDef> m_mapGongDefs = new Dictionary<string, GongDef>();
        private Dictionary<string, MagicDef> m_mapMagicDefs = new Dictionary<string, MagicDef>();
        private Dictionary<string, MagicBase> m_mapMagicClass = new Dictionary<string, MagicBase>();
        public Dictionary<string, SpellDef> m_mapSpellDefs = new Dictionary<string, SpellDef>();
        public Dictionary<string, DanFormulaDef> DanFormulaDefs = new Dictionary<string, DanFormulaDef>();
        public NpcSkillTree SkillTree = new NpcSkillTree();

        private void Init()
        {
            // The callback runs once for each loaded PracticeDefs. Plain indexer assignment means
            // a repeated Name overwrites the earlier entry instead of throwing, so a file loaded
            // later can replace a definition.
            ModsMgr.Instance.LoadXmlDefs<PracticeDefs>("Settings/Practice", (defs, flag) =>
            {
                foreach (var d in defs.Gongs)
                    m_mapGongDefs[d.Name] = d;
                foreach (var d in defs.Magics)
                    m_mapMagicDefs[d.Name] = d;
                foreach (var d in defs.Spells)
                    m_mapSpellDefs[d.Name] = d;
                foreach (var d in defs.DanFormulas)
                    DanFormulaDefs[d.Name] = d;
                foreach (var d in defs.SkillTree)
                    SkillTree.m_mapDefs[d.Name] = d;
            }, "*.xml");
            // Only the gong, magic and spell counts are logged; dan formulas and tree nodes are
            // not counted.
            KLog.Dbg("Load Practice Gong:{0} Magic:{1} Spell:{2}", m_mapGongDefs.Count, m_mapMagicDefs.Count, m_mapSpellDefs.Count);
        }

        public GongDef GetGongDef(string name)
        {
            GongDef def = null;
            if (!string.IsNullOrEmpty(name))
                m_mapGongDefs.TryGetValue(name, out def);
            return def;
        }

        /// <summary>
        /// 随机一门功法(新弟子入门用)
        /// </summary>
        public GongDef RandomGongDef()
        {
            // Without this guard, indexing into an empty list would throw.
            if (m_mapGongDefs.Count == 0)
                return null;
            // The dictionary values are copied into a list so that one can be picked by index.
            List<GongDef> list = new List<GongDef>(m_mapGongDefs.Values);
            return list[World.RandomRange(0, list.Count)];
        }

        /// <summary>
        /// name可以是命令参数里的object
        /// </summary>
        public MagicDef GetMagicDef(object name)
        {
            // A non-string argument becomes null through as, so the lookup returns null.
            return GetMagicDef(name as string);
        }

        public MagicDef GetMagicDef(string name)
        {
            MagicDef def = null;
            if (!string.IsNullOrEmpty(name))
                m_mapMagicDefs.TryGetValue(name, out def);
            return def;
        }

        public MagicBase NewMagicClass(string name)
        {
            MagicDef def = GetMagicDef(name);
            // ClassName is qualified with the ObnoVo namespace; Type.GetType with a name that has
            // no assembly only searches the calling assembly and mscorlib, and returns null when
            // nothing matches.
            Type t = def == null || string.IsNullOrEmpty(def.ClassName) ? null : Type.GetType("ObnoVo." + def.ClassName);
            // With no def, no ClassName or no matching type, a plain MagicBase stands in.
            MagicBase m = t == null ? new MagicBase() : Activator.CreateInstance(t) as MagicBase;
            // The requested name is passed under the key "magic" even when no def matched it.
            m.Set("magic", name);
            return m;
        }

        public MagicBase GetMagicClass(string name)
        {
            MagicBase m;
            // Caches one object per name, so every caller gets the same instance; names with no
            // def are cached as well, as plain MagicBase.
            if (!m_mapMagicClass.TryGetValue(name, out m))
            {
                m = NewMagicClass(name);
                m_mapMagicClass[name] = m;
            }
            return m;
        }

        /// <summary>
        /// 施法完成后双方得到神通定义的心情
        /// </summary>
        public void AddMagicMood(MagicDef magic, Npc target, Npc npc)
        {
            if (magic == null)
                return;
            // Each side gets a mood only if the def names one for it and that Npc is given; the
            // magic's display name goes along with the mood.
            if (!string.IsNullOrEmpty(magic.TargetMood) && target != null)
                target.AddMood(magic.TargetMood, magic.DisplayName);
            if (!string.IsNullOrEmpty(magic.Mood) && npc != null)
                npc.AddMood(magic.Mood, magic.DisplayName);
        }

        public DanFormulaDef GetDanFormulaDef(string name)
        {
            DanFormulaDef def = null;
            if (!string.IsNullOrEmpty(name))
                DanFormulaDefs.TryGetValue(name, out def);
            return def;
        }

        public SpellDef GetSpellDef(string name)
        {
            SpellDef def = null;
            if (!string.IsNullOrEmpty(name))
                m_mapSpellDefs.TryGetValue(name, out def);
            return def;
        }

        public Texture2D GetSpellSimple(string name)
        {
            SpellDef def = GetSpellDef(name);
            // Template is a Resources path; the result is null when the spell or its template is
            // missing.
            if (def == null || string.IsNullOrEmpty(def.Template))
                return null;
            return Resources.Load<Texture2D>(def.Template);
        }

        public string RandomSpellName()
        {
            if (m_mapSpellDefs.Count == 0)
                return null;
            // The keys are copied so that one can be picked by index.
            List<string> names = new List<string>(m_mapSpellDefs.Keys);
            return names[World.RandomRange(0, names.Count)];
        }

        /// <summary>
        /// 画成一张符：name为空时随机符咒，p为画工(0-1)，rate大于0时直接作为品阶
        /// </summary>
        public ItemThing RandomSpellItem(string itemname, string name, float p, int minrate = -1, int maxrate = -1, bool notemp = false, int rate = 0)
        {
            // An empty name picks a random spell; with no spells loaded, name stays null and the
            // def lookup below returns null.
            if (string.IsNullOrEmpty(name))
                name = RandomSpellName();
            SpellDef def = GetSpellDef(name);
            if (def == null)
                return null;
            // itemname is the paper the charm is drawn on; the charm is the spell's item
            ItemThing item = ThingMgr.Instance.AddItemThing(0, def.Item, World.Instance.map);
            if (item == null)
                return null;
            // A positive rate is used as given; otherwise the rank is derived from p.
            if (rate <= 0)
            {
                // A p above 1 means a random quality; otherwise p is clamped to 0..1.
                float q = Mathf.Clamp01(p > 1 ? World.RandomRange(0f, 1f) : p);
                // notemp halves the quality, so the rank leans toward min.
                if (notemp)
                    q *= 0.5f;
                int min = minrate < 0 ? 1 : minrate;
                int max = maxrate < 0 ? 12 : maxrate;
                // The quality is lerped between min and max and then rounded. With the default
                // 1..12, p 0.3 gives 1+11*0.3=4.3, so rank 4; with notemp, q is 0.15, which gives
                // 2.65, so rank 3.
                rate = Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(min, max, q)), min, max);
            }
            item.Rate = rate;
            item.SetName(def.DisplayName);
            return item;
        }
    }
}
