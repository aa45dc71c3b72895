/*
 * Sows one plant on a piece of land after a work time set by the seed's SowWork and the npc's
 * planting speed. On entry, the npc faces the land, and a no-sickle message is shown or cleared.
 * When done, a plant of the def is added at the land's key and farming exp is given. The land is
 * saved by ID through nP1, while the plant def is serialized directly.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    ///<summary>
    ///种植
    ///</summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilPlant : ToilBase
    {
        /// <summary>
        /// Not serialized; restored from nP1 in OnAfterLoad.
        /// </summary>
        SpaceThing space;
        [JsonProperty]
        ThingDef plantdef;

        public ToilPlant()
        {

        }

        //st=种植的目标土地   plant种植物
        public ToilPlant(SpaceThing st, ThingDef plant)
        {
            space = st;
            plantdef = plant;
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            if (space != null)
                data.nP1 = space.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            space = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as SpaceThing;
        }

        //进入
        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.view.Face2Pos(space.ViewPos);

            // Lacking a sickle only shows message 31; sowing still goes ahead.
            if (npc.Equip.FindTool("Item_SysSickle") == null)
            {
                if (!MessageMgr.UseOldMessage)
                    MessageMgr.Instance.AddMessage(31, new System.Collections.Generic.List<Thing> { npc }, null, -1);
            }
            else
            {
                if (!MessageMgr.UseOldMessage)
                    MessageMgr.Instance.RemoveMessage(31, new System.Collections.Generic.List<Thing>() { npc });
            }
        }

        //刷新
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // v is the seconds the sowing takes: SowWork / (efficiency * PlantWorkSpeed). With
            // SowWork 6, efficiency 1 and speed 2, that is 3 seconds. It is worked out again each
            // step, so speed changes apply at once.
            float v = plantdef.Plant.SowWork / (npc.GetWorkEfficiency(Job) * npc.GetProperty("PlantWorkSpeed"));
            SetProgress(unit.keeptime / v);
            if (unit.keeptime >= v)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        //离开
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // Only finished sowing adds the plant, on the current world's map at the land's key.
            if (m_bDid)
            {
                PlantThing plnt = ThingMgr.Instance.AddPlantThing(space.Key, plantdef.Name, WorldMgr.Instance.curWorld.map);
                // Exp is the sow exp content times the seed's SowWork.
                int count = plantdef.Plant.SowWork;
                {
                    float exp = 1f;
                    exp = npc.GetProperty("WorkKindEXPContent_Sow");
                    npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Farming, exp * count);
                    Job.DoLoveJob();
                }
            }
        }

        //描述
        public override string GetDesc()
        {
            return string.Format(TFMgr.Get("种植:{0}"), plantdef.ThingName);
        }

        public override string GetToilKey()
        {
            return "plant";
        }


        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory("Plant", npc, null,plantdef.ThingName);
        }

        /// <summary>
        /// Uses "wakeng" with a sickle and "gain" without.
        /// </summary>
        public override string ToilAnimation
        {
            get
            {
                if (npc.Equip.FindTool("Item_SysSickle") != null)
                    return "wakeng";
                else
                    return "gain";
            }
        }

    }
}
