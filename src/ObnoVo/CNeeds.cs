/*
 * Models each NPC need (food, water, rest, fun, mind state, demon, practice) as a float that
 * drifts over time and maps to a small integer level. NpcNeeds keeps one NeedBase per need type
 * and passes ticks, queries, additions, saving and loading on to it. Each Step asks the need's
 * GetSubValue for a drain rate and moves Value by rate times dt. The Value setter then recomputes
 * Level and, outside world loading, calls OnLevelChange and then OnValueChange. Subclasses
 * override these hooks to queue commands, change moods, interrupt jobs, deal damage and post
 * player messages. Some write m_fValue directly so a reset does not fire the hooks again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System.Xml.Serialization;


namespace ObnoVo
{
    /// <summary>
    /// Base for one need of one NPC. Subclasses choose the drain rate, the level thresholds and how
    /// level or value changes affect the NPC.
    /// </summary>
    public abstract class NeedBase
    {
        /// <summary>
        /// Allowed bounds: x is the floor and y the ceiling, -100 and 100 unless a subclass changes
        /// them. Step clamps to both, ChangeValue only to y, and a direct Value write to neither.
        /// </summary>
        protected Vector2 Range;
        /// <summary>
        /// Backing field for Value. Overrides assign it directly to reset the value without going
        /// through the setter, so Level is not recomputed and no hook runs.
        /// </summary>
        protected float m_fValue;

        /// <summary>
        /// Assigning Value here runs the derived GetLevel, RealValue and hook overrides before the
        /// derived constructor body has set its own fields. Because m_fValue starts at 0, the write
        /// to 100 counts as a change.
        /// </summary>
        public NeedBase(g_emNeedType type, Npc n)
        {
            // Set before Value because the overrides invoked by the Value setter read npc.
            npc = n;
            NeedType = type;
            Value = 100;
            Range.x = -100;
            Range.y = 100;
        }

        public g_emNeedType NeedType { get; private set; }

        /// <summary>
        /// Value used for level checks and reported by NpcNeeds.GetNeedValue. Subclasses may add an
        /// offset to the stored Value.
        /// </summary>
        public virtual float RealValue
        {
            get
            {
                return Value;
            }
        }

        public float Value
        {
            get
            {
                return m_fValue;
            }
            // Stores the new value before calling GetLevel, because GetLevel reads RealValue,
            // which is based on the stored value.
            protected set
            {
                // Equal writes return early, so no level recalculation or hook runs for them.
                if (value == m_fValue)
                    return;
                int oldLevel = Level;
                float oldValue = m_fValue;
                m_fValue = value;
                Level = GetLevel();
                // Level is kept current even during loading; only the hooks are held back then.
                if (!WorldMgr.Instance.IsLoading)
                {
                    // The level hook runs before the value hook, so OnValueChange already sees the
                    // new Level.
                    if (Level != oldLevel)
                        OnLevelChange(Level, oldLevel);
                    OnValueChange(m_fValue, oldValue);
                }
            }
        }

        public int Level { get; protected set; }

        public Npc npc { get; private set; }

        /// <summary>
        /// Caps the new value at Range.y but not at Range.x, so a negative total can pass below the
        /// floor until the next Step clamps it. For example, with Range.y = 160, passing 200 stores
        /// 160.
        /// </summary>
        public void ChangeValue(float v)
        {
            if (v > Range.y)
                v = Range.y;
            Value = v;
        }

        /// <summary>
        /// Default thresholds on RealValue: 30 or more gives 1, 20 to 30 gives 2, 0.01 to 20 gives
        /// 3, and anything lower gives 4. For example, 25 gives 2 and 0 gives 4.
        /// </summary>
        public virtual int GetLevel()
        {
            if (RealValue >= 30)
                return 1;
            if (RealValue >= 20 && RealValue < 30)
                return 2;
            if (RealValue >= 0.01f && RealValue < 20)
                return 3;
            return 4;
        }

        /// <summary>
        /// Drain per unit of time. A positive result lowers Value in Step, a negative one raises
        /// it, and 0 leaves it unchanged.
        /// </summary>
        protected virtual float GetSubValue()
        {
            return 0;
        }

        public void Step(float dt)
        {
            // For example, Value 50 with a rate of 2 and dt 0.5 gives 49; with a rate of -2 it
            // gives 51.
            float v = Value - GetSubValue() * dt;
            Value = Mathf.Clamp(v, Range.x, Range.y);
            OnStep(dt);
        }

        protected virtual void OnLevelChange(int level, int old)
        {
        }

        protected virtual void OnValueChange(float value, float old)
        {
        }

        protected virtual void OnStep(float dt)
        {
        }
    }

    /// <summary>
    /// Holds the needs of one NPC, keyed by the integer value of their need type.
    /// </summary>
    public class NpcNeeds
    {
        /// <summary>
        /// At most one need per type; AddNeed replaces any existing entry.
        /// </summary>
        public Dictionary<int, NeedBase> m_mapNeeds = new Dictionary<int, NeedBase>();

        public NpcNeeds(Npc npc)
        {
            Me = npc;
        }

        public Npc Me { get; private set; }

        /// <summary>
        /// Uses the dictionary indexer, so a type never added throws KeyNotFoundException. The
        /// Try-based accessors below return defaults instead.
        /// </summary>
        public NeedBase GetNeed(g_emNeedType t)
        {
            return m_mapNeeds[(int)t];
        }

        /// <summary>
        /// Saves the stored Value, not RealValue, so offsets such as the mind state base are not
        /// written out.
        /// </summary>
        public void GetSaveData(SaveLoad.SL_Npc data)
        {
            foreach (KeyValuePair<int, NeedBase> kv in m_mapNeeds)
            {
                data.Needs.Add((g_emNeedType)kv.Key, kv.Value.Value);
            }
        }

        /// <summary>
        /// Restores through ChangeValue, so each saved value is capped at its need's Range.y. A
        /// saved type that is not registered makes the indexer throw.
        /// </summary>
        public void AfterLoad(SaveLoad.SL_Npc data)
        {
            if (data.Needs == null)
                return;
            foreach (KeyValuePair<g_emNeedType, float> kv in data.Needs)
            {
                m_mapNeeds[(int)kv.Key].ChangeValue(kv.Value);
            }
        }

        public void AddNeed(NeedBase need)
        {
            m_mapNeeds[(int)need.NeedType] = need;
        }

        /// <summary>
        /// Returns 0 when the need is missing. A zero delta returns the current value without
        /// writing it. Otherwise the sum is capped at Range.y, and the stored Value, not RealValue,
        /// is returned.
        /// </summary>
        public float AddNeedValue(g_emNeedType type, float value)
        {
            NeedBase need;
            if (!m_mapNeeds.TryGetValue((int)type, out need))
                return 0;
            if (value == 0)
                return need.Value;
            need.ChangeValue(need.Value + value);
            return need.Value;
        }

        /// <summary>
        /// A missing need reports 100, that is, fully satisfied.
        /// </summary>
        public float GetNeedValue(g_emNeedType type)
        {
            NeedBase need;
            if (!m_mapNeeds.TryGetValue((int)type, out need))
                return 100;
            return need.RealValue;
        }

        /// <summary>
        /// Missing needs report level 0. Existing ones recompute GetLevel rather than returning the
        /// cached Level.
        /// </summary>
        public int GetNeedLevel(g_emNeedType type)
        {
            NeedBase need;
            if (!m_mapNeeds.TryGetValue((int)type, out need))
                return 0;
            return need.GetLevel();
        }

        /// <summary>
        /// Steps each need in dictionary order with the same dt.
        /// </summary>
        public void Step(float dt)
        {
            foreach (KeyValuePair<int, NeedBase> kv in m_mapNeeds)
            {
                kv.Value.Step(dt);
            }
        }
    }

    /// <summary>
    /// Hunger for ordinary NPCs. It queues an EatFood command, adds hunger moods by level, and
    /// harms the whole body once the value falls to -4.
    /// </summary>
    public class FoodNeed : NeedBase
    {
        BiomeNeedData NeedDef;
        public FoodNeed(Npc n)
            : base(g_emNeedType.Food, n)
        {
            NeedDef = n.map.Biomedef.Needs.Food;
            // Allows eating above 100, up to 160; the surplus drains fast, see GetSubValue.
            Range.y = 160;
        }

        protected override float GetSubValue()
        {
            if (npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
                return 0;

            // Levels run from 1 to 4, so SubSpeed is indexed 0 to 3 and must hold at least four
            // entries.
            int lv = GetLevel();
            float v = NeedDef.SubSpeed[lv - 1] * npc.GetProperty("NutritionConsumeConstant");

            // For example, a rate of 0.1 with a constant of 1 becomes 0.033 while asleep. Above
            // 100 it is then multiplied by 20, giving 0.66.
            if (npc.IsSleeping)
                v *= 0.33f;

            if (Value > 100)
                v *= 20;
            return v;
        }

        /// <summary>
        /// Ensures an EatFood command exists. When the command's WorkParam differs from the new
        /// level, sets WorkParam0 to the level and refreshes its creation time.
        /// </summary>
        protected override void OnLevelChange(int level, int old)
        {
            Command cmd = npc.AddCommandIfNotExist("EatFood");
            if (cmd.WorkParam == null || (int)cmd.WorkParam != level)
            {
                cmd.WorkParam0 = level;
                cmd.RefushCreateTime();
            }

            //饥饿到末期战斗危险
            if (level >= 2 && level == 4)
            {
                // At level 4 the current job is interrupted for EatFood, unless that job already
                // runs this command or the NPC is fighting.
                if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
                {
                    if (npc.FightBody == null || !npc.FightBody.IsFighting)
                    {
                        npc.JobEngine.InterruptJob("EatFood");
                        cmd.DebugFix(npc);
                    }
                }
            }

            // Level 2 adds Hungry3, level 3 Hungry2 and level 4 Hungry1. Level 1 removes every
            // mood in the Hungry group.
            if (level == 2)
            {
                npc.AddMood("Hungry3");
            }
            else if (level == 3)
            {
                npc.AddMood("Hungry2");
            }
            else if (level == 4)
            {
                npc.AddMood("Hungry1");
            }
            else
            {
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("Hungry");
            }

            if (npc.IsPlayerThing)
            {
                // Notifies only when the level rises into 4 or higher, not when it recovers or is
                // set again.
                if (old < level && level >= 4)
                {
                    if (MessageMgr.UseOldMessage)
                        MsgMgr.Instance.AddMsg(4, npc);
                    else
                        MessageMgr.Instance.AddMessage(46, new List<Thing>() { npc });
                }
            }
        }

        protected override void OnValueChange(float value, float old)
        {
            // Because Step keeps draining from the reset value of 0, damage recurs each time
            // another 4 units are lost. For example, at a rate of 0.5 per second it recurs about
            // every 8 seconds.
            if (value <= -4)
            {
                if (npc.FightBody == null || !npc.FightBody.IsFighting)
                {
                    if (!string.IsNullOrEmpty(NeedDef.Damage))
                    {
                        npc.PropertyMgr.BodyData.AddDamage("TheWholeBody", NeedDef.Damage, 1);
                        // Locks the EatFood command to the JobFeedHim job so that the NPC can be
                        // fed.
                        Command cmd = npc.AddCommandIfNotExist("EatFood");
                        cmd.m_cLock.FixNpcJobLock("JobFeedHim");
                    }
                }
                // Writes the field directly, after the setter has already computed level 4, so no
                // further hooks run. A value of 0 is also level 4, so Level stays consistent.
                m_fValue = 0;
            }

        }
    }

    /// <summary>
    /// Fatigue for ordinary NPCs. It drains while awake, queues TakeRest, and adds fatigue moods
    /// and messages by level.
    /// </summary>
    public class RestNeed : NeedBase
    {
        BiomeNeedData NeedDef;
        public RestNeed(Npc n)
            : base(g_emNeedType.Rest, n)
        {
            NeedDef = n.map.Biomedef.Needs.Rest;
            Value = 100;
        }
        /// <summary>
        /// Returns 0 while asleep, with a broken neck, with the no-need flag, at or below 0, or in
        /// a coma, so fatigue stops near 0. Downed or dying NPCs tire three times as fast before
        /// the property multiplier is applied.
        /// </summary>
        protected override float GetSubValue()
        {
            if (npc.IsSleeping || npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
                return 0;
            if (RealValue <= 0)
                return 0;
            if (npc.CheckHealthState(g_emNpcHealthState.Coma))
                return 0;
            int lv = GetLevel();
            float v = NeedDef.SubSpeed[lv - 1];
            if (npc.CheckHealthState(g_emNpcHealthState.Downed) || npc.CheckHealthState(g_emNpcHealthState.Dying))
                v *= 3;
            v *= npc.GetProperty("FatigueConsumeConstant");
            return v;
        }

        /// <summary>
        /// Unlike FoodNeed, this always sets WorkParam0 and does not refresh the command's creation
        /// time.
        /// </summary>
        protected override void OnLevelChange(int level, int old)
        {
            Command cmd = npc.AddCommandIfNotExist("TakeRest");
            cmd.WorkParam0 = level;
            // 疲劳到末期战斗危险
            if (level >= 2 && level == 4)
            {
                if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
                {
                    if (npc.FightBody == null || !npc.FightBody.IsFighting)
                    {
                        npc.JobEngine.InterruptJob("TakeRest");
                        cmd.DebugFix(npc);
                    }
                }
            }
            // Level 2 adds Fatigue3, level 3 Fatigue2 and level 4 Fatigue1. Level 1 clears the
            // Fatigue group.
            if (level == 2)
            {
                npc.AddMood("Fatigue3");
            }
            else if (level == 3)
            {
                npc.AddMood("Fatigue2");
            }
            else if (level == 4)
            {
                npc.AddMood("Fatigue1");
            }
            else
            {
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("Fatigue");
            }
            if (npc.IsPlayerThing)
            {
                if (old < level && level >= 4)
                {
                    if (MessageMgr.UseOldMessage)
                        MsgMgr.Instance.AddMsg(7, npc);
                    else
                        MessageMgr.Instance.AddMessage(49, new List<Thing>() { npc });
                }
            }
        }
    }

    /// <summary>
    /// Demon pressure that builds up in disciples while their mood is low. Each rise may trigger an
    /// IamDemon command.
    /// </summary>
    public class DemonNeed : NeedBase
    {
        public DemonNeed(Npc n)
            : base(g_emNeedType.Demons, n)
        {
            Value = 0;
        }

        /// <summary>
        /// Below 30 gives level 0. 30 to 50 gives 1, 50 to 80 gives 2, and 80 or more gives 3.
        /// </summary>
        public override int GetLevel()
        {
            if (RealValue >= 30 && RealValue < 50)
                return 1;
            if (RealValue >= 50 && RealValue < 80)
                return 2;
            if (RealValue >= 80)
                return 3;
            return 0;
        }
        /// <summary>
        /// Returns a negative rate, so Step raises the value. For example, a table entry of 5 gives
        /// -0.05, which adds 0.1 over dt 2. The table is indexed by the mind state level, 0 to 7.
        /// </summary>
        protected override float GetSubValue()
        {
            if (npc.Rank != g_emNpcRank.Disciple)
                return 0;
            if (npc.PropertyMgr.MoodData.RealMoodValue < 30)
            {

                return -0.01f * GameDefine.MindState2Demon[npc.Needs.GetNeedLevel(g_emNeedType.MindState)];
            }
            else
                return 0;
        }

        protected override void OnLevelChange(int level, int old)
        {

        }

        /// <summary>
        /// Also ignores a jump straight from 0 to 100. Only rises at level 1 or above can trigger
        /// the check.
        /// </summary>
        protected override void OnValueChange(float value, float old)
        {
            if (WorldMgr.Instance.IsLoading || (value == 100 && old == 0))
                return;

            if (value > old)
            {
                if (Level > 0)
                {
                    float sub = value - old;
                    // The chance grows with the square of the rise. For example, a rise of 1 at
                    // value 60 gives (1 + 0.02) / 100, which is about 1%.
                    float downProbability = (sub * sub + Value / (3000f)) / 100f;
                    if (World.RandomRate(downProbability))
                    {
                        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NoDemon))
                            return;
                        Command cmd = npc.CheckCommandSingle("IamDemon", false);
                        if (cmd == null)
                        {
                            npc.JobEngine.InterruptJob("IamDemon");
                            cmd = npc.AddCommandIfNotExist("IamDemon");
                            // Halving re-enters the setter as a fall, so no second roll occurs.
                            // Level is recomputed before it is copied into WorkParam0 below; for
                            // example, 60 halves to 30, giving level 1.
                            Value /= 2;
                        }
                        cmd.WorkParam0 = Level;
                        if (npc.IsPlayerThing && !npc.IsVistor)
                        {
                            GameWatch.Instance.Achievement.UnLockAchievement(2017);
                            UILogicMgr.Instance.ShowMiniHelp(32);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mind state for disciples. The stored Value is offset by a property, and Step moves it at
    /// speeds that depend on the level and the NPC's behaviour kind.
    /// </summary>
    public class MindStateNeed : NeedBase
    {

        public MindStateNeed(Npc n)
            : base(g_emNeedType.MindState, n)
        {
            Value = 60;
            // Floor of 0 for Step; the ceiling stays at 100, so the levels also depend on the
            // MindStateBaseValue offset.
            Range.x = 0;
        }

        public override float RealValue
        {
            get
            {
                return Value + npc.GetProperty("MindStateBaseValue");
            }
        }

        protected override float GetSubValue()
        {
            if (npc.Rank != g_emNpcRank.Disciple)
                return 0;
            if (npc.IsSleeping)
                return 0;
            int lv = GetLevel();

            // The table is indexed by level (0 to 7) and not level minus 1, and then by behaviour
            // kind.
            float v = GameDefine.MindStateChangeSpeeds[lv][(int)npc.PropertyMgr.Practice.BehaviourKind] * npc.GetProperty("SpeedOfMindStateCoefficient");
            if (v > 0)
            {
                // For example, v = 0.2 with a mood property of 0.5 gives 0.3, returned as -0.3, so
                // the value rises. v = -0.2 with the same property is capped to 0.25, giving
                // -0.15, returned as 0.15, so the value falls.
                v *= 1f + npc.GetProperty(GameEventMgr.Instance.GetCurDriver().MindStateMoods);
            }
            else
            {
                v *= 1f - Mathf.Min(0.25f, npc.GetProperty(GameEventMgr.Instance.GetCurDriver().MindStateMoods)); //负面情绪限制最少为速度 - 0.25 否则会出现神话情绪出现无限降低智慧的情况
            }
            return -v;
        }

        /// <summary>
        /// RealValue of 100 or more gives 7, 95 gives 6, 85 gives 5, 70 gives 4, 50 gives 3, 30
        /// gives 2, 0 gives 1, and a negative value gives 0.
        /// </summary>
        public override int GetLevel()
        {
            if (RealValue >= 100)
                return 7;
            if (RealValue >= 95 && RealValue < 100)
                return 6;
            if (RealValue >= 85 && RealValue < 95)
                return 5;
            if (RealValue >= 70 && RealValue < 85)
                return 4;
            if (RealValue >= 50 && RealValue < 70)
                return 3;
            if (RealValue >= 30 && RealValue < 50)
                return 2;
            if (RealValue >= 0 && RealValue < 30)
                return 1;
            return 0;
        }

        protected override void OnLevelChange(int level, int old)
        {
            if (npc.Rank != g_emNpcRank.Disciple)
                return;
            if (World.Instance.NewBee)
            {
                if (npc.IsPlayerThing && !npc.IsVistor)
                {
                    if (level >= 4)
                    {
                        TeachMgr.Instance.FinishTask(21);
                    }
                }
            }

            // A fall to level 2 or lower posts a player message. A later rise above level 2
            // removes message 22 through MessageMgr.
            if (old > level)
            {
                if (level <= 2)
                {
                    if (npc.IsPlayerThing && !npc.IsVistor)
                    {
                        if (MessageMgr.UseOldMessage)
                            MsgMgr.Instance.AddMsg(6, npc);
                        else
                            MessageMgr.Instance.AddMessage(22, new List<Thing>() { npc });
                    }
                }
            }
            if (old < level)
            {
                if (level > 2)
                {
                    if (npc.IsPlayerThing && !npc.IsVistor)
                    {
                        MessageMgr.Instance.RemoveMessage(22, new List<Thing>() { npc });
                    }
                }
            }
        }

        protected override void OnValueChange(float value, float old)
        {
            // Compares the stored Value, not RealValue, and fires only when it crosses 50
            // downwards.
            if (npc.IsPlayerThing && value < 50f && old >= 50f)
            {
                UILogicMgr.Instance.ShowMiniHelp(31);
            }
        }
    }

    /// <summary>
    /// Practice reserve, starting at 200. Step only refills it while the NPC sleeps; it drops only
    /// through direct changes. Each 10 points consumed raises the NPC's NpcLingMaxValue.
    /// </summary>
    public class PracticeNeed : NeedBase
    {
        private BiomeNeedData NeedDef;
        /// <summary>
        /// Consumption carried over between drops, always below 10 after OnValueChange.
        /// </summary>
        private float offset;
        public PracticeNeed(Npc n)
            : base(g_emNeedType.Practice, n)
        {
            NeedDef = n.map.Biomedef.Needs.Rest;
            Value = 200;
            Range.x = 0;
            Range.y = 9999;
        }

        /// <summary>
        /// 30 or more gives 1, 1 to 30 gives 2, and below 1 gives 3.
        /// </summary>
        public override int GetLevel()
        {
            if (RealValue >= 30)
                return 1;
            if (RealValue >= 1)
                return 2;
            return 3;
        }

        protected override float GetSubValue()
        {
            // The rate is zero while awake and negative while asleep, so Step only ever raises
            // this need.
            if (!npc.IsSleeping)
                return 0;
            float v = -0.01f * npc.GetProperty("PracticeFoodRecoveryConstant");
            return v;
        }

        protected override void OnValueChange(float value, float old)
        {
            if (old > value)
            {
                // For example, offset 7 and a drop of 25 make 32. The loop adds three increments
                // of 0.1 times the coefficient and leaves 2.
                offset += old - value;
                float step = 10f;
                while (offset >= step)
                {
                    offset -= step;
                    npc.PropertyMgr.ModifierProperty("NpcLingMaxValue", 0f, 0f, 0.1f * npc.GetProperty("DeepPracticeSpeedSpecialCoefficient"), 0f);
                }
            }
            // Negative results are reset to 0 directly, without running the hooks.
            if (value < 0)
                m_fValue = 0;
        }

        protected override void OnLevelChange(int level, int old)
        {
            Command cmd = npc.AddCommandIfNotExist("PracticeFood");
            cmd.WorkParam0 = level;
            if (level == 3)
            {
                npc.AddMood("Mood_PracticeFoodScanty");
            }
            else
            {
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("Mood_PracticeFoodScanty");
            }
        }
    }

    /// <summary>
    /// Entertainment need. It drains while awake and healthy, adds one of six entertainment moods
    /// by value, and pushes a GetFun command.
    /// </summary>
    public class FunNeed : NeedBase
    {
        private BiomeNeedData NeedDef;
        public FunNeed(Npc n)
            : base(g_emNeedType.Fun, n)
        {
            NeedDef = n.map.Biomedef.Needs.Fun;
            Value = 100;
        }

        /// <summary>
        /// Also returns 0 at or below 0, so the value rests near 0 instead of falling to the floor.
        /// </summary>
        protected override float GetSubValue()
        {
            if (npc.IsSleeping || npc.IsBrokenNeck || npc.CheckHealthState(g_emNpcHealthState.Dying) || npc.CheckHealthState(g_emNpcHealthState.Coma)
                || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
                return 0;
            if (RealValue <= 0)
                return 0;
            int lv = GetLevel();
            return NeedDef.SubSpeed[lv - 1] * npc.GetProperty("HappyConsumeConstant");
        }

        /// <summary>
        /// 30 or more gives 1, 0.01 to 30 gives 2, and anything lower gives 3.
        /// </summary>
        public override int GetLevel()
        {
            if (RealValue >= 30)
                return 1;
            if (RealValue >= 0.01f && RealValue < 30)
                return 2;
            return 3;
        }

        protected override void OnValueChange(float value, float old)
        {
            // Moods are updated only when the integer part of the value changes or the value
            // crosses 0.01, which avoids re-adding them on every small step.
            if ((int)value == (int)old && (value < 0.01) == (old < 0.01))
                return;
            // The mood bands are finer than the levels. For example, 45 adds Entertainment3 while
            // the level stays at 1.
            if (value < 0.01)
            {
                npc.AddMood("Entertainment1");
            }
            else if (value >= 0.01 && value < 30)
            {
                npc.AddMood("Entertainment2");
            }
            else if (value >= 30 && value < 50)
            {
                npc.AddMood("Entertainment3");
            }
            else if (value >= 50 && value < 70)
            {
                npc.AddMood("Entertainment4");
            }
            else if (value >= 70 && value < 90)
            {
                npc.AddMood("Entertainment5");
            }
            else if (value >= 90)
            {
                npc.AddMood("Entertainment6");
            }
        }
        protected override void OnLevelChange(int level, int old)
        {
            Command cmd = npc.AddCommandIfNotExist("GetFun");
            cmd.WorkParam0 = level;
            // At level 3, the current job gives way to GetFun unless it already runs that command
            // or the NPC is fighting.
            if (level >= 2 && level == 3)
            {
                if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
                {
                    if (npc.FightBody == null || !npc.FightBody.IsFighting)
                    {
                        npc.JobEngine.InterruptJob("GetFun");
                    }
                }
            }
            if (old < level && level == 3)
            {
                if (npc.IsPlayerThing)
                {
                    if (MessageMgr.UseOldMessage)
                        MsgMgr.Instance.AddMsg(5, npc);
                    else
                        MessageMgr.Instance.AddMessage(48, new List<Thing>() { npc });
                }
            }
        }
    }

    /// <summary>
    /// Thirst for ordinary NPCs, handled like FoodNeed but with the Water definition, the
    /// DrinkWater command and the Thirsty moods.
    /// </summary>
    public class WaterNeed : NeedBase
    {
        private BiomeNeedData NeedDef;
        public WaterNeed(Npc n)
            : base(g_emNeedType.Water, n)
        {
            NeedDef = n.map.Biomedef.Needs.Water;
            // Allows drinking above 100, up to 160. Amounts over 100 drain twenty times faster.
            Range.y = 160;
        }
        protected override float GetSubValue()
        {
            if (npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
                return 0;

            int lv = GetLevel();
            float v = NeedDef.SubSpeed[lv - 1] * npc.GetProperty("WaterConsumeConstant");

            if (npc.IsSleeping)
                v *= 0.33f;
            if (Value > 100)
                v *= 20;
            return v;
        }

        protected override void OnLevelChange(int level, int old)
        {
            // Updates WorkParam0 and refreshes the creation time only when WorkParam differs from
            // the level, as in FoodNeed.
            Command cmd = npc.AddCommandIfNotExist("DrinkWater");
            if (cmd.WorkParam == null || (int)cmd.WorkParam != level)
            {
                cmd.WorkParam0 = level;
                cmd.RefushCreateTime();
            }

            if (level >= 2 && level == 4)
            {
                // 口渴到末期战斗危险
                if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
                {
                    if (npc.FightBody == null || !npc.FightBody.IsFighting)
                    {
                        npc.JobEngine.InterruptJob("DrinkWater");
                        cmd.DebugFix(npc);
                    }
                }
            }

            if (level == 2)
            {
                npc.AddMood("Thirsty3");
            }
            else if (level == 3)
            {
                npc.AddMood("Thirsty2");
            }
            else if (level == 4)
            {
                npc.AddMood("Thirsty1");
            }
            else
            {
                npc.PropertyMgr.MoodData.RemoveMoodByGroup("Thirsty");
            }
            if (npc.IsPlayerThing)
            {
                if (old < level && level >= 4)
                {
                    if (MessageMgr.UseOldMessage)
                        MsgMgr.Instance.AddMsg(8, npc);
                    else
                        MessageMgr.Instance.AddMessage(47, new List<Thing>() { npc });
                }
            }

        }

        protected override void OnValueChange(float value, float old)
        {
            // Each further 4 units lost below 0 deal whole-body damage again, unless the NPC is
            // fighting. The value is then reset to 0 without running the hooks.
            if (value <= -4)
            {
                if (npc.FightBody == null || !npc.FightBody.IsFighting)
                {
                    if (!string.IsNullOrEmpty(NeedDef.Damage))
                    {
                        npc.PropertyMgr.BodyData.AddDamage("TheWholeBody", NeedDef.Damage, 1);
                        Command cmd = npc.AddCommandIfNotExist("DrinkWater");
                        cmd.m_cLock.FixNpcJobLock("JobFeedHim");
                    }
                }
                m_fValue = 0;
            }
        }
    }

    /// <summary>
    /// Hunger for animals. It is registered under the Food type and keeps the default ceiling of
    /// 100. There is no consumption multiplier, no surplus speed-up, and no moods or messages.
    /// </summary>
    public class AnimalFoodNeed : NeedBase
    {
        BiomeNeedData NeedDef;
        public AnimalFoodNeed(Npc n)
            : base(g_emNeedType.Food, n)
        {
            NeedDef = n.map.Biomedef.Needs.Food;
        }

        protected override float GetSubValue()
        {
            if (npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
                return 0;

            int lv = GetLevel();
            float v = NeedDef.SubSpeed[lv - 1];

            if (npc.IsSleeping)
                v *= 0.33f;

            return v;
        }

        /// <summary>
        /// Interrupts the current job at level 4 even while fighting, unlike FoodNeed.
        /// </summary>
        protected override void OnLevelChange(int level, int old)
        {
            Command cmd = npc.AddCommandIfNotExist("EatFood");
            if (cmd.WorkParam == null || (int)cmd.WorkParam != level)
            {
                cmd.WorkParam0 = level;
                cmd.RefushCreateTime();
            }

            //饥饿到末期战斗危险
            if (level >= 2 && level == 4)
            {
                if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
                {
                    npc.JobEngine.InterruptJob("EatFood");
                }
            }
        }

        protected override void OnValueChange(float value, float old)
        {
            // Damage does not depend on fighting state, and no command lock is set. The reset to 0
            // bypasses the hooks.
            if (value <= -4)
            {
                if (!string.IsNullOrEmpty(NeedDef.Damage))
                {
                    npc.PropertyMgr.BodyData.AddDamage("TheWholeBody", NeedDef.Damage, 1);
                }
                m_fValue = 0;
            }

        }
    }

    /// <summary>
    /// Fatigue for animals, reusing the RestNeed constructor but with a plain drain and no moods or
    /// messages.
    /// </summary>
    public class AnimalRestNeed : RestNeed
    {
        BiomeNeedData NeedDef;
        public AnimalRestNeed(Npc n)
            : base(n)
        {
            NeedDef = n.map.Biomedef.Needs.Rest;
            Value = 100;
        }
        /// <summary>
        /// Without RestNeed's stop at 0 or its property multiplier, the value can keep falling down
        /// to the -100 floor.
        /// </summary>
        protected override float GetSubValue()
        {
            if (npc.IsSleeping || npc.IsBrokenNeck || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED))
                return 0;

            if (npc.CheckHealthState(g_emNpcHealthState.Coma))
                return 0;

            int lv = GetLevel();
            float v = NeedDef.SubSpeed[lv - 1];

            if (npc.CheckHealthState(g_emNpcHealthState.Downed) || npc.CheckHealthState(g_emNpcHealthState.Dying))
                v *= 3;

            return v;
        }

        /// <summary>
        /// Interrupts the current job at level 4 without checking for a fight.
        /// </summary>
        protected override void OnLevelChange(int level, int old)
        {
            Command cmd = npc.AddCommandIfNotExist("TakeRest");
            cmd.WorkParam0 = level;
            // 疲劳到末期战斗危险
            if (level >= 2 && level == 4)
            {
                if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.CMD != cmd)
                {
                    npc.JobEngine.InterruptJob("TakeRest");
                }
            }
        }
    }
}
