/*
 * Generates and stores the stats of a fabao item, and keeps the live fabao objects of a fight.
 * FabaoData.Init fills PS from a per-kind base table. Each base value is adjusted by physical
 * labels from the stuff and item defs, an owner multiplier, a random roll and per-property floors.
 * GetProperty then reads PS back, with god scaling on attack power. FabaoMgr indexes live
 * FabaoBase objects by ID and by camp, steps them each tick and drops invalid ones after the loop.
 * It saves them and rebuilds them in two passes: objects first, then targets, so a target can
 * point at a fabao recreated later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;
using ObnoVo;
using System.Linq;
using ObnoVo.Fight;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FabaoData
    {
        /// <summary>
        /// Cache for OitemDef; it is not serialized, so it is resolved again after loading.
        /// </summary>
        private ThingDef _oitemdegf;
        //属性
        [JsonProperty]
        public Dictionary<int, float> PS = new Dictionary<int, float>();
     
        public FabaoData()
        {
          
        }

        [JsonProperty]
        public g_emItemLable Kind { get; private set; }
        [JsonProperty]
        public string Oitem { get; private set; }
        [JsonProperty]
        public bool IsFighting { get; set; }
        [JsonProperty]
        public int TrailID { get; private set; }
        [JsonProperty]
        public string OName { get; set; }
        [JsonProperty]
        public int GodCount { get; private set; }

        /// <summary>
        /// Not serialized. After loading it stays null until LoadInit runs, and GetBaseValue, Init
        /// and MakeTrailID all dereference it.
        /// </summary>
        public ItemThing Owner { get; private set; }

        public ThingDef OitemDef
        {
            get
            {
                // The lookup runs only while the cache is null, so a failed lookup is retried on
                // the next access.
                if (_oitemdegf == null && !string.IsNullOrEmpty(Oitem))
                {
                    _oitemdegf = ThingMgr.Instance.GetDef(g_emThingType.Item, Oitem);
                }
                return _oitemdegf;
            }
        }
        //读档用
        public void LoadInit(ItemThing it)
        {
            Owner = it;
        }

        public void AddGodCount(int c = 1)
        {
            GodCount += c;

            // Passes the new running total, so the achievement check sees the cumulative count and
            // not the increment.
            GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.FabaoGod, GodCount);
        }

        public  float GetGodAddtion()
        {
            // A zero or negative count gives no bonus. Otherwise each god adds 10%, e.g. GodCount
            // 3 gives 1.3.
            if (GodCount <= 0)
            {
              return   1.0f;
            }
            return 1 + GodCount * 0.1f;
        }

        /// <summary>
        /// Deterministic form of the Init formula. It always reads FightFaBaoBaseP whatever Kind
        /// is, and it applies no physical labels and no random roll. Example: Rate 12, quality 2,
        /// not art gives rateAdd 0.5+1.8+0.75=3.05 and qa 1.5, so the factor is 4.575. Rate 0 and
        /// quality 0 give 0.25, which is raised to 0.4.
        /// </summary>
        public  float GetBaseValue(g_emFaBaoP p)
        {
            float rateAdd = 0.5f + 0.15f * Owner.Rate;
            if (Owner.Rate >= 12)
            {
                rateAdd += 3f * 0.25f;
            }
            float qa = 0.5f + 0.5f * Owner.GetQuality();
            float artAdd = Owner.IsArt ? 1.2f : 1.0f;

            var B = FightDefine.FightFaBaoBaseP;
            // The dictionary indexer throws if p is not in the table.
            var a =   B[p];

            //限制基础值的下限
            if (p == g_emFaBaoP.Scale)
            {
                return Mathf.Max(a, 0.4f);
            }
            //碰撞伤害
            if (p == g_emFaBaoP.AttackRate)
            {
                return Mathf.Max(a, 0.2f);
            }
            if (p == g_emFaBaoP.RotSpeed)
            {
                return Mathf.Max(a, 80);
            }
            if (p == g_emFaBaoP.MoveSpeed)
            {
                return Mathf.Max(a, 10f);
            }
            if (p == g_emFaBaoP.TailLenght)
            {
                return a;
            }
            return a * Mathf.Max(0.4f, rateAdd * qa * artAdd);
        }
        public void Init(ItemThing it, ThingDef oitemdef, string oStuffname, g_emItemLable kind)
        {
            // oitemdef must not be null; its name is what gets serialized.
            Oitem = oitemdef.Name;
            Owner = it;
            Kind = kind;
            //属性表
            Dictionary<g_emFaBaoP, float> B = null; 
            switch (kind)
            {
                case g_emItemLable.FightFabao:
                    B = FightDefine.FightFaBaoBaseP;
                    break;
                case g_emItemLable.TreasureFabao:
                    B = FightDefine.TreasureFabaoBaseP;
                    break;
            }
            // Only FightFabao and TreasureFabao pick a table; any other kind leaves B null.
            GException.G_Assert(B != null, null);
            //需要附加的物理标签属性
            Dictionary <int, float[]> PhysicalData = new Dictionary<int, float[]>();
            //填充物理标签属性
            if (!string.IsNullOrEmpty(oStuffname))
            {
                //填充材料
                ThingDef stuffDef = ThingMgr.Instance.GetDef(g_emThingType.Item, oStuffname);
                // stuffDef is used without a null check, so a non-empty oStuffname must resolve to
                // a def.
                if (stuffDef.Item.PhysicalLables != null)
                {
                    foreach (var lable in stuffDef.Item.PhysicalLables)
                    {
                        var PL = ThingMgr.Instance.GetPhysicalLable(lable);
                        if (PL != null && PL.Effects != null)
                        {
                            foreach (var e in PL.Effects)
                            {
                                // The effect kind is matched against the g_emFaBaoP keys through
                                // their int values, so the two enums must share numbering.
                                if (!PhysicalData.ContainsKey((int)e.Kind))
                                {
                                    PhysicalData[(int)e.Kind] = new float[2];
                                }
                                PhysicalData[(int)e.Kind][0] += e.Addp;
                                PhysicalData[(int)e.Kind][1] += e.Addv;
                            }
                        }
                    }
                }
            }
            if (oitemdef.Item.PhysicalLables != null)
            {
                foreach (var lable in oitemdef.Item.PhysicalLables)
                {
                    var PL = ThingMgr.Instance.GetPhysicalLable(lable);
                    if (PL != null && PL.Effects != null)
                    {
                        foreach (var e in PL.Effects)
                        {
                            if (!PhysicalData.ContainsKey((int)e.Kind))
                            {
                                PhysicalData[(int)e.Kind] = new float[2];
                            }
                            PhysicalData[(int)e.Kind][0] += e.Addp;
                            PhysicalData[(int)e.Kind][1] += e.Addv;
                        }
                    }
                }
            }

            // Same multiplier as GetBaseValue; change both together.
            float rateAdd = 0.5f + 0.15f * Owner.Rate;
            if (Owner.Rate >= 12)
            {
                rateAdd += 3f * 0.25f;
            }
            float qa = 0.5f + 0.5f * Owner.GetQuality();
            float artAdd = Owner.IsArt ? 1.2f : 1.0f;

            foreach (var pair in B)
            {
                var a = pair.Value;
                //物理属性
                if (PhysicalData.ContainsKey(((int)pair.Key)))
                {
                    // Example: base 10, summed Addp 0.2 and Addv 3 give 10*1.2+3=15. The roll
                    // below then gives 11.25 to 17.25.
                    a = (a * (1 + PhysicalData[(int)pair.Key][0])) +
                    PhysicalData[((int)pair.Key)][1];
                }

                // The roll comes before the floors, so the floors still hold after a low roll.
                a *= World.RandomRange(0.75f, 1.15f);
                //限制基础值的下限
                if (pair.Key == g_emFaBaoP.Scale)
                {
                    PS[((int)pair.Key)] = Mathf.Max(a, 0.4f);
                }
                else if (pair.Key == g_emFaBaoP.AttackRate)//碰撞伤害
                {
                    PS[((int)pair.Key)] = Mathf.Max(a, 0.2f);
                }
                else if (pair.Key == g_emFaBaoP.RotSpeed)
                {
                    PS[((int)pair.Key)] = Mathf.Max(a, 80);
                }
                else if (pair.Key == g_emFaBaoP.MoveSpeed)
                {
                    PS[((int)pair.Key)] = Mathf.Max(a, 10f);
                }
                else if (pair.Key == g_emFaBaoP.TailLenght)
                {
                    PS[((int)pair.Key)] = a;
                }
                else
                {
                    PS[((int)pair.Key)] = a * Mathf.Max(0.4f, rateAdd * qa * artAdd);
                }
            }

            if (kind == g_emItemLable.TreasureFabao)
            {
                int attrCount = 1;
                //概率额外获得一条
                if (World.RandomRate(Owner.GetQuality() / 3f + rateAdd - 1f))
                {
                    attrCount = 2;
                }
                for (int i = 0; i < attrCount; ++i)
                {
                    // The first draw passes a seed from GameUlt.SeedOf of the def name; any later
                    // draw passes 0.
                    var perproty = PropertyMgr.Instance.RandomProperty(i == 0 ? GameUlt.SeedOf(oitemdef.Name) : 0);
                    // Magnitude is (0.01 + quality*0.1) * artAdd * rateAdd, times a 0.7–1.3 roll.
                    Owner.AddEquiptData(perproty, 0, (0.01f + Owner.GetQuality() * 0.1f) * artAdd * rateAdd 
                        * World.RandomRange(0.7f, 1.3f));
                }
            }

            if (kind == g_emItemLable.FightFabao)
            {
                MakeTrailID();
            }
               
        }
        /// <summary>
        /// Below Rate 8, or with no element, the ID comes from RandomRange(6, 9). An elemental
        /// owner then has an 80% chance of taking element value minus 1 instead. From Rate 8 with
        /// an element, it is tens from RandomRange(1, 5) plus the element value, e.g. a roll of 3
        /// and element 2 give 32.
        /// </summary>
        void MakeTrailID()
        {
            if (Owner.Rate < 8 || Owner.ElementKind == g_emElementKind.None)
            {
                TrailID = World.RandomRange(6, 9);
                if (Owner.ElementKind != g_emElementKind.None&&World.RandomRate(0.8f))
                {
                    TrailID = ((int)Owner.ElementKind-1);
                }
            }
            else
            {
                if (Owner.ElementKind != g_emElementKind.None)
                {
                    TrailID = World.RandomRange(1, 5) * 10 +( (int)Owner.ElementKind);
                }
            }
           
        }
        /// <summary>
        /// A missing key reads as 0. Only AttackPower is scaled by GetGodAddtion, so PS keeps the
        /// unscaled value, e.g. stored 20 with GodCount 2 returns 24.
        /// </summary>
        public float GetProperty(g_emFaBaoP p)
        {
            float v = 0;
            PS.TryGetValue((int)p, out v);

            if (p == g_emFaBaoP.AttackPower)
            {
                v *= GetGodAddtion();
            }
            return v;
        }

        //设置属性
        public void SetProperty(g_emFaBaoP p, float v)
        {
            // Stores the raw value; GetProperty still applies god scaling to AttackPower on reads.
            PS[((int)p)] = v;
        }

    }
}

namespace ObnoVo.Fight
{
    public class FabaoMgr
    {
        /// <summary>
        /// Next ID to hand out. It starts at 1 because an ID of 0 passed to the create methods
        /// means "assign a new one". It is saved and restored so new IDs do not collide with loaded
        /// ones.
        /// </summary>
        int MID = 1;
        Dictionary<int, FabaoBase> m_mapFabaos = new Dictionary<int, FabaoBase>();
        /// <summary>
        /// Camp to fabao IDs. Jie clouds are always filed under Enemy, whatever their owner's camp
        /// is.
        /// </summary>
        Dictionary<g_emFightCamp, List<int>> m_mapCamp2Fabaos = new Dictionary<g_emFightCamp, List<int>>();
        /// <summary>
        /// Reused scratch list. Invalid IDs are collected here because removing from m_mapFabaos
        /// inside its foreach would throw.
        /// </summary>
        List<int> removelist = new List<int>();
        public FabaoMgr()
        {
           
        }


        public void Init()
        {

        }


        /// <summary>
        /// Invalid fabaos are not written. Pos holds x, y and Height. Target is encoded as the
        /// bound thing's ID for a FightBody target, the negated fabao ID for a fabao target, and 0
        /// for none, which AfterLoad reads the same way.
        /// </summary>
        public void Save(SaveLoad.SL_GAME data)
        {
            data.Fabao = new SaveLoad.SL_FABAOS();
            foreach (var pair in m_mapFabaos)
            {
                if (!pair.Value.IsVaild)
                {
                    continue;
                }

                var sl_f = new SaveLoad.SL_FABAOS.SL_FABAO();
                sl_f.ID = pair.Key;
                sl_f.Pos = new float[] { pair.Value.Pos.x, pair.Value.Pos.y, pair.Value.Height};
                sl_f.Owner = pair.Value.Owner.ID;
                sl_f.Item = pair.Value.FromItem.ID;
                sl_f.State = pair.Value.State;
                sl_f.Mode = pair.Value.Mode;
                sl_f.Cloud = pair.Value.CloudDamage;
                if (pair.Value.Target != null)
                {
                    if (pair.Value.Target.FB_Type == g_emFaBaoTargetType.FightBody)
                    {
                        sl_f.Target = (pair.Value.Target as FightBody).BindThing.ID;
                    }
                    else
                    {
                        sl_f.Target = -(pair.Value.Target as FabaoBase).ID;
                    }
                }

                data.Fabao.Fabaos.Add(sl_f);
            }
            data.Fabao.MID = MID;
        }

        /// <summary>
        /// Only restores the ID counter; the fabaos themselves are rebuilt in AfterLoad, once
        /// things can be found by ID.
        /// </summary>
        public IEnumerator Load(SaveLoad.SL_GAME data)
        {
            if (data.Fabao != null)
            {
                MID = data.Fabao.MID;
            }
            yield break;
        }

        public void AfterLoad(SaveLoad.SL_GAME data)
        {
            // The first loop recreates every fabao; targets are set in a second loop, because a
            // target fabao may come later in the list.
            if (data.Fabao != null && data.Fabao.Fabaos != null)
            {
                foreach (var f in data.Fabao.Fabaos)
                {
                    FabaoBase fb = null;
                    var item = ThingMgr.Instance.FindThingByID(f.Item) as ItemThing;
                    // Entries whose item no longer exists are dropped. Target entries pointing at
                    // them then find nothing.
                    if(item == null)
                    {
                    	continue;
                    }
                    if (f.Mode == g_emFaBaoMode.Jie)
                    {
                        // The owner is cast to Npc for Jie clouds.
                        fb = CreateJieCloud(item, ThingMgr.Instance.FindThingByID(f.Owner) as Npc, f.ID);
                    }
                    else
                    {
                        // The saved ID is passed in, so the counter is not advanced here; that is
                        // why Load restores MID from the save.
                        fb = CreateFaBao(item, ThingMgr.Instance.FindThingByID(f.Owner), f.ID, f.Mode);
                    }
                    // Only x and y go into the position; height is stored separately.
                    fb.SetPos(new Vector3(f.Pos[0], f.Pos[1]));
                    fb.Height = f.Pos[2];
                    fb.State = f.State;
                    fb.CloudDamage = f.Cloud;
                }
                //设置目标
                foreach (var f in data.Fabao.Fabaos)
                {                   
                    if(f.Target != 0)
                    {
                        var fb = GetFaBao(f.ID);
                        if(fb == null)
                        {
                            continue;
                        }
                        if(f.Target > 0)
                        {
                            var t = ThingMgr.Instance.FindThingByID(f.Target);
                            if(t != null)
                            {
                                fb.SetTarget(t.FightBody);
                            }
                        }
                        else
                        {
                            // Negative values are fabao IDs, looked up through
                            // FightMgr.Instance.FabaoMgr.
                            fb.SetTarget(FightMgr.Instance.FabaoMgr.GetFaBao(-f.Target));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a camp that never had a fabao. Otherwise it returns the live list
        /// itself.
        /// </summary>
        public List<int> GetFabaosByCamp(g_emFightCamp camp)
        {
            List<int> list = null;
            m_mapCamp2Fabaos.TryGetValue(camp, out list);
            return list;
        }
        public FabaoBase GetFaBao(int id)
        {
            FabaoBase bao = null;
            m_mapFabaos.TryGetValue(id, out bao);
            return bao;
        }
        /// <summary>
        /// Valid fabaos step first. Invalid ones are then removed from their camp list, destroyed
        /// and removed from the map.
        /// </summary>
        public void Step(float dt)
        {             
            foreach (var pair in m_mapFabaos)
            {
                var fb = pair.Value;
                if (!fb.IsVaild)
                {
                    removelist.Add(pair.Key);
                    continue;
                }
                fb.Step(dt);
                
            }
            foreach (var id in removelist)
            {
                // Uses the same camp rule as creation: the fabao's camp for normal fabaos, Enemy
                // for Jie clouds.
                if (!m_mapFabaos[id].IsJieCloud)
                {
                    m_mapCamp2Fabaos[m_mapFabaos[id].Camp].Remove(id);
                }
                else
                {
                    m_mapCamp2Fabaos[g_emFightCamp.Enemy].Remove(id);
                }                
                m_mapFabaos[id].Destroy();
                m_mapFabaos.Remove(id);
            }
            removelist.Clear();
        }

        /// <summary>
        /// A positive ID is kept; otherwise MID is post-incremented, so with MID at 1 the fabao
        /// gets 1 and MID becomes 2. owner must not be null, since its Camp picks the list.
        /// </summary>
        public FabaoBase CreateFaBao(ItemThing item, Thing owner, int ID = 0, g_emFaBaoMode mode = g_emFaBaoMode.None)
        {
            FabaoBase newFb = new FabaoBase();
            newFb.Init(ID > 0 ? ID : MID++, item,  owner, mode);
            m_mapFabaos[((int)newFb.ID)] = newFb;

            List<int> FBlist = null;
            if (!m_mapCamp2Fabaos.TryGetValue(owner.Camp, out FBlist))
            {
                FBlist = new List<int>();
                m_mapCamp2Fabaos[owner.Camp] = FBlist;
            }
            FBlist.Add(newFb.ID);
            return newFb;
        }
        /// <summary>
        /// Same as CreateFaBao, but with mode Jie and always filed under the Enemy camp.
        /// </summary>
        public FabaoBase CreateJieCloud(ItemThing item, Npc owner,int ID = 0)
        {
            FabaoBase newFb = new FabaoBase();
            newFb.Init(ID > 0 ? ID : MID++, item, owner, g_emFaBaoMode.Jie);
            m_mapFabaos[((int)newFb.ID)] = newFb;
            List<int> FBlist = null;
            if (!m_mapCamp2Fabaos.TryGetValue(g_emFightCamp.Enemy, out FBlist))
            {
                FBlist = new List<int>();
                m_mapCamp2Fabaos[g_emFightCamp.Enemy] = FBlist;
            }
            FBlist.Add(newFb.ID);
            return newFb;
        }


        public void Destroy()
        {

        }
       
    }
}
