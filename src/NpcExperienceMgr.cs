/*
 * Loads NPC experience definitions from the XML files under Settings/Npc/Experience into a map
 * keyed by name, and resolves parent inheritance the first time a definition is requested.
 * RandomNpcExperiences spends a point budget on an NPC. It makes one draw from group "G3", then
 * keeps drawing from the whole map until the points run out or no entry passes its filter.
 * DoExperience is static and applies one definition's rewards: it equips rolled items on the NPC,
 * unlocks gongs, and drops items and esoterics at the map's BornCenter.
 */
using System;
using System.Collections.Generic;
using ObnoVo;

public class NpcExperienceMgr
{
    /// <summary>
    /// Filled only by the constructor; GetDef and RandomExperience read it, and a later definition
    /// with the same Name replaces the earlier one.
    /// </summary>
    public Dictionary<string, NpcExperienceDef> m_mapcExperienceDefs = new Dictionary<string, NpcExperienceDef>();

    public NpcExperienceMgr()
    {
        m_mapcExperienceDefs.Clear();
        ModsMgr.Instance.LoadXmlDefs<NpcExperienceDefs>("Settings/Npc/Experience",
            delegate (NpcExperienceDefs races, int flag)
            {
                foreach (var race in races.Defs)
                {
                    // A repeated Name overwrites rather than throwing, so the definition loaded
                    // last wins.
                    if (!m_mapcExperienceDefs.ContainsKey(race.Name))
                    {
                        m_mapcExperienceDefs.Add(race.Name, race);
                    }
                    else
                    {
                        m_mapcExperienceDefs[race.Name] = race;
                    }
                }
            },
            "*.xml");
        // Runs after loading so that the whole merged map is passed to the language pass.
        ModsMgr.Instance.DoXmlDefsLanguage("Settings/Npc/Experience", m_mapcExperienceDefs);
    }

    /// <summary>
    /// 获取一个NpcExperienceDef的定义
    /// </summary>
    public NpcExperienceDef GetDef(string name)
    {
        // An unknown name is logged and yields null instead of throwing, so callers must handle
        // null.
        if (!m_mapcExperienceDefs.ContainsKey(name))
        {
            KLog.Err("cant find NpcExperienceDef:{0}", name);
            return null;
        }
        NpcExperienceDef ndef = m_mapcExperienceDefs[name];
        // Inheritance is merged once. The parent is fetched through GetDef, which resolves a whole
        // chain recursively; with no Parent the shared _Base is used. The object returned by
        // InheritClass is the one flagged and returned.
        if (!ndef._Init)
        {
            NpcExperienceDef dfParent = NpcExperienceDef._Base;
            if (!string.IsNullOrEmpty(ndef.Parent))
            {
                dfParent = GetDef(ndef.Parent);
            }
            ndef = ObnoVo.GameUlt.InheritClass(ndef, dfParent);
            ndef._Init = true;
        }
        return ndef;
    }

    /// <summary>
    /// Example: with point 10, a G3 draw costing 4 leaves 6, then draws costing 3 and 3 bring it to
    /// 0 and the loop stops. An experience with a negative Point raises the budget; vip excludes
    /// those from the G3 draw only.
    /// </summary>
    public void RandomNpcExperiences(Npc npc, int point, bool vip = false)
    {
        NpcExperienceDef exp = RandomExperience(delegate (NpcExperienceDef def)
        {
            if (def.Point > point)
                return false;
            if (vip)
            {
                if (def.Point < 0)
                    return false;
            }
            return true;
        }, "G3");
        // The G3 pick is skipped, and the full budget kept, when the NPC cannot take it.
        if (exp != null && npc.PropertyMgr.CheckExperienceVaild(exp.Name))
        {
            npc.PropertyMgr.AddExperience(exp.Name);
            point -= exp.Point;
        }
        // Each pass rebuilds its filter against the current remaining point: it rejects entries
        // that cost too much, are hidden, are already owned or fail the validity check. The loop
        // ends when the budget reaches 0 or below, or when nothing qualifies.
        while (point > 0)
        {
            exp = RandomExperience(delegate (NpcExperienceDef def)
            {
                if (def.Point > point || def.Hide > 0)
                    return false;
                if (npc.PropertyMgr.ExperienceList.Contains(def))
                    return false;
                if (!npc.PropertyMgr.CheckExperienceVaild(def.Name))
                    return false;
                return true;
            });
            if (exp == null)
                break;
            npc.PropertyMgr.AddExperience(exp.Name);
            point -= exp.Point;
        }
    }

