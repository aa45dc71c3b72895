/*
 * Tracks which item fills each equipment slot of one NPC, plus a NormalWeapon used as a fallback.
 * EquipItem applies the item's modifiers and property bonuses, each scaled by its quality value,
 * and subscribes to the item's destruction. UnEquipItem subtracts the same bonuses, may drop the
 * item from the bag, and puts NormalWeapon back into the weapon slot through the flag that skips
 * stat changes. GetEquip adds fallbacks on top of the raw slot read done by GetEquipReal. Init
 * must set the owner before equipping, and AfterLoad restores slots from saved item IDs and
 * subscribes to their destruction again.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 角色 装备系统
    /// </summary>
    public class NpcEquipData
    {
        /// <summary>
        /// Exclusive upper bound used by the loops that walk equipment type values.
        /// </summary>
        private const int EquipTypeEnd = 1007;

        public Npc me;
        /// <summary>
        /// Keyed by the integer value of g_emEquipType. Unequipping stores null rather than
        /// removing the key, so readers check values for null.
        /// </summary>
        private Dictionary<int, ItemThing> m_mapEquips = new Dictionary<int, ItemThing>();

        /// <summary>
        /// 普通武器
        /// </summary>
        public ItemThing NormalWeapon { get; private set; }

        public NpcEquipData()
        {

        }

        public void Init(Npc me)
        {
            this.me = me;
        }

        public ItemThing GetRandomEqupt()
        {
            Dictionary<int, ItemThing>.Enumerator etor = m_mapEquips.GetEnumerator();
            // Advances the enumerator a random 1..Count steps to land on one entry. The result is
            // null if that slot is empty or holds NormalWeapon. Example: with 3 slots and a = 2,
            // the second slot in map order is returned.
            int a = World.RandomRange(1, m_mapEquips.Count + 1);
            for (int i = 0; i < a; i++)
            {
                etor.MoveNext();
            }
            var pair = etor.Current;
            if (pair.Value != NormalWeapon)
            {
                return etor.Current.Value;
            }
            return null;
        }

        public void GetSaveData(SaveLoad.SL_Npc data)
        {
            data.Equip = new SaveLoad.SL_NpcEquip();
            if (NormalWeapon != null)
            {
                data.Equip.Normal = NormalWeapon.ID;
            }

            // Only occupied slots are written, each as its slot key mapped to the item ID;
            // NormalWeapon is saved separately in Normal.
            foreach (var item in m_mapEquips)
            {
                if (item.Value != null)
                {
                    data.Equip.Equips.Add(item.Key, item.Value.ID);
                }
            }
        }
        public void AfterLoad(SaveLoad.SL_Npc data)
        {
            if (data.Equip != null)
            {
                // The cast yields null if the saved ID no longer resolves to an ItemThing.
                NormalWeapon = ThingMgr.Instance.FindThingByID(data.Equip.Normal) as ItemThing;
            }
            if (data.Equip == null)
            {
                return;
            }
            foreach (var item in data.Equip.Equips)
            {
                // Saved IDs that no longer resolve are skipped. Restored items get the destroy
                // handler again, because only IDs are kept in the save data.
                ItemThing thing = ThingMgr.Instance.FindThingByID(item.Value) as ItemThing;
                if (thing != null)
                {
                    m_mapEquips[item.Key] = thing;
                    thing.EventOnDestroy += OnItemDestroy;
                }
            }
        }

        /// <summary>
        /// 检查装备中 指定名字的物品 数量
        /// </summary>
        public int CheckEquptCount(string name, string tag = null, int tmin = 1, int tmax = 999)
        {
            // Adds up the stack Count of matching equipped items. An empty name or tag means that
            // filter is not applied, and a tag matches only when CheckTag returns a positive value
            // for the tmin..tmax range. Example: two slots with the named item, each with Count 1,
            // give 2.
            int count = 0;
            if (m_mapEquips == null)
            {
                return count;
            }
            foreach (var item in m_mapEquips)
            {
                if (item.Value != null)
                {
                    if (!string.IsNullOrEmpty(name) && item.Value.def.Name != name)
                        continue;
                    if (!string.IsNullOrEmpty(tag) && item.Value.TagData.CheckTag(tag, tmin, tmax) <= 0)
                        continue;
                    count += item.Value.Count;
                }
            }

            return count;
        }

        /// <summary>
        /// 查找身上工具
        /// </summary>
        public ItemThing FindTool(string name)
        {
            // Goes through GetEquip, so each slot from Tool1 up to the end is read together with
            // its fallbacks.
            for (g_emEquipType k = g_emEquipType.Tool1; (int)k < EquipTypeEnd; k++)
            {
                ItemThing i = GetEquip(k);
                if (i != null && i.def.Name == name)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// 设置普遍武器
        /// </summary>
        public void SetNormalAttackWeapon(ItemThing t)
        {
            NormalWeapon = t;
            // Sets the fallback, and puts it in the weapon slot only when the raw slot is empty; a
            // real weapon already equipped stays.
            if (GetEquipReal(g_emEquipType.Weapon) == null)
            {
                EquipItem(t, g_emEquipType.Weapon);
            }
        }

        /// <summary>
        /// 损坏装备
        /// </summary>
        public void DamageBroken(g_emEquipType type, float p)
        {
            // Uses GetEquip, so a fallback tool standing in for the weapon can be damaged, while
            // NormalWeapon never is. Example: MaxHp 200 and p 0.1 deal 20 damage.
            ItemThing item = GetEquip(type);
            if (item == null || item == NormalWeapon)
            {
                return;
            }

            item.ReduceDamage(item.MaxHp * p, null, g_emElementKind.None, g_emDamageSource.None);
        }

        /// <summary>
        /// 装备物品
        /// </summary>
        public void EquipItem(ItemThing item, g_emEquipType type, bool normal = false)
        {
            // A None slot or a null item is ignored, and so is an owner that is unset, invalid,
            // dead or has no PropertyMgr.
            if (type == g_emEquipType.None || item == null)
            {
                return;
            }
            if (me == null || !me.IsValid || me.IsDeath || me.PropertyMgr == null)
            {
                return;
            }
            // Captured before any change so the final check can tell whether the effective weapon,
            // fallbacks included, changed.
            ItemThing oldEquip = GetEquip(g_emEquipType.Weapon);
            // normal = true skips unequipping the previous item, all stat changes and the destroy
            // subscription. UnEquipItem uses this to put NormalWeapon back without granting stats.
            if (!normal)
            {
                // A tutorial step for a new player's own NPC, matched by the item's display name
                // against the translated text.
                if (World.Instance.NewBee && me.IsPlayerThing && !me.IsVistor && item.GetName() == TFMgr.Get("轻身符"))
                {
                    TeachMgr.Instance.FinishTask(15);
                }
                // The previous occupant is removed first, so its bonuses are subtracted before the
                // new item adds its own.
                UnEquipItem(type);
                float quality = item.GetQualityEquipValue();
                if (item.def.Item.Equip != null)
                {
                    if (!string.IsNullOrEmpty(item.def.Item.Equip.ToolModifier))
                    {
                        // The tool modifier strength defaults to the quality value. A stuff with
                        // BeMaterial data replaces that value with its
                        // WorkSpeedCoefficientWhenBeMain instead of scaling it.
                        float v = 1f * quality;
                        if (item.StuffDef != null && item.StuffDef.Item.BeMaterial != null)
                        {
                            v = item.StuffDef.Item.BeMaterial.WorkSpeedCoefficientWhenBeMain;
                        }
                        me.AddModifier(item.def.Item.Equip.ToolModifier, v);
                    }
                    if (!string.IsNullOrEmpty(item.def.Item.Equip.Modifier))
                    {
                        me.AddModifier(item.def.Item.Equip.Modifier, quality);
                    }
                    if (item.def.Item.Equip.EquptData != null)
                    {
                        foreach (var a in item.def.Item.Equip.EquptData)
                        {
                            // Flat and percent bonuses are multiplied by quality, so addv 10 at
                            // quality 1.5 adds 15. UnEquipItem subtracts the product computed from
                            // the quality value at that time.
                            me.PropertyMgr.ModifierProperty(a.name, a.addv * quality, a.addp * quality, 0f, 0f);
                        }
                    }
                }
                // A temperature bonus shifts both the comfort bound and the tolerance bound.
                if (item.TempMaxAdd != 0f)
                {
                    me.PropertyMgr.ModifierProperty("ComfyTMax", item.TempMaxAdd * quality, 0f, 0f, 0f);
                    me.PropertyMgr.ModifierProperty("ToleranceTMax", item.TempMaxAdd * quality, 0f, 0f, 0f);
                }
                if (item.TempMinAdd != 0f)
                {
                    me.PropertyMgr.ModifierProperty("ComfyTMin", item.TempMinAdd * quality, 0f, 0f, 0f);
                    me.PropertyMgr.ModifierProperty("ToleranceTMin", item.TempMinAdd * quality, 0f, 0f, 0f);
                }
                if (item.LingShield != 0f)
                {
                    me.PropertyMgr.ModifierProperty("NpcFight_ShieldConversionEquipAdd", item.LingShield * quality, 0f, 0f, 0f);
                }
                if (item.EquptData != null)
                {
                    foreach (var a in item.EquptData)
                    {
                        me.PropertyMgr.ModifierProperty(a.name, a.addv * quality, a.addp * quality, 0f, 0f);
                    }
                }
                item.EventOnDestroy += OnItemDestroy;
            }
            // The slot is written on both paths, including the re-equip of NormalWeapon.
            m_mapEquips[(int)type] = item;
            if (type == g_emEquipType.AtkFabao)
            {
                AddFabaoModifier(item);
            }
            if (type == g_emEquipType.Weapon && me.FightBody != null)
            {
                me.FightBody.SetNormalAttack(item.def.Item.Equip.AttackSkill);
            }
            // Equipping a real weapon clears the weapon reminder message for this NPC.
            if (type == g_emEquipType.Weapon && !item.IsNormalWeapon && !MessageMgr.UseOldMessage)
            {
                MessageMgr.Instance.RemoveMessage((int)g_emMessageMark.WeaponEquiped, new List<Thing>{ me });
            }
            // Equipping the system axe, pickaxe or sickle clears the matching reminder.
            switch (item.def.Name)
            {
                case "Item_SysAxe":
                    if (!MessageMgr.UseOldMessage)
                        MessageMgr.Instance.RemoveMessage((int)g_emMessageMark.AxeEquiped, new List<Thing> { me});
                    break;
                case "Item_SysPickaxe":
                    if (!MessageMgr.UseOldMessage)
                        MessageMgr.Instance.RemoveMessage((int)g_emMessageMark.CapEquiped, new List<Thing> { me });
                    break;
                case "Item_SysSickle":
                    if (!MessageMgr.UseOldMessage)
                        MessageMgr.Instance.RemoveMessage((int)g_emMessageMark.SickleEquiped, new List<Thing> { me });
                    break;
            }
            EventMgr.Instance.EventTrigger(g_emEvent.EquipUpdate, me, item);
            // Clothes, hat and trousers change how the NPC looks, so a view refresh is raised as
            // well.
            if (type == g_emEquipType.Clothes || type == g_emEquipType.Hat || type == g_emEquipType.Trousers)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcView, me);
            }
            if (oldEquip != GetEquip(g_emEquipType.Weapon))
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcWeapon, me);
            }
        }
        /// <summary>
        /// Finds the slot that holds the destroyed item. If none matches, the type stays None, and
        /// UnEquipItem returns without doing anything.
        /// </summary>
        private void OnItemDestroy(Thing t)
        {
            g_emEquipType type = g_emEquipType.None;
            foreach (var item in m_mapEquips)
            {
                if (item.Value == t)
                {
                    type = (g_emEquipType)item.Key;
                    break;
                }
            }
            UnEquipItem(type);
        }

        /// <summary>
        /// 获取装备物品
        /// </summary>
        public ItemThing GetEquipReal(g_emEquipType type)
        {
            if (type == g_emEquipType.None)
            {
                return null;
            }
            ItemThing item = null;
            m_mapEquips.TryGetValue((int)type, out item);
            return item;
        }

        /// <summary>
        /// 获取装备物品
        /// </summary>
        public ItemThing GetEquip(g_emEquipType type)
        {
            if (type == g_emEquipType.None)
            {
                return null;
            }
            ItemThing item = null;
            m_mapEquips.TryGetValue((int)type, out item);
            // An empty weapon slot, or one holding only NormalWeapon, falls back to an equipped
            // axe tool, then a pickaxe tool, then NormalWeapon itself.
            if (type == g_emEquipType.Weapon)
            {
                if (item == null || item == NormalWeapon)
                {
                    item = FindTool("Item_SysAxe");
                    if (item == null)
                    {
                        item = FindTool("Item_SysPickaxe");
                    }
                    if (item == null)
                    {
                        item = NormalWeapon;
                    }
                }
            }
            // An empty esoterica slot falls back to a tool named Item_Esoterica.
            if (type == g_emEquipType.Esoterica && item == null)
            {
                item = FindTool("Item_Esoterica");
            }
            return item;
        }

        public ItemThing GetWeapon()
        {
            // When the LostHand flag is 2 or more, only NormalWeapon can be used, whatever is
            // equipped.
            if (me.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
            {
                return NormalWeapon;
            }
            return GetEquip(g_emEquipType.Weapon);
        }

        /// <summary>
        /// 卸下全部装备
        /// </summary>
        public void UnEquipAll(bool drop = true)
        {
            // The loop starts at None, which UnEquipItem ignores, and passes drop on to every
            // slot.
            for (var t = g_emEquipType.None; (int)t < EquipTypeEnd; t++)
            {
                UnEquipItem(t, drop);
            }
        }

        public void Step(float dt)
        {
            ItemThing item = GetEquip(g_emEquipType.AtkFabao);
            // Ling flows into the attack fabao only while it is not fighting and not full.
            // Example: LingRecover 2, an add-percent of 0.5 and dt 0.1 give 2 × 1.5 × 0.1 = 0.3.
            // The transfer happens only if the NPC holds more ling than that.
            if (me != null && item != null && item.Fabao != null && !item.Fabao.IsFighting && item.LingV < item.MaxLing)
            {
                float v = item.Fabao.GetProperty(Fight.g_emFaBaoP.LingRecover) * (1f + me.GetProperty("NpcFight_FabaoLingRecoverAddP")) * dt;
                if (me.LingV > v)
                {
                    item.AddLing(v);
                    me.AddLing(-v);
                }
            }
        }

        /// <summary>
        /// 卸下物品
        /// </summary>
        public void UnEquipItem(ItemThing item, bool drop = true, int key = 0)
        {
            // Looks only at raw slots from Weapon upward and unequips the first one holding this
            // exact item.
            for (g_emEquipType k = g_emEquipType.Weapon; (int)k < EquipTypeEnd; k++)
            {
                if (GetEquipReal(k) == item)
                {
                    UnEquipItem(k, drop, key);
                    break;
                }
            }
        }
        private void AddFabaoModifier(ItemThing item)
        {
            // The fabao's element is compared with the element of the NPC's practiced gong; any
            // relation other than these three adds no modifier.
            switch (GameDefine.CheckElementRelation(item.ElementKind, me.PropertyMgr.Practice.Gong.ElementKind))
            {
                case g_emElementRelation.Born:
                    me.AddModifier("SysFabao_Positive");
                    break;
                case g_emElementRelation.Same:
                    me.AddModifier("SysFabao_Same");
                    break;
                case g_emElementRelation.Contrary:
                    me.AddModifier("SysFabao_Negative");
                    break;
            }
        }
        public ItemThing UnEquipItem(g_emEquipType type, bool drop = true, int key = 0)
        {
            if (type == g_emEquipType.None)
            {
                return null;
            }
            ItemThing item = GetEquipReal(type);
            // NormalWeapon can never be removed here; such a call returns null and nothing
            // changes.
            if (item == null || item == NormalWeapon)
            {
                return null;
            }
            ItemThing oldEquip = GetEquipReal(type);
            float quality = item.GetQualityEquipValue();
            if (item.def.Item.Equip != null)
            {
                if (!string.IsNullOrEmpty(item.def.Item.Equip.ToolModifier))
                {
                    me.RemoveModifier(item.def.Item.Equip.ToolModifier);
                }
                if (!string.IsNullOrEmpty(item.def.Item.Equip.Modifier))
                {
                    me.RemoveModifier(item.def.Item.Equip.Modifier);
                }
                if (item.def.Item.Equip.EquptData != null)
                {
                    foreach (var a in item.def.Item.Equip.EquptData)
                    {
                        // Subtracts exactly what EquipItem added, using the item's quality value
                        // at this moment.
                        me.PropertyMgr.ModifierProperty(a.name, -a.addv * quality, -a.addp * quality, 0f, 0f);
                    }
                }
            }
            if (item.TempMaxAdd != 0f)
            {
                me.PropertyMgr.ModifierProperty("ComfyTMax", -item.TempMaxAdd * quality, 0f, 0f, 0f);
                me.PropertyMgr.ModifierProperty("ToleranceTMax", -item.TempMaxAdd * quality, 0f, 0f, 0f);
            }
            if (item.TempMinAdd != 0f)
            {
                me.PropertyMgr.ModifierProperty("ComfyTMin", -item.TempMinAdd * quality, 0f, 0f, 0f);
                me.PropertyMgr.ModifierProperty("ToleranceTMin", -item.TempMinAdd * quality, 0f, 0f, 0f);
            }
            if (item.LingShield != 0f)
            {
                me.PropertyMgr.ModifierProperty("NpcFight_ShieldConversionEquipAdd", -item.LingShield * quality, 0f, 0f, 0f);
            }
            if (item.EquptData != null)
            {
                foreach (var a in item.EquptData)
                {
                    me.PropertyMgr.ModifierProperty(a.name, -a.addv * quality, -a.addp * quality, 0f, 0f);
                }
            }
            item.EventOnDestroy -= OnItemDestroy;
            // The key is kept with a null value, which matches the null checks in the readers.
            m_mapEquips[(int)type] = null;
            if (item != NormalWeapon)
            {
                // The item is dropped only when drop is set and it is still in the bag; key is
                // passed through to DropItem.
                if (drop && me.Bag.ItemInBag(item))
                {
                    me.Bag.DropItem(item, key);
                }
            }
            if (type == g_emEquipType.Weapon)
            {
                // Refills the weapon slot with NormalWeapon without stat changes. If NormalWeapon
                // is null, EquipItem returns early and the slot stays null.
                EquipItem(NormalWeapon, g_emEquipType.Weapon, true);
            }
            if (type == g_emEquipType.AtkFabao)
            {
                // All three element modifiers are removed because which one AddFabaoModifier chose
                // is not recorded.
                me.RemoveModifier("SysFabao_Positive");
                me.RemoveModifier("SysFabao_Same");
                me.RemoveModifier("SysFabao_Negative");
            }
            EventMgr.Instance.EventTrigger(g_emEvent.EquipUpdate, me);
            if (type == g_emEquipType.Clothes || type == g_emEquipType.Hat || type == g_emEquipType.Trousers)
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcView, me);
            }
            // Compares the removed item with what the raw weapon slot holds now, and raises the
            // weapon update when they differ.
            if (oldEquip != GetEquipReal(g_emEquipType.Weapon))
            {
                EventMgr.Instance.EventTrigger(g_emEvent.UpdateNpcWeapon, me);
            }
            return item;
        }

        /// <summary>
        /// 没有武器
        /// </summary>
        public bool NoWeapon()
        {
            // Fallback tools are not counted; only a raw slot that is empty or holds NormalWeapon
            // counts as having no weapon.
            ItemThing item = GetEquipReal(g_emEquipType.Weapon);
            return item == null || item == NormalWeapon;
        }

        /// <summary>
        /// 是不是普通武器
        /// </summary>
        public bool IsNormalWeapon(ItemThing item)
        {
            return item == NormalWeapon;
        }
    }
}
