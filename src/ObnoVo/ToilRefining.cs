/*
 * Refines a magic item from the material in the NPC's hand. Entry records the material's ID,
 * computes the work time and deducts Ling, and each step reports progress until that time has
 * passed. A completed run calls MakeFaBao, which builds the item from skill, mood, luck and feng
 * shui values, drops it on the map and posts messages, achievements and experience. An interrupted
 * run still uses up one unit of material and reports failure.
 */
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// 炼器
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilRefining : ToilBase
	{
		[JsonProperty]
		int itemID;
		[JsonProperty]
        float costtime;

        public ToilRefining()
        {
        }
		public override string ToilAnimation
		{
			get
			{
                return "dazuo";
			}
		}
		protected override void OnEnterToil(KStateQUnit unit)
		{
			// Requires an item in hand; its ID is kept so later steps do not depend on the hand.
			itemID = this.npc.ItemInHand.ID;
			ItemThing mat = ThingMgr.Instance.FindThingByID(itemID) as ItemThing;
			// Time = (Rate × 80 + LingV / 100) ÷ (1 + 0.02 × Manual level + FabaoMake_SpeedAddV);
			// for example, Rate 2, LingV 500 and level 10 give 165 ÷ 1.2 = 137.5.
			costtime = (mat.Rate * 80f + mat.LingV / 100f) / (1f + 0.02f * (float)this.npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Manual) + this.npc.GetProperty("FabaoMake_SpeedAddV"));
			// The Ling cost grows with the square of Rate; Rate 3 costs 4500.
			int i = this.npc.ItemInHand.Rate * this.npc.ItemInHand.Rate * 500;
			this.npc.AddLing(-i, false);
		}
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
			SetProgress((unit.keeptime) / costtime);
            if (unit.keeptime >= costtime)
            {
				this.m_bDid = true;
				unit.IsFinished = true;
            }
        }
        protected override void OnLeaveToil(KStateQUnit unit)
        {
			if(this.m_bDid)
            {
				MakeFaBao();
            }
            else
            {
				// An interrupted run still uses up one unit of material.
				ItemThing mat = ThingMgr.Instance.FindThingByID(itemID) as ItemThing;
				mat.SubCount(1);
				if (MessageMgr.UseOldMessage)
				{
					MsgMgr.Instance.AddMsg(2, this.npc, null, 0, true, false);
				}
				else
				{
					MessageMgr.Instance.AddMessage(38, new List<Thing>
					{
						this.npc
					}, null, 1, 0, 0);
				}
				if (this.npc.InBuilding.View != null)
				{
					this.npc.InBuilding.View.OnWorkFinished(false);
				}
			}

			if (World.Instance.NewBee)
			{
				TeachMgr.Instance.FinishTask(24);
            }
        }
        public override string GetDesc()
		{
            return TFMgr.Get("炼器中");
        }
		public override string GetToilKey()
        {
			return "refining";
        }
        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory("Refining", this.npc, null, ThingMgr.Instance.FindThingByID(itemID).GetName(), false, false);
        }
        void MakeFaBao()
		{
			// Requires the job's command to be a CommandRefiningFabao, whose kind sets the item
			// label.
			g_emItemLable lable = (this.Job.CMD as CommandRefiningFabao).kind;
            ItemThing mat = ThingMgr.Instance.FindThingByID(itemID) as ItemThing;

			int skillexp = mat.Rate;
			int lev = this.npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Manual);

			int needValue = npc.Needs.GetNeedLevel(g_emNeedType.MindState);
			float rate1 = GameDefine.MindState2Refining[needValue];

			float sucesschange = this.npc.GetProperty("FabaoMake_SuccessRateAddV");
			if(World.RandomRate(1f))
			{
				//风水:炼器
				BuildingThing bt = this.npc.InBuilding;
				//福缘
				float f_luck = this.npc.PropertyMgr.Luck * 1 + GameDefine.FengShuiRefining[(int)bt.FengShui];
				// Luck widens the multiplier range; f_luck 2 gives RandomRange(-10, 20) / 100, so
				// a factor between 0.9 and 1.2.
				float f3 = (1f + World.RandomRange(-5f * f_luck, 10f * f_luck) / 100f);
				float ling = this.npc.GetProperty("FabaoMake_LingInheritRateAddV") * GameDefine.MindState2RefiningRate[npc.Needs.GetNeedLevel(g_emNeedType.MindState)] * f3;
				//学习加成
				float quality = this.npc.GetProperty("FabaoMake_QualityAddV") + this.npc.GetProperty("MadeQualityAddValue") + this.npc.GetProperty("ManufactureExpectQuality") * World.RandomRange(this.npc.GetProperty("ManufactureRealQualityPercentMin"), this.npc.GetProperty("ManufactureRealQualityPercentMax"));
				// Scaled by mind-state value over 50, so a value of 50 leaves the chance unchanged
				// and 100 doubles it.
				float f2 = this.npc.GetProperty("FabaoMake_TwelveRateChance") * npc.Needs.GetNeedValue(g_emNeedType.MindState) / 50f;

				ItemThing fa = ThingMgr.Instance.AddFaBao(mat, lable, ling, quality, f2);
				fa.SetName(ThingMgr.Instance.RandomFabaoName(mat, new g_emPrestigeRank?(SchoolMgr.Instance.PrestigeRank)));
				fa.NeedClick = true;
				fa.Author = this.npc.GetName();
				this.npc.map.DropItem(fa, this.npc.Key, true, true, false, false, 0f);
				if (MessageMgr.UseOldMessage)
				{
					MsgMgr.Instance.AddMsg(3, fa, this.npc.GetName(), 0, true, false);
				}
				else
				{
					MessageMgr.Instance.AddMessage(38, new List<Thing>
					{
						fa
					}, this.npc.GetName(), 0, 0, 0);
				}

				SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Fabao, 1);

				//修仙submit
				if (fa.Rate >= 12)
				{
					GameWatch.Instance.Achievement.UnLockAchievement(2001);
				}
				if (fa.GetQuality() == 1f)
				{
					GameWatch.Instance.Achievement.UnLockAchievement(2000);
				}

				// Tree experience is Rate squared times 10, for example 250 for Rate 5.
				this.npc.PropertyMgr.Practice.AddTreeExp((float)(fa.Rate * fa.Rate) * 10f, false);

				if (this.npc.InBuilding.View != null)
				{
					this.npc.InBuilding.View.OnWorkFinished(true);
				}

				GameWatch.Instance.BuryingPoint(BuryingPointType.Refining, new Dictionary<string, object>
				{
					{ "Stuff", mat.GetName() },
					{ "Rate", fa.Rate }
				});

				NpcMgr.Instance.TriggerNpcStory("RefiningSucceed", this.npc, null, fa.GetName(), false, false);
			}
			else
			{
                //失败了
                this.npc.PropertyMgr.Practice.AddTreeExp(30f, false);
                // This branch gives a fixed 30 tree experience and reports the failure through
                // story, message and building view.
                NpcMgr.Instance.TriggerNpcStory("RefiningFailed", this.npc, null, mat.GetName(), false, false);
                if (MessageMgr.UseOldMessage)
				{
					MsgMgr.Instance.AddMsg(2, this.npc, null, 0, true, false);
				}
				else
				{
					MessageMgr.Instance.AddMessage(38, new List<Thing>
					{
						this.npc
					}, null, 1, 0, 0);
				}
				if (this.npc.InBuilding.View != null)
				{
					this.npc.InBuilding.View.OnWorkFinished(false);
				}

				GameWatch.Instance.BuryingPoint(BuryingPointType.Refining, 0);
			}
			GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Refining_Count, 1f);

			// One unit of material is consumed on either branch.
			mat.SubCount(1);
		}
	}
}
