/*
 * Tracks an NPC's body as a tree of parts built from a BodyDef, with per-part integrity, staged
 * damages, elixir healing and the health, pain and death state that follow from them. AddDamage
 * records on each damage the pain (lastpvalue) and integrity loss (lastuvalue) it applied, so
 * RemoveDamage and UpdateDamageP can later undo or adjust exactly that amount. BrokenPart turns
 * integrity changes into property changes through EffectPartFunction, and hands a part to CutPart
 * once its integrity would reach zero. Step advances every damage toward healing or worsening,
 * swaps stages through Previous and Next, and recomputes HealthValue, Dying and death. GetSaveData
 * and AfterLoad persist counters, groups, elixirs, damages and removed part names, and AfterLoad
 * relies on the full-integrity tree the constructor has just built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.Fight;
using ObnoVo.Modifier;
using ObnoVo.SaveLoad;
using static ObnoVo.NpcBodyData;

namespace ObnoVo
{
    /// <summary>
    /// Owns the part tree, the registry of live damages by ID and the elixir and group state for
    /// one NPC, reached through Mgr.me for flags, moods, commands and death.
    /// </summary>
    public class NpcBodyData
    {
        /// <summary>
        /// One damage on one part. Serialization is opt-in, so Part and TreatValue are not saved,
        /// and AfterLoad re-links Part by looking up PartName.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class NpcDamage
        {
            /// <summary>
            /// Assigned from sDamageID in AddDamage, and the key of this damage in m_DamageID while
            /// it is registered.
            /// </summary>
            [JsonProperty]
            public int ID;

            /// <summary>
            /// Stage progress; AddDamage clamps it to 0..1, and Step removes the damage at 0 or
            /// below and moves to the Next stage at 1 or above when there is one.
            /// </summary>
            [JsonProperty]
            public float Progress;

            /// <summary>
            /// Remaining treatment time; Step counts it down by dt and adds Treat to recovery power
            /// only while it is above zero.
            /// </summary>
            [JsonProperty]
            public float TreatDuration;

            /// <summary>
            /// Extra recovery power added on top of RecoveryPower while TreatDuration is positive.
            /// </summary>
            [JsonProperty]
            public float Treat;

            /// <summary>
            /// Name of the owning part, saved so AfterLoad can find the part again through GetPart.
            /// </summary>
            [JsonProperty]
            public string PartName;

            /// <summary>
            /// Integrity this damage has already taken from its part. BrokenPart is only ever
            /// called with the difference from this value, so removing the damage restores exactly
            /// this much.
            /// </summary>
            [JsonProperty]
            public float lastuvalue;

            /// <summary>
            /// Progress already counted into pain; pain changes are applied as differences from
            /// this value.
            /// </summary>
            [JsonProperty]
            public float lastpvalue;

            [JsonProperty]
            public NpcDamageDef def;

            /// <summary>
            /// Source text used when building death-cause and wound descriptions.
            /// </summary>
            [JsonProperty]
            public string From;

            /// <summary>
            /// Overrides def.ValueMax when above zero; zero or negative means use the definition's
            /// value.
            /// </summary>
            [JsonProperty]
            public float ValueMax;

            /// <summary>
            /// Overrides def.ValueMin when above zero, the same way as ValueMax.
            /// </summary>
            [JsonProperty]
            public float ValueMin;

            /// <summary>
            /// Cleared when the damage leaves the body, so stale references held elsewhere can tell
            /// it is gone. RemoveDamage ignores entries where this is false.
            /// </summary>
            [JsonProperty]
            public bool IsVaild = true;

            /// <summary>
            /// Progress change per unit of time, set each Step as (Trend minus effective recovery
            /// power) / 100; negative values heal.
            /// </summary>
            public float TreatValue;


            public NpcDamage()
            {
            }

            public float GetProgress()
            {
                // A Progress of exactly 2 is read as 1 here and in GetValue; any other value
                // passes through unchanged.
                return Progress == 2 ? 1 : Progress;
            }

            public float GetValue()
            {
                // Interpolates between the minimum and maximum by progress; with def minimum 0.1,
                // maximum 0.5 and Progress 0.5 the value is 0.3. Mathf.Lerp clamps the fraction to
                // 0..1.
                return Mathf.Lerp(ValueMin > 0 ? ValueMin : def.ValueMin, ValueMax > 0 ? ValueMax : def.ValueMax, Progress == 2 ? 1 : Progress);
            }
            /// <summary>
            /// Not serialized; set by AddDamage and by AfterLoad after a load.
            /// </summary>
            public NpcBodyData.NpcBodyPart Part;
        }

        /// <summary>
        /// Node of the body tree. BodyRoot is a def-less node whose children are the top-level
        /// parts from the BodyDef.
        /// </summary>
        public class NpcBodyPart
        {
            public BodyPartDef def;
            public Npc Owner;

            /// <summary>
            /// 1 means whole and 0 means removed. BrokenPart keeps Flesh and Meridian parts at 0.01
            /// or more, so damage alone never cuts them.
            /// </summary>
            public float Integrity;

            /// <summary>
            /// The parent node; for top-level parts this is BodyRoot, whose def is null.
            /// </summary>
            public NpcBodyPart Parent;

            /// <summary>
            /// Nearest ancestor-or-self whose Kind is Any, as set by InitParts; null when no such
            /// node is above the part. AddDamage uses its EquipType to damage equipment.
            /// </summary>
            public NpcBodyPart Root;

            public List<NpcBodyPart> Child = new List<NpcBodyPart>();

            public List<NpcDamage> Damages = new List<NpcDamage>();

            /// <summary>
            /// Cached weight; -1 means not computed yet.
            /// </summary>
            private float Weight = -1;

            public NpcBodyPart()
            {
            }


            /// <summary>
            /// Returns the part's share of the body as its own Rate times its parent's weight,
            /// cached after the first call. A parent with no def counts as 1, so top-level parts
            /// use their own Rate; a parent Rate of 0.5 and child Rate of 0.2 give the child 0.1. A
            /// def-less node returns 0 and caches nothing.
            /// </summary>
            public float GetWeight()
            {
                if (def == null)
                {
                    return 0;
                }
                if (Weight == -1)
                {
                    if (Parent == null)
                    {
                        Weight = def.Rate;
                    }
                    else
                    {
                        float m = Parent.GetWeight();
                        if (Parent.def == null)
                        {
                            m = 1;
                        }
                        Weight = def.Rate * m;
                    }
                }
                return Weight;
            }
        }
        /// <summary>
        /// Active elixir effect, keyed by the item name in m_mapElixirs.
        /// </summary>
        public class ElixirTreatTreatData
        {
            /// <summary>
            /// Remaining time, lowered by dt in Step; the entry is dropped once it reaches 0.
            /// </summary>
            public float Duration;
            /// <summary>
            /// Amount added to the recovery rate of every damage whose label is in Lables.
            /// </summary>
            public float Value;
            public List<g_emDamageLable> Lables;
            /// <summary>
            /// ID of the Sys_DrugTime modifier created for this elixir, looked up again when the
            /// elixir is reapplied.
            /// </summary>
            public int Modifier = 0;
        }

        /// <summary>
        /// Shared limit for one function group: the property loss of all parts in the group
        /// together is capped at MaxValue.
        /// </summary>
        public class PartGroupData
        {
            public float MaxValue;

            /// <summary>
            /// Loss currently applied to the property from this group, between 0 and MaxValue.
            /// </summary>
            public float Value;

            /// <summary>
            /// Each part's own loss in the group, used to decide whether restoring one part may
            /// give back shared loss.
            /// </summary>
            public Dictionary<string, float> PartValue = new Dictionary<string, float>();
        }

        /// <summary>
        /// A stage change queued during Step's scan of a part, applied after the scan so the damage
        /// list is not changed while it is walked.
        /// </summary>
        private class DamageMove
        {
            public string name;

            public string from;

            /// <summary>
            /// Treat carried over to the new stage.
            /// </summary>
            public float Tv;

            /// <summary>
            /// TreatDuration carried over to the new stage.
            /// </summary>
            public float Td;
        }


        /// <summary>
        /// Parts whose loss or revival fires UpdateNpcView with -1 or 1.
        /// </summary>
        private static List<string> PartChangeView = new List<string>() { "LeftMetacarpal", "RightMetacarpal", "RightRadiusAndUlna", "LeftRadiusAndUlna", "LeftTibia", "RightTibia" };

        public NpcPropertyMgr Mgr;

        /// <summary>
        /// Next damage ID to hand out; saved and restored so IDs stay unique after a load.
        /// </summary>
        public int sDamageID = 1;

        /// <summary>
        /// Sum of the weights of all parts whose Kind is not 0, used as the range for random part
        /// selection of any kind.
        /// </summary>
        private float tolweight;

        private Dictionary<string, PartGroupData> m_mapGroups = new Dictionary<string, PartGroupData>();

        /// <summary>
        /// Lookup by part name; a later definition with the same name replaces an earlier one.
        /// </summary>
        private Dictionary<string, NpcBodyPart> m_mapName2Part = new Dictionary<string, NpcBodyPart>();

        /// <summary>
        /// Parts grouped by Kind cast to int, for kind-specific random selection.
        /// </summary>
        private Dictionary<int, List<NpcBodyPart>> m_mapKind2Part = new Dictionary<int, List<NpcBodyPart>>();

        /// <summary>
        /// Summed part weights per Kind, the range for the kind-specific draw in RandomPart.
        /// </summary>
        private Dictionary<int, float> m_mapKindWeight = new Dictionary<int, float>();

        public NpcBodyPart BodyRoot
        {
            get;
            private set;
        }

        /// <summary>
        /// Computed by Step from damaged parts; starts at 1, and Step calls Kill when it reaches 0
        /// or below.
        /// </summary>
        public float HealthValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Reset at the start of each Step and set when any deadly part's damage values sum above
        /// 0.7.
        /// </summary>
        public bool Dying
        {
            get;
            private set;
        }

        /// <summary>
        /// Registry of damages that are still valid. A damage dropped through RemovePart,
        /// RevivePart or RemoveDamage is taken out and marked invalid.
        /// </summary>
        public Dictionary<int, NpcDamage> m_DamageID = new Dictionary<int, NpcDamage>();

        /// <summary>
        /// Parts cut off, with integrity 0; BuildBody and Revive2PuppetBody revive from this list.
        /// </summary>
        public List<NpcBodyPart> RemovedParts = new List<NpcBodyPart>();

        /// <summary>
        /// Parts that hold damages and still have integrity; Step scans only these.
        /// </summary>
        public List<NpcBodyPart> DamageParts = new List<NpcBodyPart>();

        public Dictionary<string, ElixirTreatTreatData> m_mapElixirs = new Dictionary<string, ElixirTreatTreatData>();

        /// <summary>
        /// Summed elixir Value per damage label, rebuilt from the active elixirs at the start of
        /// each Step.
        /// </summary>
        public Dictionary<int, float> m_mapDamageLableTreatDuration = new Dictionary<int, float>();

        public bool Dead
        {
            get;
            private set;
        }

        /// <summary>
        /// Set when Kill is deferred during map exploration; CheckWaitDie completes the death
        /// later.
        /// </summary>
        public bool WaitDead { get; private set; }

        /// <summary>
        /// Builds the tree from the named BodyDef, then sums every part's weight into tolweight and
        /// into the per-kind totals. The group map must exist before InitParts, since later
        /// EffectPartFunction calls look groups up by name.
        /// </summary>
        public NpcBodyData(NpcPropertyMgr mgr, string bodyname)
        {
            this.Mgr = mgr;
            BodyDef def = NpcMgr.Instance.GetBodyDef(bodyname);
            this.BodyRoot = new NpcBodyPart();
            this.InitGroup(def);
            this.InitParts(this.BodyRoot, def.Part.Parts);
            foreach (KeyValuePair<string, NpcBodyPart> part in this.m_mapName2Part)
            {
                float weight = part.Value.GetWeight();
                // Kind 0 parts still count toward their own per-kind total below, but not toward
                // tolweight.
                if (part.Value.def.Kind != 0)
                {
                    this.tolweight = this.tolweight + weight;
                }
                if (!this.m_mapKindWeight.ContainsKey((int)part.Value.def.Kind))
                {
                    this.m_mapKindWeight[(int)part.Value.def.Kind] = weight;
                }
                else
                {
                    this.m_mapKindWeight[(int)part.Value.def.Kind] += weight;
                }
            }
            this.HealthValue = 1f;
        }

        /// <summary>
        /// Stores the group and elixir dictionaries by reference rather than copying them, so the
        /// save data and this object share them until the next save. Damages are written with their
        /// current lastuvalue and lastpvalue, which AfterLoad uses to rebuild integrity.
        /// </summary>
        public void GetSaveData(SL_NpcPropertyMgr data)
        {
            data.BodyData = new SL_NpcBodyData();
            SL_NpcBodyData bodyData = data.BodyData;
            bodyData.DID = this.sDamageID;
            bodyData.Groups = this.m_mapGroups;
            bodyData.HealthValue = this.HealthValue;
            bodyData.Dying = this.Dying;
            bodyData.Dead = this.Dead;
            bodyData.Elixirs = this.m_mapElixirs;
            foreach (NpcBodyPart removedPart in this.RemovedParts)
            {
                bodyData.RemoveParts.Add(removedPart.def.Name);
            }
            foreach (KeyValuePair<int, NpcDamage> mDamageID in this.m_DamageID)
            {
                NpcDamage value = mDamageID.Value;
                bodyData.Damages.Add(value);
            }
        }

        /// <summary>
        /// Revives the topmost removed parts, skipping those whose parent is also removed because
        /// RevivePart already restores children recursively. Meridian parts are left removed. The
        /// candidates go into a separate list first, since RevivePart edits RemovedParts.
        /// </summary>
        public void BuildBody()
        {
            List<NpcBodyPart> removedParts = this.RemovedParts;
            List<NpcBodyPart> npcBodyParts = new List<NpcBodyPart>();
            foreach (NpcBodyPart removedPart in removedParts)
            {
                if (removedPart.Parent != null && removedParts.Contains(removedPart.Parent) || removedPart.def.Kind == g_emBodyPartKind.Meridian)
                {
                    continue;
                }
                npcBodyParts.Add(removedPart);
            }
            foreach (NpcBodyPart npcBodyPart in npcBodyParts)
            {
                this.RevivePart(npcBodyPart);
            }
            this.Mgr.me.AddMood("BuildBody", string.Empty);
        }

        /// <summary>
        /// Walks the dictionary enumerator forward a random number of steps starting at 1, so
        /// Current is that step's entry; returns null when no damage is registered.
        /// </summary>
        public NpcDamage GetRandomDamage()
        {
            if (this.m_DamageID.Count == 0)
            {
                return null;
            }
            Dictionary<int, NpcDamage>.Enumerator enumerator = this.m_DamageID.GetEnumerator();
            int steps = World.RandomRange(1, this.m_DamageID.Count + 1);
            for (int i = 0; i < steps; i++)
            {
                enumerator.MoveNext();
            }
            return enumerator.Current.Value;
        }

        /// <summary>
        /// Restores state onto the freshly built tree. Only integrity is rebuilt here, by
        /// subtracting each damage's lastuvalue; this method applies no pain or part function
        /// changes. Missing body data marks the NPC as both Dead and Dying.
        /// </summary>
        public void AfterLoad(SL_NpcPropertyMgr data)
        {
            SL_NpcBodyData bodyData = data.BodyData;
            if (bodyData != null)
            {
                this.sDamageID = bodyData.DID;
                this.m_mapGroups = bodyData.Groups;
                this.Dead = bodyData.Dead;
                this.Dying = bodyData.Dying;
                this.HealthValue = bodyData.HealthValue;
                this.m_mapElixirs = bodyData.Elixirs;
                if (this.m_mapElixirs == null)
                {
                    this.m_mapElixirs = new Dictionary<string, ElixirTreatTreatData>();
                }
                foreach (NpcDamage damage in bodyData.Damages)
                {
                    // The part name must resolve, since the result is used without a null check.
                    NpcBodyPart part = this.GetPart(damage.PartName);
                    damage.Part = part;
                    this.m_DamageID[damage.ID] = damage;
                    part.Damages.Add(damage);
                    if (!this.DamageParts.Contains(part))
                    {
                        this.DamageParts.Add(part);
                    }
                    part.Integrity = part.Integrity - damage.lastuvalue;
                    // Same floor that BrokenPart applies, so Flesh and Meridian parts stay at 0.01
                    // instead of reaching 0.
                    if (part.Integrity <= 0f && (part.def.Kind == g_emBodyPartKind.Flesh || part.def.Kind == g_emBodyPartKind.Meridian))
                    {
                        part.Integrity = 0.01f;
                    }
                }
                // Removed parts are applied after the damages, so their integrity ends at 0
                // whatever the damages left.
                foreach (string removePart in bodyData.RemoveParts)
                {
                    NpcBodyPart removedPart = this.GetPart(removePart);
                    removedPart.Integrity = 0f;
                    this.RemovedParts.Add(removedPart);
                    this.DamageParts.Remove(removedPart);
                }
                return;
            }
            this.Dead = true;
            this.Dying = true;
        }

        /// <summary>
        /// An unknown name counts as not broken.
        /// </summary>
        public bool PartIsBroken(string name)
        {
            NpcBodyPart part = this.GetPart(name);
            if (part == null)
            {
                return false;
            }
            return part.Integrity <= 0f;
        }

        private void InitGroup(BodyDef def)
        {
            if (def.Groups != null)
            {
                foreach (BodyDefGroupDef group in def.Groups)
                {
                    this.m_mapGroups.Add(group.Name, new PartGroupData()
                    {
                        MaxValue = group.MaxValue,
                        Value = 0
                    });
                }
            }
        }

        /// <summary>
        /// Creates one node per definition under root, registers it by name and kind, and recurses
        /// into the definition's own Parts. A node of Kind Any becomes the Root for its subtree;
        /// other nodes inherit the parent's Root, which is null under BodyRoot.
        /// </summary>
        private void InitParts(NpcBodyData.NpcBodyPart root, List<BodyPartDef> defs)
        {
            if (defs == null || defs.Count == 0)
            {
                return;
            }
            for (int i = 0; i < defs.Count; i++)
            {
                BodyPartDef item = defs[i];
                NpcBodyData.NpcBodyPart npcBodyPart = new NpcBodyData.NpcBodyPart()
                {
                    def = item,
                    Owner = this.Mgr.me,
                    Parent = root
                };
                if (item.Kind != g_emBodyPartKind.Any)
                {
                    npcBodyPart.Root = root.Root;
                }
                else
                {
                    npcBodyPart.Root = npcBodyPart;
                }
                npcBodyPart.Integrity = 1f;
                this.m_mapName2Part[item.Name] = npcBodyPart;
                if (!this.m_mapKind2Part.ContainsKey((int)item.Kind))
                {
                    this.m_mapKind2Part[(int)item.Kind] = new List<NpcBodyPart>();
                }
                this.m_mapKind2Part[(int)item.Kind].Add(npcBodyPart);
                this.InitParts(npcBodyPart, item.Parts);
                root.Child.Add(npcBodyPart);
            }
        }

        public NpcBodyPart GetPart(string name)
        {
            NpcBodyPart npcBodyPart;
            this.m_mapName2Part.TryGetValue(name, out npcBodyPart);
            return npcBodyPart;
        }

        /// <summary>
        /// Adds a damage at progress p, clamped to 0..1, and applies its pain (Pain × progress) and
        /// its integrity loss through BrokenPart. It returns null without changes for a null,
        /// zero-integrity or removed part, female Genitals or a god NPC. When AllGod is set the
        /// damage is still added, at progress 0. If BrokenPart cuts the part, RemovePart marks this
        /// damage invalid, so it gets an ID but is neither registered nor tracked in DamageParts.
        /// </summary>
        public NpcDamage AddDamage(NpcBodyPart part, string name, float p = 1f, bool makemood = true, bool fight = false, float damagefixmin = 0, float damagefixmix = 0)
        {
            if (part == null || part.Integrity == 0 || this.RemovedParts.Contains(part))
            {
                return null;
            }
            if (part.def.Name == "Genitals" && this.Mgr.me.Sex == g_emNpcSex.Female)
            {
                return null;
            }

            if(this.Mgr.me.IsGod)
            {
                return null;
            }
            p = Mathf.Clamp(p, 0f, 1f);
            NpcDamageDef damageDef = NpcMgr.Instance.GetDamageDef(name);
            GException.G_Assert(damageDef != null, name);
            if (GameMain.Instance.AllGod)
            {
                p = 0f;
            }
            if (Mgr.me.IsPlayerThing && !Mgr.me.IsVistor)
            {
                if (name == "Toothache" || name == "Hemorrhoids" || name == "ForgLick")
                {
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Damge, name);
                }
            }
            NpcDamage npcDamage = new NpcDamage()
            {
                def = damageDef,
                Progress = p,
                Part = part,
                PartName = part.def.Name,
                ValueMin = damagefixmin,
                ValueMax = damagefixmix
            };
            // Record exactly what is applied below, so later removal or progress changes work from
            // these values.
            npcDamage.lastuvalue = npcDamage.GetValue();
            npcDamage.lastpvalue = npcDamage.GetProgress();
            part.Damages.Add(npcDamage);
            if (damageDef.Pain != 0)
            {
                this.Mgr.BaseData.AddAddion(g_emNpcBasePropertyType.Pain, damageDef.Pain * npcDamage.GetProgress(), 0);
            }
            if (npcDamage.lastuvalue != 0)
            {
                // This call may cut the part, and through CutPart may kill the NPC.
                this.BrokenPart(part, npcDamage.GetValue(), makemood, npcDamage);
            }
            // A cut part has integrity 0 and stays out of DamageParts.
            if (part.Integrity != 0 && !this.DamageParts.Contains(part))
            {
                this.DamageParts.Add(part);
            }
            if (makemood && this.Mgr.me.AtG)
            {
                if (Mgr.me.IsPlayerThing)
                {
                    if (MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.AddMsg(12, this.Mgr.me, null, 0, true, false);
                    }
                    else if (!Mgr.me.IsDeath)
                    {
                        MessageMgr.Instance.AddMessage(50, new List<Thing>() { Mgr.me });
                    }
                    if (damageDef.Lable == g_emDamageLable.None)
                    {
                        UILogicMgr.Instance.ShowMiniHelp(28, true);
                    }
                    else
                    {
                        UILogicMgr.Instance.ShowMiniHelp(29, true);
                    }
                }               
                this.Mgr.me.AddMood("Health1", string.Empty);
            }
            // Equipment damage scales with the part's body share and progress; a part with a null
            // Root is skipped.
            if (fight && this.Mgr.me.Race.RaceType == g_emNpcRaceType.Wisdom && part.Root != null && part.Root.def.EquipType != g_emEquipType.None)
            {
                this.Mgr.me.Equip.DamageBroken(part.Root.def.EquipType, part.GetWeight() * p);
            }
            // Labels above Clotting and below 1000 count as magic damage; RemoveDamage and
            // RemovePart subtract the same flag.
            if (npcDamage.def.Lable > g_emDamageLable.Clotting && (int)npcDamage.def.Lable < 1000)
            {
                this.Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICDAMAGE, 1);
            }
            // The counter advances even for a damage that is not registered.
            npcDamage.ID = this.sDamageID++;
            // A damage that cut its own part was dropped with the part and is not registered.
            if (npcDamage.IsVaild)
            {
                this.m_DamageID[npcDamage.ID] = npcDamage;
            }
            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, this.Mgr.me);
            // If the NPC is staying on an expedition and PlacesMgr recalls it, game event 10033
            // fires.
            if (Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_EXPLORESTAY) && PlacesMgr.Instance.CallBackNpc(Mgr.me))
            {
                GameEventMgr.Instance.TriggerEvent(10033, Mgr.me);
            }
            return npcDamage;
        }

        /// <summary>
        /// An unknown part name gives a null part, so the call returns null.
        /// </summary>
        public NpcDamage AddDamage(string partname, string name, float p = 1, bool makemood = true, bool fight = false, float damagefixmin = 0, float damagefixmix = 0)
        {
            NpcBodyPart part = this.GetPart(partname);
            return this.AddDamage(part, name, p, makemood, fight, damagefixmin, damagefixmix);
        }

        public NpcDamage GetDamage(int id)
        {
            NpcDamage npcDamage;
            this.m_DamageID.TryGetValue(id, out npcDamage);
            return npcDamage;
        }

        /// <summary>
        /// Revives only removed parts with Deadly above 0, together with their children and links,
        /// and clears Dead; WaitDead is left as it is. The list is copied first because RevivePart
        /// edits RemovedParts.
        /// </summary>
        public void Revive2PuppetBody()
        {
            if (this.RemovedParts == null)
            {
                return;
            }
            List<NpcBodyPart> deadlyParts = new List<NpcBodyPart>();
            foreach (NpcBodyPart removedPart in this.RemovedParts)
            {
                if (removedPart.def.Deadly > 0)
                {
                    deadlyParts.Add(removedPart);
                }
            }
            foreach (NpcBodyPart deadlyPart in deadlyParts)
            {
                this.RevivePart(deadlyPart);
            }
            this.Dead = false;
        }

        /// <summary>
        /// Unknown IDs and invalid damages are ignored.
        /// </summary>
        public void RemoveDamage(int id)
        {
            NpcDamage damage = this.GetDamage(id);
            if (damage == null || !damage.IsVaild)
            {
                return;
            }
            this.RemoveDamage(damage);
        }

        /// <summary>
        /// Picks the registered damage with the least TreatDuration among parts of the given kinds,
        /// or among all parts when kinds contains Any. Untreated damages sort first; an empty
        /// result returns null.
        /// </summary>
        public NpcDamage GetTreatDamage(List<g_emBodyPartKind> kinds)
        {
            List<NpcDamage> damages = new List<NpcDamage>();
            foreach (KeyValuePair<int, NpcDamage> pair in this.m_DamageID)
            {
                if (kinds.Contains(g_emBodyPartKind.Any) || kinds.Contains(pair.Value.Part.def.Kind))
                {
                    damages.Add(pair.Value);
                }
            }
            damages.Sort((NpcDamage d1, NpcDamage d2) => d1.TreatDuration.CompareTo(d2.TreatDuration));
            if (damages.Count > 0)
            {
                return damages[0];
            }
            return null;
        }

        /// <summary>
        /// Undoes exactly what AddDamage applied: pain by lastpvalue and integrity by lastuvalue.
        /// The part must still hold the damage, which the asserts check. A damage no longer valid
        /// was already undone when its part was removed, and is left alone.
        /// </summary>
        public void RemoveDamage(NpcDamage damage)
        {
            if (!damage.IsVaild)
            {
                return;
            }
            NpcBodyPart part = damage.Part;
            GException.G_Assert(part != null);
            GException.G_Assert(part.Damages.Contains(damage));
            // Pain is undone by the recorded lastpvalue, not the current Progress, since only
            // lastpvalue was applied.
            if (damage.def.Pain != 0)
            {
                this.Mgr.BaseData.AddAddion(g_emNpcBasePropertyType.Pain, -damage.def.Pain * damage.lastpvalue, 0);
            }
            part.Damages.Remove(damage);
            // The part leaves DamageParts once it holds no damages, so Step stops scanning it.
            if (part.Damages.Count == 0)
            {
                this.DamageParts.Remove(part);
            }
            // Marked invalid before the integrity is given back, so any later attempt to remove it
            // again returns at the top.
            damage.IsVaild = false;
            this.m_DamageID.Remove(damage.ID);
            if (damage.lastuvalue != 0)
            {
                // A negative amount raises integrity, so this call never cuts the part.
                this.BrokenPart(part, -damage.lastuvalue, true, damage);
            }
            if (damage.def.Lable > g_emDamageLable.Clotting && (int)damage.def.Lable < 1000)
            {
                this.Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICDAMAGE, 1);
            }
            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, this.Mgr.me);
        }

        /// <summary>
        /// Reapplying an elixir that is still active only resets its duration and keeps the earlier
        /// Value and Lables, so the elixir multiplier is not applied again. The Sys_DrugTime
        /// modifier is created again when the stored ID no longer finds one. Durations are
        /// RecoveryDuration × 600, in the same units Step subtracts dt from.
        /// </summary>
        public void AddElixir(ThingDef def, float elixir = 1)
        {
            ElixirTreatTreatData value = null;
            if (this.m_mapElixirs.TryGetValue(def.Name, out value))
            {
                value.Duration = def.Item.Elixir.RecoveryDuration * 600f;
                ModifierBase modifierBase = ModifierMgr.Instance.FindByID(value.Modifier);
                if (modifierBase == null)
                {
                    modifierBase = this.Mgr.me.PropertyMgr.AddModifier("Sys_DrugTime", 1f, false, 1);
                    value.Modifier = modifierBase.ID;
                    modifierBase.Name = def.ThingName;
                    modifierBase.Desc = string.Format(TFMgr.Get("{0}正在发挥药效"), def.ThingName);
                }
                modifierBase.Duration = value.Duration;
            }
            else
            {
                value = new ElixirTreatTreatData();
                value.Duration = def.Item.Elixir.RecoveryDuration * 600f;
                value.Lables = def.Item.Elixir.RecoveryLable;
                value.Value = def.Item.Elixir.RecoveryValue * elixir;
                ModifierBase modifier = this.Mgr.me.PropertyMgr.AddModifier("Sys_DrugTime", 1f, false, 1);
                value.Modifier = modifier.ID;
                modifier.Name = def.ThingName;
                modifier.Desc = string.Format(TFMgr.Get("{0}正在发挥药效"), def.ThingName);
                modifier.Duration = value.Duration;
                this.m_mapElixirs[def.Name] = value;
            }
        }

        /// <summary>
        /// Reused list of expired elixir keys, removed after the enumeration because a dictionary
        /// cannot change while it is enumerated.
        /// </summary>
        private List<string> lisRemoveDan = new List<string>();

        /// <summary>
        /// Advances all damages by dt and recomputes health. Elixir totals are rebuilt first, since
        /// the rate of each damage reads them. Parts are taken from a snapshot because removing,
        /// adding or cutting during the loop edits DamageParts; parts gone from the live list are
        /// skipped. Within a part, removals and stage changes are queued and applied after its
        /// damages are scanned.
        /// </summary>
        public void Step(float dt)
        {
            this.m_mapDamageLableTreatDuration.Clear();
            this.lisRemoveDan.Clear();
            foreach (KeyValuePair<string, ElixirTreatTreatData> mapElixir in this.m_mapElixirs)
            {
                mapElixir.Value.Duration = mapElixir.Value.Duration - dt;
                if (mapElixir.Value.Duration <= 0f)
                {
                    this.lisRemoveDan.Add(mapElixir.Key);
                }
                else
                {
                    foreach (g_emDamageLable lable in mapElixir.Value.Lables)
                    {
                        int lableKey = (int)lable;
                        if (!this.m_mapDamageLableTreatDuration.ContainsKey(lableKey))
                        {
                            this.m_mapDamageLableTreatDuration[lableKey] = mapElixir.Value.Value;
                        }
                        else
                        {
                            this.m_mapDamageLableTreatDuration[lableKey] += mapElixir.Value.Value;
                        }
                    }
                }
            }
            foreach (string lisRemoveDan in this.lisRemoveDan)
            {
                this.m_mapElixirs.Remove(lisRemoveDan);
            }
            float otherDamage = 0f;
            float deadlyFactor = 1f;
            this.Dying = false;
            bool changed = false;
            // Base recovery power shared by every damage this step; Treat is added per damage.
            float recoveryPower = this.Mgr.me.GetProperty("RecoveryPower");
            float magicRecoveryAdd = this.Mgr.me.GetProperty("MagicDamageRecoveryPowerAddV");
            bool needTreat = false;
            NpcBodyPart[] stepParts = this.DamageParts.ToArray();
            for (int i = 0; i < stepParts.Length; i++)
            {
                NpcBodyPart part = stepParts[i];
                if (!this.DamageParts.Contains(part))
                {
                    continue;
                }
                float partDamage = 0f;
                this.lisAddP.Clear();
                this.lisAddN.Clear();
                this.lisRemove.Clear();
                for (int j = 0; j < part.Damages.Count; j++)
                {
                    float power = recoveryPower;
                    NpcDamage damage = part.Damages[j];
                    // A damage left invalid by a part cut earlier in this scan is gone already.
                    if (!damage.IsVaild)
                    {
                        continue;
                    }
                    // partDamage sums the values as they stood before this step's change and feeds
                    // the health formula below.
                    partDamage += damage.GetValue();
                    if (damage.TreatDuration > 0f)
                    {
                        damage.TreatDuration -= dt;
                        power += damage.Treat;
                    }
                    // Only positive power is multiplied by the rate; zero or negative power passes
                    // through unchanged and worsens the damage.
                    if (power > 0f)
                    {
                        float rate = 0f;
                        this.m_mapDamageLableTreatDuration.TryGetValue((int)damage.def.Lable, out rate);
                        // Labels from Wound through Bruise also get the magic recovery bonus.
                        if (damage.def.Lable >= g_emDamageLable.Wound && damage.def.Lable <= g_emDamageLable.Bruise)
                        {
                            rate = rate + magicRecoveryAdd;
                        }
                        rate = rate + damage.def.TreatConstant;
                        power = power * rate;
                        if (this.Mgr.me.IsSleeping || this.Mgr.me.CheckHealthState(g_emNpcHealthState.Coma))
                        {
                            power = power * 1.4f;
                        }
                    }
                    // Example: power 1 and rate 2 give 2; with Trend 0.5 the value is (−2 + 0.5) /
                    // 100 = −0.015, and dt 10 moves Progress from 0.5 to 0.35.
                    damage.TreatValue = (-power + damage.def.Trend) / 100f;
                    float delta = damage.TreatValue * dt;
                    if (delta != 0)
                    {
                        // The TreatHim command is wanted while any moving, unlabelled, treatable
                        // damage on an intact part has no active treatment, for a non-puppet,
                        // non-enemy, living NPC.
                        if (!this.Mgr.me.IsPuppet && this.Mgr.me.Camp != g_emFightCamp.Enemy && !this.Mgr.me.IsDeath && damage.TreatDuration <= 0f && damage.def.TreatConstant != 0f && part.Integrity > 0 && damage.def.Lable == g_emDamageLable.None)
                        {
                            needTreat = true;
                        }
                        float progress = damage.Progress + delta;
                        // Healed past 0: removed, and replaced by its Previous stage at full
                        // progress when the definition names one.
                        if (progress <= 0)
                        {
                            this.lisRemove.Add(damage);
                            if (!string.IsNullOrEmpty(damage.def.Previous))
                            {
                                List<DamageMove> damageMoves = this.lisAddP;
                                DamageMove damageMove = new DamageMove();
                                damageMove.name = damage.def.Previous;
                                damageMove.from = damage.From;
                                damageMove.Td = damage.TreatDuration;
                                damageMove.Tv = damage.Treat;
                                damageMoves.Add(damageMove);
                            }
                        }
                        else if (progress < 1f)
                        {
                            this.UpdateDamageP(damage, progress);
                        }
                        else if (!string.IsNullOrEmpty(damage.def.Next))
                        {
                            this.lisRemove.Add(damage);
                            List<DamageMove> damageMoves1 = this.lisAddN;
                            DamageMove damageMove1 = new DamageMove();
                            damageMove1.name = damage.def.Next;
                            damageMove1.from = damage.From;
                            damageMove1.Td = damage.TreatDuration;
                            damageMove1.Tv = damage.Treat;
                            damageMoves1.Add(damageMove1);
                        }
                        else
                        {
                            // Reached 1 with no Next stage: held at 1, and any change in value is
                            // applied at once; a worsening makes it a death-cause candidate.
                            damage.Progress = 1;
                            float diff = damage.lastuvalue - damage.GetValue();
                            if (diff != 0)
                            {
                                damage.lastuvalue = damage.GetValue();
                                this.BrokenPart(part, -diff, true, damage);
                                if (diff > 0f)
                                {
                                    this.lastdamages.Add(damage);
                                }
                            }
                        }
                    }
                }
                // Removals run before additions, so the old stage's pain and integrity are given
                // back before the new stage applies its own.
                for (int k = 0; k < this.lisRemove.Count; k++)
                {
                    this.RemoveDamage(this.lisRemove[k]);
                    changed = true;
                }
                for (int l = 0; l < this.lisAddP.Count; l++)
                {
                    // These AddDamage calls assume the stage name resolves. When the part no
                    // longer accepts damage, AddDamage returns null and the stage change is dropped.
                    NpcDamage prevDamage = this.AddDamage(part, this.lisAddP[l].name, 1f, false, false, 0f, 0f);
                    if (prevDamage == null)
                    {
                        continue;
                    }
                    prevDamage.From = this.lisAddP[l].from;
                    if (prevDamage.def.TreatConstant > 0f)
                    {
                        prevDamage.Treat = this.lisAddP[l].Tv;
                        prevDamage.TreatDuration = this.lisAddP[l].Td;
                    }
                    changed = true;
                }
                for (int m = 0; m < this.lisAddN.Count; m++)
                {
                    // Next stages start at progress 0 and are recorded as death-cause candidates.
                    NpcDamage nextDamage = this.AddDamage(part, this.lisAddN[m].name, 0f, false, false, 0f, 0f);
                    if (nextDamage == null)
                    {
                        continue;
                    }
                    nextDamage.From = this.lisAddN[m].from;
                    if (nextDamage.def.TreatConstant > 0f)
                    {
                        nextDamage.Treat = this.lisAddN[m].Tv;
                        nextDamage.TreatDuration = this.lisAddN[m].Td;
                    }
                    this.lastdamages.Add(nextDamage);
                    changed = true;
                }
                if (this.lisAddN.Count > 0 && this.Mgr.me.IsPlayerThing)
                {
                    if (MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.AddMsg(13, this.Mgr.me, null, 0, true, false);
                    }
                    else if (!Mgr.me.IsDeath)
                    {
                        MessageMgr.Instance.AddMessage(51, new List<Thing>() { Mgr.me });
                    }
                }
                // A deadly part multiplies health by (1 − partDamage). While the part keeps
                // integrity the factor is at least 0.01, so its damage alone never brings health
                // to 0.
                if (part.def.Deadly > 0)
                {
                    float factor = 1f - partDamage;
                    if (part.Integrity > 0)
                    {
                        factor = Mathf.Max(factor, 0.01f);
                    }
                    // Example: deadly partDamage 0.4 gives 0.6; a Bone part with partDamage 0.5
                    // adds 0.15 to otherDamage, and health is (1 − 0.15) × 0.6 = 0.51.
                    deadlyFactor *= factor;
                    if (partDamage > 0.7f)
                    {
                        this.Dying = true;
                    }
                }
                else
                {
                    // Other parts add their summed damage weighted by kind: Bone 0.3, Flesh 0.2,
                    // Organ 0.5, any other kind 0.
                    float weight = 0f;
                    if (part.def.Kind == g_emBodyPartKind.Bone)
                    {
                        weight = 0.3f;
                    }
                    else if (part.def.Kind == g_emBodyPartKind.Flesh)
                    {
                        weight = 0.2f;
                    }
                    else if (part.def.Kind == g_emBodyPartKind.Organ)
                    {
                        weight = 0.5f;
                    }
                    otherDamage += partDamage * weight;
                }
            }
            if (needTreat)
            {
                this.Mgr.me.AddCommandIfNotExist("TreatHim", new object[0]);
            }
            else
            {
                this.Mgr.me.RemoveCommand("TreatHim", false);
            }
            this.HealthValue = (1f - otherDamage) * deadlyFactor;
            // Player NPCs get MoveToBed while awake and below 0.6 health or downed, dying or in a
            // coma; otherwise the command is removed.
            if (this.Mgr.me.IsPlayerThing)
            {
                if ((this.HealthValue < 0.6f || this.Mgr.me.CheckHealthState(g_emNpcHealthState.Downed) || this.Mgr.me.CheckHealthState(g_emNpcHealthState.Dying) || this.Mgr.me.CheckHealthState(g_emNpcHealthState.Coma)) && !this.Mgr.me.IsSleeping)
                {
                    this.Mgr.me.AddCommandIfNotExist("MoveToBed", new object[0]);
                }
                else
                {
                    this.Mgr.me.RemoveCommand("MoveToBed", false);
                }
            }
            if (changed)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, this.Mgr.me);
            }
            // At zero health a random recorded damage becomes the death cause, but only when no
            // cause is set yet.
            if (this.HealthValue <= 0f)
            {
                string cause = string.Empty;
                if (string.IsNullOrEmpty(this.Mgr.me.DieCause) && this.lastdamages.Count > 0)
                {
                    NpcDamage lastDamage = this.lastdamages[World.RandomRange(0, this.lastdamages.Count)];
                    if (lastDamage != null)
                    {
                        if (!string.IsNullOrEmpty(lastDamage.From))
                        {
                            cause = string.Format(TFMgr.Get("{0}带来的{1}{2}"), lastDamage.From, lastDamage.Part.def.DisplayName, lastDamage.def.DisplayName);
                        }
                        else
                        {
                            cause = string.Format("{0}{1}", lastDamage.Part.def.DisplayName, lastDamage.def.DisplayName);
                        }
                    }
                }
                this.Kill(cause, false);
            }
            // Candidates are kept only for one step; entries added by UpdateDamageP outside Step
            // wait here until the end of the next Step.
            this.lastdamages.Clear();
        }

        /// <summary>
        /// Scratch lists reused for each part within Step: Previous stages, Next stages and damages
        /// to remove.
        /// </summary>
        private List<DamageMove> lisAddP = new List<DamageMove>();

        private List<DamageMove> lisAddN = new List<DamageMove>();

        private List<NpcDamage> lisRemove = new List<NpcDamage>();

        /// <summary>
        /// Damages that worsened or advanced to a Next stage in the current step, used to name the
        /// cause of death.
        /// </summary>
        private List<NpcDamage> lastdamages = new List<NpcDamage>();

        /// <summary>
        /// Sets Progress and passes changes to pain and integrity on only once they differ by more
        /// than 0.01 from what was last applied, so small steps add up first. Example: Pain 10,
        /// lastpvalue 0.5, new progress 0.3 adds 10 × −0.2 = −2 pain.
        /// </summary>
        public void UpdateDamageP(NpcDamage damage, float p)
        {
            damage.Progress = p;
            if (Mathf.Abs(p - damage.lastpvalue) > 0.01f)
            {
                if (damage.def.Pain != 0)
                {
                    this.Mgr.BaseData.AddAddion(g_emNpcBasePropertyType.Pain, damage.def.Pain * -(damage.lastpvalue - damage.GetProgress()), 0);
                }
                damage.lastpvalue = damage.GetProgress();
            }
            float diff = damage.lastuvalue - damage.GetValue();
            if (Mathf.Abs(diff) > 0.01f)
            {
                damage.lastuvalue = damage.GetValue();
                // A worsening value lowers integrity and may cut the part; an improving one
                // restores it.
                this.BrokenPart(damage.Part, -diff, true, damage);
                if (diff > 0f)
                {
                    this.lastdamages.Add(damage);
                }
            }
        }

        /// <summary>
        /// Returns the summed elixir value for the label from the last Step, or 0 when no active
        /// elixir covers it.
        /// </summary>
        public float GetDamageLableTreat(g_emDamageLable lable)
        {
            float num = 0;
            this.m_mapDamageLableTreatDuration.TryGetValue((int)lable, out num);
            return num;
        }

        /// <summary>
        /// The damage argument is the progress passed to AddDamage; returns null when no part can
        /// be picked.
        /// </summary>
        public NpcDamage RandomDamage(float damage, string damagename, g_emBodyPartKind kind = g_emBodyPartKind.Any)
        {
            NpcBodyPart npcBodyPart = this.RandomPart(kind);
            if (npcBodyPart != null)
            {
                return this.AddDamage(npcBodyPart, damagename, damage);
            }
            return null;
        }

        /// <summary>
        /// Weighted random pick. For Any, a target in 0..tolweight is chosen and part weights are
        /// summed in dictionary order until they reach it. If that part is broken, a new target is
        /// drawn over the remaining weight and the scan continues from the next part. Example:
        /// weights 0.2, 0.3, 0.5 and target 0.4 select the second part; if it is broken, a new
        /// target in 0..0.5 lands on the third. Running off the end returns null.
        /// </summary>
        public NpcBodyPart RandomPart(g_emBodyPartKind kind = g_emBodyPartKind.Any)
        {
            if (kind == g_emBodyPartKind.Any)
            {
                float target = World.RandomRange(0f, this.tolweight);
                float sum = 0f;
                foreach (KeyValuePair<string, NpcBodyPart> mapName2Part in this.m_mapName2Part)
                {
                    if (mapName2Part.Value.def.Kind == g_emBodyPartKind.Any)
                    {
                        continue;
                    }
                    sum += mapName2Part.Value.GetWeight();
                    if (sum >= target)
                    {
                        if (mapName2Part.Value.Integrity != 0f)
                        {
                            return mapName2Part.Value;
                        }
                        else
                        {
                            target = World.RandomRange(0f, this.tolweight - sum);
                            sum = 0f;
                        }
                    }
                }
                return null;
            }
            // Kind-specific draws use the same method over that kind's parts and summed weight,
            // returning null for a kind with no parts.
            if (!this.m_mapKindWeight.ContainsKey((int)kind))
            {
                return null;
            }
            float kindWeight = this.m_mapKindWeight[(int)kind];
            if (!this.m_mapKind2Part.ContainsKey((int)kind))
            {
                return null;
            }
            List<NpcBodyPart> npcBodyParts = this.m_mapKind2Part[(int)kind];
            float kindTarget = World.RandomRange(0f, kindWeight);
            float kindSum = 0f;
            foreach (NpcBodyPart npcBodyPart1 in npcBodyParts)
            {
                kindSum += npcBodyPart1.GetWeight();
                if (kindSum >= kindTarget)
                {
                    if (npcBodyPart1.Integrity != 0f && npcBodyPart1.def.Kind == kind)
                    {
                        return npcBodyPart1;
                    }
                    else
                    {
                        kindTarget = World.RandomRange(0f, kindWeight - kindSum);
                        kindSum = 0f;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A zero amount or unknown name does nothing.
        /// </summary>
        public void BrokenPart(string name, float v)
        {
            if (v == 0f)
            {
                return;
            }
            this.BrokenPart(this.GetPart(name), v, true, null);
        }

        /// <summary>
        /// Positive v lowers integrity and negative v restores it. Flesh and Meridian parts are
        /// held at 0.01. Any other part that would reach 0 is cut with its integrity unchanged, so
        /// RemovePart can remove the function it still had. Otherwise the new integrity is stored,
        /// a value above 1 is logged and clamped, and properties change by v through
        /// EffectPartFunction.
        /// </summary>
        public void BrokenPart(NpcBodyPart part, float v, bool makemood = true, NpcDamage damage = null)
        {
            if (part == null || v == 0f)
            {
                return;
            }
            if (part.def.Name == "Genitals" && Mgr.me.Sex == g_emNpcSex.Female)
            {
                return;
            }
            float integrity = part.Integrity - v;
            if (integrity <= 0f && (part.def.Kind == g_emBodyPartKind.Flesh || part.def.Kind == g_emBodyPartKind.Meridian))
            {
                integrity = 0.01f;
            }
            if (integrity <= 0f)
            {
                this.CutPart(part, makemood, damage);
                return;
            }
            part.Integrity = integrity;
            if (integrity < 0f || integrity > 1)
            {
                KLog.Err("Part Integrity Error:{0}", integrity);
                part.Integrity = Mathf.Clamp(part.Integrity, part.def.Kind != g_emBodyPartKind.Flesh && part.def.Kind != g_emBodyPartKind.Meridian ? 0 : 0.01f, 1f);
            }
            this.EffectPartFunction(part, v);
        }

        public void CutPart(string name, bool mood = true, NpcDamage damage = null)
        {
            this.CutPart(this.GetPart(name), mood, damage);
        }

        /// <summary>
        /// During map exploration death is deferred: only WaitDead is set and Dead stays false
        /// until CheckWaitDie calls Kill again.
        /// </summary>
        public void Kill(string cause = null, bool god = false)
        {
            if (!string.IsNullOrEmpty(cause))
            {
                this.Mgr.me.DieCause = cause;
            }
            if (this.Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.MapExploring))
            {
                WaitDead = true;
                return;
            }
            WaitDead = false;
            this.Dead = true;
            this.Mgr.me.DoDeath(god);
        }

        /// <summary>
        /// Completes a deferred death once called again.
        /// </summary>
        public void CheckWaitDie()
        {
            if (WaitDead && !Dead)
            {
                Kill();
            }
        }

        /// <summary>
        /// Removes a part with its children and then its linked parts. It kills the NPC when the
        /// part is deadly, and with makemood adds a whole-body Wound sized by kind. The
        /// RemovedParts check also ends cycles among links, since RemovePart adds the part before
        /// the links are cut.
        /// </summary>
        public void CutPart(NpcBodyPart part, bool makemood = true, NpcDamage damage = null)
        {
            if (part == null)
            {
                return;
            }
            if (part.def.Name == "Genitals" && Mgr.me.Sex == g_emNpcSex.Female)
            {
                return;
            }
            if (this.RemovedParts.Contains(part))
            {
                return;
            }
            if (this.Mgr.me.IsPlayerThing)
            {
                GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.PartBroken, 0, part.def.Name, false);
            }
            this.RemovePart(part);
            if (makemood && this.Mgr.me.AtG)
            {
                if (Mgr.me.IsPlayerThing)
                {
                    if (MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.AddMsg(14, this.Mgr.me, null, 0, true, false);
                    }
                    else if (!Mgr.me.IsDeath)
                    {
                        MessageMgr.Instance.AddMessage(52, new List<Thing>() { Mgr.me });
                    }
                }            
                this.Mgr.me.AddMood("Health3", part.def.DisplayName);
            }
            // The cause text names the damage and part only when a damage was passed; otherwise
            // Kill gets an empty cause and keeps any earlier DieCause.
            if (part.def.Deadly > 0 && !this.Dead)
            {
                string cause = string.Empty;
                if (damage != null)
                {
                    if (!string.IsNullOrEmpty(damage.From))
                    {
                        cause = string.Format(TFMgr.Get("{0}带来的{1}导致{2}被破坏"), damage.From, damage.def.DisplayName, damage.Part.def.DisplayName);
                    }
                    else
                    {
                        cause = string.Format(TFMgr.Get("{0}导致{1}被破坏"), damage.def.DisplayName, damage.Part.def.DisplayName);
                    }
                }
                this.Kill(cause, false);
            }
            if (part.def.Links != null)
            {
                foreach (string link in part.def.Links)
                {
                    this.CutPart(link, makemood, damage);
                }
            }
            // The Wound uses woundValue as its ValueMax override at progress 1; a kind with 0
            // falls back to the Wound definition's ValueMax.
            if (makemood)
            {
                float woundValue = 0f;
                if (part.def.Kind == g_emBodyPartKind.Bone)
                {
                    woundValue = 0.3f;
                }
                else if (part.def.Kind == g_emBodyPartKind.Flesh)
                {
                    woundValue = 0.2f;
                }
                else if (part.def.Kind == g_emBodyPartKind.Organ)
                {
                    woundValue = 0.5f;
                }
                if (part != null && part.def != null)
                {
                    NpcDamage npcDamage = this.AddDamage("TheWholeBody", "Wound", 1f, false, false, 0f, woundValue);
                    if (npcDamage != null)
                    {
                        npcDamage.From = string.Format(TFMgr.Get("失去{0}"), part.def.DisplayName);
                    }
                    if (PartChangeView.Contains(part.def.Name))
                    {
                        EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcView, Mgr.me, part.def.Name, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Only parts in RemovedParts can be revived by name; anything else returns null without
        /// change.
        /// </summary>
        public NpcBodyPart RevivePart(string name)
        {
            NpcBodyPart npcBodyPart = this.RemovedParts.Find((NpcBodyPart p) => p.def.Name == name);
            if (npcBodyPart == null)
            {
                return null;
            }
            this.RevivePart(npcBodyPart);
            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, this.Mgr.me);
            return npcBodyPart;
        }

        public void RemovePartDamage(NpcBodyPart part)
        {

        }

        /// <summary>
        /// Restores a part to full integrity and recurses into linked parts and children; a part
        /// already at 1 returns at once, which also stops cycles. Integrity is set before
        /// EffectPartFunction, which returns early at 0. With −1 the full function value is given
        /// back. Damages are only invalidated and dropped, without undoing pain, because RemovePart
        /// already undid it when the part was removed.
        /// </summary>
        public void RevivePart(NpcBodyPart part)
        {
            GException.G_Assert(part != null);
            if (part.Integrity == 1f)
            {
                return;
            }
            part.Integrity = 1f;
            this.EffectPartFunction(part, -1f);
            this.RemovedParts.Remove(part);
            this.DamageParts.Remove(part);
            foreach (NpcDamage damage in part.Damages)
            {
                this.m_DamageID.Remove(damage.ID);
                damage.IsVaild = false;
            }
            part.Damages.Clear();
            if (part.def.Links != null)
            {
                foreach (string link in part.def.Links)
                {
                    this.RevivePart(link);
                }
            }
            if (part.Child.Count > 0)
            {
                for (int i = 0; i < part.Child.Count; i++)
                {
                    NpcBodyPart child = part.Child[i];
                    this.RevivePart(child);
                }
            }
            // Reverses the flags RemovePart set for lost hands, tibias, eyes and male genitals.
            if (part.def.Name == "RightMetacarpal" || part.def.Name == "LeftMetacarpal")
            {
                if (part.def.Name == "RightMetacarpal")
                {
                    Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_LEFTHANDED, 1);
                }
                this.Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.LostHand, -1);
            }
            else if (part.def.Name == "LeftTibia" || part.def.Name == "RightTibia")
            {
                this.Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_LAME, 1);
            }
            else if (part.def.Name == "LeftEye" || part.def.Name == "RightEye")
            {
                this.Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.LostEye, 1);
            }
            if (PartChangeView.Contains(part.def.Name))
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcView, Mgr.me, part.def.Name, 1);
            }
            if (this.Mgr.me.Sex == g_emNpcSex.Male && part.def.Name == "Genitals")
            {
                this.Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M, 1);
            }
        }

        /// <summary>
        /// Clears the pain and magic flag for every damage on the part and drops the damages from
        /// the body (invalid and unregistered), then removes the part's whole remaining function
        /// (v 0 means its current integrity) before setting integrity to 0. In the other order,
        /// EffectPartFunction would return early.
        /// </summary>
        private void RemovePart(NpcBodyPart part)
        {
            // Already removed parts, including children removed earlier, are skipped.
            if (part.Integrity == 0f)
            {
                return;
            }
            foreach (NpcDamage damage in part.Damages)
            {
                if (damage.def.Pain != 0)
                {
                    this.Mgr.BaseData.AddAddion(g_emNpcBasePropertyType.Pain, -damage.def.Pain * damage.lastpvalue, 0);
                }
                if (damage != null && damage.IsVaild && damage.def.Lable > g_emDamageLable.Clotting && (int)damage.def.Lable < 1000)
                {
                    this.Mgr.me.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICDAMAGE, 1);
                }
                damage.IsVaild = false;
                this.m_DamageID.Remove(damage.ID);
            }
            this.EffectPartFunction(part, 0f);
            part.Integrity = 0f;
            this.RemovedParts.Add(part);
            this.DamageParts.Remove(part);
            // Children go after the parent and each clears its own damages and function.
            if (part.Child.Count > 0)
            {
                for (int i = 0; i < part.Child.Count; i++)
                {
                    NpcBodyPart child = part.Child[i];
                    this.RemovePart(child);
                }
            }
            // Losing the right hand sets the left-handed flag, and either hand adds to LostHand.
            if (part.def.Name == "RightMetacarpal" || part.def.Name == "LeftMetacarpal")
            {
                if (part.def.Name == "RightMetacarpal")
                {
                    Mgr.me.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_LEFTHANDED, 1);
                }
                this.Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.LostHand, 1);
            }
            else if (part.def.Name == "LeftTibia" || part.def.Name == "RightTibia")
            {
                this.Mgr.me.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_LAME, 1);
            }
            else if (part.def.Name == "LeftEye" || part.def.Name == "RightEye")
            {
                this.Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.LostEye, 1);
            }
            if (this.Mgr.me.Sex == g_emNpcSex.Male && part.def.Name == "Genitals")
            {
                this.Mgr.me.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M, 1);
            }
        }

        /// <summary>
        /// Converts an integrity change into property changes for each function: delta is −v ×
        /// Value, or −Integrity × Value when v is 0, and the property type is the function Kind
        /// plus 5. With a positive Value, losses are negative and restorations positive. Does
        /// nothing at zero integrity.
        /// </summary>
        private void EffectPartFunction(NpcBodyPart part, float v)
        {
            if (part.Integrity == 0f)
            {
                return;
            }
            if (part.def.Function.Count > 0)
            {
                for (int i = 0; i < part.def.Function.Count; i++)
                {
                    HealthFunctionData item = part.def.Function[i];
                    g_emNpcBasePropertyType kind = (g_emNpcBasePropertyType)((int)item.Kind + 5);
                    float amount = v;
                    if (v == 0f)
                    {
                        amount = part.Integrity;
                    }
                    float delta = -amount * item.Value;
                    if (!string.IsNullOrEmpty(item.Group))
                    {
                        GException.G_Assert(this.m_mapGroups.ContainsKey(item.Group), item.Group);
                        PartGroupData group = this.m_mapGroups[item.Group];
                        // First use of the part in the group starts its own loss at 0.
                        if (!group.PartValue.ContainsKey(part.def.Name))
                        {
                            group.PartValue[part.def.Name] = 0f;
                        }
                        // Restoring gives back shared loss only when the other parts together
                        // still lose less than the group's current Value. Example with MaxValue
                        // 0.5 and two hands of Value 0.5: losing A applies −0.5, and losing B
                        // applies nothing because the cap is reached. Restoring B applies nothing
                        // while A is still lost; restoring A afterwards gives back 0.5.
                        if (delta >= 0f)
                        {
                            float othersValue = 0f;
                            foreach (KeyValuePair<string, float> partValue in group.PartValue)
                            {
                                if (partValue.Key == part.def.Name)
                                {
                                    continue;
                                }
                                othersValue += partValue.Value;
                            }
                            group.PartValue[part.def.Name] -= delta;
                            if (othersValue < group.Value)
                            {
                                delta = Mathf.Min(delta, group.Value);
                            }
                            else
                            {
                                delta = 0f;
                            }
                        }
                        else
                        {
                            // A loss is limited to the room left under MaxValue, so the group
                            // never takes more than MaxValue in total.
                            group.PartValue[part.def.Name] -= delta;
                            delta = -Mathf.Min(-delta, group.MaxValue - group.Value);
                        }
                        group.Value = group.Value - delta;
                    }
                    // Group functions apply the capped delta; functions without a group apply the
                    // full delta.
                    this.Mgr.BaseData.AddAddion(kind, delta, 0);
                }
            }
        }
    }
}
