/*
 * Base of modifiers on an npc: Init binds a def and the npc's NpcPropertyMgr, Enter adds the def's
 * effects scaled by Scale times Stack, and Leave takes off what was added and may chain an end
 * modifier. Step counts time and marks the modifier invalid once its duration has elapsed, but
 * does not call Leave. def and Mgr are not serialized, so AfterLoad must run before anything reads
 * def; it rebuilds def from the feature, experience or def name. Subclasses add behaviour through
 * OnEnter, OnLeave and OnStep.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 人物身上的modifier：按def给属性、技能、禁止工作、伤势、心情、标记、世界标记加成，结束时撤销
    /// 子类(ObnoVo.Modifier.Modifier_*)在OnEnter/OnLeave/OnStep里加自己的行为
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ModifierBase
    {
        [JsonProperty] public int ID;
        [JsonProperty] public string DefName;
        [JsonProperty] public string Name;
        [JsonProperty] public string Desc;
        /// <summary>
        /// Length in the units of the dt passed to Step; zero or below means no limit.
        /// </summary>
        [JsonProperty] public float Duration = -1f;
        [JsonProperty] public float KeepTime;
        [JsonProperty] public float Scale = 1f;
        [JsonProperty] public int Stack = 1;
        [JsonProperty] public bool IsVaild = true;
        [JsonProperty] public bool FightModifier;
        [JsonProperty] public string FromFeature;
        [JsonProperty] public string FromExperience;
        /// <summary>
        /// The factor last added by ApplyEffect, kept in saves so that a Leave after loading takes
        /// off exactly what was added, even if Scale or Stack have changed since.
        /// </summary>
        [JsonProperty] private float appliedScale;

        public ModifierDef def;
        public NpcPropertyMgr Mgr;

        public void Init(ModifierDef mdef, NpcPropertyMgr mgr, float scale, int stack)
        {
            def = mdef;
            DefName = mdef.Name;
            Mgr = mgr;
            Scale = scale;
            // Stack is at least 1. A positive def Duration is multiplied by the npc's
            // DurationProperty value, so 10 with a property of 1.5 gives 15.
            Stack = Mathf.Max(1, stack);
            Duration = mdef.Duration;
            if (Duration > 0 && !string.IsNullOrEmpty(mdef.DurationProperty))
            {
                Duration *= mgr.GetProperty(mdef.DurationProperty);
            }
        }

        public void AfterLoad(NpcPropertyMgr mgr)
        {
            Mgr = mgr;
            // Features and experiences carry inline defs, so def is rebuilt from the owner's entry
            // rather than looked up by DefName.
            if (!string.IsNullOrEmpty(FromFeature))
                def = ModifierMgr.Instance.GetInlineDef(NpcMgr.Instance.FeatureMgr.GetDef(FromFeature).ModifierDef, FromFeature);
            else if (!string.IsNullOrEmpty(FromExperience))
                def = ModifierMgr.Instance.GetInlineDef(NpcMgr.Instance.ExperienceMgr.GetDef(FromExperience).ModifierDef, FromExperience);
            else
                def = ModifierMgr.Instance.GetDef(DefName);
        }

        public string GetName()
        {
            return string.IsNullOrEmpty(Name) ? def.DisplayName : Name;
        }

        public string GetDesc()
        {
            return string.IsNullOrEmpty(Desc) ? def.Desc : Desc;
        }

        /// <summary>
        /// 生成属性加成的描述
        /// </summary>
        public string MakeDesc()
        {
            // Example: AddV 2 and AddP 0.1 with Scale 1 and Stack 3 append lines showing +6 and
            // +30% after the def's Desc.
            string s = def.Desc;
            if (def.Properties != null)
            {
                foreach (var p in def.Properties)
                {
                    if (p.AddV != 0)
                        s += string.Format("\n{0} {1:+0.##;-0.##}", p.Name, p.AddV * Scale * Stack);
                    if (p.AddP != 0)
                        s += string.Format("\n{0} {1:+0%;-0%}", p.Name, p.AddP * Scale * Stack);
                }
            }
            return s;
        }

        /// <summary>
        /// x为已过去的比例，y为总时长(小于0为无时限)
        /// </summary>
        public Vector2 GetCurDuration()
        {
            if (Duration <= 0)
                return new Vector2(0, -1);
            // Example: Duration 10 and KeepTime 4 give (0.4, 10).
            return new Vector2(Mathf.Clamp01(KeepTime / Duration), Duration);
        }

        public void Enter()
        {
            ApplyEffect(1);
            OnEnter();
        }

        public void Leave()
        {
            ApplyEffect(-1);
            OnLeave();
            // The end modifier is added only while the npc is alive.
            if (!string.IsNullOrEmpty(def.EndModifier) && !Mgr.me.IsDeath)
            {
                Mgr.AddModifier(def.EndModifier);
            }
        }

        /// <summary>
        /// 叠层或改变强度时重算加成
        /// </summary>
        public void ChangeStack(int stack)
        {
            // Removing at the stored factor and then adding at the new one keeps totals right:
            // going from Stack 2 to 3 at Scale 1 takes off twice each value, then adds three
            // times. The adding pass also applies the def's damages, moods and sub-modifiers
            // again.
            ApplyEffect(-1);
            Stack = Mathf.Max(1, stack);
            ApplyEffect(1);
        }

        public void Step(float dt)
        {
            if (!IsVaild)
                return;
            KeepTime += dt;
            // Expiry returns before OnStep, so the subclass gets no step on the tick it expires.
            if (Duration > 0 && KeepTime >= Duration)
            {
                IsVaild = false;
                return;
            }
            OnStep(dt);
        }

        /// <summary>
        /// sign=1加上def的效果，-1撤销上次加上的效果
        /// </summary>
        private void ApplyEffect(int sign)
        {
            // Adding uses Scale times Stack and removing uses the negated stored factor. A removal
            // with nothing applied returns early, so values are never taken off twice.
            float k = sign > 0 ? Scale * Stack : -appliedScale;
            if (sign < 0 && appliedScale == 0)
                return;
            appliedScale = sign > 0 ? k : 0;
            Npc me = Mgr.me;
            if (def.Properties != null)
            {
                foreach (var p in def.Properties)
                {
                    Mgr.ModifierProperty(p.Name, p.AddV * k, p.AddP * k, p.BAddV * k, p.BAddP * k);
                }
            }
            if (!string.IsNullOrEmpty(def.BaseFive))
            {
                // Up to five comma-separated numbers, the i-th added to base property i; entries
                // that fail to parse or equal 0 are skipped.
                string[] five = def.BaseFive.Split(',');
                for (int i = 0; i < five.Length && i < 5; i++)
                {
                    float v;
                    if (float.TryParse(five[i], out v) && v != 0)
                        Mgr.BaseData.AddAddion((g_emNpcBasePropertyType)i, v * k, 0);
                }
            }
            if (def.Skills != null)
            {
                foreach (var s in def.Skills)
                {
                    // Level is scaled and then rounded to a whole number of levels.
                    Mgr.SkillData.AddSkillAddion(s.Name, Mathf.RoundToInt(s.Level * k), s.Exp * k);
                }
            }
            if (def.BanJobs != null)
            {
                foreach (var j in def.BanJobs)
                {
                    Mgr.BanJob(j, sign);
                }
            }
            if (def.SpecialFlags != null)
            {
                foreach (var f in def.SpecialFlags)
                {
                    if (sign > 0)
                        me.AddSpecialFlag(f, 1);
                    else
                        me.SubSpecialFlag(f, 1);
                }
            }
            if (def.MapFlags != null)
            {
                foreach (var f in def.MapFlags)
                {
                    // World flags work as counters: each applied modifier adds 1 and its removal
                    // subtracts 1.
                    World.Instance.Flags[f] = World.Instance.GetFlag(f) + sign;
                }
            }
            // Damages, moods, sub-modifiers and hair are applied only when adding and are not
            // undone on removal.
            if (sign > 0)
            {
                if (def.Damages != null)
                {
                    foreach (var d in def.Damages)
                    {
                        Mgr.BodyData.AddDamage(Mgr.BodyData.GetPart(d.Part), d.Damage, d.Value);
                    }
                }
                if (def.Moods != null)
                {
                    foreach (var m in def.Moods)
                    {
                        me.AddMood(m, string.Empty);
                    }
                }
                if (def.Modifiers != null)
                {
                    foreach (var m in def.Modifiers)
                    {
                        Mgr.AddModifier(m);
                    }
                }
                if (def.Hair > 0)
                {
                    me.HairID = def.Hair;
                }
            }
            if (def.ModScale != 0)
            {
                // ScaleAdd moves by the def's ModScale regardless of Scale and Stack.
                me.ScaleAdd += def.ModScale * (sign > 0 ? 1 : -1);
            }
        }

        protected abstract void OnEnter();

        protected abstract void OnLeave();

        protected abstract void OnStep(float dt);
    }
}
