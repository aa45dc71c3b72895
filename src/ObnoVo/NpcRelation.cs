/*
 * Tracks one NPC's social ties: named relationships to other NPCs, stacks of favour modifiers that
 * add up to a favour score per NPC, and a cache of relatives' names, some of which are bound to no
 * live NPC. Changes to relationships spread through the links in relation definitions and are
 * mirrored into the other NPC's own NpcRelation, so many methods call into the partner's instance.
 * InteractiveToNpc rolls weighted tables to pick a social act, applies moods, favour and skill
 * experience to both sides, and may start a fight, a talk job or a crush. Step ages the favour
 * modifiers of player NPCs and folds them into the score. GetSaveData and AfterLoad turn NPC
 * references into IDs and back, and AfterLoad drops any ID that ThingMgr cannot find at that
 * point.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    public class NpcRelation
    {
        /// <summary>
        /// Relation name to the NPCs this NPC holds in that relation. It must stay in step with
        /// m_mapRelationShipByNpc, which is the same data indexed the other way. AddRelationShip
        /// and RemoveRelationShip update both maps.
        /// </summary>
        public Dictionary<string, List<Npc>> m_mapRelationShips = new Dictionary<string, List<Npc>>();
        /// <summary>
        /// Reverse index: for each NPC, the relation names this NPC holds toward it.
        /// GetRelationShip and GetMaxRelationLevel read this map rather than scanning
        /// m_mapRelationShips.
        /// </summary>
        private Dictionary<Npc, List<string>> m_mapRelationShipByNpc = new Dictionary<Npc, List<string>>();
        /// <summary>
        /// Favour name to the other NPCs that hold a favour of that name toward this NPC. It is
        /// only filled for favour defs with RecordBeFavour &gt; 0. The entry is added when the
        /// other side's first label of that name appears and removed when its last label goes.
        /// </summary>
        private Dictionary<string, List<Npc>> m_mapBeFavour = new Dictionary<string, List<Npc>>();
        /// <summary>
        /// Per-NPC interaction state keyed by NPC ID: the cached compatibility K from GetRelationK
        /// and the earliest time of the next social act.
        /// </summary>
        private Dictionary<int, NpcInteractiveData> NpcInteractiveList = new Dictionary<int, NpcInteractiveData>();
        /// <summary>
        /// Favour record toward each other NPC, keyed by NPC ID. Each record holds the stacked
        /// favour labels and the values Step derives from them.
        /// </summary>
        public Dictionary<int, NpcRelationData> m_mapRelations = new Dictionary<int, NpcRelationData>();

        /// <summary>
        /// Names of relatives. An entry may describe an invented relative (ID 0, Seed 0) or be
        /// bound to a real NPC by AddRelationShip. GetRandomRelationName picks from this list.
        /// </summary>
        public List<NpcRelationCache> m_mapNameCache = new List<NpcRelationCache>();

        NpcPropertyMgr Mgr;


        /// <summary>
        /// The owner NPC is reached through mgr.me. Every relation here is seen from that NPC.
        /// </summary>
        public NpcRelation(NpcPropertyMgr mgr)
        {
            Mgr = mgr;
        }

        /// <summary>
        /// The interaction, relation and cache collections are put into the save object as the same
        /// instances, not copies. Relationship and BeFavour lists are stored as NPC IDs, and only
        /// for Wisdom-race owners.
        /// </summary>
        public void GetSaveData(ObnoVo.SaveLoad.SL_NpcPropertyMgr data)
        {
            var rdata = new ObnoVo.SaveLoad.SL_NpcRelatiomData();
            data.RelationData = rdata;
            rdata.Interactive = this.NpcInteractiveList;

            rdata.Relation = this.m_mapRelations;

            rdata.Cache = this.m_mapNameCache;

            // Owners outside the Wisdom race save no relationship or BeFavour IDs. AddRelationShip
            // never records relationships for them either.
            if (this.Mgr.me.Race.RaceType != g_emNpcRaceType.Wisdom) return;

            foreach (var it in this.m_mapRelationShips)
            {
                rdata.Ships[it.Key] = new List<int>();
                foreach (var item in it.Value)
                {
                    // Invalid NPCs and NPCs outside the Wisdom race are left out. Their IDs would
                    // not resolve to usable NPCs in AfterLoad.
                    if (item.IsValid && item.Race.RaceType == g_emNpcRaceType.Wisdom)
                    {
                        rdata.Ships[it.Key].Add(item.ID);
                    }
                }
                
            }

            foreach (var it in this.m_mapBeFavour)
            {
                rdata.BeFavour[it.Key] = new List<int>();
                foreach (var item in it.Value)
                {
                    if (item.IsValid && item.Race.RaceType == g_emNpcRaceType.Wisdom)
                    {
                        rdata.BeFavour[it.Key].Add(item.ID);
                    }                   
                }
            }
        }

        /// <summary>
        /// Wipes this NPC's favour and relationships. It then asks every other active player NPC to
        /// forget this NPC through CleanNpcMask, so that no other side keeps a one-way link to it.
        /// </summary>
        public void Reborn()
        {
            RemoveAllFavour();
            RemoveAllRelationShip();
            var npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            if (npcs != null)
            {
                foreach (var it in npcs)
                {
                    if(it != Mgr.me)
                        it.PropertyMgr.RelationData.CleanNpcMask(Mgr.me);
                }
            }
        }

        /// <summary>
        /// Fills the name cache with invented relatives for a Wisdom-race NPC. Each relation def
        /// with InCache &gt; 0 is tried once, if the owner has reached AgeMin. InCache serves both
        /// as the chance of the roll and, rounded up, as the cap on how many entries are made. For
        /// example, InCache 0.5 gives a 50% chance and a loop bound drawn from RandomRange(1, 2).
        /// With clear false, the new entries are appended to the existing ones.
        /// </summary>
        public void InitCache(bool clear = true)
        {
            if (this.Mgr.me.Race.RaceType != g_emNpcRaceType.Wisdom) return;
            if (clear) this.m_mapNameCache.Clear();
            float age = this.Mgr.Age;
            bool bSpouse = false;
            foreach (var it in NpcMgr.Instance.m_mapRelationDefs)
            {
                NpcRelationDef def = NpcMgr.Instance.GetRelationDef(it.Key);
                if (def.InCache <= 0f) continue;
                if (age < def.AgeMin) continue;
                if (!World.RandomRate(def.InCache)) continue;
                // From here on the opposite def is used, so the entry records the relation from
                // the relative's side.
                if (!string.IsNullOrEmpty(def.Opposite)) def = NpcMgr.Instance.GetRelationDef(def.Opposite);
                if (NpcRandomMechine.CheckFeatureRelation(this.Mgr.me, def.Name)) continue;
                if (def.Name == "Spouse") bSpouse = true;
                // bSpouse only becomes true once a Spouse def has been met earlier in the loop.
                // Whether a Child entry can appear therefore depends on the order of
                // m_mapRelationDefs.
                if (!bSpouse && def.Name == "Child") continue;//配偶先生成
                // Owners with a positive Reaincarnate count get no invented parents.
                if (this.Mgr.me.Reaincarnate > 0 && def.Name == "Parent") continue;
                
                // Parents always come as a pair. The father takes the owner's own prefix name, and
                // the mother takes a random female prefix.
                if (def.Name == "Parent")
                {
                    string sName = NpcMgr.Instance.GetRandomSuffixName(this.Mgr.me.RaceDefName, g_emNpcSex.Male);
                    string pName = Mgr.me.PropertyMgr.PrefixName;
                    this.m_mapNameCache.Add(new NpcRelationCache() { R = def.Name, PName = pName, SName = sName, Sex = g_emNpcSex.Male });

                    sName = NpcMgr.Instance.GetRandomSuffixName(Mgr.me.RaceDefName, g_emNpcSex.Female);
                    pName = NpcMgr.Instance.GetRandomPrefixName(Mgr.me.RaceDefName, g_emNpcSex.Female);
                    this.m_mapNameCache.Add(new NpcRelationCache() { R = def.Name, PName = pName, SName = sName, Sex = g_emNpcSex.Female });

                }
                else
                {
                    // The loop bound is drawn again from World.RandomRange on every pass, not
                    // fixed before the loop starts.
                    for (int i = 0; i < World.RandomRange(1, Mathf.CeilToInt(def.InCache) + 1); i++)
                    {
                        g_emNpcSex psex = g_emNpcSex.None;
                        // A def with OppositeSex > 0 takes the sex opposite to the owner's.
                        // Otherwise the sex is drawn at random from the two values after None.
                        if (def.OppositeSex > 0)
                        {
                            psex = Mgr.me.Sex == g_emNpcSex.Male ? g_emNpcSex.Female : g_emNpcSex.Male;
                        }
                        if (psex == g_emNpcSex.None) psex = (g_emNpcSex)World.RandomRange(1, 3);

                        string sName = NpcMgr.Instance.GetRandomSuffixName(Mgr.me.RaceDefName, psex);
                        string pName = NpcMgr.Instance.GetRandomPrefixName(Mgr.me.RaceDefName, psex);
                        // Children take the family prefix. A male owner passes on his own prefix.
                        // A female owner uses the prefix of an already cached Spouse entry, and
                        // keeps the random prefix if there is none.
                        if (def.Name == "Child")
                        {
                            if (Mgr.me.Sex == g_emNpcSex.Male)
                            {
                                pName = Mgr.me.PropertyMgr.PrefixName;
                            }
                            else
                            {                                
                                //生成用生成的妻子姓氏
                                NpcRelationCache cache = this.m_mapNameCache.Find(delegate (NpcRelationCache c) { return c.R == "Spouse"; });
                                if (cache != null)
                                {
                                    pName = cache.PName;
                                }
                            }
                        }
                        else if (World.RandomRate(def.ChangeName))
                        {
                            pName = Mgr.me.PropertyMgr.PrefixName;
                        }

                        // Y is only ever 0 or 1 here. Through GetRandomRelationName it picks the
                        // younger or older form of the relation title.
                        int young = 0;
                        //生成 小声，小小声的
                        if (def.AgeOffsetMin < 0)
                        {
                            young = World.RandomRange(0, 2);
                        }

                        this.m_mapNameCache.Add(new NpcRelationCache() { R = def.Name, PName = pName, SName = sName, Sex = psex, Y = young });
                    }
                }
               
            }
        }

        /// <summary>
        /// Resets both Step timers to the current world time, so Step waits at least one second
        /// after a load. For Wisdom-race owners it rebuilds the NPC lists from the saved IDs and
        /// skips IDs that no longer resolve. It then adopts the saved interaction, relation and
        /// cache collections as they are. The null guard for the name cache is only reached for
        /// Wisdom-race owners.
        /// </summary>
        public void AfterLoad(ObnoVo.SaveLoad.SL_NpcPropertyMgr data)
        {
            lastupdate = World.Instance.TolSecond;
            lastrealupdate = lastupdate;
            if (this.Mgr.me.Race.RaceType != g_emNpcRaceType.Wisdom) return;
            var rdata = data.RelationData;
            if (rdata != null)
            {
                foreach (var it in rdata.Ships)
                {
                    // m_mapRelationShipByNpc is rebuilt alongside each list here, so the two maps
                    // agree after loading.
                    m_mapRelationShips[it.Key] = new List<Npc>();
                    foreach (var item in it.Value)
                    {
                        var npc = ThingMgr.Instance.FindThingByID(item) as Npc;
                        if (npc == null) continue;
                        m_mapRelationShips[it.Key].Add(npc);
                        if (!m_mapRelationShipByNpc.ContainsKey(npc))
                        {
                            m_mapRelationShipByNpc[npc] = new List<string>();
                        }
                        m_mapRelationShipByNpc[npc].Add(it.Key);
                    }
                }

                foreach (var it in rdata.BeFavour)
                {
                    m_mapBeFavour[it.Key] = new List<Npc>();
                    foreach (var item in it.Value)
                    {
                        var npc = ThingMgr.Instance.FindThingByID(item) as Npc;
                        if (npc == null) continue;
                        m_mapBeFavour[it.Key].Add(npc);
                    }
                }

                // These assignments replace the live collections with the loaded ones. Any data
                // set up before AfterLoad is discarded.
                this.NpcInteractiveList = rdata.Interactive;
                this.m_mapRelations = rdata.Relation;
                this.m_mapNameCache = rdata.Cache;
            }
            if (this.m_mapNameCache == null) this.m_mapNameCache = new List<NpcRelationCache>();
        }

        /// <summary>
        /// Clears the favour records and the BeFavour index on this side only. The entries that
        /// other NPCs keep about this one are left alone.
        /// </summary>
        public void RemoveAllFavour()
        {
            m_mapRelations.Clear();
            m_mapBeFavour.Clear();
        }

        public void RemoveAllRelationShip()
        {
            m_mapRelationShips.Clear();
            m_mapRelationShipByNpc.Clear();
        }

        /// <summary>
        /// Removes npc from every relation list and from the reverse index. Favour, name-cache
        /// entries and link-derived relations are not touched.
        /// </summary>
        public void RemoveNpcRelationShip(Npc npc)
        {
            foreach (var it in this.m_mapRelationShips)
            {
                it.Value.Remove(npc);
            }

            m_mapRelationShipByNpc.Remove(npc);
        }

        /// <summary>
        /// Drops the favour record toward npc and removes npc from every BeFavour list of this NPC.
        /// </summary>
        public void RemoveNpcFavour(Npc npc)
        {
            m_mapRelations.Remove(npc.ID);
            foreach (var it in this.m_mapBeFavour)
            {
                it.Value.Remove(npc);
            }
        }

        /// <summary>
        /// "SELF" returns a new one-item list holding the owner. Other names return the live
        /// internal list, so a caller that changes it changes the relationship state. A name with
        /// no entry returns null.
        /// </summary>
        public List<Npc> GetRelationShipNpcs(string r)
        {
            if (r == "SELF")
            {
                List<Npc> lst2 = new List<Npc>();
                lst2.Add(Mgr.me);
                return lst2;
            }
            List<Npc> lst = null;
            this.m_mapRelationShips.TryGetValue(r, out lst);

            return lst;
        }

        /// <summary>
        /// Returns the strongest level among the relations held toward target, compared by the
        /// enum's order. relationname is the first relation name that reached that level. If no
        /// relation matches a known name, an NPC in the same Camp counts as School. target must not
        /// be null: Camp is read from it when no level is found.
        /// </summary>
        public g_emRelationLevel GetMaxRelationLevel(Npc target, out string relationname)
        {
            relationname = null;
            List<string> list = this.GetRelationShip(target);
            // No relationship entry at all returns None at once, even for an NPC in the same Camp.
            // An entry whose names match no case instead falls through to the Camp check below.
            if (list == null)
            {
                return g_emRelationLevel.None;
            }
            g_emRelationLevel result = g_emRelationLevel.None;
            foreach (string current in list)
            {
                if (current != null)
                {
                    switch (current)
                    {
                        case "Spouse":
                        case "Lover":
                            if (result < g_emRelationLevel.Lover)
                            {
                                result = g_emRelationLevel.Lover;
                                relationname = current;
                            }
                            break;
                        case "Fancy":
                            if (result < g_emRelationLevel.Fancy)
                            {
                                result = g_emRelationLevel.Fancy;
                                relationname = current;
                            }
                            break;
                        case "Child":
                        case "Brother":
                        case "Parent":
                            if (result < g_emRelationLevel.Family1)
                            {
                                result = g_emRelationLevel.Family1;
                                relationname = current;
                            }
                            break;
                        case "GodChild":
                        case "GodParent":
                        case "BiaoBrother":
                            if (result < g_emRelationLevel.Family2)
                            {
                                result = g_emRelationLevel.Family2;
                                relationname = current;
                            }
                            break;
                        case "Friend":
                            if (result < g_emRelationLevel.Friend)
                            {
                                result = g_emRelationLevel.Friend;
                                relationname = current;
                            }
                            break;
                        case "PracticeMaster":
                        case "PracticeChild":
                        case "PracticeMasterMaster":
                        case "PracticeBrother":
                            if (result < g_emRelationLevel.Practice1)
                            {
                                result = g_emRelationLevel.Practice1;
                                relationname = current;
                            }
                            break;
                        case "PracticeChildChild":
                        case "PracticeOtherMaster":
                        case "PracticeOtherChild":
                        case "PracticeOtherMasterMaster":
                        case "PracticeOtherChildChild":
                            if (result < g_emRelationLevel.Practice2)
                            {
                                result = g_emRelationLevel.Practice2;
                                relationname = current;
                            }
                            break;
                        case "PersonalEnemy":
                            if (result < g_emRelationLevel.Enemy)
                            {
                                result = g_emRelationLevel.Enemy;
                                relationname = current;
                            }
                            break;
                    }
                }
            }
            if (result == g_emRelationLevel.None)
            {
                if (target.Camp == this.Mgr.me.Camp)
                {
                    result = g_emRelationLevel.School;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks the list from GetRelationShipNpcs, so "SELF" is true only for the owner.
        /// </summary>
        public bool IsRelationShipWith(string r, Npc npc)
        {
            List<Npc> lst = GetRelationShipNpcs(r);
            if (lst == null) return false;
            return lst.Contains(npc);
        }

        /// <summary>
        /// Returns a compatibility K in [0, 1] and caches it per NPC ID, so later changes to skills
        /// or features do not change it. It starts as the mean of both SocialInclination values. It
        /// gains 0.1 for each skill type both NPCs love equally with Love &gt; 0, and 0.1 for each
        /// feature they share. It loses 0.2 for each of the owner's Opposition features the other
        /// NPC has, and gains 0.2 for each Close feature. For example, inclinations 0.4 and 0.6
        /// give 0.5, one shared skill love gives 0.6, one opposition gives 0.4.
        /// </summary>
        public float GetRelationK(Npc him)
        {
            NpcInteractiveData data;
            if (!NpcInteractiveList.TryGetValue(him.ID, out data))
            {
                data = new NpcInteractiveData() { K = (Mgr.GetProperty("SocialInclination") + him.GetProperty("SocialInclination")) / 2f};

                // The loop walks the skill enum from Fight through Entertain inclusive, so it
                // relies on those members being contiguous.
                for (g_emNpcSkillType st = g_emNpcSkillType.Fight; st <= g_emNpcSkillType.Entertain; st++)
                {
                    var me = Mgr.me.PropertyMgr.SkillData.GetSkill(st);
                    var he = him.PropertyMgr.SkillData.GetSkill(st);
                    if (me != null && he != null)
                    {
                        if (me.Love > 0 && me.Love == he.Love)
                        {
                            data.K += 0.1f;
                        }
                    }
                }

                foreach (var def in Mgr.me.PropertyMgr.FeatureList)
                {
                    if (him.PropertyMgr.FeatureList.Contains(def))
                    {
                        data.K += 0.1f;
                    }
                }

                foreach (var def in Mgr.me.PropertyMgr.FeatureList)
                {
                    if (def.Opposition != null)
                    {
                        for (int i = 0; i < def.Opposition.Count; i++)
                        {
                            var fdef = NpcMgr.Instance.FeatureMgr.GetDef(def.Opposition[i]);
                            if (him.PropertyMgr.FeatureList.Contains(fdef))
                            {
                                data.K -= 0.2f;
                            }
                        }
                    }
                    if (def.Close != null)
                    {
                        for (int i = 0; i < def.Close.Count; i++)
                        {
                            var fdef = NpcMgr.Instance.FeatureMgr.GetDef(def.Close[i]);
                            if (him.PropertyMgr.FeatureList.Contains(fdef))
                            {
                                data.K += 0.2f;
                            }
                        }
                    }
                }

                // The clamp runs after all the adjustments, so intermediate values outside [0, 1]
                // are allowed.
                data.K = Mathf.Clamp(data.K, 0f, 1f);

                NpcInteractiveList[him.ID] = data;
            }
            return data.K;
        }

        /// <summary>
        /// Only an entry whose relation, prefix and suffix all match is removed, and only the first
        /// such match.
        /// </summary>
        public void RemoveNameCacheData(string name, string pname, string sname)
        {
            var cache = m_mapNameCache.Find(delegate (NpcRelationCache data) { return data.R == name && data.PName == pname && data.SName == sname; });
            if (cache != null)
            {
                m_mapNameCache.Remove(cache);
            }
        }

        /// <summary>
        /// Updates the first entry that matches sex and relation name, or adds a new one. With free
        /// true, only entries still unbound (Seed 0) can match, so an entry already tied to a real
        /// NPC is never overwritten. A young value of true is stored as Y = 1.
        /// </summary>
        public void AddOrEditorNameCacheData(g_emNpcSex sex, string name, string pname, string sname, int seed = 0, int id = 0, bool young = false, bool free = false)
        {
            var cache = GetNameCacheData(sex, name, free);
            if (cache == null)
            {
                this.m_mapNameCache.Add(new NpcRelationCache() { Sex = sex, R = name, PName = pname, SName = sname, ID = id, Seed = seed, Y = young == true ? 1 : 0});
            }
            else
            {
                cache.PName = pname;
                cache.SName = sname;
                cache.ID = id;
                cache.Seed = seed;
                cache.Y = young == true ? 1 : 0;
            }
        }

        public NpcRelationCache GetNameCacheData(g_emNpcSex sex, string name, bool free = false)
        {
            // Sex None matches any sex, and free restricts the match to entries with Seed 0.
            // List.Find returns the first match in cache order, or null.
            return this.m_mapNameCache.Find(delegate (NpcRelationCache data) { return (sex == g_emNpcSex.None || data.Sex == sex) && data.R == name && (!free || data.Seed == 0); });
        }

        /// <summary>
        /// After the owner's prefix changes, copies it to the cached father and, for a male owner,
        /// to the first cached son and daughter. Only the first entry of each kind is updated.
        /// </summary>
        public void ChangePName()
        {
            NpcRelationCache cache = GetNameCacheData(g_emNpcSex.Male, "Parent");
            if (cache != null)
            {
                cache.PName = Mgr.PrefixName;
            }
            if (Mgr.me.Sex == g_emNpcSex.Male)
            {
                cache = GetNameCacheData(g_emNpcSex.Female, "Child");
                if (cache != null)
                {
                    cache.PName = Mgr.PrefixName;
                }

                cache = GetNameCacheData(g_emNpcSex.Male, "Child");
                if (cache != null)
                {
                    cache.PName = Mgr.PrefixName;
                }
            }      
        }

        /// <summary>
        /// Adds npc under relation name. Self, "SELF", empty names and pairs where either NPC is
        /// not of the Wisdom race are ignored. The list is keyed by def.Name, while the reverse
        /// index and the name cache use name as passed. The method returns early when npc is
        /// already in the list. Because npc is added before the links are followed, the recursive
        /// calls through the links stop once they come back to the same pair.
        /// </summary>
        public void AddRelationShip(Npc npc, string name)
        {
            if (npc == Mgr.me || name == "SELF" || Mgr.me.Race.RaceType != g_emNpcRaceType.Wisdom || string.IsNullOrEmpty(name)) return;
            if (npc.Race.RaceType != g_emNpcRaceType.Wisdom) return;

            NpcRelationDef def = NpcMgr.Instance.GetRelationDef(name);
            List<Npc> lst = null;
            if (!this.m_mapRelationShips.TryGetValue(def.Name, out lst))
            {
                lst = new List<Npc>();
                this.m_mapRelationShips[def.Name] = lst;
            }
            if (lst.Contains(npc)) return;

            // For SexOnly relations, a cache slot of this sex that is already bound (Seed != 0)
            // blocks a second NPC in that relation.
            if (def.SingleType == NpcRelationDef.em_RelationSingleType.SexOnly)
            {
                var cache = GetNameCacheData(npc.Sex, name);
                if (cache != null && cache.Seed != 0)
                {
                    return;
                }
            }

            if (def.Hide <= 0)
            {
                // Passing free true makes the call bind an unbound placeholder of the same sex and
                // relation, or add a new entry. The young flag is true when npc is younger than
                // the owner.
                AddOrEditorNameCacheData(npc.Sex, name, npc.PropertyMgr.PrefixName, npc.PropertyMgr.SuffixName, npc.Seed, npc.ID, npc.Age < Mgr.Age, true);
            }


            // When a parent is added, the new parent gains a spouse-cache entry copied from the
            // owner's cached parent of the other sex. It only happens if the new parent has no
            // spouse entry of that sex yet. The assignment to opposex inside that branch has no
            // later use.
            if (name == "Parent")
            {
                var opposex = GetNameCacheData(npc.Sex == g_emNpcSex.Male ? g_emNpcSex.Female : g_emNpcSex.Male, "Parent");
                if (opposex != null)
                {
                    var val = npc.PropertyMgr.RelationData.GetNameCacheData(npc.Sex == g_emNpcSex.Male ? g_emNpcSex.Female : g_emNpcSex.Male, "Spouse");
                    if (val != null) opposex = val;
                    else npc.PropertyMgr.RelationData.AddOrEditorNameCacheData(npc.Sex == g_emNpcSex.Male ? g_emNpcSex.Female : g_emNpcSex.Male, "Spouse", opposex.PName, opposex.SName, opposex.Seed, opposex.ID);
                }
            }
            if (name == "Lover" || name == "Spouse" || name == "Fancy")
            {
                MakeRivalInLove(npc);
            }

            if (!m_mapRelationShipByNpc.ContainsKey(npc))
            {
                m_mapRelationShipByNpc[npc] = new List<string>();
            }

            this.m_mapRelationShipByNpc[npc].Add(name);
            // A male owner may pass his prefix to npc with the def's ChangeName chance. NPCs with
            // ComeNpc or AtG set keep their name.
            if (def.ChangeName > 0f && World.RandomRate(def.ChangeName) && Mgr.me.Sex == g_emNpcSex.Male && npc.ComeNpc == false && npc.AtG == false)
            {
                npc.PropertyMgr.ChangeName(Mgr.me.PropertyMgr.PrefixName, null);
            }

            lst.Add(npc);
            // The favour label text is the relation title as seen from the owner, so the favour
            // shows which relation caused it.
            if (!string.IsNullOrEmpty(def.Favour))
            {
                AddFavour(npc, def.Favour, def.GetRelationName(Mgr.me, npc));
            }
            // Each link spreads the relation in both directions. Every NPC the owner holds as
            // link.From becomes link.To of npc, and every NPC that npc holds as link.To becomes
            // link.From of the owner. For example, a link with From A and To B makes the owner's
            // A-relatives B-relatives of npc.
            if (def.Links != null)
            {
                for (int i = 0; i < def.Links.Count; i++)
                {
                    var link = def.Links[i];
                    var ships = GetRelationShipNpcs(link.From);
                    if (ships != null)
                    {
                        for (int n = 0; n < ships.Count; n++)
                        {
                            npc.PropertyMgr.RelationData.AddRelationShip(ships[n], link.To);
                        }
                    }
                    ships = npc.PropertyMgr.RelationData.GetRelationShipNpcs(link.To);
                    if (ships != null)
                    {
                        for (int n = 0; n < ships.Count; n++)
                        {
                            AddRelationShip(ships[n], link.From);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every living, valid NPC that him holds under "FancyFlag" gains the owner as
        /// "RivalInlove" on its own side.
        /// </summary>
        void MakeRivalInLove(Npc him)
        {
            var lst = him.PropertyMgr.RelationData.GetRelationShipNpcs("FancyFlag");
            if (lst == null) return;
            foreach (var it in lst)
            {
                if (it.IsValid && !it.IsDeath)
                {
                    it.PropertyMgr.RelationData.AddRelationShip(Mgr.me, "RivalInlove");
                }
            }
        }

        /// <summary>
        /// True only when the relation has an entry with at least one NPC. An empty list left
        /// behind by RemoveRelationShip counts as none.
        /// </summary>
        public bool HasRelationShipNpcs(string r)
        {
            List<Npc> lst;
            return m_mapRelationShips.TryGetValue(r, out lst) && lst != null && lst.Count > 0;
        }

        /// <summary>
        /// Returns the live list of relation names toward npc, or null if there was never one.
        /// </summary>
        public List<string> GetRelationShip(Npc npc)
        {
            List<string> list = null;
            this.m_mapRelationShipByNpc.TryGetValue(npc, out list);
            return list;
        }

        public void FailinLove(Npc target)
        {
            this.AddRelationShip(target, "Fancy");
        }

        /// <summary>
        /// Mirrors AddRelationShip in reverse. It removes one stack of the def's favour, the
        /// matching unbound name-cache entry, the name from the reverse index and npc from the
        /// list. The lookup leaves an empty list under def.Name when none existed. Links with
        /// RemoveWay 0 are skipped. Other links remove the relation forward, and Double also
        /// removes it backward. The recursion ends because npc is no longer in the list when a call
        /// comes back to the same pair.
        /// </summary>
        public void RemoveRelationShip(Npc npc, string name)
        {
            if (npc == Mgr.me || name == "SELF") return;

            NpcRelationDef def = NpcMgr.Instance.GetRelationDef(name);//key用新的，有些关系是包含关系的，当基础关系去掉时，包含关系也去掉了
            List<Npc> lst = null;
            if (!this.m_mapRelationShips.TryGetValue(def.Name, out lst))
            {
                lst = new List<Npc>();
                this.m_mapRelationShips[def.Name] = lst;
            }
            if (!lst.Contains(npc)) return;
            if (!string.IsNullOrEmpty(def.Favour))
            {
                RemoveFavour(npc, def.Favour);
            }

            if (def.Hide <= 0)
            {
                RemoveNameCacheData(name, npc.PropertyMgr.PrefixName, npc.PropertyMgr.SuffixName);
            }

            this.m_mapRelationShipByNpc[npc].Remove(name);
            lst.Remove(npc);           

            if (def.Links != null)
            {
                for (int i = 0; i < def.Links.Count; i++)
                {
                    var link = def.Links[i];
                    if (link.RemoveWay == 0) continue;
                    var ships = GetRelationShipNpcs(link.From);
                    if (ships != null)
                    {
                        for (int n = 0; n < ships.Count; n++)
                        {
                            npc.PropertyMgr.RelationData.RemoveRelationShip(ships[n], link.To);
                        }
                    }
                    if (link.RemoveWay == NpcRelationLinkData.em_RemoveWay.Double)
                    {
                        ships = npc.PropertyMgr.RelationData.GetRelationShipNpcs(link.To);
                        if (ships != null)
                        {
                            for (int n = 0; n < ships.Count; n++)
                            {
                                RemoveRelationShip(ships[n], link.From);
                            }
                        }
                    }
                }
            }
           
        }

        float lastupdate;
        float lastrealupdate;
        /// <summary>
        /// The dt argument is replaced by the world time that actually passed since the last real
        /// update. Only player NPCs are updated. Each run pushes the next one back by one to two
        /// seconds of world time, which spreads updates across frames. Relations whose NPC no
        /// longer exists, or whose record is null, are collected and removed after the loop,
        /// because a dictionary cannot change while it is being enumerated.
        /// </summary>
        public void Step(float dt)
        {
            if (!Mgr.me.IsPlayerThing) return;
            if (World.Instance.TolSecond - lastupdate < 1) return;
            dt = World.Instance.TolSecond - lastrealupdate;
            lastrealupdate = World.Instance.TolSecond;
            lastupdate = World.Instance.TolSecond + World.RandomRange(0f, 1f);
            foreach (var value in m_mapRelations)
            {
                if (ThingMgr.Instance.FindThingByID(value.Key) == null || value.Value == null)
                {
                    lisNpcRemove.Add(value.Key);
                    continue;
                }
                float curvalue = 0f;
                float addvalue = 0f;
                foreach (var it in value.Value.FavourLables)
                {
                    for (int i = 0; i < it.Value.Count; i++)
                    {
                        var v = it.Value[i];
                        if (v == null) continue;
                        v.KeepTime += dt;
                        // Duration is in days of 600 seconds each. For example, Duration 2
                        // expires after a KeepTime of 1200 seconds. Duration 0 means the modifier
                        // never expires.
                        if (v.def.Duration > 0 && v.KeepTime >= v.def.Duration * World.DaySecond)
                        {
                            lisRemove.Add(v);
                            continue;
                        }
                        // GetRealDef is given the current clamped total, so a label's contribution
                        // can depend on how high the favour already is.
                        var curdef = v.def.GetRealDef(value.Value.Value);
                        if (v.def.Duration == 0)
                            curvalue += curdef.Value;
                        else
                            addvalue += curdef.Value;
                    }
                    // lisRemove is a shared buffer. It is only cleared when it holds entries, so
                    // it must be empty again before the next label list is scanned.
                    for (int i = 0; i < lisRemove.Count; i++)
                    {
                        it.Value.Remove(lisRemove[i]);
                    }
                    if (it.Value.Count == 0) //移除好感后要检测是否接那个记录反向好感的好感相匹的
                    {
                        NpcFavourDef d = NpcMgr.Instance.GetFavourDef(it.Key);
                        if (d != null && d.RecordBeFavour > 0)
                        {                            
                            value.Value.npc.Get<Npc>().PropertyMgr.RelationData.RemoveBeFavour(Mgr.me, d.Name);
                        }
                    }
                    if (lisRemove.Count > 0)
                    {
                        EventMgr.Instance.EventTrigger(g_emEvent.ModifierFavour, Mgr.me);
                        lisRemove.Clear();
                    }
                }
                // Labels with Duration 0 add up into AddValue, which counts toward Value directly.
                // The total of timed labels goes into CurValue, which GetCurFavour returns.
                value.Value.AddValue = curvalue;
                value.Value.CurValue = addvalue;
                // The base value drifts by the timed total times 0.0012 times the owner's rate
                // times the elapsed seconds, clamped to [-100, 100]. For example, a timed total of
                // 10, rate 1 and 1 second add 0.012.
                value.Value.BaseValue = Mathf.Clamp(value.Value.BaseValue + addvalue * 0.0012f * Mgr.me.GetProperty("FavourChangeSpeedRate") * dt, -100, 100);
                
            }
            
            if (lisNpcRemove.Count > 0)
            {
                foreach (var id in lisNpcRemove)
                {
                    m_mapRelations.Remove(id);
                }
                lisNpcRemove.Clear();
            }
        }

        /// <summary>
        /// Scratch lists reused by Step, so no new lists are allocated on each tick.
        /// </summary>
        List<NpcRelationData.FavourLable> lisRemove = new List<NpcRelationData.FavourLable>();
        List<int> lisNpcRemove = new List<int>();
        /// <summary>
        /// Returns null for the owner and for NPCs with no favour record. It never creates a
        /// record.
        /// </summary>
        public NpcRelationData GetRelationData(Npc npc)
        {
            if (npc == Mgr.me) return null;
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(npc.ID, out data))
            {
                return null;
            }
            return data;
        }

        /// <summary>
        /// Records that him holds the favour name toward the owner. It is called from him's own
        /// AddFavour, and a repeated call adds nothing.
        /// </summary>
        public void AddBeFavour(Npc him, string name)
        {
            List<Npc> lst;
            if (!m_mapBeFavour.TryGetValue(name, out lst))
            {
                lst = new List<Npc>();
                m_mapBeFavour[name] = lst;
            }
            if (!lst.Contains(him))
            {
                lst.Add(him);
            }
        }

        public void RemoveBeFavour(Npc him, string name)
        {
            List<Npc> lst;
            if (!m_mapBeFavour.TryGetValue(name, out lst))
            {
                return;
            }

            lst.Remove(him);
        }

        /// <summary>
        /// Removes one stack of the named favour, always the oldest label at index 0. When the last
        /// stack goes, him's BeFavour entry for the owner is dropped. The ModifierFavour event
        /// fires after any removal.
        /// </summary>
        public void RemoveFavour(Npc him, string name)
        {
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                return;
            }
            List<NpcRelationData.FavourLable> lables = null;
            if (!data.FavourLables.TryGetValue(name, out lables))
            {
                return;
            }
            if (lables.Count == 0) return;
            lables.RemoveAt(0);
            if (lables.Count == 0)
            {
                NpcFavourDef d = NpcMgr.Instance.GetFavourDef(name);
                if (d.RecordBeFavour > 0)
                {
                    data.npc.Get<Npc>().PropertyMgr.RelationData.RemoveBeFavour(Mgr.me, d.Name);
                }
            }
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierFavour, Mgr.me);
        }

        /// <summary>
        /// Removes one exact label instance, such as one returned earlier by AddFavour. The event
        /// fires whenever the label's list exists, whether or not the label was still in it.
        /// </summary>
        public void RemoveFavour(Npc him, NpcRelationData.FavourLable lable)
        {
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                return;
            }
            List<NpcRelationData.FavourLable> lables = null;
            if (!data.FavourLables.TryGetValue(lable.def.Name, out lables))
            {
                return;
            }

            lables.Remove(lable);
            if (lables.Count == 0)
            {
                NpcFavourDef d = lable.def;
                if (d.RecordBeFavour > 0)
                {
                    data.npc.Get<Npc>().PropertyMgr.RelationData.RemoveBeFavour(Mgr.me, d.Name);
                }
            }
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierFavour, Mgr.me);
        }
        /// <summary>
        /// Maps favour toward him to a level from -2 to 2 by bands. Values from 50 up give 2, from
        /// 20 give 1, from -20 give 0, from -50 give -1, and lower values give -2. So -20 gives 0
        /// and -21 gives -1. The owner's SocialContactLevelAddValue is then added, clamped to [-3,
        /// 3] and truncated toward zero; for example, 1 + 0.7 gives 1.
        /// </summary>
        public int GetSocialContactLevel(Npc him)
        {
            int value = 0;
            float curvalue = 0;
            var data = GetRelationData(him);
            if (data != null) curvalue = data.Value;
            if (curvalue >= 50)
                value = 2;
            else if (curvalue < 50 && curvalue >= 20)
                value = 1;
            else if (curvalue < 20 && curvalue >= -20)
                value = 0;
            else if (curvalue < -20 && curvalue >= -50)
                value = -1;
            else
                value = -2;
            value = (int)Mathf.Clamp(value + Mgr.GetProperty("SocialContactLevelAddValue"), -3, 3);
            return value;
        }

        /// <summary>
        /// Tries one social act with him. With happenlevel 0 the act is gated by the cooldown in
        /// nexttime and uses the row for the current level. A non-zero happenlevel skips the
        /// cooldown and selects its own row. A crush or a lover relation first gets a chance to
        /// pick a special act. Then a normal act is drawn, a fight may follow, both NPCs may start
        /// a JobTalk job, and the owner may fall for him. Any exception is logged instead of being
        /// thrown.
        /// </summary>
        public void InteractiveToNpc(Npc him, int happenlevel = 0)
        {
            try
            {
                if (him == null) return;
                // On the first meeting the record is created with nexttime 0, so this check
                // passes. The InteractiveToNpc(him, kind) call below then only schedules the next
                // act and applies no mood or favour.
                if (happenlevel == 0)
                {
                    NpcInteractiveData data;
                    if (!NpcInteractiveList.TryGetValue(him.ID, out data))
                    {
                        data = new NpcInteractiveData();
                        NpcInteractiveList[him.ID] = data;
                    }
                    if (him.world.TolSecond < data.nexttime) return;
                }

                int level = GetSocialContactLevel(him);
                var relationShips = GetRelationShip(him);
                bool notose = true;
                if (relationShips != null)
                {
                    if (relationShips.Contains("Fancy"))
                    {
                        notose = false;
                        if (LikeInteractive(level, him)) return;
                    }
                    if (relationShips.Contains("Lover") || relationShips.Contains("Spouse"))
                    {
                        notose = false;
                        if (LoverInteractive(level, him)) return;
                    }
                }

                // Roulette selection: the roll from 0 to 100 picks the first entry whose running
                // total reaches it. For example, rates {30, 50, 20} and a roll of 65 give totals
                // 30 and 80, so i is 1 and the kind is 2. If the rates add up to less than the
                // roll, no kind is chosen and nothing happens.
                float[] rates = GameDefine.SocialContactRate[happenlevel == 0 ? level : happenlevel];

                float rand = World.RandomRange(0f, 100f);
                float baseval = 0f;
                g_emNpcInteractiveKind selkind = g_emNpcInteractiveKind.None;
                int i = 0;
                for (; i < rates.Length; i++)
                {
                    baseval += rates[i];
                    if (baseval >= rand)
                    {
                        selkind = (g_emNpcInteractiveKind)(i + 1);
                        break;
                    }
                }


                if (selkind == g_emNpcInteractiveKind.None)
                {
                    return;
                }
               
                InteractiveToNpc(him, selkind);
                him.PropertyMgr.RelationData.InteractiveToNpc(Mgr.me, selkind, null, true);
                // Fight chance is indexed by the same i that chose the act, plus the larger
                // FightingProbabilityAddValue of the two NPCs. Only indexes 5 and 6 carry a base
                // chance, 0.003 and 0.01.
                float[] fightrate = new float[] { 0f, 0f, 0f, 0f, 0f, 0.003f, 0.01f, 0 };
                bool nData = false; 
                if (World.RandomRate(fightrate[i] + Mathf.Max(Mgr.GetProperty("FightingProbabilityAddValue"), him.GetProperty("FightingProbabilityAddValue"))))
                {
                    FightToNpc(him, selkind);
                    him.PropertyMgr.RelationData.FightToNpc(Mgr.me, selkind);
                    nData = true;
                }
                // A talk job starts only when both NPCs are idle or on JobFree and have different
                // keys.
                if (him.JobEngine.CurJob == null || (him.JobEngine.CurJob.jobdef != null && him.JobEngine.CurJob.jobdef.Name == "JobFree"))
                {
                    if (Mgr.me.JobEngine.CurJob == null || (Mgr.me.JobEngine.CurJob.jobdef != null && Mgr.me.JobEngine.CurJob.jobdef.Name == "JobFree"))
                    {
                        if (Mgr.me.Key != him.Key)
                        {
                            Mgr.me.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobTalk", null, him, nData));
                            him.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobTalk", null, Mgr.me, nData));
                        }
                    }
                }
               
                // A crush only forms when neither a Fancy nor a Lover/Spouse relation was present.
                // Same-sex pairs go on in only 1% of rolls, and both NPCs must be at least 14. Any
                // existing relation whose def has FailInLove <= 0 blocks it.
                if ((Mgr.me.Sex == him.Sex && World.RandomRate(0.99f)) || !notose) return;
                if (Mgr.me.Age < 14f || him.Age < 14f) return;
                if (relationShips != null)
                {
                    foreach (var r in relationShips)
                    {
                        NpcRelationDef def = NpcMgr.Instance.GetRelationDef(r);
                        if (def.FailInLove <= 0) return;
                    }

                }
                //告白提高概率
                float failinloveRate = Mathf.Lerp(0f, 0.0005f, (float)level / 3 * 1f) + World.Instance.map.GetWorldProperty(g_emMapProperty.LoveRate);
                failinloveRate += him.PropertyMgr.Charisma * 0.001f;
                if(HasRelationShipNpcs("Fancy") || HasRelationShipNpcs("Spouse") || HasRelationShipNpcs("Lover"))
                {
                    failinloveRate /= 1000f;
                }

                if (World.RandomRate(failinloveRate))
                {
                    AddRelationShip(him, "Fancy");
                    Mgr.me.AddMood("FailInLove", him.GetName());
                    GameWatch.Instance.Achievement.UnLockAchievement(2013);
                    if (MessageMgr.UseOldMessage)
                        MsgMgr.Instance.AddMsg(18, Mgr.me, him.GetName());
                    else
                        MessageMgr.Instance.AddMessage(15, new List<Thing>() { Mgr.me }, him.GetName());
                }
            }
            catch (Exception err)
            {
                KLog.Err(err.ToString());
            }
        }

        /// <summary>
        /// Same roulette as the main path, using the lover table for this level. The chosen index
        /// is offset by 13 into the interaction kinds. Returns false when no kind is drawn, so the
        /// caller goes on to the normal table.
        /// </summary>
        public bool LoverInteractive(int level, Npc him)
        {
            float rand = World.RandomRange(0f, 100f);
            float[] rates = GameDefine.LoverSocialContactRate[level];
            float baseval = 0f;
            g_emNpcInteractiveKind selkind = g_emNpcInteractiveKind.None;
            int i = 0;
            for (; i < rates.Length; i++)
            {
                baseval += rates[i];
                if (baseval >= rand)
                {
                    selkind = (g_emNpcInteractiveKind)(i + 1 + 12);
                    break;
                }
            }


            if (selkind == g_emNpcInteractiveKind.None)
            {
                return false;
            }

            InteractiveToNpc(him, selkind);
            him.PropertyMgr.RelationData.InteractiveToNpc(Mgr.me, selkind, null, true);
            return true;
        }

        /// <summary>
        /// Crush version of the roulette, with kinds offset by 9. A Declaration rolls for success
        /// and updates relations, moods, stories and messages. Any other kind is simply recorded on
        /// both sides.
        /// </summary>
        public bool LikeInteractive(int level, Npc him)
        {
            float rand = World.RandomRange(0f, 100f);
            float[] rates = GameDefine.LikeSocialContactRate[level];
            float baseval = 0f;
            g_emNpcInteractiveKind selkind = g_emNpcInteractiveKind.None;
            int i = 0;
            for (; i < rates.Length; i++)
            {
                baseval += rates[i];
                if (baseval >= rand)
                {
                    selkind = (g_emNpcInteractiveKind)(i + 1 + 8);
                    break;
                }
            }


            if (selkind == g_emNpcInteractiveKind.None)
            {
                return false;
            }

            if (selkind == g_emNpcInteractiveKind.Declaration)
            {
                string msg = string.Empty;
                // The success chance grows with the levels of both sides. For example, levels 3
                // and 3 give 0.1 before LoveRate. It becomes 1 when him already holds a Fancy
                // relation toward the owner, and 0 when CheckFeatureRelation matches "Lover" for
                // either NPC.
                float failinloveRate = Mathf.Lerp(0f, 0.1f, (float)(level + him.PropertyMgr.RelationData.GetSocialContactLevel(Mgr.me)) / 6f) + World.Instance.map.GetWorldProperty(g_emMapProperty.LoveRate);
                var hisShips = him.PropertyMgr.RelationData.GetRelationShip(Mgr.me);
                if (hisShips != null && hisShips.Contains("Fancy")) failinloveRate = 1;
                if (NpcRandomMechine.CheckFeatureRelation(Mgr.me, "Lover") || NpcRandomMechine.CheckFeatureRelation(him, "Lover")) failinloveRate = 0;
                {
                    GameWatch.Instance.Achievement.UnLockAchievement(2014);
                    if (World.RandomRate(failinloveRate))
                    {
                        Mgr.me.AddMood("SocialContact15", him.GetName());
                        him.AddMood("SocialContact15", Mgr.me.GetName());
                        // Fancy is removed on both sides before Lover is added. Lover is only
                        // added on the owner's side; any spread to him happens through the def's
                        // links.
                        this.RemoveRelationShip(him, "Fancy");
                        him.PropertyMgr.RelationData.RemoveRelationShip(Mgr.me, "Fancy");
                        this.AddRelationShip(him, "Lover");
                        NpcMgr.Instance.TriggerNpcStory("Social_DeclarationSucceed", Mgr.me, him); NpcMgr.Instance.TriggerNpcStory("Social_BeDeclarationSucceed", him, Mgr.me);
                        if(MessageMgr.UseOldMessage)
                            MsgMgr.Instance.AddMsg(19, Mgr.me, him.GetName());
                        else
                            MessageMgr.Instance.AddMessage(17, new List<Thing>() { Mgr.me }, him.GetName(), 0);
                        GameWatch.Instance.Achievement.UnLockAchievement(2015);
                        msg = TFMgr.Get("同意");
                    }
                    else
                    {
                        NpcMgr.Instance.TriggerNpcStory("Social_DeclarationFailed", Mgr.me, him); NpcMgr.Instance.TriggerNpcStory("Social_BeDeclarationFailed", him, Mgr.me);
                        GameWatch.Instance.Achievement.UnLockAchievement(2016);
                        if (MessageMgr.UseOldMessage)
                            MsgMgr.Instance.AddMsg(27, Mgr.me, him.GetName());
                        else
                            MessageMgr.Instance.AddMessage(17, new List<Thing>() { Mgr.me }, him.GetName(), 1);
                        Mgr.me.AddMood("SocialContact14", him.GetName());
                        msg = TFMgr.Get("拒绝");
                        // After a refusal, the owner drops the crush with a 20% chance.
                        if (World.RandomRate(0.2f))
                        {
                            this.RemoveRelationShip(him, "Fancy");
                            if (MessageMgr.UseOldMessage)
                                MsgMgr.Instance.AddMsg(52, Mgr.me, him.GetName());
                            else
                                MessageMgr.Instance.AddMessage(16, new List<Thing>() { Mgr.me }, him.GetName());
                        }
                    }
                    InteractiveToNpc(him, selkind, msg);
                    him.PropertyMgr.RelationData.InteractiveToNpc(Mgr.me, g_emNpcInteractiveKind.BeDeclaration, msg, true);
                }
            }
            else
            {
                InteractiveToNpc(him, selkind);
                him.PropertyMgr.RelationData.InteractiveToNpc(Mgr.me, selkind, "1", true);
            }
            return true;
        }

        /// <summary>
        /// Returns null when the cache is empty. Otherwise it joins the relation title, which
        /// depends on sex and on Y marking the younger form, with the cached prefix and suffix.
        /// UnityEngine.Random.Range with int bounds excludes the maximum, so every index is valid.
        /// </summary>
        public string GetRandomRelationName()
        {
            if (this.m_mapNameCache.Count == 0) return null;
            var cache = m_mapNameCache[UnityEngine.Random.Range(0, m_mapNameCache.Count)];
            NpcRelationDef def = NpcMgr.Instance.GetRelationDef(cache.R);
            return def.GetRelationName(Mgr.me, cache.Sex, cache.Y <= 0) + cache.PName + cache.SName;
        }

        /// <summary>
        /// Applies the fight outcome for this side: a story trigger, then a favour and a mood named
        /// after the act that led to the fight. The caller invokes it for both NPCs. It reads the
        /// interaction record with the indexer, so a record for him must already exist, as it does
        /// after InteractiveToNpc.
        /// </summary>
        public void FightToNpc(Npc him, g_emNpcInteractiveKind fromkind)
        {
            NpcInteractiveData data = NpcInteractiveList[him.ID];
            NpcInteractiveData hdata = NpcInteractiveList[him.ID];

            NpcMgr.Instance.TriggerNpcStory("Social_Fight", Mgr.me, him, null, false);

            string favourname = string.Empty;
            string moodname = string.Empty;
            switch (fromkind)
            {
                case g_emNpcInteractiveKind.Talk:
                    favourname = moodname = "AfterTalkFight";
                    break;
                case g_emNpcInteractiveKind.SayHello:
                    favourname = moodname = "SayHiFight";
                    break;
                case g_emNpcInteractiveKind.Quarrel:
                    favourname = moodname = "QuarrelFight";
                    break;
                case g_emNpcInteractiveKind.Neglect:
                    favourname = moodname = "NeglectFight";
                    break;
                case g_emNpcInteractiveKind.Insult:
                    favourname = moodname = "InsultFight";
                    break;
                case g_emNpcInteractiveKind.DeepTalk:
                    favourname = moodname = "DeepTalkFight";
                    break;
            }
            AddFavour(him, favourname);
            this.Mgr.MoodData.AddMood(moodname, him.Name);
        }

        /// <summary>
        /// Records one act toward him. If the cooldown was never set, the first call only sets
        /// nexttime 0 to 100 seconds ahead and returns. Otherwise it sets the next cooldown from K
        /// and applies the act's effects. moodid names a favour added toward him, and moodid2 names
        /// a mood for the owner. The SocialContact experience is always added, and it is 0 for
        /// kinds without an experience property.
        /// </summary>
        public void InteractiveToNpc(Npc him, g_emNpcInteractiveKind kind, string ex = null, bool be = false)
        {
            if(kind == g_emNpcInteractiveKind.None)
            {
                return;
            }
            NpcInteractiveData data;
            if (!NpcInteractiveList.TryGetValue(him.ID, out data))
            {
                data = new NpcInteractiveData();
                NpcInteractiveList[him.ID] = data;
            }
            if(data.nexttime == 0)
            {
                data.nexttime = him.world.TolSecond + World.RandomRange(0, 100);
                return;
            }
            // The cooldown in days is 0.02 + 0.1667 × (1 − K) multiplied by a random 0.5
            // to 1.5, then converted at 600 seconds per day. For example, K 0.5 at a factor of
            // 1 gives about 62 seconds.
            float time = (0.02f + 0.1667f * (1 - GetRelationK(him))) * World.RandomRange(0.5f, 1.5f);
            data.nexttime = him.world.TolSecond + time * World.DaySecond;

            string moodid = string.Empty;
            string moodid2 = string.Empty;
            float expvalue = 0f;
            switch (kind)
            {
                case g_emNpcInteractiveKind.Talk:
                    moodid = moodid2 = "AfterTalk";
                    expvalue = Mgr.GetProperty("WorkKindEXPValue_Talk");
                    break;
                case g_emNpcInteractiveKind.SayHello:
                    moodid = moodid2 = "SayHi";
                    expvalue = Mgr.GetProperty("WorkKindEXPValue_SayHi");
                    break;
                case g_emNpcInteractiveKind.Quarrel:
                    moodid = moodid2 = "Quarrel";
                    break;
                case g_emNpcInteractiveKind.Neglect:
                    moodid = moodid2 = "Neglect";
                    break;
                case g_emNpcInteractiveKind.Insult:
                    moodid = moodid2 = "Insult";
                    break;
                case g_emNpcInteractiveKind.DeepTalk:
                    moodid = moodid2 = "DeepTalk";
                    expvalue = Mgr.GetProperty("WorkKindEXPValue_DeepTalk");
                    break;
                case g_emNpcInteractiveKind.Declaration:
                    expvalue = Mgr.GetProperty("WorkKindEXPValue_Love");
                    break;
                case g_emNpcInteractiveKind.BeDeclaration:
                    moodid = "BeDeclaration";
                    break;
                case g_emNpcInteractiveKind.Amuse:
                    if(be)
                        moodid = "AmuseME";
                    break;
                case g_emNpcInteractiveKind.Intimacy:
                    moodid2 = "SocialContact9";
                    break;
                case g_emNpcInteractiveKind.Tenderness:
                    moodid2 = "SocialContact9";
                    break;
            }
            // Declarations fire their own success or failure stories in LikeInteractive, so the
            // generic story is skipped for them.
            if(kind != g_emNpcInteractiveKind.Declaration && kind != g_emNpcInteractiveKind.BeDeclaration)
                NpcMgr.Instance.TriggerNpcStory("Social_" + kind.ToString(), Mgr.me, him);

            if (!string.IsNullOrEmpty(moodid)) AddFavour(him, moodid);
            if (!string.IsNullOrEmpty(moodid2)) Mgr.MoodData.AddMood(moodid2, him.Name);            
            Mgr.SkillData.AddSkillExp(g_emNpcSkillType.SocialContact, expvalue);
            if (Mgr.me.view != null)
            {
                Mgr.me.view.AddTalk(false);
            }
        }

        public NpcInteractiveData GetInteractiveData(int id)
        {
            NpcInteractiveData data;
            NpcInteractiveList.TryGetValue(id, out data);
            return data;
        }

        /// <summary>
        /// Creates an empty favour record toward him if none exists. An existing record is left
        /// unchanged.
        /// </summary>
        public void InitRelationData(Npc him)
        {
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                data = new NpcRelationData();
                data.npc = ExParam.Create(him);
                m_mapRelations[him.ID] = data;
            }
        }

        /// <summary>
        /// Adds one stack of the favour name toward him and returns the new label, or null. Null
        /// comes back for the owner, when him has a feature listed in MutexFeatures, or when the
        /// stack is full. For example, with MaxStack 2 the third call returns null. A record toward
        /// him is created if needed. The first stack of a RecordBeFavour def registers the owner in
        /// him's BeFavour.
        /// </summary>
        public NpcRelationData.FavourLable AddFavour(Npc him, string name, string extxt = null)
        {
            if (him == Mgr.me)
                return null;

            NpcFavourDef def = NpcMgr.Instance.GetFavourDef(name);
            if(def.MutexFeatures != null && def.MutexFeatures.Count > 0)
            {
                if(him.PropertyMgr.FeatureList.Exists(delegate (NpcFeatureDef deff) { return def.MutexFeatures.Contains(deff.Name); }))
                {
                    return null;
                }
            }
            
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                data = new NpcRelationData();
                data.npc = ExParam.Create(him);
                m_mapRelations[him.ID] = data;
            }
            List<NpcRelationData.FavourLable> lables = null;
            if (!data.FavourLables.TryGetValue(name, out lables))
            {
                lables = new List<NpcRelationData.FavourLable>();
                data.FavourLables[name] = lables;
            }
            if(lables.Count >= def.MaxStack)
            {
                return null;
            }
            var lable = new NpcRelationData.FavourLable() { def = def, KeepTime = 0f, npc = ExParam.Create(him), ExTxt = extxt };
            lables.Add(lable);
            if (lables.Count == 1 && def.RecordBeFavour > 0)//对某值很高的在列表里
            {
                him.PropertyMgr.RelationData.AddBeFavour(Mgr.me, name);
            }
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierFavour, Mgr.me);
            return lable;
        }

        /// <summary>
        /// Replaces this NPC's relationships with those of from. It first removes the favour stacks
        /// that the old relations had added. It then takes from's two maps by reference, so both
        /// instances share them afterward, and adds favour again, titled from the owner's point of
        /// view.
        /// </summary>
        public void BeRobBody(NpcRelation from)
        {
            foreach(var it in m_mapRelationShips)
            {
                var def = NpcMgr.Instance.GetRelationDef(it.Key);
                if (!string.IsNullOrEmpty(def.Favour))
                {
                    foreach (var npc in it.Value)
                    {
                        RemoveFavour(npc, def.Favour);                        
                    }
                }                
            }
            m_mapRelationShips.Clear();
            m_mapRelationShipByNpc.Clear();

            m_mapRelationShips = from.m_mapRelationShips;
            m_mapRelationShipByNpc = from.m_mapRelationShipByNpc;

            foreach (var it in m_mapRelationShips)
            {                
                var def = NpcMgr.Instance.GetRelationDef(it.Key);
                if (!string.IsNullOrEmpty(def.Favour))
                {
                    foreach (var npc in it.Value)
                    {
                        AddFavour(npc, def.Favour, def.GetRelationName(Mgr.me, npc));
                    }
                }
            }
        }
        
        /// <summary>
        /// Forgets npc: its relationships, its favour record and its BeFavour entries are removed.
        /// Name-cache entries bound to it keep their names but get ID 0.
        /// </summary>
        public void CleanNpcMask(Npc npc)
        {
            RemoveNpcRelationShip(npc);
            m_mapRelations.Remove(npc.Key);
            foreach (var it in m_mapBeFavour)
            {
                it.Value.Remove(npc);
            }

            foreach(var cache in m_mapNameCache)
            {
                if(cache.ID == npc.ID)
                {
                    cache.ID = 0;
                }
            }
        }

        /// <summary>
        /// Returns CurValue, the total of timed labels that Step last computed. It is 0 when no
        /// record exists and does not include BaseValue.
        /// </summary>
        public float GetCurFavour(Npc him)
        {
            NpcRelationData data;
            if (!m_mapRelations.TryGetValue(him.ID, out data))
            {
                return 0;
            }


            return data.CurValue;
        }

        /// <summary>
        /// One cached relative. R holds the relation name used by every lookup, and PName and SName
        /// the prefix and suffix. AddRelationShip binds an entry to a real NPC by setting Seed and
        /// ID. GetNameCacheData with free true only matches entries whose Seed is 0.
        /// </summary>
        public class NpcRelationCache
        {
            public string R;
            public string PName;
            public string SName;
            public g_emNpcSex Sex;
            public int Y;
            public int Seed;
            public int ID;
        }

        /// <summary>
        /// Opt-in serialization stores only the members marked JsonProperty, so the Value property
        /// is not written and is computed again after loading.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class NpcRelationData
        {
            [JsonProperty]
            public ExParam npc;
            [JsonProperty]
            public float BaseValue;
            [JsonProperty]
            public float CurValue;
            [JsonProperty]
            public float AddValue;
            [JsonProperty]
            public Dictionary<string, List<FavourLable>> FavourLables = new Dictionary<string, List<FavourLable>>();


            /// <summary>
            /// Total favour, clamped to [-100, 100]. For example, BaseValue 90 with AddValue 20
            /// gives 100.
            /// </summary>
            public float Value
            {
                get
                {                    
                    return Mathf.Clamp(BaseValue + AddValue, -100, 100);
                }
            }

            

            /// <summary>
            /// One stack of a favour. Step adds time to KeepTime and removes the label when its
            /// def's duration is over. ExTxt carries the label text given to AddFavour.
            /// </summary>
            public class FavourLable
            {
                public ExParam npc;
                public NpcFavourDef def;
                public float KeepTime;
                public string ExTxt;
            }
        }

        /// <summary>
        /// nexttime is the world time before which a cooldown-gated interaction is refused. 0 means
        /// no act has been scheduled yet.
        /// </summary>
        public class NpcInteractiveData
        {
            public float K;
            public float nexttime;
        }
    }
}
