/*
 * Makes a worker optionally walk up to a target, idle there for a set time, and optionally walk
 * back to the grid it started on, while tying its fate to another job identified by FromJob.
 * OnEnterJob subscribes to that job's finish event and OnLeaveJob unsubscribes. When the watched
 * job finishes, the idle toil is ended successfully, or this whole job is interrupted if idling
 * has not begun. The Idling flag, set and cleared around the toil flagged "Idle", decides which of
 * the two happens. Target is not serialized directly: its ID goes into the save record and is
 * looked up again after loading, where the event subscription is also restored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFaceIdle : JobBase
    {
        /// <summary>
        /// Duration handed to the idle toil.
        /// </summary>
        [JsonProperty]
        public float T = 0f;
        [JsonProperty]
        public string Desc = TFMgr.Get("面向");
        /// <summary>
        /// ID of the job whose finish ends this one; zero when no such job was given.
        /// </summary>
        [JsonProperty]
        public int FromJob;
        [JsonProperty]
        public bool Idling = false;
        /// <summary>
        /// Grid key the worker stood on when the return-to-start toil was queued; zero means no
        /// such toil was queued, which disables the moved-away check on leaving.
        /// </summary>
        [JsonProperty]
        public int Okey = 0;
        /// <summary>
        /// Worker's animation captured when the toil list is built, replayed on leaving unless the
        /// parent job is interrupted.
        /// </summary>
        [JsonProperty]
        public string ani = null;
        [JsonProperty]
        public string toilani;
        /// <summary>
        /// When "Apprentice", a successful finish also finishes the job named by FromJob.
        /// </summary>
        [JsonProperty("Flag")]
        public string Flag;

        /// <summary>
        /// Not a JSON property; saved as an ID in the save record and restored by that ID after
        /// load.
        /// </summary>
        public Thing Target;

        public JobFaceIdle()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            Target = null;
            Desc = TFMgr.Get("面向");
            T = 0;
            FromJob = 0;
            Idling = false;
            Okey = 0;
            ani = null;

            if (objs[0] != null)
            {
                Target = objs[0] as Thing;
            }
            // objs[1] is unboxed with a float cast, so it must be a boxed float; a boxed int or
            // double throws InvalidCastException.
            T = (float)objs[1];
            Desc = (string)objs[2];
            // toilani and Flag are not cleared above, so with fewer arguments they keep whatever
            // they held before.
            if (objs.Length >= 4)
                FromJob = (int)objs[3];
            if (objs.Length >= 5)
                toilani = (string)objs[4];
            if (objs.Length >= 6)
                Flag = (string)objs[5];
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override void OnGetSaveData(SL_Job data)
        {
            if (Target != null)
            {
                data.nP1 = Target.ID;
            }
            else
            {
                KLog.Err("Target == null");
                // Without a target there is no ID to save, so the job is interrupted instead.
                InterruptJob("Error", false);
            }
        }
        protected override void OnAfterLoad(SL_Job data)
        {
            JobBase job0 = JobMgr.Instance.FindJobByID(FromJob);
            // The event handler is not serialized, so it is re-attached on load, but only while
            // this job is still running.
            if (job0 != null && State == g_emJobToilState.Runing)
            {
                job0.EventJobFinish += OnEventCurJobFinish;
            }
            Target = ThingMgr.Instance.FindThingByID(data.nP1);
        }
        //面向空闲
        protected override void OnEnterJob(KStateQUnit unit)
        {
            base.OnEnterJob(unit);
            JobBase job0 = JobMgr.Instance.FindJobByID(FromJob);
            if (job0 != null)
            {
                job0.EventJobFinish += OnEventCurJobFinish;
            }
        }

        /// <summary>
        /// Called when the FromJob job finishes: ends the idle toil successfully if idling,
        /// otherwise interrupts this job.
        /// </summary>
        private void OnEventCurJobFinish(JobBase finishjob, g_emJobToilState jbstate)
        {
            if (Idling)
            {
                GetCurToil().FinishToil(true);
            }
            else
            {
                InterruptJob("JobFinish", true);
            }
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();

            ani = Worker.CurAni;
            //如果设置了Target就先靠近
            if (Target != null && Worker.CanDoAction)
            {
                toils.Add(ToilGoto.GotoThing(Target, g_emPathEndMode.Touch, 0, true)
                    .SetMinDis(0.5f));
            }

            toils.Add(new ToilIdle(T, false, Desc, toilani).SetFlag("Idle"));

            // With a parent job, a parent that is mid-walk has its path flag refreshed; otherwise
            // the current grid is recorded in Okey and a toil to walk back there is appended after
            // the idle.
            if (ParentJobID > 0)
            {
                JobBase parentjob = JobMgr.Instance.FindJobByID(ParentJobID);
                if (parentjob.GetCurToil() is ToilGoto)
                {
                    (parentjob.GetCurToil() as ToilGoto).FindPathFlag();
                }
                else
                {
                    Okey = Worker.Key;
                    toils.Add(ToilGoto.GotoGrid(Worker.Key));
                }
            }

            return toils;
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            base.OnToilBegin(toil);

            // Facing is refreshed only when a Target is set; with no Target the facing is left as is.
            if (toil.Flag == "Idle")
            {
                Idling = true;
                //刷新面朝方向
                if (Worker.view != null && Target != null)
                {
                    Worker.view.Face2Pos(Target.ViewPos, true);
                }
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            JobBase job0 = JobMgr.Instance.FindJobByID(FromJob);
            if (job0 != null)
            {
                job0.EventJobFinish -= OnEventCurJobFinish;
            }

            if (CMD != null)
            {
                CMD.FinishCommand(false);
            }

            // Leaving without success also interrupts the watched job.
            if (!Did && job0 != null)
            {
                job0.InterruptJob("FaceIdle Faild!", true);
            }

            //如果新空闲开始位置不在原点
            if ((!Did) && ParentJobID > 0 && (Okey > 0) && (Worker.Key != Okey))
            {
                // Failing after the worker ended up off its recorded start grid interrupts the
                // parent job; in every other case the animation captured in GetToilList is
                // replayed.
                JobBase parentjob = JobMgr.Instance.FindJobByID(ParentJobID);
                parentjob.InterruptJob("FaceIdle Faild!", true);
            }
            else
            {
                Worker.PlayAnimation(ani, true);
            }

            if (Did && Flag == "Apprentice")
            {
                JobBase parentjob = JobMgr.Instance.FindJobByID(FromJob);
                if (parentjob != null)
                {
                    parentjob.FinishJob();
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (toil.Flag == "Idle")
            {
                // Clearing Idling here makes a later finish of the watched job interrupt this job
                // instead of ending a toil.
                Idling = false;
            }
        }
    }
}
