/*
 * Starts a JobFaceIdle on the target npc as a child job, passing the worker's job ID, the source
 * thing and the display settings. Its ID is saved so the child job can be found each step, even
 * after a load. Without wait, the step completes at once. With wait, it completes when the child
 * job reports idling. It fails if the job ends or vanishes first, or if the target or source is
 * missing at the start.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Makes another npc come over and face the worker (a JobFaceIdle run as its child job); with
	/// wait, this step lasts until that npc has arrived and stands idling.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilFaceIdle : ToilBase
	{
		[JsonProperty]
		private int TargetID;
		[JsonProperty]
		private int FromID;
		[JsonProperty]
		private float Time;
		[JsonProperty]
		private string Desc;
		[JsonProperty]
		private bool Wait;
		[JsonProperty]
		private string Ani;
		[JsonProperty]
		private string FaceFlag;
		[JsonProperty]
		private int FaceJobID;

		public ToilFaceIdle()
		{
		}

		public ToilFaceIdle(int target, int from, float t, string desc, bool wait, string ani = null, string flag = null)
		{
			TargetID = target;
			FromID = from;
			Time = t;
			Desc = desc;
			Wait = wait;
			Ani = ani;
			FaceFlag = flag;
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			Npc target = ThingMgr.Instance.FindThingByID(TargetID) as Npc;
			Thing from = ThingMgr.Instance.FindThingByID(FromID);
			// Ends without being done, so no child job is started.
			if (target == null || !target.IsValid || from == null)
			{
				unit.IsFinished = true;
				return;
			}
			JobBase job = JobMgr.Instance.CreateJob("JobFaceIdle", null, from, Time, Desc, Job.ID, Ani, FaceFlag);
			FaceJobID = job.ID;
			target.JobEngine.BeginChildJob(job);
			if (!Wait)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			JobFaceIdle job = JobMgr.Instance.FindJobByID(FaceJobID) as JobFaceIdle;
			// The child job ending before idling counts as failure.
			if (job == null || job.IsFinished)
			{
				unit.IsFinished = true;
				return;
			}
			if (job.Idling)
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		public override string GetDesc()
		{
			return Desc;
		}
	}
}
