/*
 * Pauses the parent job to run a child job through the NPC's job engine, and completes when the
 * child raises EventJobFinish with its result. The child is registered with JobMgr at construction
 * and removed when it finishes or when this toil leaves; only its ID is saved.
 */
using UnityEngine;
using ObnoVo;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// 打断任务执行一个任务，完了继续
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilDoJob : ToilBase
    {
		[JsonProperty]
		public int JobID;
		private JobBase ToilJob;
        
        public ToilDoJob()
        {
        }

        public ToilDoJob(JobBase job)
        {
			this.ToilJob = job;
			this.JobID = job.ID;
			JobMgr.Instance.RegisterJob(ToilJob);
        }

		public override bool AlwaysSave => true;

        protected override void OnAfterLoad(SL_Toil data)
        {
			// After load the child is found by ID, and if this toil is still running the finish
			// handler is attached again.
			if (JobID > 0)
			{
				ToilJob = JobMgr.Instance.FindJobByID(JobID);
				if (ToilJob != null && State == g_emJobToilState.Runing)
				{
					ToilJob.EventJobFinish += OnEventCurJobFinish;
				}
			}
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			// An NPC that cannot act ends the toil without success and without starting the child.
			if (!this.npc.CanDoAction)
			{
				unit.IsFinished = true;
				return;
			}
			ToilJob.EventJobFinish += OnEventCurJobFinish;
			this.npc.JobEngine.BeginChildJob(ToilJob, this.Job);
		}

		private void OnEventCurJobFinish(JobBase finishjob, g_emJobToilState jobstate)
		{
			GException.G_Assert(finishjob == this.ToilJob, null);
			this.ToilJob.EventJobFinish -= this.OnEventCurJobFinish;
			JobMgr.Instance.RemoveJob(ToilJob);
			JobID = 0;
			if (jobstate == g_emJobToilState.Succeeded)
			{
				this.m_bDid = true;
			}
			else
			{
				this.m_bDid = false;
			}
			// Finishing the unit leads to LeaveToil, with m_bDid taken from the child's result.
			this.state.CurState.IsFinished = true;
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
		}

		protected override void OnLeaveToil(KStateQUnit unit)
		{
			// An unfinished child is interrupted before it is removed.
			if (this.ToilJob!=null && !this.ToilJob.IsFinished)
			{
				this.ToilJob.InterruptJob("Parent leave",true);
			}
			JobMgr.Instance.RemoveJob(ToilJob);
			JobID = 0;
		}

        public override string GetDesc()
		{
			if(ToilJob!=null)
            {
				return ToilJob.GetDesc();
			}
			return string.Empty;
		}
	}
}
