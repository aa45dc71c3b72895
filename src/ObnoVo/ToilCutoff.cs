/*
 * Cuts a plant over a work time derived from its harvest work and growth and from the NPC's
 * cutting rate, damaging the plant each step. Tall living plants call for an axe, which decides
 * the animation and the held-weapon view. On success a dead plant is removed. A living plant is
 * harvested and drops items, then is removed or cut back according to the remove flag. The plant
 * is saved by ID in nP1 and resolved in OnAfterLoad.
 */
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// 砍一个植物
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilCutoff : ToilBase
	{
		private PlantThing plant;
		[JsonProperty]
		private bool remove;

        public ToilCutoff()
        {
        }
        public ToilCutoff(PlantThing p, bool c = false)
        {
			this.plant = p;
			this.remove = c;
        }
        public override string ToilAnimation
        {
			get
			{
				// With an axe: CutTree for a tall plant not yet HarvestedDie, cutoff for a dead
				// tall plant, wakeng otherwise. Without an axe: kswork for tall plants and gain
				// for the rest.
				if (this.plant != null && npc.Equip.FindTool("Item_SysAxe") != null)
				{
					if (plant.def.Plant.Kind == g_emPlantKind.HighPlant && plant.PlantState != g_emPlantState.HarvestedDie)
					{
						return "CutTree";
					}
					else if (plant.def.Plant.Kind == g_emPlantKind.HighPlant)
					{
						return "cutoff";
					}
					return "wakeng";
				}
				if (this.plant != null && this.plant.def.Plant.Kind == g_emPlantKind.HighPlant)
				{
					return "kswork";
				}
				return "gain";
			}
		}
        protected override void OnGetSaveData(SL_Toil data)
        {
			if (plant != null)
			{
				data.nP1 = plant.ID;
			}
        }
        protected override void OnLoadSaveData(SL_Toil data)
        {
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
			plant = ThingMgr.Instance.FindThingByID(data.nP1) as PlantThing;
			// Only a toil restored mid-run re-shows the axe, since EnterToil skips OnEnterToil
			// while State is Runing.
			if (State == g_emJobToilState.Runing && plant != null)
			{
				if (plant.def.Plant.Kind == g_emPlantKind.HighPlant && plant.PlantState != g_emPlantState.HarvestedDie && npc.Equip.FindTool("Item_SysAxe") != null)
				{
					npc.view.HandWeapon(true, g_emEquipType.None, "Item_SysAxe", npc.Equip.IsNormalWeapon(npc.Equip.GetEquipReal(g_emEquipType.Weapon)));
				}
			}
		}
        protected override void OnEnterToil(KStateQUnit unit)
        {
			if(plant==null)
            {
				unit.IsFinished = true;
				m_bDid = false;
				return;
            }
            this.npc.view.Face2Pos(this.plant.ViewPos, false);

            if (this.plant.def.Plant.Kind == g_emPlantKind.HighPlant && this.plant.PlantState != g_emPlantState.HarvestedDie)
            {
				// A missing axe does not stop the work; it only adds a NoTool mood and message 29,
				// and holding an axe removes that message again.
				if (npc.Equip.FindTool("Item_SysAxe") == null)
				{
					npc.AddMood("NoTool", TFMgr.Get("伐木"));
					if (!MessageMgr.UseOldMessage)
					{
						MessageMgr.Instance.AddMessage(29, new List<Thing>
						{
							npc
						}, null, -1, 0, 0);
					}
				}
				else
				{
					this.npc.view.HandWeapon(true, g_emEquipType.None, "Item_SysAxe", this.npc.Equip.IsNormalWeapon(this.npc.Equip.GetEquipReal(g_emEquipType.Weapon)));
					if (!MessageMgr.UseOldMessage)
					{
						MessageMgr.Instance.RemoveMessage(29, new List<Thing>
						{
							npc
						});
					}
				}
			}
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			// Here a vanished plant counts as done, unlike in OnEnterToil.
			if (plant == null)
			{
				unit.IsFinished = true;
				m_bDid = true;
				return;
			}
			// Work time is DropWork × (GrowProgress / 100 when alive, else 0.2) ÷ (efficiency ×
			// CuttingSpeed), at least 1; for example, 100 × 0.5 ÷ (1 × 2) = 25.
			float num = Mathf.Max(1f, (float)this.plant.def.Harvest.DropWork * (this.plant.IsAlive ? (1f * this.plant.GrowProgress / 100f) : 0.2f) / (this.npc.GetWorkEfficiency(this.Job) * this.npc.GetProperty("CuttingSpeed")));
			SetProgress(unit.keeptime / num);
			// Each step removes dt / num of MaxHp plus 0.1 × dt, so the plant has lost its full
			// health by about the end of the work time.
			this.plant.AddHealth(-(dt / num) * this.plant.MaxHp - 0.1f * dt, g_emDamageSource.Work);
			if (unit.keeptime >= num || plant==null || !plant.IsValid || plant.Hp <= 0)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
			
			if (this.plant.View != null)
			{
				this.plant.View.BeginCut();
			}
		}
		protected override void OnLeaveToil(KStateQUnit unit)
		{
			this.npc.view.HandWeapon(false, g_emEquipType.Weapon, null, true);
            // An unsuccessful leave skips harvesting and DoLoveJob; the weapon is hidden either
            // way.
            if (!m_bDid)
            {
				return;
            }
            if (plant != null && plant.IsValid)
            {
				if (this.plant.View != null && this.plant.def.Plant.Kind == g_emPlantKind.HighPlant && this.plant.PlantState != g_emPlantState.HarvestedDie)
				{
					this.plant.View.CutEnd();
				}
				
				if (!this.plant.IsAlive)
				{
					ThingMgr.Instance.RemoveThing(this.plant, false, false);
				}
				else
				{
					// Harvest and drop both get the current event driver's DropAddp bonus.
					this.plant.DoHarvest(this.npc, true, 1f + GameEventMgr.Instance.GetCurDriver().DropAddp);
					this.plant.DoDrop(this.npc, true, 1f + GameEventMgr.Instance.GetCurDriver().DropAddp);
					if (this.remove)
					{
						ThingMgr.Instance.RemoveThing(this.plant, false, false);
					}
					else
					{
						this.plant.CutRemove();
					}
				}
			}

			Job.DoLoveJob();
		}

        public override string GetToilKey()
        {
			return "cutoff";
        }
        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory("CutOff", this.npc, null, this.plant.GetName(), false, false);
        }
        public override string GetDesc()
		{
			return string.Format(TFMgr.Get("移除:{0}"), plant.GetName());
        }
    }
}
