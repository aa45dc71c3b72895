/*
 * Loads modifier defs from Settings/Modifier XML files on first access, resolves a def's
 * inheritance when it is requested, and creates and tracks live modifiers by integer ID.
 * CreateModifier hands out increasing IDs, Register, used after loading, raises the counter so
 * later IDs do not collide, and FindByID looks them up.
 */
using System;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// modifier定义(Settings/Modifier)与所有生效中的modifier的ID表
    /// </summary>
    public class ModifierMgr
    {
        private static ModifierMgr s_Instance;

        public static ModifierMgr Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new ModifierMgr();
                    s_Instance.Init();
                }
                return s_Instance;
            }
        }

        private Dictionary<string, ModifierDef> m_mapDefs = new Dictionary<string, ModifierDef>();
        private Dictionary<int, ModifierBase> m_mapModifiers = new Dictionary<int, ModifierBase>();
        private int MID = 0;

        private void Init()
        {
            ModsMgr.Instance.LoadXmlDefs<ModifierDefs>("Settings/Modifier", (defs, flag) =>
            {
                foreach (ModifierDef def in defs.Defs)
                {
                    // A later def with the same Name replaces an earlier one.
                    m_mapDefs[def.Name] = def;
                }
            }, "*.xml");
            ModsMgr.Instance.DoXmlDefsLanguage<ModifierDef>("Settings/Modifier", m_mapDefs);
            KLog.Dbg("Load Modifier Count:" + m_mapDefs.Count);
        }

        public ModifierDef GetDef(string name)
        {
            ModifierDef def;
            if (!m_mapDefs.TryGetValue(name, out def))
            {
                // An unknown name logs a warning and gives null.
                KLog.Warn("CantFind Modifier :" + name);
                return null;
            }
            if (!def._Init)
            {
                // Parents are resolved by recursion, so a whole chain is inherited down from its
                // root; a def without Parent inherits from ModifierDef._Base.
                ModifierDef parent = ModifierDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetDef(def.Parent);
                }
                def = GameUlt.InheritClass(def, parent) as ModifierDef;
                def._Init = true;
            }
            return def;
        }

        /// <summary>
        /// 特性、经历里内嵌的modifier定义，第一次用时从_Base继承并以主人的名字命名
        /// </summary>
        public ModifierDef GetInlineDef(ModifierDef def, string name)
        {
            if (!def._Init)
            {
                ModifierDef parent = string.IsNullOrEmpty(def.Parent) ? ModifierDef._Base : GetDef(def.Parent);
                def = GameUlt.InheritClass(def, parent) as ModifierDef;
                def._Init = true;
            }
            // An inline def without a Name takes the owner's name.
            if (string.IsNullOrEmpty(def.Name))
                def.Name = name;
            return def;
        }

        /// <summary>
        /// 按def的ClassName建出modifier
        /// </summary>
        public ModifierBase CreateModifier(ModifierDef def)
        {
            // ClassName picks a type in the ObnoVo.Modifier namespace; an unknown name falls back
            // to Modifier_Normal.
            Type t = Type.GetType("ObnoVo.Modifier." + def.ClassName);
            if (t == null)
            {
                t = typeof(ObnoVo.Modifier.Modifier_Normal);
            }
            ModifierBase m = Activator.CreateInstance(t) as ModifierBase;
            // IDs start at 1, and each new modifier is registered under its ID.
            m.ID = ++MID;
            m_mapModifiers[m.ID] = m;
            return m;
        }

        /// <summary>
        /// 读档后登记，保证新的ID不重复
        /// </summary>
        public void Register(ModifierBase m)
        {
            m_mapModifiers[m.ID] = m;
            // Example: after IDs 5 and 12 are registered in a fresh manager, MID is 12 and the
            // next CreateModifier gives 13.
            if (m.ID > MID)
                MID = m.ID;
        }

        public void Unregister(ModifierBase m)
        {
            m_mapModifiers.Remove(m.ID);
        }

        public ModifierBase FindByID(int id)
        {
            ModifierBase m;
            m_mapModifiers.TryGetValue(id, out m);
            return m;
        }
    }
}
