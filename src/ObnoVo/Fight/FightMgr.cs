/*
 * Runs combat as a module. It loads the fight damage tables from XML, owns the skill template,
 * missile and fabao sub-managers, keeps live fight bodies grouped by camp, and applies melee and
 * spell effects. Init publishes the instance through the static Instance before the sub-managers
 * initialize, and Destroy clears it last. Save, Load, AfterLoad and Destroy forward to the three
 * sub-managers in one fixed order, while Step advances only missiles and fabao. Bodies enter the
 * camp lists through AddFightBody, move with ChangeCamp and leave with RemoveFightBody, and
 * GetFightBodyByRadius reads those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.Modifier;
using System.Collections;
using ObnoVo.SaveLoad;

namespace ObnoVo.Fight
{
    public class FightMgr : IManagerModule
    {
        private KTabObject FightDamage;
        /// <summary>
        /// Fight bodies per camp, keyed by the camp's int value. A list is created on the first add
        /// to its camp and is never removed, so a camp that never had a body has no list.
        /// </summary>
        private Dictionary<int, List<FightBody>> m_mapFightBodyList = new Dictionary<int, List<FightBody>>();
        public FightSkilTemplate SkillTemplate = new FightSkilTemplate();
        public MissileMgr MissileMgr = new MissileMgr();
        public FabaoMgr FabaoMgr = new FabaoMgr();


        //战斗伤害表
        private Dictionary<String, FightDamagesDef> Damages = new Dictionary<string, FightDamagesDef>();

        public FightMgr() { }

        public static FightMgr Instance { get; private set; }

        public override void Init()
        {
            // Assigned before the loads below, so Instance is already non-null while the
            // definitions and sub-managers initialize.
            Instance = this;
            InitFightDef();
            SkillTemplate.Init();
            MissileMgr.Init();
            FabaoMgr.Init();
        }

        private void InitFightDef()
        {
            // Cleared first so that a repeated Init starts from an empty table.
            Damages.Clear();
            try
            {
                String content = GFileUtil.ReadTXT("Settings/Fight/FightDef.xml", false);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(FightDamagesDefs));
                // DTD processing is ignored and no resolver is set, so the reader does not fetch
                // external entities.
                FightDamagesDefs def = (FightDamagesDefs)xmlSerializer.Deserialize(XmlReader.Create(new StringReader(content), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

                foreach (FightDamagesDef d in def.FightDamages)
                {
                    // Entries are keyed by Name, and a later duplicate replaces an earlier one.
                    Damages[d.Name] = d;
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure is only logged. Damages then holds whatever was added
                // before the failure, and the getters that index it by name throw
                // KeyNotFoundException for any name that is missing.
                KLog.Err(ex.ToString());
            }

            // For any language other than cn, texts from that language's folder overwrite fields
            // of definitions that are already loaded. Names with no loaded definition are ignored,
            // and empty content leaves the base texts in place.
            if (TFMgr.Instance.Language != Language.cn.ToString())
            {
                String tpath = String.Format("Language/{0}/Settings/Fight/FightDef.xml", TFMgr.Instance.Language);
                String tcontent = GFileUtil.ReadTXT(tpath, false);
                if (!String.IsNullOrEmpty(tcontent))
                {
                    XmlSerializer txmlSerializer = new XmlSerializer(typeof(XmlTexts));
                    XmlTexts texts = (XmlTexts)txmlSerializer.Deserialize(XmlReader.Create(new StringReader(tcontent), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

                    if(texts != null)
                    {
                        foreach (XmlText t in texts.texts)
                        {
                            FightDamagesDef d = null;
                            if (Damages.TryGetValue(t.Name, out d))
                            {
                                GameUlt.FillText<FightDamagesDef>(d, t);
                            }
                        }
                    }
                }
            }
        }

        public override void Save(SaveLoad.SL_GAME data)
        {
            SkillTemplate.Save(data);
            MissileMgr.Save(data);
            FabaoMgr.Save(data);
        }

        /// <summary>
        /// Each sub-manager's enumerator is yielded in turn, so the loads run one after another in
        /// the same order as Save.
        /// </summary>
        public override IEnumerator Load(SL_GAME data)
        {
            yield return SkillTemplate.Load(data);
            yield return MissileMgr.Load(data);
            yield return FabaoMgr.Load(data);
        }

        public override void AfterLoad(SL_GAME data)
        {
            SkillTemplate.AfterLoad(data);
            MissileMgr.AfterLoad(data);
            FabaoMgr.AfterLoad(data);
        }

        /// <summary>
        /// Returns the live list for the camp rather than a copy, or null when no body has ever
        /// been added to that camp.
        /// </summary>
        public List<FightBody> GetFightBodys(g_emFightCamp camp)
        {
            List<FightBody> list = null;
            m_mapFightBodyList.TryGetValue((int)camp, out list);
            return list;
        }

        /// <summary>
        /// The skill template is not stepped.
        /// </summary>
        public override void Step(float dt)
        {
            MissileMgr.Step(dt);
            FabaoMgr.Step(dt);
        }
        public override void Destroy()
        {
            SkillTemplate.Destroy();
            MissileMgr.Destroy();
            FabaoMgr.Destroy();
            // Instance stays set until all three sub-managers have been destroyed.
            Instance = null;
        }

        public FightSkillDef GetSkillDef(String name)
        {
            return SkillTemplate.GetDef(name);
        }

        public List<NpcDamagePackUnit> GetFightDamages_Fabao()
        {
            // Indexes Damages by a fixed name, so that key must have been loaded from
            // FightDef.xml.
            return Damages["FaBao"].Packs;
        }

        public List<NpcDamagePackUnit> GetFightDamages_Skill()
        {
            return Damages["Skill"].Packs;
        }

        /// <summary>
        /// Maps each of the five elements to its pack list by name. Any other kind, None included,
        /// returns null.
        /// </summary>
        public List<NpcDamagePackUnit> GetFightDamages_Element(g_emElementKind kind)
        {
            switch (kind)
            {
                case g_emElementKind.Jin:
                    return Damages["Jin"].Packs;
                case g_emElementKind.Mu:
                    return Damages["Mu"].Packs;
                case g_emElementKind.Shui:
                    return Damages["Shui"].Packs;
                case g_emElementKind.Huo:
                    return Damages["Huo"].Packs;
                case g_emElementKind.Tu:
                    return Damages["Tu"].Packs;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Files the body under its current Camp. There is no duplicate check, so adding the same
        /// body twice lists it twice.
        /// </summary>
        public void AddFightBody(FightBody body)
        {
            List<FightBody> list = null;
            if(!m_mapFightBodyList.TryGetValue((int)body.Camp, out list))
            {
                list = new List<FightBody>();
                m_mapFightBodyList[(int)body.Camp] = list;
            }
            list.Add(body);
        }

        /// <summary>
        /// Expects body.Camp to already hold the new camp, because AddFightBody files the body by
        /// that value. A Free old camp is not looked up. Any other old camp must have a list, or
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        public void ChangeCamp(FightBody body, g_emFightCamp oldcamp)
        {
            if(oldcamp != g_emFightCamp.Free)
            {
                m_mapFightBodyList[(int)oldcamp].Remove(body);
            }
            AddFightBody(body);
        }

        /// <summary>
        /// Uses the body's current Camp, so call it before the camp changes. Only the first
        /// occurrence is removed, and a camp with no list makes this a no-op.
        /// </summary>
        public void RemoveFightBody(FightBody body)
        {
            List<FightBody> list = null;
            if(!m_mapFightBodyList.TryGetValue((int)body.Camp, out list))
            {
                return;
            }
            m_mapFightBodyList[(int)body.Camp].Remove(body);
        }

        //法术冷却时间
        public float GetSkillCD(FightSkillDef def, Npc npc)
        {
            // Multiplies by 1 plus the npc's property, so CD 8 with -0.25 gives 6. Without an npc
            // the base CD is returned.
            return def.CD * (npc == null ? 1 : 1 + npc.GetProperty("NpcFight_SpellCoolDownAddP"));
        }


        //法术冷却时间
        public float GetSkillCD(String name, Npc npc)
        {
            FightSkillDef def = GetSkillDef(name);
            return GetSkillCD(def, npc);
        }

        //法术施法时间
        public float GetSkillCastTime(string name, Npc npc)
        {
            FightSkillDef def = GetSkillDef(name);
            // Uses the same scaling as the cooldown: SingTime 2 with 0.5 gives 3.
            return def.SingTime * (npc == null ? 1 : 1 + npc.GetProperty("NpcFight_SpellCastTimeAddP"));
        }

        /// <summary>
        /// Resolves one melee blow from npc on Target. The steps are a hit roll, an instant kill
        /// for some npc targets, a dodge roll, then weapon damage, skill damage, extra damage packs
        /// and a hit sound. Misses and dodges still call ReduceDamage with 0.
        /// </summary>
        public void MeleeDamage(FightBody Target, Npc npc, FightSkillDef skilldef)
        {
            if(skilldef == null || Target == null || Target.BindThing == null || npc == null)
            {
                return;
            }

            if (skilldef.HitEffect > 0)
            {
                // The hit effect spawns before the validity check below, so it shows even when the
                // blow is then skipped.
                GameObject effect = EffectPool.Instance.GetEffect(skilldef.HitEffect, Target.BindThing.ViewHitPos, 5);
            }

            if (Target == null || !Target.FB_IsVaild(npc, false))
            {
                return;
            }

            ItemThing item = null;
            if (npc != null)
            {
                item = npc.Equip.GetWeapon();
            }
            float hitRange = npc == null ? 1.0f : npc.GetProperty("NpcFight_BaseHitChance");
            // The rate passed to the hit roll is never below 0.3.
            hitRange = Mathf.Max(0.3f, hitRange);
            if (World.RandomRate(hitRange))
            {
                float dodgeRange = 0;
                if (Target.BindThing.ThingType == g_emThingType.Npc)
                {
                    Npc targetNpc = Target.BindThing as Npc;
                    // An npc target in any health state other than None or Demon, and not already
                    // dead, is killed outright and gets no further damage or sound.
                    if (targetNpc != null && targetNpc.HealthState != g_emNpcHealthState.None &&
                        targetNpc.HealthState != g_emNpcHealthState.Demon && !targetNpc.IsDeath)
                    {
                        targetNpc.PropertyMgr.BodyData.Kill(null, false);
                        return;
                    }
                    // Only npc targets get a dodge chance; other targets keep 0.
                    dodgeRange = targetNpc.GetProperty("NpcFight_BaseDodgeChance");
                }

                if (!World.RandomRate(dodgeRange))
                {
                    if (item != null)
                    {
                        // Weapon damage grows by 10% per Rate step times the quality value, then
                        // varies by ±20%. Example: Damage 20, Rate 2 and quality 1.5 give 20 × 1.3
                        // = 26, rolled between 20.8 and 31.2.
                        float dmg = item.def.Item.Equip.Damage * (1 + item.Rate * 0.1f * item.GetQualityEquipValue()) * World.RandomRange(0.8f, 1.2f);
                        Target.BindThing.ReduceDamage(dmg, npc, g_emElementKind.None, g_emDamageSource.None);
                        GameObject effect = EffectPool.Instance.GetEffect(10001, Target.BindThing.ViewHitPos, 2);
                    }

                    if (Target.BindThing != null && Target.BindThing.ThingType == g_emThingType.Npc)
                    {
                        // Npc targets also take the skill's damage, with a bonus of a random 0 to
                        // 0.2 plus the same weapon factor (0.3 in the example above). The weapon's
                        // name is passed only for non-normal weapons. If this returns true and a
                        // weapon is held, its AtkDamage packs are applied with a fresh bonus roll.
                        // The source label is the attacker's name, plus the weapon name for
                        // non-normal weapons.
                        if (Target.BindThing.ReduceDamage(skilldef, npc, World.RandomRange(0f, 0.2f) + (item == null ? 0 : item.Rate * 0.1f * item.GetQualityEquipValue()), item == null || item.IsNormalWeapon ? null : item.GetName()) && item != null)
                        {
                            GameDefine.RandomDamage(Target.BindThing as Npc, item.def.Item.Equip.AtkDamage, World.RandomRange(0f, 0.2f) + item.Rate * 0.1f * item.GetQualityEquipValue(), npc.GetName() + (item.IsNormalWeapon ? null : TFMgr.Get("的") + item.GetName()));
                        }
                    }

                    // Unarmed blows use the None sound set.
                    String sound = FightDefine.GetHitSound(item == null ? g_emWeaponKind.None : item.def.Item.Equip.WeaponKind);
                    if (!String.IsNullOrEmpty(sound))
                    {
                        if (npc.view != null)
                            npc.view.PlayAudio(sound);
                    }
                }
                else
                {
                    Target.BindThing.ReduceDamage(0, npc, g_emElementKind.None, g_emDamageSource.None);
                }
            }
            else
            {
                Target.BindThing.ReduceDamage(0, npc, g_emElementKind.None, g_emDamageSource.None);
            }
        }

        /// <summary>
        /// Applies a landed skill to Target according to its Kind. Target and its BindThing are
        /// used without null checks. The buff kinds cast BindThing to Npc, so their targets must be
        /// npcs.
        /// </summary>
        public void SkillDamageApply(FightBody Target, Npc npc, FightSkillDef skilldef)
        {
            if (skilldef.HitEffect > 0)
            {
                GameObject effect = EffectPool.Instance.GetEffect(skilldef.HitEffect, Target.BindThing.ViewPos, 5);
            }

            if (skilldef.Kind == g_emFightSkillKind.Damage)
            {
                if (Target.BindThing.ThingType == g_emThingType.Npc)
                {
                    Npc targetNpc = Target.BindThing as Npc;
                    // Like MeleeDamage, an npc target in a health state other than None is killed
                    // outright, but here the Demon state is included.
                    if (targetNpc != null && targetNpc.HealthState != g_emNpcHealthState.None &&
                        !targetNpc.IsDeath)
                    {
                        targetNpc.PropertyMgr.BodyData.Kill(null, false);
                        return;
                    }
                }
                // When ReduceDamage returns true, two rounds of random damage follow: first the
                // general skill packs, then the packs for the skill's element.
                if (Target.BindThing.ReduceDamage(skilldef, npc))
                {
                    GameDefine.RandomDamage(Target.BindThing as Npc, GetFightDamages_Skill(), 1f, String.Format(TFMgr.Get("{0}释放的{1}"), npc.GetName(), skilldef.DisplayName));
                    GameDefine.RandomDamage(Target.BindThing as Npc, GetFightDamages_Element(skilldef.Element), 1f, String.Format(TFMgr.Get("{0}释放的{1}"), npc.GetName(), skilldef.DisplayName));
                }

                // Huo spells on a grounded target start a fire at its cell 20% of the time. A
                // target that is not an npc counts as grounded.
                if (skilldef.Element == g_emElementKind.Huo && !(Target.BindThing is Npc && (Target.BindThing as Npc).IsFlying))
                {
                    if (World.RandomRate(0.2f) && npc != null)
                    {
                        npc.map.Spread.AddFireAtKey(Target.BindThing.Key, 1, true);
                    }
                }
            }
            else if (skilldef.Kind == g_emFightSkillKind.Health)
            {
                // Restores ling scaled by the caster's NpcFight_SpellPowerAddP value directly, not
                // by 1 plus it.
                Target.BindThing.AddLing(skilldef.Value * npc.GetProperty("NpcFight_SpellPowerAddP"));
            }
            else if (skilldef.Kind == g_emFightSkillKind.Fabao)
            {
                // Each buff kind adds a named modifier with Value as its strength and Value2 as
                // its duration, flagged as a fight modifier.
                ModifierBase modifier = (Target.BindThing as Npc).AddModifier("Sys_FabaoPowerAdd", skilldef.Value, false, 1);
                modifier.Duration = skilldef.Value2;
                modifier.FightModifier = true;
            }
            else if (skilldef.Kind == g_emFightSkillKind.Skill)
            {
                ModifierBase modifier = (Target.BindThing as Npc).AddModifier("Sys_SkillPowerAdd", skilldef.Value, false, 1);
                modifier.Duration = skilldef.Value2;
                modifier.FightModifier = true;
            }
            else if (skilldef.Kind == g_emFightSkillKind.Sheild)
            {
                ModifierBase modifier = (Target.BindThing as Npc).AddModifier("Sys_SheildPowerAdd", skilldef.Value, false, 1);
                modifier.Duration = skilldef.Value2;
                modifier.FightModifier = true;
            }
        }

        /// <summary>
        /// Collects valid bodies of one camp whose view position lies within r of pos, edge
        /// inclusive, into a new list. An unknown camp gives an empty list.
        /// </summary>
        public List<FightBody> GetFightBodyByRadius(g_emFightCamp camp, Vector3 pos, float r)
        {
            List<FightBody> result = new List<FightBody>();
            List<FightBody> pools = GetFightBodys(camp);
            if (pools != null)
            {
                foreach (FightBody pool in pools)
                {
                    // FB_IsVaild is called here with no npc.
                    if (!pool.FB_IsVaild(null))
                    {
                        continue;
                    }

                    if (Vector3.Distance(pos, pool.BindThing.ViewPos) > r)
                    {
                        continue;
                    }

                    result.Add(pool);
                }
            }
            return result;
        }
    }
}