    private NpcExperienceDef RandomExperience(Func<NpcExperienceDef, bool> Check = null, string group = null)
    {
        // Group mode calls Check without a null test, so a caller that passes a group must also
        // pass Check. Every matching entry is collected and one is chosen uniformly.
        if (!string.IsNullOrEmpty(group))
        {
            List<NpcExperienceDef> list = new List<NpcExperienceDef>();
            foreach (var a in m_mapcExperienceDefs)
            {
                if (a.Value.Group == group && Check(a.Value))
                {
                    list.Add(a.Value);
                }
            }
            if (list.Count == 0)
                return null;
            return list[World.RandomRange(0, list.Count)];
        }
        else
        {
            Dictionary<string, NpcExperienceDef>.Enumerator etor = m_mapcExperienceDefs.GetEnumerator();
            // Picks a random start position among the entries. It then checks at most Count
            // entries, wrapping to the beginning. Example: with 5 entries and a = 4, it tests
            // entries 4, 5, 1, 2, 3 in map order and returns the first that passes.
            int a = World.RandomRange(1, m_mapcExperienceDefs.Count + 1);
            for (int i = 0; i < a; i++)
            {
                etor.MoveNext();
            }
            for (int i = 0; i < m_mapcExperienceDefs.Count; i++)
            {
                KeyValuePair<string, NpcExperienceDef> pair = etor.Current;
                if (Check == null || Check(pair.Value))
                {
                    return pair.Value;
                }
                // When the enumerator runs off the end, a fresh one is created and advanced to the
                // first entry so the scan continues from the start.
                if (!etor.MoveNext())
                {
                    etor = m_mapcExperienceDefs.GetEnumerator();
                    etor.MoveNext();
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Each reward list is optional and skipped when null. Equipment goes onto the NPC, while items
    /// and esoterics are dropped at the map's BornCenter rather than placed in the NPC's bag.
    /// </summary>
    public static void DoExperience(Npc npc, NpcExperienceDef def)
    {
        if (def.Equips != null)
        {
            foreach (var item in def.Equips)
            {
                ItemThing thing = ItemRandomMachine.RandomItem(item.Name, item.Stuff, item.MinRate, item.MaxRate, item.Quality);
                if (thing != null)
                {
                    npc.EquipItem(thing);
                }
            }
        }
        if (def.Items != null)
        {
            foreach (var item in def.Items)
            {
                int count = item.Count;
                string name = item.Name;
                // A count of zero or less means one full stack, taken from the item definition's
                // MaxStack.
                if (count <= 0)
                {
                    count = ThingMgr.Instance.GetDef(g_emThingType.Item, name).MaxStack;
                }
                World.Instance.map.DropItems(name, item.Stuff, count, World.Instance.map.BornCenter, true, true, 0, item.Quality);
            }
        }
        if (def.Gongs != null)
        {
            foreach (var gong in def.Gongs)
            {
                SchoolMgr.Instance.UnLockGong(gong, false);
            }
        }
        if (def.Esoterics != null)
        {
            foreach (var eso in def.Esoterics)
            {
                ItemThing thing = ThingMgr.Instance.AddSysEsotericaItem(0, eso, World.Instance.map);
                if (thing != null)
                {
                    World.Instance.map.DropItem(thing, World.Instance.map.BornCenter);
                }
            }
        }
    }
}
