/*
 * Models a single stack of items on a map: its save data, rot, discovery, splitting, death drops,
 * and its upgrade into an equipment piece, art item or fabao. Fields marked JsonProperty are the
 * saved state, and OnAfterLoad relinks the saved Fabao to this item. An item starts hidden and
 * unusable until FoundMe marks it found, registers it with the world warehouse and makes it
 * actable. OnStep applies rot damage while the item lies on the ground, and OnDeath turns rot or
 * fire deaths into drops. Split, OnChangeCount and the two LockTool instances keep stack counts
 * and warehouse totals in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;
using XLua;

namespace ObnoVo
{
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    [JsonObject(MemberSerialization.OptIn)]
    public class ItemThing : Thing
    {
        /// <summary>
        /// Stored element; the ElementKind getter returns this only when the item is not an
        /// esoterica.
        /// </summary>
        [JsonProperty]
        protected g_emElementKind m_mElementKind;

        /// <summary>
        /// Created on first use by AddEquiptData, so it stays null on items that never received
        /// equipment data.
        /// </summary>
        [JsonProperty]
        public List<ItemEquptData> EquptData;

        [JsonProperty]
        public int Bind2Npc;

        [JsonProperty]
        public int YouPower;

        [JsonProperty]
        public int LingPower;

        public ItemView View { get; private set; }

        [JsonProperty]
        public bool BeFound { get; private set; }

        [JsonProperty]
        public float RotStartDay { get; private set; }

        [JsonProperty]
        public float AttackSpeed { get; private set; }

        [JsonProperty]
        public float LingShield { get; private set; }


        [JsonProperty]
        public float TempMaxAdd { get; private set; }

        [JsonProperty]
        public float TempMinAdd { get; private set; }

        [JsonProperty]
        public FabaoData Fabao { get; private set; }
        
        [JsonProperty]
        public string EsotericaID { get; private set; }

        [JsonProperty]
        public bool SArt { get; private set; }

        /// <summary>
        /// The ID of the holder whose bag has this item; zero or less means not in a bag, which
        /// lets OnStep rot the item and makes MaxLing report zero for a fabao.
        /// </summary>
        public int InWhoseBag;
        public int InWhoseHand;
        public bool IsNormalWeapon;

        [JsonProperty]
        public int TaskFlag { get; set; }

        [JsonProperty]
        public bool NeedClick { get; set; }

        [JsonProperty]
        public int PackBuilding { get; set; }

        /// <summary>
        /// Units not held by Lock; Split asserts it never takes more than this.
        /// </summary>
        public int FreeCount { get { return Lock.FreeCount; } }

        public ItemThing()
        {

        }

        public override bool Actable
        {
            get
            {
                // Items that are not yet found can never be acted on, whatever the base rule
                // allows.
                return base.Actable && BeFound;
            }
        }

        public bool IsFaBao
        {
            get
            {
                return Fabao != null;
            }
        }

        public bool IsEsoterica
        {
            get
            {
                return !string.IsNullOrEmpty(EsotericaID);
            }
        }

        /// <summary>
        /// New items start not found and with actions off, so they stay hidden until FoundMe; both
        /// locks are sized to the starting count.
        /// </summary>
        public ItemThing(Map _map, int count = 1) : base(g_emThingType.Item, _map, g_emThingDir.Down)
        {
            BeFound = false;
            Count = count;
            ActDisable = true;
            Lock = new LockTool(Count, this);
            CMDLock = new LockTool(Count, this);
        }

        public float RotSpeed { get; private set; }

        public bool Add2Warehouse { get; set; }

        public void SetElementKind(g_emElementKind kind)
        {
            m_mElementKind = kind;
        }

        protected override void OnAfterLoad(SL_Thing data)
        {
            // Fabao is restored from saved JSON, so it must be linked back to this item before
            // use.
            if (Fabao != null)
            {
                Fabao.LoadInit(this);
            }
        }

        public void FixItem()
        {
            // Skipped during world loading and when the item already sits in a space, so no
            // duplicate carry job is queued.
            if (SpaceThing == null && !WorldMgr.Instance.IsLoading)
            {
                AddCommandIfNotExist("Carry");
            }
        }

        public override g_emElementKind ElementKind
        {
            get
            {
                if (IsEsoterica)
                {
                    // Esoterica items take their element from the shared esoterica record, not
                    // from the stored field.
                    var es = EsotericaMgr.Instance.GetEsoterica(EsotericaID);
                    return es.Element;
                }
                return m_mElementKind;
            }
        }

        public bool EatAble()
        {
            // Edible when any food or elixir effect is present; the food check uses the sum of
            // four values, so for example Nutrition 5 and Water -5 sum to 0 and do not count
            // through that clause.
            if (def.Item.Food != null)
            {
                if (def.Item.Food.Nutrition + def.Item.Food.Water + def.Item.Food.PracticeNutrition + def.Item.Food.FunAddion > 0 ||
                    !string.IsNullOrEmpty(def.Item.Food.Modifier) ||
                    def.Item.Food.Moods != null && def.Item.Food.Moods.Count > 0 ||
                    def.Item.Food.Damages != null && def.Item.Food.Damages.Count > 0)
                {
                    return true;
                }
            }

            if (def.Item.Elixir != null)
            {
                if (def.Item.Elixir.Ling > 0 ||
                    def.Item.Elixir.ZhuJi > 0 ||
                    def.Item.Elixir.TreeExp > 0 ||
                    def.Item.Elixir.BodyType != 0 ||
                    def.Item.Elixir.Reborn > 0 ||
                    !string.IsNullOrEmpty(def.Item.Elixir.Script) ||
                    !string.IsNullOrEmpty(def.Item.Elixir.Modifier) ||
                    def.Item.Elixir.RecoveryLable != null && def.Item.Elixir.RecoveryLable.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public bool SoulCrystalYouPowerUp(float badd = 0, float irate = 0, int v = 1)
        {
            // At Rate 12 or above no roll happens: only a fabao gains a god count, and any other
            // item reports failure.
            if (Rate >= 12)
            {
                if (IsFaBao)
                {
                    Fabao.AddGodCount(1);
                    if (View != null && Rate >= 3)
                    {
                        View.ShowItemRay(GameDefine.GetRateColor(Rate));
                        NeedClick = true;
                    }
                    GameWatch.Instance.PlayUIAudio("Sound/ding");
                    return true;
                }
                return false;
            }
            // The chance is (1 + badd) raised to (Rate + YouPower); with badd -0.5, Rate 2 and
            // YouPower 0 that is 0.25, and with badd 0 it is 1.
            if (World.RandomRate(Mathf.Pow((1 + badd), (Rate + YouPower))))
            {
                // At most ten units are upgraded per success; the loop splits one unit per pass
                // and upgrades this item itself once a single unit is left, so a stack of 3
                // upgrades all three, while a stack of 15 upgrades ten and leaves five unchanged.
                int count = Mathf.Min(10, Count);
                ItemThing cthing;
                for (int i = 0; i < count; i++)
                {
                    if (Count == 1)
                    {
                        cthing = this;
                    }
                    else
                    {
                        cthing = Split(1);
                        map.DropItem(cthing, Key, true, true);
                        (UnityEngine.Object.Instantiate(Resources.Load("Effect/System/FlyLine")) as GameObject).GetComponent<FlyLineRender>().Begin(Pos, cthing.Pos, 0.2f);
                    }

                    // YouPower records how many rates the upgrade jumped, computed before Rate is
                    // overwritten; Rate 4 gives YouPower 8.
                    cthing.YouPower = 12 - cthing.Rate;
                    cthing.Rate = 12;
                    cthing.Quality = 2;
                    cthing.m_nBeauty = 200;
                    if (cthing.View != null && cthing.Rate >= 3)
                    {
                        cthing.View.ShowItemRay(GameDefine.GetRateColor(cthing.Rate));
                        cthing.NeedClick = true;
                    }
                }
                GameWatch.Instance.PlayUIAudio("Sound/ding");
                return true;
            }
            return false;
        }

        public bool SoulCrystalLingPowerUp(float badd = 0)
        {
            // Only items with positive Accommodate, or fabao, can be raised this way.
            if (Accommodate <= 0 && !IsFaBao)
            {
                return false;
            }
            // Same chance formula as SoulCrystalYouPowerUp, but only one unit is split off and
            // upgraded.
            if (World.RandomRate(Mathf.Pow((1 + badd), (Rate + YouPower))))
            {
                ItemThing cthing;
                if (Count == 1)
                {
                    cthing = this;
                }
                else
                {
                    cthing = Split(1);
                    map.DropItem(cthing, Key, true, true);
                    (UnityEngine.Object.Instantiate(Resources.Load("Effect/System/FlyLine")) as GameObject).GetComponent<FlyLineRender>().Begin(Pos, cthing.Pos, 0.2f);
                }

                cthing.LingPower++;
                // The fabao branch scales several properties of the split unit's fabao by fixed
                // factors and sets several properties of this item's fabao to fixed values.
                if (cthing.IsFaBao)
                {
                    Fabao.SetProperty(g_emFaBaoP.AttackPower, 5000);
                    float maxLingFabao = Fabao.GetProperty(g_emFaBaoP.MaxLing);
                    Fabao.SetProperty(g_emFaBaoP.MaxLing, 5000);
                    float maxLing = cthing.Fabao.GetProperty(g_emFaBaoP.MaxLing);
                    cthing.Fabao.SetProperty(g_emFaBaoP.MaxLing, maxLing * 1.1f);

                    float attackPower = cthing.Fabao.GetProperty(g_emFaBaoP.AttackPower);
                    cthing.Fabao.SetProperty(g_emFaBaoP.AttackPower, attackPower * 2f);
                    float rotSpeed = cthing.Fabao.GetProperty(g_emFaBaoP.RotSpeed);
                    cthing.Fabao.SetProperty(g_emFaBaoP.RotSpeed, rotSpeed * 1);
                    if (Fabao.GetProperty(g_emFaBaoP.RotSpeed) != 180)
                    {
                        Fabao.SetProperty(g_emFaBaoP.RotSpeed, 180f);
                    }
                    float lingRecover = cthing.Fabao.GetProperty(g_emFaBaoP.LingRecover);
                    cthing.Fabao.SetProperty(g_emFaBaoP.LingRecover, lingRecover * 1.5f);
                    float scale = cthing.Fabao.GetProperty(g_emFaBaoP.Scale);
                    cthing.Fabao.SetProperty(g_emFaBaoP.Scale, scale * 1f);
                    Fabao.SetProperty(g_emFaBaoP.Scale, 2f);
                    float flySpeed = Fabao.GetProperty(g_emFaBaoP.FlySpeed);
                    if (Fabao.GetProperty(g_emFaBaoP.FlySpeed) != 50)
                    {
                        Fabao.SetProperty(g_emFaBaoP.FlySpeed, 50f);
                    }
                    float attackRate = cthing.Fabao.GetProperty(g_emFaBaoP.AttackRate);
                    cthing.Fabao.SetProperty(g_emFaBaoP.AttackRate, attackRate * 0.3f);
                    float tailLenght = cthing.Fabao.GetProperty(g_emFaBaoP.TailLenght);
                    cthing.Fabao.SetProperty(g_emFaBaoP.TailLenght, tailLenght * 1f);
                    if (Fabao.GetProperty(g_emFaBaoP.TailLenght) != 10.5f)
                    {
                        Fabao.SetProperty(g_emFaBaoP.TailLenght, 10.5f);
                    }
                    float knockBackAdd = cthing.Fabao.GetProperty(g_emFaBaoP.KnockBackAddition);
                    cthing.Fabao.SetProperty(g_emFaBaoP.KnockBackAddition, knockBackAdd * 20f);
                    float knockBackResi = cthing.Fabao.GetProperty(g_emFaBaoP.KnockBackResistance);
                    cthing.Fabao.SetProperty(g_emFaBaoP.KnockBackResistance, knockBackResi * 20f);
                }
                else
                {
                    // A non-fabao unit gains 5 Accommodate instead.
                    cthing.AccommodateAddv += 5;
                }
                GameWatch.Instance.PlayUIAudio("Sound/ding");
                return true;
            }
            return false;
        }

        public void AddEquiptData(string name, float addv, float addp)
        {
            if (EquptData == null)
            {
                EquptData = new List<ItemEquptData>();
            }

            EquptData.Add(new ItemEquptData()
            {
                name = name,
                addv = addv,
                addp = addp
            });
        }

        protected override void OnChangeCount(int add)
        {
            // Warehouse totals follow count changes only for found, registered items and never
            // while a save is loading.
            if (BeFound && !WorldMgr.Instance.IsLoading && Add2Warehouse)
            {
                map.World.Warehouse.ChangeItemCount(this, add);
            }
        }

        /// <summary>
        /// 获得装备颜色
        /// </summary>
        public Color? GetEquptColor()
        {
            // Art items return null; otherwise the material's main color wins over the
            // definition's color.
            if (!SArt)
            {
                if (StuffDef != null)
                {
                    return StuffDef.Item.BeMaterial.ColorWhenBeMain;
                }
                return def.Color;
            }
            return null;
        }

        protected override void OnPickUp()
        {
            if (View != null)
            {
                View.PickUp();
            }
        }

        public void SetQuality(float q)
        {
            Quality = q;
        }

        /// <summary>
        /// 初始化功法道具
        /// </summary>
        public void InitEsoterica(EsotericaData e)
        {
            EsotericaID = e.Name;
            m_szName = e.DisplayName;
            m_mElementKind = e.Element;
            Quality = 1;
            if (e.IsSys)
            {
                // System esoterica base their rate on 9 plus a rolled level divided by 6 and
                // rounded up; others use 7 plus their level, so level 2 gives Rate 9.
                Rate = 9 + Mathf.CeilToInt(GameDefine.RandomGLevelFromGongLevel(e.GLevel) / 6);
            }
            else
            {
                Rate = 7 + e.LvL;
            }
        }

        public float GetQualityEquipValue()
        {
            // Art items get a flat 1.2 multiplier regardless of Quality.
            if (IsArt)
            {
                return 1.2f;
            }

            // Every 0.1 of missing Quality costs 0.05, so Quality 0.8 gives 0.9 and Quality 1
            // gives 1.
            return 1 - (1 - Quality) * 100 * 0.005f;
        }

        /// <summary>
        /// 运用灵根网格开法宝
        /// </summary>
        /// <param name="kind">法宝种类剑 丹 仙</param>
        /// <param name="godrate">神话几率</param>
        public void InitFabao(ItemThing oitem, g_emItemLable kind, float lingfix = 1, float Qualityadd = 0f, float godrate = 1)
        {
            // The source item's ling, scaled by lingfix, is looked up in the Ling2FabaoRate table
            // to get a bonus rate.
            float oling = oitem.LingV * lingfix;
            int rateadd = (int)GameDefine.GetValueByMap(GameDefine.Ling2FabaoRate, oling);
            int rate = oitem.Rate + rateadd;
            // Any total of 12 or more is rolled against godrate and lands on exactly 12 or 11; for
            // example source Rate 10 with a bonus of 3 gives 13, then 12 or 11.
            if (rate >= 12)
            {
                rate = World.RandomRate(godrate) ? 12 : 11;
            }
            InitFabao(rate, oitem.def, oitem.StuffDef == null ? null : oitem.StuffDef.Name, oitem.GetName(), kind, Qualityadd, oitem.GetEquptMod(), oitem.ElementKind);
            // Set after the call below, so OName always holds the source item's display name.
            Fabao.OName = oitem.GetName();
        }

        protected override void OnSetActable(bool b)
        {
            if (b)
            {
                // Becoming actable also counts as being found, so warehouse registration follows.
                FoundMe();

                if (View != null)
                {
                    View.RemoveIcon();
                }
            }
            else if (View != null)
            {
                View.SetIcon("res/Sprs/ui/icon_ban");
            }
        }

        /// <summary>
        /// Element and rate are assigned after InheritDataFromMade, so whatever it sets for those
        /// two is replaced by the arguments.
        /// </summary>
        public void InitFabao(int rate, ThingDef odef, string stuffname, string oname, g_emItemLable kind, float Qualityadd = 0f, string mod = null, g_emElementKind elementkind = g_emElementKind.None)
        {
            ThingDef stuffDef = null;
            if (!string.IsNullOrEmpty(stuffname))
            {
                stuffDef = ThingMgr.Instance.GetDef(g_emThingType.Item, stuffname);
            }
            InheritDataFromMade(stuffDef, 1, 0, null, Qualityadd);

            this.m_mElementKind = elementkind;
            Rate = rate;
            Fabao = new FabaoData();
            Fabao.Init(this, odef, stuffname, kind);
            // The equipment model path from the source definition is applied only when mod is
            // empty and the definition has equipment data.
            if (string.IsNullOrEmpty(mod) && odef.Item != null && odef.Item.Equip != null)
            {
                SetEquptMod(odef.Item.Equip.ModPath);
            }
        }

        protected override void OnInheritFromStuff(ThingDef stuff, int stuffcount, List<ItemGroup> costitem, bool makeart = true)
        {
            // Starts from the definition's element; a material with a non-None element replaces it
            // further down.
            m_mElementKind = def.ElementKind;
            if (def.Item.Equip != null)
            {
                AttackSpeed = def.Item.Equip.AttackSpeed;
                LingShield = def.Item.Equip.ArmorLingShield;
                TempMaxAdd = def.Item.Equip.TemperatureMaxAdd;
                TempMinAdd = def.Item.Equip.TemperatureMinAdd;
                if (stuff != null && stuff.Item.BeMaterial != null)
                {
                    // Material attack speed is added only to items that already have positive
                    // attack speed, so non-weapons stay at zero.
                    if (AttackSpeed > 0)
                    {
                        AttackSpeed += stuff.Item.BeMaterial.AttackSpeedWhenBeMain;
                    }

                    // Material bonuses are scaled by the equipment's PropertyScaleFromStuff; scale
                    // 0.5 with a material shield bonus of 20 adds 10.
                    LingShield += stuff.Item.BeMaterial.LingShieldWhenBeMain * def.Item.Equip.PropertyScaleFromStuff;
                    TempMaxAdd += stuff.Item.BeMaterial.TemperatureMaxAddWhenBeMain * def.Item.Equip.PropertyScaleFromStuff;
                    TempMinAdd += stuff.Item.BeMaterial.TemperatureMinAddWhenBeMain * def.Item.Equip.PropertyScaleFromStuff;
                }
            }

            if (stuff != null)
            {
                // A special name for this definition and material wins; otherwise the material
                // prefix is joined to the thing name.
                m_szName = ThingMgr.Instance.GetSpecialRandomName(def, stuff);

                if (m_szName == null && stuff.Item.BeMaterial != null)
                {
                    m_szName = stuff.Item.BeMaterial.NamePrefix + def.ThingName;
                }
                if (stuff.ElementKind != g_emElementKind.None)
                {
                    m_mElementKind = stuff.ElementKind;
                }
            }

            // Art data is rolled only for fresh art items outside loading and only when makeart is
            // true, which lets SetArtData re-inherit without rolling again.
            if (!WorldMgr.Instance.IsLoading && IsArt)
            {
                if (makeart)
                {
                    var artdata = ThingMgr.Instance.RandomArtData(def.Name);
                    SetArtData(artdata);
                }
            }
        }

        public void SetArtData(ArtItemDef.ArtItemData artdata)
        {
            if (artdata != null)
            {
                // Without NewItem the item keeps its definition and is renamed in place; with
                // NewItem it is lifted, switched to the new definition and put back.
                if (string.IsNullOrEmpty(artdata.NewItem))
                {
                    if (StuffDef != null)
                    {
                        // Half the material's rate is added on top of the current rate.
                        Rate = Rate + StuffDef.Rate / 2;
                    }

                    SetName(artdata.Name);
                    SetDesc(artdata.Desc);
                    SetEquptMod(artdata.Mod);
                    if (!IsArt)
                    {
                        Quality = World.RandomRange(0.9f, 1f);
                    }
                }
                else
                {
                    var oldpos = Key;
                    PickUp();
                    var newdef = ThingMgr.Instance.GetDef(g_emThingType.Item, artdata.NewItem);
                    ChangeDef(newdef);
                    // Re-inherits material stats for the new definition with makeart false so no
                    // second art roll happens.
                    OnInheritFromStuff(StuffDef, 0, null, false);
                    // Clears the old name first so the new definition's name does not linger when
                    // artdata.Name is empty.
                    SetName(null);
                    SetName(artdata.Name);
                    SetDesc(artdata.Desc);
                    SetEquptMod(artdata.Mod);
                    if (StuffDef != null)
                    {
                        Rate = Rate + StuffDef.Rate / 2;
                    }
                    // Only an item that had a map position before the change is placed back there.
                    if (oldpos > 0)
                    {
                        SetPostion(oldpos, false, true);
                    }
                }
                // Marks the item as art on both paths, which makes GetEquptColor return null.
                SArt = true;
            }
        }

        public override string GetDesc()
        {
            if (IsEsoterica)
            {
                return EsotericaMgr.Instance.GetEsoterica(EsotericaID).Desc;
            }
            // Food and Other items may carry a description tied to their exact display name.
            if (def.Item.Lable == g_emItemLable.Food || def.Item.Lable == g_emItemLable.Other)
            {
                var str = ThingMgr.Instance.GetSpecialNameDesc(GetName());
                if (!string.IsNullOrEmpty(str))
                {
                    return str;
                }
            }
            return base.GetDesc();
        }

        /// <summary>
        /// 被发现,显示出来,可被交互
        /// </summary>
        public void FoundMe()
        {
            // Guard makes repeated calls harmless: registration and message removal happen once.
            if (BeFound)
            {
                return;
            }
            BeFound = true;
            SetActable(true);
            if (!Add2Warehouse)
            {
                map.World.Warehouse.AddItem(this);
                Add2Warehouse = true;
            }


            // Clears message type 13 for this thing once it is found.
            if (!MessageMgr.UseOldMessage)
            {
                MessageMgr.Instance.RemoveMessage(13, new List<Thing>()
                {
                    this
                });
            }
        }

        protected override void OnStep(float dt)
        {
            // Rot only runs for items on the ground and not in anyone's bag.
            if (!AtG)
            {
                return;
            }

            if (InWhoseBag > 0)
            {
                return;
            }

            // Reset each step so RotSpeed reads zero whenever no rot is applied.
            RotSpeed = 0;
            var rotdata = def.Item.Rot;
            if (rotdata == null)
            {
                return;
            }

            if (rotdata.RotSpeed == 0)
            {
                return;
            }

            var ctemp = map.GetTemperature(Key);
            var cling = map.GetLing(Key);
            var error = false;
            // Rot grows with heat above TempMin and with ling below LingMax (per 10 points); the
            // larger of the two drives the rate.
            var ct = ctemp - rotdata.TempMin;
            var cl = (rotdata.LingMax - cling) / 10;
            var clt = Mathf.Max(ct, cl);
            // Any tile where neither factor is positive, or where it is at or below min(0,
            // TempMin) or ling is at or above max(500, LingMax), rots at the 0.001 floor.
            if (clt <= 0)
            {
                error = true;
            }
            if (ctemp <= Mathf.Min(0, def.Item.Rot.TempMin) || cling >= Mathf.Max(500, def.Item.Rot.LingMax))
            {
                error = true;
            }
            // RotStartDay counts down in seconds before rot begins.
            if (RotStartDay > 0)
            {
                RotStartDay -= dt;
            }
            if (RotStartDay <= 0 && Lock.LockCount == 0)
            {
                // Example: RotSpeed 1, TempMin 0, LingMax 100, tile temperature 20 and ling 50
                // give ct 20, cl 5, clt 20, so r is 1.2.
                float r = rotdata.RotSpeed * (1 + clt * 0.01f);
                if (error)
                {
                    RotSpeed = 0.001f;
                }
                else
                {
                    RotSpeed = Mathf.Max(r, 0.001f);
                }
                // Rot is dealt as health damage with the Rot source, which OnDeath checks to
                // decide on drops.
                AddHealth(-RotSpeed * dt, g_emDamageSource.Rot);
            }
        }

        public override void OnSelected(bool select = true)
        {
            if (View != null && NeedClick)
            {
                // The highlight ray added by an upgrade is cleared the first time the item is
                // selected.
                NeedClick = false;
                View.HideItemRay();
            }
            base.OnSelected(select);
        }

        protected override void OnDeath(g_emDamageSource source)
        {
            // Position is captured before removal so later drops and fertility use the tile the
            // item was on.
            var k = Key;
            ThingMgr.Instance.RemoveThing(this, false);
            if (source == g_emDamageSource.Rot)
            {
                var rotdata = def.Item.Rot;
                if (!string.IsNullOrEmpty(rotdata.DestroyThing))
                {
                    // Rotten results remember this definition as their material.
                    var l = map.DropOriginalItems(rotdata.DestroyThing, 1, k);
                    if (l != null)
                    {
                        foreach (var t in l)
                        {
                            t.StuffDef = def;
                        }
                    }
                }
                else
                {
                    // Rot with no defined result adds 0.2 fertility to the tile instead.
                    map.AddFertilityAddtion(k, 0.2f);
                }
            }

            if (!string.IsNullOrEmpty(EsotericaID))
            {
                EsotericaMgr.Instance.RemoveEsoterica(EsotericaID);
            }


            // A fire death may spawn a flame item, rolled with the definition's spawn chance.
            if (source == g_emDamageSource.Fire && def.Flammability != null && !string.IsNullOrEmpty(def.Flammability.FlameSpawnThingDef))
            {
                if (World.RandomRate(def.Flammability.FlameSpawnChance))
                {
                    var item = ItemRandomMachine.RandomItem(def.Flammability.FlameSpawnThingDef);
                    if (item != null)
                    {
                        map.DropItem(item, k, true, false, false);
                    }
                }
            }
        }

        protected override void OnPutToGround()
        {
            if (SpaceThing == null)
            {
                var thing = map.Things.GetThingAtGrid(Key, g_emThingType.Space) as SpaceThing;
                // Dropped items are auto-stored when they land on a storage area's space.
                if (thing != null && thing.ParentArea.def.IsStorage > 0)
                {
                    thing.PutInThing(this);
                }
            }

            // Found items that were never registered are added to the warehouse when placed.
            if (BeFound && !Add2Warehouse)
            {
                world.Warehouse.AddItem(this);
                Add2Warehouse = true;
            }

            TaskFlag = 0;
        }

        public override float MaxLing
        {
            get
            {
                // A definition's own LingMax takes priority over fabao rules.
                if (def.LingMax > 0)
                {
                    return def.LingMax;
                }
                if (IsFaBao)
                {
                    // A fabao has ling capacity only while in a bag; the bag holder's bonus
                    // multiplies it, so MaxLing 100 with a 0.2 bonus gives 120.
                    if (InWhoseBag > 0)
                    {
                        var npc = ThingMgr.Instance.FindThingByID(InWhoseBag) as Npc;
                        if (npc != null)
                        {
                            return Fabao.GetProperty(g_emFaBaoP.MaxLing) * (1 + npc.GetProperty("NpcFight_FabaoMaxLingAddP"));
                        }
                        else
                        {
                            return Fabao.GetProperty(g_emFaBaoP.MaxLing);
                        }
                    }
                    return 0;
                }
                return base.MaxLing;
            }
        }

        public ItemThing Split(int count, bool changecmd = true)
        {
            // Returns this item itself when taking every free unit of an unlocked stack; otherwise
            // a new stack with copied properties.
            GException.G_Assert(count <= FreeCount);
            //就一个
            if (count == FreeCount && Lock.LockCount == 0)
            {
                PickUp();
                return this;
            }

            // The new stack copies name, rate, flammability, beauty, max HP and material; its ling
            // is a share and its Hp is copied, not divided.
            var cthing = ThingMgr.Instance.AddItemThing(0, def.Name, map, count, false);
            //copy item prop
            cthing.m_szName = m_szName;
            cthing.Rate = Rate;
            cthing.m_fFlammability = m_fFlammability;
            cthing.m_nBeauty = m_nBeauty;
            cthing.m_nMaxHp = m_nMaxHp;
            cthing.StuffDef = StuffDef;

            //copy ling
            cthing.AddLing(LingV * count / Count);

            //copy dur
            cthing.Hp = Hp;


            //change this
            AddLing(-LingV * count / Count);
            // Shrinks this stack without the count change's second flag, after the ling has been
            // moved.
            ChangeCount(Count - count, false);

            if (BeFound)
            {
                cthing.FoundMe();
            }

            // Any carry job on this stack is reduced by the units taken.
            if (changecmd && IsValid && AtG)
            {
                var cmd = CheckCommandSingle("Carry", false) as CommandCarry;
                if (cmd != null)
                {
                    cmd.AddCount(-count);
                }
            }
            return cthing;
        }

        public override void OnInit(ThingDef def, bool load = false)
        {
            var rotdata = def.Item.Rot;
            if (rotdata != null)
            {
                // Rot delay is stored in seconds: days multiplied by World.DaySecond.
                RotStartDay = rotdata.DaysToRotStart * World.DaySecond;
            }

            // Base stats are inherited only for fresh items; loaded ones keep their saved values.
            if (!WorldMgr.Instance.IsLoading && !load)
            {
                OnInheritFromStuff(null, 0, null);
            }

            // Tags the item with its label so it can be matched by label tag.
            TagData.SetTag("_Lable" + def.Item.Lable, 1);
        }

        public override void OnDraw(bool frist)
        {
            if (frist)
            {
                // The view is created once; a fabao uses its own template and the texture of its
                // source definition.
                View = ResourceLoader.Inst.NewGameObject(!IsFaBao ? "Item/ItemTemplate" : "Item/ItemFabaoTemplate").GetComponent<ItemView>();

                string path = def.TexPath;
                if (IsFaBao)
                {
                    var fabaodef = ThingMgr.Instance.GetDef(g_emThingType.Item, Fabao.Oitem);
                    path = fabaodef.GetTexPath(-1);
                }
                View.Init(this);
                View.InitItem(this, path);

                // Items not yet actable show the ban icon until OnSetActable removes it.
                if (ActDisable)
                {
                    View.SetIcon("res/Sprs/ui/icon_ban");
                }
            }
            // Position is synced on every draw, not only the first.
            View.transform.position = Pos;
        }

        public override void OnClearDraw()
        {
            if (View != null)
            {
                View.Leave();
                // Nulled so every View check elsewhere skips drawing work after the view is gone.
                View = null;
            }
        }

        protected override void OnDestroy()
        {
            //删除包装建筑
            if (PackBuilding > 0)
            {
                var building = ThingMgr.Instance.FindThingByID(PackBuilding) as BuildingThing;
                if (building != null)
                {
                    ThingMgr.Instance.RemoveThing(building, true, false);
                }
                PackBuilding = 0;
            }
            // Zeroing the count lets OnChangeCount take the units out of warehouse totals.
            ChangeCount(0);
        }

        public override string GetDebugLog()
        {
            return base.GetDebugLog() + string.Format("\nRotStart:{0}", RotStartDay);
        }
    }

}
