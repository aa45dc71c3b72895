/*
 * Mines a rock plant by draining its health over time at a rate set by its DropWork and the npc's
 * mining speed. On entry, the npc faces the mine and shows a pickaxe, or a no-tool mood and
 * message if it has none. A finished mine drops its yield, is removed, clears the fog around it,
 * may injure the npc and gives mining exp. The mine is saved by ID through nP1.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    ///<summary>
    ///开采
    ///</summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilMine : ToilBase
    {
        /// <summary>
        /// Not serialized; restored from nP1 in OnAfterLoad.
        /// </summary>
        PlantThing m_cMine;

        public ToilMine()
        {

        }

        public ToilMine(PlantThing mine)
        {
            m_cMine = mine;
        }

        protected override void OnGetSaveData(SL_Toil data)
        {
            data.nP1 = m_cMine.ID;
        }

        protected override void OnAfterLoad(SL_Toil data)
        {
            m_cMine = ThingMgr.Instance.FindThingByID(TempLoadData.nP1) as PlantThing;
        }

        //进入
        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.view.Face2Pos(m_cMine.ViewPos);
            // Lacking a pickaxe only adds a mood and message; mining still goes ahead.
            if (npc.Equip.FindTool("Item_SysPickaxe") == null)
            {
                npc.AddMood("NoTool", TFMgr.Get("采矿"));
                if (!MessageMgr.UseOldMessage)
                    MessageMgr.Instance.AddMessage(30, new List<Thing> { npc }, null, -1);
            }
            else
            {
                if (!MessageMgr.UseOldMessage)
                    MessageMgr.Instance.RemoveMessage(30, new List<Thing>() { npc });
                npc.view.HandWeapon(true, g_emEquipType.None, "Item_SysPickaxe", npc.Equip.IsNormalWeapon(npc.Equip.GetEquipReal(g_emEquipType.Weapon)));
            }
        }

        //刷新
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // The result is really the seconds needed for the whole mine: DropWork / (efficiency *
            // MiningSpeed). With DropWork 10, efficiency 1 and speed 2, that is 5 seconds, so a dt
            // of 0.1 removes 2% of MaxHp each step.
            float speed = m_cMine.def.Harvest.DropWork / (npc.GetWorkEfficiency(Job) * npc.GetProperty("MiningSpeed"));
            // Progress is taken from Hp before this step's damage, so it lags one step behind.
            SetProgress(1 - m_cMine.Hp / m_cMine.MaxHp);
            m_cMine.AddHealth(-dt / speed * m_cMine.MaxHp, g_emDamageSource.Work);
            // Finishes at 1 Hp or less rather than at 0.
            if (m_cMine.Hp <= 1)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        //离开
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            // Only a finished mine gives fog, drops, removal, injury and exp.
            if (m_bDid)
            {
                OpenFog(m_cMine.Key);

                // Drop amount is scaled by the npc's yield property times (1 + the current event
                // driver's DropAddp). Dropping Item_StoneBox2 unlocks achievement 2019.
                List<ItemThing> res =  m_cMine.DoDrop(npc, true, npc.GetProperty("MiningYieldEfficiency") * (1f + GameEventMgr.Instance.GetCurDriver().DropAddp));
                if(res != null)
                {
                    foreach(var v in res) 
                    {
                        if(v.def.Name == "Item_StoneBox2")
                        {
                            GameWatch.Instance.Achievement.UnLockAchievement(2019);
                        }
                    }
                }
                ThingMgr.Instance.RemoveThing(m_cMine);

                //开采东西后可能受伤
                if (World.RandomRate(npc.GetProperty("MiningInjuredChance")))
                {
                    Job.RandomDamage();
                }

                // Exp is the mining exp content times the mine's DropWork.
                int count = m_cMine.def.Harvest.DropWork;
                {
                    {
                        float exp = 1f;
                        exp = npc.GetProperty("WorkKindEXPContent_Mining");
                        npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Mining, exp * count);
                        Job.DoLoveJob();
                    }
                }
            }
            // The tool is put away on every leave, done or not.
            npc.view.HandWeapon(false);
        }

        /// <summary>
        /// Clears fog on the mined cell and on each neighbour GridMgr returns for its key.
        /// </summary>
        private void OpenFog(int key)
        {
            GridMgr.Inst.Key2P(key, out int x, out int z);
            MapRender.Instance.Fog.Unfog(x, z);

            foreach (int v in GridMgr.Inst.GetNeighbor(key))
            {
                GridMgr.Inst.Key2P(v, out x, out z);
                MapRender.Instance.Fog.Unfog(x, z);
            }
        }

        //描述
        public override string GetDesc()
        {
            return string.Format(TFMgr.Get("开采:{0}"), m_cMine.GetName());
        }

        public override string GetToilKey()
        {
            return "mine";
        }

        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory("Mine", npc, null, m_cMine.GetName());
        }

        /// <summary>
        /// Uses the "firewood" animation with a pickaxe and "kswork" without.
        /// </summary>
        public override string ToilAnimation
        {
            get
            {
                if(npc.Equip.FindTool("Item_SysPickaxe") != null)
                    return "firewood";
                else
                    return "kswork";
            }
        }
    }
}
