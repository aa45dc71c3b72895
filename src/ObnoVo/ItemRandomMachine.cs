/*
 * Creates randomised item things on the world map. Ordinary items get a random or given material
 * and quality. Fabao are built around a randomly made source item that is copied from and then
 * removed. Spell items, esoterica and a fixed JieCloud are also produced. Each creator adds the
 * thing first through ThingMgr.AddItemThing; when setup fails it removes the thing again and
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DG.Tweening;


namespace ObnoVo {
    public static class ItemRandomMachine
    {

        /// <summary>
        /// Labels from which RandomFabao draws its source item when no name is given.
        /// </summary>
        private static List<g_emItemLable> FabaoOitem = new List<g_emItemLable>(){
            g_emItemLable.Wood, g_emItemLable.WoodBlock, g_emItemLable.Rock,
            g_emItemLable.RockBlock, g_emItemLable.Metal, g_emItemLable.Plant,
            g_emItemLable.PlantProduct, g_emItemLable.Ingredient, g_emItemLable.Meat,
            g_emItemLable.Leather, g_emItemLable.Cloth, g_emItemLable.Weapon,
            g_emItemLable.Clothes, g_emItemLable.Trousers, g_emItemLable.Food,
            g_emItemLable.Tool, g_emItemLable.MetalBlock, g_emItemLable.LeftoverMaterial,
            g_emItemLable.SpellPaper, g_emItemLable.Garbage, g_emItemLable.Other,
           
        };

        /// <summary>
        /// An empty name is replaced by a random spell name. The quality argument is drawn between
        /// 0.1 and 0.4.
        /// </summary>
        public static ItemThing RandomFu(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = PracticeMgr.Instance.RandomSpellName();
            }
            return PracticeMgr.Instance.RandomSpellItem(null, name, World.RandomRange(0.1f, 0.4f));
        }

        /// <summary>
        /// A nonzero rate is used as given; otherwise one is drawn from minrate to maxrate. A named
        /// source item uses the full 0 to 12 range instead. Q of 0 means a random quality from 0.1
        /// to 0.8.
        /// </summary>
        public static ItemThing RandomFabao(g_emItemLable lable,int minrate = 0,int maxrate = 12,
            float Q = 0f, string oitemname = null, string ostuff = null ,int rate = 0,bool keeprate = false)
        {
            string fabaoname = "TreasureFabao";
            if (lable == g_emItemLable.FightFabao)
                fabaoname = "FightFaBao";
            // The fabao shell is created first and removed again if no source item can be made.
            ItemThing fabao = ThingMgr.Instance.AddItemThing(0, fabaoname,World.Instance.map);
            rate = rate != 0 ? rate : World.RandomRange(minrate, maxrate);
            ItemThing oitem = null;
            if (string.IsNullOrEmpty(oitemname))
            {
                // Tries a random label from FabaoOitem and falls back to the Other label.
                oitem = RandomItem(FabaoOitem[World.RandomRange(0, FabaoOitem.Count)], 0, rate);
                if (oitem == null)
                    oitem = RandomItem(g_emItemLable.Other, 0, rate);
            }
            else
            {
                oitem = RandomItem(oitemname, ostuff, 0, 12);
            }
            if (oitem == null)
            {
                ThingMgr.Instance.RemoveThing(fabao);
                return null;
            }

            if (maxrate > 12)
            {
                maxrate = 12;
            }
            // Rate 12 survives only with keeprate or a 30% roll; otherwise it is capped at 11. For
            // example, rate 12 with keeprate false and a failed roll becomes 11.
            fabao.InitFabao(Mathf.Clamp(rate, 0, keeprate ? 12 : (World.RandomRate(0.3f) ? 12 : 11)), oitem.def,
                oitem.StuffDef == null ? null : oitem.StuffDef.Name, oitem.GetName(),
                lable, Q != 0 ? Q : World.RandomRange(0.1f, 0.8f),
                null, oitem.ElementKind);
            fabao.Fabao.OName = oitem.GetName();
            // The source item is removed after its definition, material, name and element have
            // been copied.
            ThingMgr.Instance.RemoveThing(oitem);
            fabao.SetName(ThingMgr.Instance.RandomFabaoName(oitem));
            return fabao;
        }

        public static ItemThing CreateJieCloud()
        {
            string defName = "JieCloud";
            ItemThing item = ThingMgr.Instance.AddItemThing(0, defName, World.Instance.map);
            // Always rate 12 and quality 100, with PS[6] and the ling both set to 100.
            item.InitFabao(12, item.def, null, item.GetName(), g_emItemLable.FightFabao,100f, null, g_emElementKind.None);
            item.Fabao.PS[6] = 100;
            item.AddLing(100);
            return item;
        }

        /// <summary>
        /// Returns null for an empty or unknown name. count is capped at the definition's MaxStack.
        /// A negative qadd means a random quality from 0.1 to 0.5.
        /// </summary>
        public static ItemThing RandomItem(string itemname, string stuff = null, int minrate = 0, int maxrate = 12, float qadd = -1, int count = 1)
        {
            if (string.IsNullOrEmpty(itemname))
                return null;
            ThingDef itemdef = ThingMgr.Instance.GetDef(g_emThingType.Item, itemname);
            if (itemdef == null)
                return null;
            count = Mathf.Min(count, itemdef.MaxStack);
            ItemThing item = ThingMgr.Instance.AddItemThing(0, itemname, World.Instance.map, count);

            try
            {
                if (item.def.Item.BeMade != null && item.def.Item.BeMade.StuffCategories != null)
                {
                    string stuffdefname = stuff;
                    if (string.IsNullOrEmpty(stuffdefname))
                    {
                        // Without a given material, a random stuff category is picked and a stuff
                        // def is drawn within minrate to maxrate.
                        StuffData sdata = item.def.Item.BeMade.StuffCategories[World.RandomRange(0, item.def.Item.BeMade.StuffCategories.Count)];
                        stuffdefname = ThingMgr.Instance.RandomStuffItemDefname(sdata.name, (int)minrate, (int)maxrate);
                    }
                    ThingDef sitemdef = ThingMgr.Instance.GetDef(g_emThingType.Item, stuffdefname);
                    item.InheritDataFromMade(sitemdef, sitemdef.Item.BeMaterial.GetCostCount(item.def.Item.BeMade.CostStuffCount), 0, null, qadd >= 0 ? qadd : World.RandomRange(0.1f, 0.5f));
                }
                else
                {
                    // Items without made-from materials still receive a quality here.
                    item.SetQuality(qadd >= 0 ? qadd : World.RandomRange(0.1f, 0.5f));
                }
                return item;
            }
            catch (Exception ex)
            {
                KLog.Err(ex.ToString() + string.Format("\nItemName:{0} stuff:{1}", itemname, stuff));
            }

            ThingMgr.Instance.RemoveThing(item);
            return null;
        }

        /// <summary>
        /// 添加一个随机物品，会生成Thing对象
        /// </summary>
        /// <param name="lable">物品类型</param>
        /// <param name="minrate">最小品质</param>
        /// <param name="maxrate">最大品质</param>
        /// <param name="Q">制作质量，根据品质加点</param>
        /// <param name="season">季节</param>
        /// <param name="stuff">材质</param>
        public static ItemThing RandomItem(g_emItemLable lable, int minrate = 0, int maxrate = 12, float Q = 0, g_emSeason season = g_emSeason.None, string stuff = null)
        {
            // Esoterica, fabao and spell labels go to their own creators before the general def
            // lookup.
            if (lable == g_emItemLable.Esoterica)
                return ThingMgr.Instance.AddEsotericaItem(0, World.RandomRange(minrate, maxrate), World.Instance.map);
            if (lable == g_emItemLable.FightFabao || lable == g_emItemLable.TreasureFabao)
            {
                return RandomFabao(lable, minrate, maxrate, Q);
            }
            if (lable == g_emItemLable.Spell)
            {
                return PracticeMgr.Instance.RandomSpellItem(null, null, World.RandomRange(0, 99999));
            }
            string defname = string.Empty;
            // Clothes and trousers are chosen by season when one is given, otherwise by rate.
            if (lable == g_emItemLable.Clothes || lable == g_emItemLable.Trousers)
            {
                if (season != g_emSeason.None)
                    defname = ThingMgr.Instance.RandomClothDefname(lable, season);
                else
                    defname = ThingMgr.Instance.RandomItemDefname(lable, minrate, maxrate);
            }
            else
            {
                defname = ThingMgr.Instance.RandomItemDefname(lable, minrate, maxrate);
            }
            if (string.IsNullOrEmpty(defname))
                return null;
            ItemThing item = ThingMgr.Instance.AddItemThing(0, defname, World.Instance.map);

            try
            {
                if (item.def.Item.BeMade != null && item.def.Item.BeMade.StuffCategories != null)
                {
                    string stuffdefname = stuff;
                    if (string.IsNullOrEmpty(stuffdefname))
                    {
                        StuffData sdata = item.def.Item.BeMade.StuffCategories[World.RandomRange(0, item.def.Item.BeMade.StuffCategories.Count)];
                        stuffdefname = ThingMgr.Instance.RandomStuffItemDefname(sdata.name, (int)minrate, (int)maxrate);
                    }
                    ThingDef sitemdef = ThingMgr.Instance.GetDef(g_emThingType.Item, stuffdefname);
                    // Q of 0 means a random quality from 0.1 to 0.5. Items without made-from
                    // materials are returned without a quality being set.
                    item.InheritDataFromMade(sitemdef, sitemdef.Item.BeMaterial.GetCostCount (item.def.Item.BeMade.CostStuffCount),0, null, Q != 0 ? Q : World.RandomRange(0.1f, 0.5f));
                }
                return item;
            }
            catch (Exception ex)
            {
                KLog.Err(ex.ToString() + string.Format("\nItemName:{0} Lable:{1}", defname, lable));
            }
            ThingMgr.Instance.RemoveThing(item);
            return null;
        }

    }
}
