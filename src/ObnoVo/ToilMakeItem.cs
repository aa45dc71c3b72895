/*
 * Runs one production task at a building, such as cooking, crafting or refining dan. The work is
 * fed to the building's ProduceMachine a step at a time. Each step turns the npc's efficiency, a
 * kind-specific speed property and the building's fengshui into work, and passes it to Making
 * together with a success chance and a yield. Making's return value decides the outcome: success,
 * failure with its side effects, or still in progress. On leave, the summed Workload becomes skill
 * exp. Refining also costs ling on entry and counts an achievement on leave. The building is saved
 * by ID through nP1.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilMakeItem : ToilBase
    {
        /// <summary>
        /// Not serialized. It is restored from nP1 in OnAfterLoad, and every step reads its
        /// ProduceMachine, FengShui and Key.
        /// </summary>
        BuildingThing Building;
        [JsonProperty]
        g_emProduceKind kind;
        /// <summary>
        /// Sum of all work fed to Making during the toil. OnLeaveToil multiplies it into skill exp.
        /// </summary>
        [JsonProperty]
        float Workload = 0;
        
        [JsonProperty]
        int DanRate;
        /// <summary>
        /// World time of the last check for a better job. It is not saved, so it starts at 0 after
        /// a load.
        /// </summary>
        float newjobT;

        /// <summary>
        /// When refining fails, one of these names is picked at random and dropped.
        /// </summary>
        string[] FailDans = new string[] { "Item_Dan_Fail1", "Item_Dan_Fail2", "Item_Dan_Fail3", "Item_Dan_Fail4", "Item_Dan_Fail5" };

        public ToilMakeItem()
        {

        }

        public ToilMakeItem(BuildingThing b, g_emProduceKind k)
        {
            Building = b;
            kind = k;
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            data.nP1 = Building.ID;
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
            Building =  ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as BuildingThing;
        }

        protected override void OnEnterToil(KStateQUnit unit)
        {
            // Refining reads the formula of the first entry in the production list and charges
            // ling of 200 * max(1, Rate - 5)^3. Rate 7 costs 200 * 2^3 = 1600; any Rate of 6 or
            // less costs 200.
            if (kind == g_emProduceKind.RefiningDan)
            {
                BuildingProduce.BuildingProduceData pd = Building.ProduceMachine.m_lisProduceList[0];
                DanFormulaDef df = PracticeMgr.Instance.GetDanFormulaDef(pd.Param);
                ThingDef td = ThingMgr.Instance.GetDef(g_emThingType.Item, df.ItemName);
                float v = 200 * Mathf.Pow(Mathf.Max(1,td.Rate - 5), 3);
                DanRate = td.Rate;

                npc.AddLing(-v);

                npc.PlayAnimation("chuangong1", true);
            }
        }

        //刷新
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // After 48 seconds of work, checks at most every 5 seconds of world time for a job
            // with a lower BehavioursSort. If one is found, the toil ends without setting m_bDid,
            // so it counts as not done.
            if (unit.keeptime > 48 && World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                var newJob = npc.JobEngine.TryFindJob();
                //更优先的Job来了
                if (newJob != null && newJob.BehavioursSort < Job.BehavioursSort)
                {
                    unit.IsFinished = true;
                    return;
                }
            }
            // Base speed is the npc's work efficiency for this job. Each kind then multiplies it
            // by its own property; refining multiplies by the sum of two. Kinds without a case
            // keep the base speed.
            float speed = npc.GetWorkEfficiency(Job);

            switch (kind)
            {
                case g_emProduceKind.Cooking:
                    speed *= npc.GetProperty("CookingSpeed");
                    break;
                case g_emProduceKind.DrugProduct:
                    speed *= npc.GetProperty("DrugProductSpeed");
                    break;
                case g_emProduceKind.Handwork:
                    speed *= npc.GetProperty("HandworkSpeed");
                    break;
                case g_emProduceKind.Smithing:
                    speed *= npc.GetProperty("SmithingSpeed");
                    break;
                case g_emProduceKind.StoneWork:
                    speed *= npc.GetProperty("StoneWorkSpeed");
                    break;
                case g_emProduceKind.Sew:
                    speed *= npc.GetProperty("TailoringSpeed");
                    break;
                case g_emProduceKind.CutWood:
                    speed *= npc.GetProperty("CuttingSpeed");
                    break;
                case g_emProduceKind.RefiningDan:
                    speed *= npc.GetProperty("DanMake_Speed") + npc.GetProperty("DanMake_SpeedAddV");
                    break;
            }

            // The fengshui table adds a fraction, e.g. an entry of 0.2 makes speed 1.2 times as
            // large.
            speed *= (1 + GameDefine.BuildingFengshui2Efficiency[(int)Building.FengShui]);

            // Kinds other than cooking and refining pass a chance of 1 to Making.
            float chance = 1;
            //烹饪时，计算成功率
            if (kind == g_emProduceKind.Cooking)
            {
                chance = npc.GetProperty("CookingSuccessChance");
                chance += GameDefine.BuildingFengshui2Success[(int)Building.FengShui];
            }
            float yield = 1;
            // For refining, chance is the formula rate plus npc and fengshui bonuses. Yield comes
            // from two npc properties. The element relation between dan and building then adjusts
            // both: Born gives +0.2 chance and yield x1.5, so a base yield of 1 becomes 1.5.
            // Contrary gives -0.2 and x0.5, and Same gives +0.1 and x1.2.
            if(kind == g_emProduceKind.RefiningDan)
            {
                BuildingProduce.BuildingProduceData pd = Building.ProduceMachine.m_lisProduceList[0];
                DanFormulaDef df = PracticeMgr.Instance.GetDanFormulaDef(pd.Param);
                chance = df.SuccessRate + npc.GetProperty("DanMake_SuccessRate") + npc.GetProperty("DanMake_SuccessRateAddV") + GameDefine.BuildingFengshui2Success[(int)Building.FengShui];
                yield = npc.GetProperty("DanMake_Yield") + npc.GetProperty("DanMake_YieldAddP");
                ThingDef td = ThingMgr.Instance.GetDef(g_emThingType.Item, df.ItemName);
                g_emElementRelation relation = GameDefine.CheckElementRelation(td.ElementKind, Building.ElementKind);
                switch (relation)
                {
                    case g_emElementRelation.Born:
                        chance += 0.2f;
                        yield *= 1.5f;
                        break;
                    case g_emElementRelation.Contrary:
                        chance -= 0.2f;
                        yield *= 0.5f;
                        break;
                    case g_emElementRelation.Same:
                        chance += 0.1f;
                        yield *= 1.2f;
                        break;
                }
            }
            // Adds the same amount that this step gives to Making.
            Workload += speed * dt;

            // Name of the item being made, read before Making runs and used for the success or
            // failure story.
            string outName = Building.ProduceMachine.GetTask(0).thingDef.ThingName;

            // Making returns progress. 1 or more means the task finished, -1 means it failed, and
            // any other value means work continues.
            float workload = Building.ProduceMachine.Making(speed * dt, npc, kind, chance, yield);
            SetProgress(workload);
            if (workload >= 1)
            {
                switch (kind)
                {
                    case g_emProduceKind.RefiningDan:
                        MessageMgr.Instance.AddMessage(39, new List<Thing> { npc });
                        break;
                    default:
                        break;
                }
                NpcStory(kind, 1, outName);
                if (Building.View != null)
                {
                    Building.View.OnWorkFinished();
                }
                m_bDid = true;
                unit.IsFinished = true;
            }
            else if (workload == -1)
            {
                if (Building.View != null)
                {
                    Building.View.OnWorkFinished(false);
                }
                NpcStory(kind, 2, outName);

                // A failed cook drops one Item_HorribleMeal with its ling set to zero, credits the
                // npc as author and adds fire at the building's key.
                if (kind == g_emProduceKind.Cooking)
                {
                    //string item, string thing, int count, int key, bool ifnotify, bool bWarn, float mindis, float maxdis, bool getfirst = true
                    var l = Building.map.DropItems("Item_HorribleMeal", null, 1, Building.Key, true, true, 0f, -1, false);
                    if (l != null)
                    {
                        foreach (var v in l)
                        {
                            if (v != null)
                            {
                                v.Author = npc.GetName();
                                v.AddLing(-v.LingV);
                            }
                        }
                    }
                    //失败了，有概率引发火灾
                    npc.map.Spread.AddFireAtKey(Building.Key, 1, true);
                }

                // A failed refining gives 50 tree exp and drops a random fail dan, with the count
                // drawn by World.RandomRange(1, 6), each credited to the npc.
                if (kind == g_emProduceKind.RefiningDan)
                {
                    npc.PropertyMgr.Practice.AddTreeExp(50);
                    var l = Building.map.DropItems(FailDans[World.RandomRange(0, FailDans.Length)], null, World.RandomRange(1, 6), Building.Key, true, true, 0f, -1, false);
                    if (l != null)
                    {
                        foreach (var v in l)
                        {
                            if (v != null)
                            {
                                v.Author = npc.GetName();
                            }
                        }
                    }
                    MessageMgr.Instance.AddMessage(39, new List<Thing> { npc }, null, 1);
                }
                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        /// <summary>
        /// Runs on every leave, including failure and being cut off by a better job.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            npc.JumpOutFromBuilding();

            //加工过程中有概率受伤
            if (kind == g_emProduceKind.Smithing && World.RandomRate(npc.GetProperty("SmithingInjuredChance")))
            {
                Job.RandomDamage();
            }

            //灰尘
            if (World.RandomRate(0.1f))
            {
                ThingMgr.Instance.AddDust(Building.Key);
            }

            //加工
            if (kind != 0 && kind != g_emProduceKind.RefiningDan)
            {
                float exp = 1f;
                g_emBehaviourWorkKind type = GameDefine.ProdeceLinkWork[kind];
                if (GameDefine.BehaviourLinkSkill.ContainsKey(type))
                {
                    g_emNpcSkillType skillKind = GameDefine.BehaviourLinkSkill[type];
                    switch (kind)
                    {
                        case g_emProduceKind.Cooking:
                            exp = npc.GetProperty("WorkKindEXPContent_Cook");
                            break;
                        case g_emProduceKind.DrugProduct:
                            exp = npc.GetProperty("WorkKindEXPContent_Pharmacy");
                            break;
                        case g_emProduceKind.Handwork:
                            exp = npc.GetProperty("WorkKindEXPContent_Make");
                            break;
                        case g_emProduceKind.Smithing:
                            exp = npc.GetProperty("WorkKindEXPContent_Make");
                            break;
                        case g_emProduceKind.StoneWork:
                            exp = npc.GetProperty("WorkKindEXPContent_StoneProcessing");
                            break;
                        case g_emProduceKind.Sew:
                            exp = npc.GetProperty("WorkKindEXPContent_Make");
                            break;

                    }
                    npc.PropertyMgr.SkillData.AddSkillExp(skillKind, exp * Workload);
                } 
            }

            if (kind == g_emProduceKind.RefiningDan)
            {
                // Counted on every leave of a refining toil, whether it succeeded or not.
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Dan_Count, 1);

                //!m_bDid表示没成功，如果没成功，但炼丹界面打开了，没有关掉，那么应该强制关掉
                if (!m_bDid && Building.View != null)
                    Building.View.OnWorkFinished(false);
            }

            // Called on every leave, done or not.
            Job.DoLoveJob();
        }

        public override string GetDesc()
        {
            switch (kind)
            {
                case g_emProduceKind.Cooking:
                    return TFMgr.Get("烹饪");
                case g_emProduceKind.DrugProduct:
                    return TFMgr.Get("制药");
                case g_emProduceKind.Handwork:
                    return TFMgr.Get("手工制作");
                case g_emProduceKind.Smithing:
                    return TFMgr.Get("锻造");
                case g_emProduceKind.StoneWork:
                    return TFMgr.Get("切石");
                case g_emProduceKind.Sew:
                    return TFMgr.Get("裁缝");
                case g_emProduceKind.RefiningDan:
                    return TFMgr.Get("炼丹");
                default:
                    return TFMgr.Get("做东西");
            }
        }

        protected override void OnNpcStoryTrigger()
        {
            NpcStory(kind, 0, Building.ProduceMachine.GetTask(0).thingDef.ThingName);
        }

        /// <summary>
        /// Builds the story key from the kind name: t 1 adds "Succeed", t 2 adds "Failed", and t 0
        /// uses the bare name. Cooking with t 1 gives "CookingSucceed".
        /// </summary>
        void NpcStory(g_emProduceKind kind, int t, string obj)
        {

            string key = kind.ToString();
            if (t == 1)
                key += "Succeed";
            if (t == 2)
                key += "Failed";
            NpcMgr.Instance.TriggerNpcStory(key, npc, null, obj);
        }

        public override string GetToilKey()
        {
            // Only cooking has a toil key, its kind name in lower case, "cooking".
            switch (kind)
            {
                case g_emProduceKind.Cooking:
                    return kind.ToString().ToLower();
                default:
                    return null;
            }
        }
    }
}
