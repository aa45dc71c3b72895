/*
 * Harvests one plant: the time needed comes from the plant's harvest work, the npc's work
 * efficiency and its PlantHarvestSpeed, and progress is reported each step. When the step ends as
 * done, OnLeaveToil harvests the plant if it is still valid, adds Farming experience and calls
 * Job.DoLoveJob. The plant is not a JSON field; it is saved as its ID in nP1 and looked up again
 * after loading.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilHarvest : ToilBase
    {
        PlantThing plant;

        public ToilHarvest()
        {

        }
        public ToilHarvest(PlantThing p)
        {
            plant = p;
        }
        public override string ToilAnimation
        {
            get
            {
                return "gain";
            }
        }
        protected override void OnGetSaveData(SL_Toil data)
        {
            if(plant != null)
            {
                data.nP1 = plant.ID;
            }
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
            plant = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as PlantThing;
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
            if (plant != null)
                npc.view.Face2Pos(plant.ViewPos);
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            if (plant == null)
            {
                unit.IsFinished = true;
                return;
            }
            // For example, HarvestWork 100, work efficiency 1 and PlantHarvestSpeed 2 give
            // needtime 50, so progress is keeptime / 50.
            float needtime = plant.def.Harvest.HarvestWork / (npc.GetWorkEfficiency(Job) * npc.GetProperty("PlantHarvestSpeed"));
            SetProgress(unit.keeptime / needtime);
            // If the plant becomes invalid, the step still finishes as succeeded. The harvest is
            // skipped, but the experience is still given.
            if (unit.keeptime >= needtime || plant == null || plant.IsValid == false)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if(m_bDid)
            {
                List<ItemThing> drops = null;
                if(plant != null && plant.IsValid)
                {
                    // Yield scales with PlantHarvestYieldEfficiency times one plus the current
                    // driver's DropAddp. For example, 1.2 × (1 + 0.5) gives 1.8.
                    drops = plant.DoHarvest(npc, true, npc.GetProperty("PlantHarvestYieldEfficiency")*(1+GameEventMgr.Instance.GetCurDriver().DropAddp));
                }

                //增加技能等级经验
                int experience = plant.def.Harvest.HarvestWork;
                float expfactors = 1;
                {
                    expfactors = npc.GetProperty("WorkKindEXPContent_Harvest");//工作经验获得倍率-收获
                }
                npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Farming, expfactors * experience);
                Job.DoLoveJob();
            }
        }

        public override string GetDesc()
        {
            return string.Format(TFMgr.Get("收获:{0}"), plant != null ? plant.GetName() : "");
        }

        public override string GetToilKey()
        {
            return "harvest";
        }
    }

}
