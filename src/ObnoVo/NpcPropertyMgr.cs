/*
 * Holds one NPC's saved properties and derives its named stats, serialized through Json.NET with
 * opt-in fields. The two-argument constructor builds a fresh NPC from its race definition; a
 * deserialized instance needs AfterLoad before use, which rebuilds back-references, body, mood and
 * relations and re-attaches modifiers. Named properties come from a per-race cache of base values,
 * then the summed bonuses in m_mapAddions, unless an overwrite value is set. Features and
 * experiences are kept as saved name lists mirrored by runtime def lists, and the modifiers they
 * add are tagged with their source so removal finds them. Step advances modifiers, age, body,
 * health states, mood, relations and practice each tick.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 人物的全部属性：年龄性别名字、五维、技能、修行、身体、心情、关系、特性、经历、modifier
    /// 具名属性(如MoveSpeed)取种族的BaseP为基础值，再加上modifier的加成
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NpcPropertyMgr
    {
        /// <summary>
        /// Running totals for one named property, summed by ModifierProperty; nothing in this class
        /// removes an entry except the Clear in Reborn, so undoing a bonus takes a matching
        /// negative call.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class PropertyAddion
        {
            [JsonProperty] public float AddV;
            [JsonProperty] public float AddP;
            [JsonProperty] public float BAddV;
            [JsonProperty] public float BAddP;
        }

        /// <summary>
        /// Static cache shared by every instance, keyed by race name and filled the first time a
        /// race is looked up; it is never refreshed, so later changes to a RaceDef's BaseProperties
        /// are not seen.
        /// </summary>
        private static Dictionary<string, Dictionary<string, float>> s_mapRaceBase = new Dictionary<string, Dictionary<string, float>>();

        /// <summary>
        /// Not serialized; the constructor or AfterLoad must set it and racedef before any method
        /// that reads them.
        /// </summary>
        public Npc me { get; private set; }
        public RaceDef racedef { get; private set; }

        [JsonProperty] public g_emNpcSex Sex;
        [JsonProperty] public float Age;
        [JsonProperty] public string PrefixName;
        [JsonProperty] public string SuffixName;
        [JsonProperty] public NpcBaseProperty BaseData;
        [JsonProperty] public NpcSkillData SkillData;
        [JsonProperty] public NpcPractice Practice;
        /// <summary>
        /// Ban counter per job kind; a job counts as banned while its count is above 0, so bans
        /// from several sources stack.
        /// </summary>
        [JsonProperty] public Dictionary<g_emBehaviourWorkKind, int> BanJobMap = new Dictionary<g_emBehaviourWorkKind, int>();
        /// <summary>
        /// Auto type name handling writes the concrete modifier subclass, so derived modifiers come
        /// back as the same type on load.
        /// </summary>
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)] public List<ModifierBase> m_lisModifiers = new List<ModifierBase>();
        [JsonProperty] private Dictionary<string, PropertyAddion> m_mapAddions = new Dictionary<string, PropertyAddion>();
        /// <summary>
        /// Values here are returned as they are by GetProperty, bypassing base value and bonuses.
        /// </summary>
        [JsonProperty] private Dictionary<string, float> m_mapOverwrite = new Dictionary<string, float>();
        /// <summary>
        /// Saved name lists; FeatureList and ExperienceList hold the matching defs and are rebuilt
        /// from these in AfterLoad.
        /// </summary>
        [JsonProperty] private List<string> m_lisFeatures = new List<string>();
        [JsonProperty] private List<string> m_lisExperiences = new List<string>();
        /// <summary>
        /// Story IDs per slot 0 to 2; AfterLoad treats an ID of 0 or less as an empty slot.
        /// </summary>
        [JsonProperty] private int[] m_BackStoryID = new int[3];
        /// <summary>
        /// Saved so an NPC that already received its experience items in OnPutDown does not receive
        /// them again after loading.
        /// </summary>
        [JsonProperty] private bool m_bExperienceDone;
        /// <summary>
        /// Holds body, mood and relation state only between OnSerializing and AfterLoad.
        /// </summary>
        [JsonProperty] private SL_NpcPropertyMgr SaveData;

        /// <summary>
        /// Not serialized directly; their state travels through SaveData.
        /// </summary>
        public NpcBodyData BodyData { get; private set; }
        public NpcMoodMgr MoodData { get; private set; }
        public NpcRelation RelationData { get; private set; }
        public List<NpcFeatureDef> FeatureList { get; private set; } = new List<NpcFeatureDef>();
        public List<NpcExperienceDef> ExperienceList { get; private set; } = new List<NpcExperienceDef>();
        public NpcBackstoryData[] BackStory { get; private set; } = new NpcBackstoryData[3];

        public string Name { get { return PrefixName + SuffixName; } }
        public string Race { get { return racedef.Name; } }

        public float Perception { get { return BaseData.GetValue(g_emNpcBasePropertyType.Perception); } }
        public float Physique { get { return BaseData.GetValue(g_emNpcBasePropertyType.Physique); } }
        public float Charisma { get { return BaseData.GetValue(g_emNpcBasePropertyType.Charisma); } }
        public float Intelligence { get { return BaseData.GetValue(g_emNpcBasePropertyType.Intelligence); } }
        public float Luck { get { return BaseData.GetValue(g_emNpcBasePropertyType.Luck); } }

        /// <summary>
        /// Leaves me, racedef and the body, mood and relation parts null until AfterLoad fills
        /// them.
        /// </summary>
        public NpcPropertyMgr()
        {
        }

        public NpcPropertyMgr(Npc npc, RaceDef def)
        {
            me = npc;
            racedef = def;
            BaseData = new NpcBaseProperty();
            BaseData.Init(npc);
            for (int i = 0; i < (int)g_emNpcBasePropertyType.Count; i++)
            {
                g_emNpcBasePropertyType t = (g_emNpcBasePropertyType)i;
                // The first five types start at 1; from index 5 on, every type starts at 1 except
                // Pain, which starts at 0.
                float v = i < 5 ? 1f : (t == g_emNpcBasePropertyType.Pain ? 0f : 1f);
                string s;
                if (def.BaseProperties != null && def.BaseProperties.TryGetValue(t.ToString(), out s))
                {
                    // A race value that fails to parse sets v to 0 rather than keeping the
                    // default, because TryParse writes 0 on failure.
                    float.TryParse(s, out v);
                }
                BaseData.SetBaseValue(t, v);
            }
            // These parts take this manager in their constructors, so they are built after
            // BaseData; BodyData also needs racedef for GetBodyName.
            SkillData = new NpcSkillData(this);
            Practice = new NpcPractice(this);
            BodyData = new NpcBodyData(this, GetBodyName());
            MoodData = new NpcMoodMgr(this);
            RelationData = new NpcRelation(this);
        }

        private string GetBodyName()
        {
            // An empty Body falls back to the race name.
            return string.IsNullOrEmpty(racedef.Body) ? racedef.Name : racedef.Body;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // A fresh snapshot on each save; each runtime part writes its own fields into it.
            SaveData = new SL_NpcPropertyMgr();
            BodyData.GetSaveData(SaveData);
            MoodData.GetSaveData(SaveData);
            RelationData.GetSaveData(SaveData);
        }

        /// <summary>
        /// 读档后重建不直接存档的部分
        /// </summary>
        public void AfterLoad(Npc npc, RaceDef def)
        {
            me = npc;
            racedef = def;
            // BaseData, SkillData and Practice came back from the save and only need their
            // back-references; the other three are rebuilt and then filled from SaveData.
            BaseData.Init(npc);
            SkillData.Mgr = this;
            Practice.AfterLoad(this);
            BodyData = new NpcBodyData(this, GetBodyName());
            MoodData = new NpcMoodMgr(this);
            RelationData = new NpcRelation(this);
            if (SaveData != null)
            {
                BodyData.AfterLoad(SaveData);
                MoodData.AfterLoad(SaveData);
                RelationData.AfterLoad(SaveData);
                // Cleared so the snapshot is neither kept in memory nor applied again.
                SaveData = null;
            }
            FeatureList.Clear();
            foreach (var f in m_lisFeatures)
            {
                FeatureList.Add(NpcMgr.Instance.FeatureMgr.GetDef(f));
            }
            // Experience names with no def are skipped, so ExperienceList can end up shorter than
            // m_lisExperiences.
            ExperienceList.Clear();
            foreach (var e in m_lisExperiences)
            {
                var edef = NpcMgr.Instance.ExperienceMgr.GetDef(e);
                if (edef != null)
                    ExperienceList.Add(edef);
            }
            for (int i = 0; i < 3; i++)
            {
                BackStory[i] = m_BackStoryID[i] > 0 ? NpcMgr.Instance.GetStory(m_BackStoryID[i]) : null;
            }
            // Loaded modifiers get AfterLoad and Register but not Enter, so Enter does not run
            // again on load.
            foreach (var m in m_lisModifiers)
            {
                m.AfterLoad(this);
                ModifierMgr.Instance.Register(m);
            }
        }

        #region 属性
        private float GetBaseProperty(string name)
        {
            Dictionary<string, float> map;
            if (!s_mapRaceBase.TryGetValue(racedef.Name, out map))
            {
                map = new Dictionary<string, float>();
                if (racedef.BaseProperties != null)
                {
                    foreach (var kv in racedef.BaseProperties)
                    {
                        float v;
                        // Parsed with the invariant culture so a decimal point reads the same on
                        // every locale; entries that do not parse stay out of the map and read as
                        // 0.
                        if (float.TryParse(kv.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v))
                            map[kv.Key] = v;
                    }
                }
                s_mapRaceBase[racedef.Name] = map;
            }
            float ret;
            // A name missing from the race data yields 0.
            map.TryGetValue(name, out ret);
            return ret;
        }

        /// <summary>
        /// 具名属性值：(基础*(1+BAddP)+BAddV)*(1+AddP)+AddV；overwrite为true时覆盖值优先
        /// </summary>
        public float GetProperty(string name, bool overwrite = true)
        {
            float ow;
            if (overwrite && m_mapOverwrite.TryGetValue(name, out ow))
                return ow;
            float v = GetBaseProperty(name);
            PropertyAddion a;
            if (m_mapAddions.TryGetValue(name, out a))
            {
                // Example: base 10 with BAddP 0.2, BAddV 3, AddP 0.5 and AddV 1 gives
                // (10*1.2+3)*1.5+1 = 23.5.
                v = (v * (1 + a.BAddP) + a.BAddV) * (1 + a.AddP) + a.AddV;
            }
            return v;
        }

        /// <summary>
        /// Adds to the totals for name, creating the entry on first use, then announces the change;
        /// an empty name does nothing.
        /// </summary>
        public void ModifierProperty(string name, float addv, float addp = 0, float baddv = 0, float baddp = 0)
        {
            if (string.IsNullOrEmpty(name))
                return;
            PropertyAddion a;
            if (!m_mapAddions.TryGetValue(name, out a))
            {
                a = new PropertyAddion();
                m_mapAddions[name] = a;
            }
            a.AddV += addv;
            a.AddP += addp;
            a.BAddV += baddv;
            a.BAddP += baddp;
            // The event carries the NPC, so it is skipped while me is unset.
            if (me != null)
                EventMgr.Instance.EventTrigger(g_emEvent.NpcPropertyChange, me, name);
        }

        public void SetPropertyOverwrite(string name, float v)
        {
            m_mapOverwrite[name] = v;
        }

        public void RemovePropertyOverwrite(string name)
        {
            m_mapOverwrite.Remove(name);
        }

        public float GetBodyFunction(g_emNpcBasePropertyType t)
        {
            return BaseData.GetValue(t);
        }

        public void AddMaxAge(float v)
        {
            // Goes into AddV, so it adds to MaxAge after every percentage bonus.
            ModifierProperty("MaxAge", v, 0, 0, 0);
        }

        public void AddAge(float v)
        {
            // Age never drops below 0.
            Age = Mathf.Max(0, Age + v);
        }
        #endregion

        #region 名字年龄
        public void RandomAgeSexAndName(g_emNpcSex sex)
        {
            // None means pick one at random; any other value is kept.
            Sex = sex == g_emNpcSex.None ? (g_emNpcSex)World.RandomRange(1, 3) : sex;
            float min = Mathf.Max(1, racedef.AdultAge);
            // The upper bound is 60% of MaxAge, ignoring any overwrite, and at least min+1 so the
            // range never collapses. Example: AdultAge 16 and MaxAge 80 give 16 to 48; MaxAge 20
            // gives 12, raised to 17.
            Age = World.RandomRange(min, Mathf.Max(min + 1, GetProperty("MaxAge", false) * 0.6f));
            PrefixName = NpcMgr.Instance.GetRandomPrefixName(racedef.Name, Sex);
            SuffixName = NpcMgr.Instance.GetRandomSuffixName(racedef.Name, Sex);
        }

        /// <summary>
        /// 改名，传空的部分保持不变
        /// </summary>
        public void ChangeName(string pname, string sname)
        {
            if (!string.IsNullOrEmpty(pname))
                PrefixName = pname;
            if (!string.IsNullOrEmpty(sname))
                SuffixName = sname;
            // The event fires only if this manager is the NPC's current one.
            if (me != null && me.PropertyMgr == this)
                EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, me);
        }
        #endregion

        #region 背景 特性 经历
        /// <summary>
        /// 背景故事生效：记录在对应阶段，加上五维、技能与特性
        /// </summary>
        public void EffectStory(NpcBackstoryData story, bool effect = true)
        {
            if (story == null)
                return;
            // Grades choose the slot, clamped to 0 to 2, so a later story of the same grade
            // replaces the earlier one.
            int slot = Mathf.Clamp((int)story.Grades, 0, 2);
            BackStory[slot] = story;
            m_BackStoryID[slot] = story.ID;
            // With effect false the story is only recorded; no stats, skills or features are
            // applied.
            if (!effect)
                return;
            for (int i = 0; i < story.BaseProperty.Length; i++)
            {
                if (story.BaseProperty[i] != 0)
                    BaseData.AddAddion((g_emNpcBasePropertyType)i, story.BaseProperty[i], 0);
            }
            // Index 0 is skipped; SkillLove is read with the same index, so it must be at least as
            // long as SkillLevel.
            for (int i = 1; i < story.SkillLevel.Length; i++)
            {
                if (story.SkillLevel[i] != 0)
                    SkillData.AddSkillBaseLevel((g_emNpcSkillType)i, story.SkillLevel[i], true);
                if (story.SkillLove[i] != 0)
                    SkillData.AddSkillLove((g_emNpcSkillType)i, story.SkillLove[i], true);
            }
            foreach (var f in story.Features)
            {
                if (!string.IsNullOrEmpty(f))
                    AddFeature(f);
            }
        }

        private bool IsMutex(List<string> mutex, string name)
        {
            // A null mutex list conflicts with nothing.
            return mutex != null && mutex.Contains(name);
        }

        public void AddFeature(string name)
        {
            if (string.IsNullOrEmpty(name) || m_lisFeatures.Contains(name))
                return;
            NpcFeatureDef def = NpcMgr.Instance.FeatureMgr.GetDef(name);
            foreach (var f in FeatureList)
            {
                // Mutex is checked both ways: if either feature lists the other, the new one is
                // silently not added.
                if (IsMutex(f.Mutex, name) || IsMutex(def.Mutex, f.Name))
                    return;
            }
            m_lisFeatures.Add(name);
            FeatureList.Add(def);
            if (def.ModifierDef != null)
            {
                // Uses the private overload, so every feature gets its own modifier with no
                // stacking; the FromFeature tag lets RemoveFeature find it.
                var m = AddModifier(ModifierMgr.Instance.GetInlineDef(def.ModifierDef, name), 1f, 1);
                m.FromFeature = name;
            }
        }

        public void RemoveFeature(string name)
        {
            // An unknown name does nothing.
            if (!m_lisFeatures.Remove(name))
                return;
            FeatureList.RemoveAll(d => d.Name == name);
            RemoveModifiers(m => m.FromFeature == name);
        }

        /// <summary>
        /// Same duplicate and def checks as AddExperience plus the mutex test, which AddExperience
        /// itself does not make.
        /// </summary>
        public bool CheckExperienceVaild(string name)
        {
            if (m_lisExperiences.Contains(name))
                return false;
            NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef(name);
            if (def == null)
                return false;
            foreach (var e in ExperienceList)
            {
                if (IsMutex(e.Mutex, name) || IsMutex(def.Mutex, e.Name))
                    return false;
            }
            return true;
        }

        public void AddExperience(string name)
        {
            if (m_lisExperiences.Contains(name))
                return;
            NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef(name);
            if (def == null)
                return;
            m_lisExperiences.Add(name);
            ExperienceList.Add(def);
            if (def.ModifierDef != null)
            {
                var m = AddModifier(ModifierMgr.Instance.GetInlineDef(def.ModifierDef, name), 1f, 1);
                m.FromExperience = name;
            }
            // NpcSlot is sent positive when gained and negated in RemoveExperience.
            if (def.NpcSlot != 0)
                EventMgr.Instance.EventTrigger(g_emEvent.NpcSlotChanged, me, def.NpcSlot);
        }

        public void RemoveExperience(string name)
        {
            if (!m_lisExperiences.Remove(name))
                return;
            ExperienceList.RemoveAll(d => d.Name == name);
            RemoveModifiers(m => m.FromExperience == name);
            NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef(name);
            if (def.NpcSlot != 0)
                EventMgr.Instance.EventTrigger(g_emEvent.NpcSlotChanged, me, -def.NpcSlot);
        }
        #endregion

        #region 工作
        public bool IsJobBan(g_emBehaviourWorkKind kind)
        {
            int v;
            return BanJobMap.TryGetValue(kind, out v) && v > 0;
        }

        public void BanJob(g_emBehaviourWorkKind kind, int add)
        {
            int v;
            BanJobMap.TryGetValue(kind, out v);
            // Clamped at 0 so extra unbans never build a negative credit. Example: two bans of +1
            // give 2; one -1 leaves 1, still banned.
            BanJobMap[kind] = Mathf.Max(0, v + add);
            // The engine is told the resulting ban state, not the count.
            if (me.JobEngine != null)
                me.JobEngine.ChangeBehaviourBan(kind, IsJobBan(kind));
        }
        #endregion

        #region Modifier
        public ModifierBase FindModifier(string name)
        {
            // Modifiers marked invalid are skipped even while they are still in the list.
            return m_lisModifiers.Find(m => m.IsVaild && m.DefName == name);
        }

        /// <summary>
        /// 已有同名的叠层(不超过MaxStack)并刷新时间，否则新建
        /// </summary>
        public ModifierBase AddModifier(string name, float scale = 1f, bool makedesc = false, int stack = 1)
        {
            ModifierDef def = ModifierMgr.Instance.GetDef(name);
            if (def == null)
                return null;
            ModifierBase old = FindModifier(name);
            if (old != null)
            {
                // Reuses the existing modifier: its stack grows up to MaxStack and KeepTime
                // resets, while scale and makedesc are ignored. Example: MaxStack 3, Stack 2,
                // stack 2 gives 3.
                if (old.Stack < def.MaxStack)
                {
                    old.ChangeStack(Mathf.Min(def.MaxStack, old.Stack + stack));
                }
                old.KeepTime = 0;
                return old;
            }
            ModifierBase m = AddModifier(def, scale, stack);
            if (makedesc)
                m.Desc = m.MakeDesc();
            return m;
        }

        private ModifierBase AddModifier(ModifierDef def, float scale, int stack)
        {
            ModifierBase m = ModifierMgr.Instance.CreateModifier(def);
            // The stack is capped by MaxStack, treated as at least 1; with MaxStack 0 a new
            // modifier starts at 1 stack.
            m.Init(def, this, scale, Mathf.Min(stack, Mathf.Max(1, def.MaxStack)));
            // Added to the list before Enter, so it is already present in the list while Enter
            // runs.
            m_lisModifiers.Add(m);
            m.Enter();
            EventMgr.Instance.EventTrigger(g_emEvent.NpcPropertyChange, me, "Modifier");
            return m;
        }

        public void RemoveModifier(string name, bool all = true)
        {
            RemoveModifiers(m => m.DefName == name, all);
        }

        private void RemoveModifiers(System.Predicate<ModifierBase> match, bool all = true)
        {
            // Walks backwards so RemoveAt does not shift unchecked entries; with all false only
            // the highest-index match goes.
            for (int i = m_lisModifiers.Count - 1; i >= 0; i--)
            {
                var m = m_lisModifiers[i];
                if (!match(m))
                    continue;
                RemoveModifierAt(i);
                if (!all)
                    return;
            }
        }

        private void RemoveModifierAt(int i)
        {
            var m = m_lisModifiers[i];
            m_lisModifiers.RemoveAt(i);
            // Marked invalid for any holder outside this list before Leave and Unregister run.
            m.IsVaild = false;
            m.Leave();
            ModifierMgr.Instance.Unregister(m);
            EventMgr.Instance.EventTrigger(g_emEvent.NpcPropertyChange, me, "Modifier");
        }

        /// <summary>
        /// 去掉特性与经历以外的modifier(变成尸体时)
        /// </summary>
        public void ClearNormalModifier()
        {
            // Modifiers with a feature or experience tag stay, since they belong to those sources.
            RemoveModifiers(m => string.IsNullOrEmpty(m.FromFeature) && string.IsNullOrEmpty(m.FromExperience));
        }

        public void RemoveAllModifier()
        {
            RemoveModifiers(m => true);
        }
        #endregion

        /// <summary>
        /// Not serialized, so both start false after loading; a first Step under the threshold then
        /// adds the state again.
        /// </summary>
        private bool m_bComa;
        private bool m_bDowned;

        public void Step(float dt)
        {
            // Every modifier steps first; invalid ones are removed in a second, backward pass, and
            // the i < Count test covers the list shrinking by more than one during a removal.
            for (int i = 0; i < m_lisModifiers.Count; i++)
            {
                m_lisModifiers[i].Step(dt);
            }
            for (int i = m_lisModifiers.Count - 1; i >= 0; i--)
            {
                if (i < m_lisModifiers.Count && !m_lisModifiers[i].IsVaild)
                    RemoveModifierAt(i);
            }
            // A dead NPC still steps its modifiers but nothing below.
            if (me.IsDeath)
                return;
            if (me.world != null && me.world.Weather != null && me.world.Weather.YearLength > 0)
            {
                // dt is in seconds, so age advances by one for every DaySecond*YearLength seconds
                // of dt; with no weather or a YearLength of 0 it stays put.
                Age += dt / (World.DaySecond * me.world.Weather.YearLength);
            }
            BodyData.Step(dt);
            // Checked again because the body step can kill.
            if (me.IsDeath)
                return;
            if (BodyData.Dying)
                me.AddHealthState(g_emNpcHealthState.Dying);
            else if (me.CheckHealthState(g_emNpcHealthState.Dying))
                me.RemoveHealthState(g_emNpcHealthState.Dying);
            // Too little consciousness knocks out, too little movement fells; only on a change, so states set elsewhere stay.
            m_bComa = FollowHealthState(g_emNpcHealthState.Coma, BaseData.GetValue(g_emNpcBasePropertyType.Consciousness) <= 0.1f, m_bComa);
            m_bDowned = FollowHealthState(g_emNpcHealthState.Downed, BaseData.GetValue(g_emNpcBasePropertyType.Movement) <= 0.3f, m_bDowned);
            MoodData.Step(dt);
            // Relations tick only for the Wisdom race type.
            if (racedef.RaceType == g_emNpcRaceType.Wisdom)
                RelationData.Step(dt);
            Practice.Step(dt);
        }

        /// <summary>Adds or removes the health state when its condition changes; returns the condition.</summary>
        private bool FollowHealthState(g_emNpcHealthState state, bool on, bool was)
        {
            // The state is touched only when the condition flips, so states set elsewhere are left
            // alone.
            if (on != was)
            {
                if (on)
                    me.AddHealthState(state);
                else
                    me.RemoveHealthState(state);
            }
            return on;
        }

        /// <summary>
        /// 第一次放到地图上时兑现经历(装备、物品、功法、秘籍)
        /// </summary>
        public void OnPutDown()
        {
            if (m_bExperienceDone)
                return;
            // Set before granting, so each NPC receives its experiences at most once.
            m_bExperienceDone = true;
            foreach (var def in ExperienceList)
            {
                NpcExperienceMgr.DoExperience(me, def);
            }
        }

        /// <summary>
        /// 被夺舍：肉体留下，神魂(名字、技能、修行、特性、经历、关系)换成from的
        /// </summary>
        public void BeRobBody(NpcPropertyMgr from)
        {
            PrefixName = from.PrefixName;
            SuffixName = from.SuffixName;
            // SkillData and Practice become the same objects as from's, not copies, and are
            // repointed to this manager; body, BaseData, sex and age stay.
            SkillData = from.SkillData;
            SkillData.Mgr = this;
            Practice = from.Practice;
            Practice.AfterLoad(this);
            // Iterates a copy because RemoveFeature changes m_lisFeatures, which also drops the
            // tagged modifiers.
            foreach (var f in new List<string>(m_lisFeatures))
                RemoveFeature(f);
            foreach (var f in from.m_lisFeatures)
                AddFeature(f);
            foreach (var e in new List<string>(m_lisExperiences))
                RemoveExperience(e);
            foreach (var e in from.m_lisExperiences)
                AddExperience(e);
            // Set so the incoming experiences do not grant their items again on the next put-down.
            m_bExperienceDone = true;
            MoodData.Reborn();
            RelationData.BeRobBody(from.RelationData);
        }

        /// <summary>
        /// 转世：除肉体外全部换成新摇出的from
        /// </summary>
        public void Reborn(Npc from)
        {
            NpcPropertyMgr src = from.PropertyMgr;
            // Every modifier goes, including feature and experience ones, before the rest is
            // replaced.
            RemoveAllModifier();
            MoodData.Reborn();
            RelationData.Reborn();
            Sex = src.Sex;
            Age = src.Age;
            PrefixName = src.PrefixName;
            SuffixName = src.SuffixName;
            // BaseData and SkillData are taken from src as shared objects, while Practice starts
            // fresh rather than taking src's.
            BaseData = src.BaseData;
            BaseData.Init(me);
            SkillData = src.SkillData;
            SkillData.Mgr = this;
            Practice = new NpcPractice(this);
            BanJobMap = new Dictionary<g_emBehaviourWorkKind, int>();
            m_mapAddions.Clear();
            m_mapOverwrite.Clear();
            m_lisFeatures.Clear();
            FeatureList.Clear();
            m_lisExperiences.Clear();
            ExperienceList.Clear();
            // Cloned so later slot changes on either NPC do not show in the other.
            m_BackStoryID = (int[])src.m_BackStoryID.Clone();
            BackStory = (NpcBackstoryData[])src.BackStory.Clone();
            BodyData = new NpcBodyData(this, GetBodyName());
            // Features move rather than copy: each is removed from src, with its modifiers, and
            // added here; experiences are cleared and not carried over.
            foreach (var f in new List<string>(src.m_lisFeatures))
            {
                src.RemoveFeature(f);
                AddFeature(f);
            }
            m_bExperienceDone = true;
        }
    }
}
