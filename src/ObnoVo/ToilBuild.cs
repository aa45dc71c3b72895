/*
 * Builds a BuildingThing. Each step feeds the NPC's work rate into the building until Build
 * reports completion, and adds the same work to Workload for skill experience. During long work it
 * checks from time to time for a job with a lower BehavioursSort and yields to it. Leaving may
 * injure the NPC, grants building experience and puts a site still in Building state back to
 * WaitBuild. The building is saved by ID and looked up again after load.
 */
using UnityEngine;
using ObnoVo;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// 建造一个建筑
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilBuild : ToilBase
	{
		private BuildingThing building;
        [JsonProperty]
		private float Workload;
		private float newjobT;
		private int loadtempID;
		public ToilBuild()
        {
        }

		public ToilBuild(BuildingThing _building)
        {
			building = _building;
        }
		public override string ToilAnimation
        {
            get
            {
				// Only a building with no FillTarrain can get CutStone, and only on a half chance;
				// every other case gets wakeng.
				if(World.RandomRate(0.5f) && string.IsNullOrEmpty(this.building.def.Building.FillTarrain))
                {
					return "CutStone";
                }
				return "wakeng";
            }
        }
        protected override void OnGetSaveData(SL_Toil data)
        {
			if(building!=null)
            {
				data.nP1 = building.ID;
			}
        }
        protected override void OnLoadSaveData(SL_Toil data)
        {
			loadtempID = data.nP1;
        }
        protected override void OnAfterLoad(SL_Toil data)
        {
			building = ThingMgr.Instance.FindThingByID(loadtempID) as BuildingThing;
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
			building.ChangeState(g_emBuildingState.Building);
			this.npc.view.Face2Pos(this.building.ViewPos, false);
		}
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // Once keeptime passes 48, a job search runs at most once per 5 seconds of world time.
            // A found job with a lower BehavioursSort ends the unit without setting m_bDid.
            if (unit.keeptime > 48 && World.Instance.TolSecond - this.newjobT >= 5f)
            {
				this.newjobT = World.Instance.TolSecond;
				JobBase newjob = this.npc.JobEngine.TryFindJob();
				if (newjob != null && newjob.BehavioursSort < this.Job.BehavioursSort)
				{
					unit.IsFinished = true;
					return;
				}
				if (World.RandomRate(0.5f) && string.IsNullOrEmpty(this.building.def.Building.FillTarrain))
				{
					this.npc.PlayAnimation("CutStone", true);
				}
				else
				{
					this.npc.PlayAnimation("wakeng", true);
				}
				
			}
			// The rate is efficiency times ConstructionSpeed; for example, 0.8 × 1.5 adds 1.2 × dt
			// to Workload.
			float num = this.npc.GetWorkEfficiency(this.Job) * this.npc.GetProperty("ConstructionSpeed");
			this.Workload += num * dt;
			SetProgress(building.BuildPercentage);
            if (this.building.Build(num, dt, 1f))
			{
				unit.IsFinished = true;
				this.m_bDid = true;
				// Both rolls must pass, so chances of 0.9 and 0.02 give damage odds of 0.9 × 0.1 =
				// 0.09.
				if (World.RandomRate(this.npc.GetProperty("ConstructSuccessChance")) && World.RandomRate(this.npc.GetProperty("ConstructInjuredChance") * 5f))
				{
					this.Job.RandomDamage();
				}
				return;
			}
        }
        protected override void OnLeaveToil(KStateQUnit unit)
        {
			if (World.RandomRate(this.npc.GetProperty("ConstructInjuredChance")))
			{
				this.Job.RandomDamage();
			}
			float degreeRate = 1f;
			
			// Experience is the accumulated Workload scaled by WorkKindEXPContent_Build.
			degreeRate = this.npc.GetProperty("WorkKindEXPContent_Build");
			this.npc.PropertyMgr.SkillData.AddSkillExp(g_emNpcSkillType.Building, degreeRate * this.Workload);
			

			// An unfinished site still in Building state goes back to WaitBuild.
			if (this.building.BuildingState == g_emBuildingState.Building)
			{
				this.building.ChangeState(g_emBuildingState.WaitBuild);
			}
			this.Job.DoLoveJob();
		}
        public override string GetToilKey()
        {
			return "build";
        }
        public override string GetDesc()
		{
			return string.Format(TFMgr.Get("建造:{0}"), building.GetName());
        }
        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory("Build", this.npc, null, this.building.GetName(), false, false);
        }
    }
}
