/*
 * Runs an Npc through an ordered list of toils, driven by a one-unit KStateQ whose enter, step and
 * leave callbacks are EnterJob, StepJob and LeaveJob. Init resets every field so an instance can
 * be reused, Start binds the worker and toils and runs the queue, and Step advances the current
 * toil each frame, moving on when a toil succeeds. The job ends when a toil is interrupted or a
 * failure check fails. LeaveJob then settles State to Succeeded or Interrupt from Did, releases
 * the command and raises EventJobFinish. Loading takes LoadSaveData, then AfterLoad and LoadStart
 * to rebind the worker, toils and command.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class JobBase : ObnoVo.SaveLoad.SLClassDataAddion<ObnoVo.SaveLoad.SL_Job>
    {
        /// <summary>
        /// Index into m_lisToils of the toil being run; GoNextToil stops it at the last index.
        /// </summary>
        [JsonProperty] protected int curTolisIndex;
        [JsonProperty] public int ParentJobID;
        [JsonProperty] public string ParentAni;
        /// <summary>
        /// Not serialized; after a load it is resolved from loadcmdid in LoadStart.
        /// </summary>
        public Command CMD;
        private Npc _Worker;
        public Action<ObnoVo.JobBase, g_emJobToilState> EventJobFinish;
        private int loadcmdid;
        /// <summary>
        /// Held from LoadSaveData until AfterLoad passes it to OnAfterLoad, then cleared.
        /// </summary>
        private ObnoVo.SaveLoad.SL_Job TempLoadData;
        [JsonProperty] public g_emJobToilState State { get; private set; }
        [JsonProperty] public bool NeedCMD { get; set; }
        [JsonProperty] public int ID { get; private set; }
        [JsonProperty] public int BehavioursSort { get; set; }
        [JsonProperty] public g_emBehaviourWorkKind BehaviourWorkKind { get; set; }
        [JsonProperty] public bool CantInterruptJob { get; set; }
        [JsonProperty] public bool DontDrop { get; set; }
        /// <summary>
        /// True once the last toil is passed or FinishJob is called; LeaveJob turns true into
        /// Succeeded and false into Interrupt.
        /// </summary>
        [JsonProperty] protected bool Did { get; private set; }
        [JsonProperty] public JobDef jobdef { get; private set; }
        [JsonProperty] public int WorkerId { get; private set; }
        public KStateQ state { get; protected set; }
        protected List<ToilBase> m_lisToils = new List<ToilBase>();
        /// <summary>
        /// Offset after the current toil where AddToil inserts, reset to 1 on each running step and
        /// bumped per insert so toils added in one step keep their order: at index 2, the first add
        /// goes to 3 and the next to 4.
        /// </summary>
        [JsonProperty] protected int m_nAddOffset = 1;

        /// <summary>
        /// WorkerId mirrors the worker so AfterLoad can find it again by ID; null stores 0.
        /// </summary>
        public Npc Worker
        {
            get { return this._Worker; }
            set
            {
                if (value == null)
                {
                    this.WorkerId = 0;
                    this._Worker = null;
                }
                else
                {
                    this.WorkerId = value.ID;
                }
                this._Worker = value;
            }
        }

        public bool IsFinished
        {
            get
            {
                // Pause and Runing both count as unfinished.
                return this.State == g_emJobToilState.Succeeded || this.State == g_emJobToilState.Interrupt;
            }
        }

        /// <summary>
        /// Subclass check run on entry and every running step; returning false ends the job as
        /// interrupted.
        /// </summary>
        protected virtual bool OnCheckFaildCondition()
        {
            return true;
        }

        /// <summary>
        /// Returning null keeps the current m_lisToils, such as toils restored from a save.
        /// </summary>
        protected virtual List<ToilBase> GetToilList()
        {
            return null;
        }

        protected virtual void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected virtual void OnToilBegin(ToilBase toil)
        {
        }

        protected virtual void OnInit(params object[] objs)
        {
        }

        protected virtual void OnEnterJob(KStateQUnit unit)
        {
        }

        protected virtual void OnStepJob(float dt, KStateQUnit unit)
        {
        }

        protected virtual void OnLeaveJob(KStateQUnit unit)
        {
        }

        protected virtual void OnPreStart(Npc npc)
        {
        }

        /// <summary>
        /// A single unit means the whole job is one state; toil order is handled inside StepJob.
        /// </summary>
        public JobBase()
        {
            var states = new List<KStateQUnit>();
            states.Add(new KStateQUnit
            {
                EnterState = EnterJob,
                StateStep = StepJob,
                LeaveState = LeaveJob
            });
            state = new KStateQ(states, false);
        }

        /// <summary>
        /// Every field is reset because JobMgr hands out recycled instances; NeedCMD ends up true.
        /// </summary>
        public void Init(JobDef def, int id, params object[] objs)
        {
            m_lisToils = new List<ToilBase>();
            curTolisIndex = 0;
            State = g_emJobToilState.Pause;
            NeedCMD = false;
            BehavioursSort = 0;
            BehaviourWorkKind = g_emBehaviourWorkKind.None;
            CantInterruptJob = false;
            Did = false;
            m_nAddOffset = 1;
            ParentJobID = 0;
            // Going through the Worker setter also clears WorkerId.
            Worker = null;
            EventJobFinish = null;
            state.Restart();
            jobdef = def;
            NeedCMD = true;
            ID = id;
            OnInit(objs);
        }

        /// <summary>
        /// Restores references left out of the save: the worker is found again by WorkerId, and the
        /// cast yields null if the thing is not an Npc.
        /// </summary>
        public void AfterLoad()
        {
            if (WorkerId > 0)
            {
                Worker = ThingMgr.Instance.FindThingByID(WorkerId) as Npc;
            }

            try
            {
                OnAfterLoad(TempLoadData);
                TempLoadData = null;
                // Null slots are toils that were finished when saved; the others get their npc,
                // job and finish handler back.
                for (int i = 0; i < m_lisToils.Count; ++i)
                {
                    if (m_lisToils[i] != null)
                    {
                        m_lisToils[i].npc = Worker;
                        m_lisToils[i].Job = this;
                        m_lisToils[i].FinishEvent += ToilFinish;
                        m_lisToils[i].AfterLoad();
                    }
                }
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
                // checkInterrupt is false so CantInterruptJob or a parent job cannot block the
                // interrupt.
                InterruptJob("error", false);
            }
        }

        /// <summary>
        /// Setting Did first makes the later LeaveJob report Succeeded.
        /// </summary>
        public void FinishJob()
        {
            Did = true;
            if (!m_lisToils[curTolisIndex].IsFinished)
                m_lisToils[curTolisIndex].FinishToil();
            if (!state.CurState.IsFinished)
                state.Jump2End();
        }

        protected virtual void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
        {
        }

        protected virtual void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
        {
        }

        /// <summary>
        /// Walks up the parent chain, so one uninterruptible ancestor protects the whole chain; a
        /// parent ID with no registered job is ignored.
        /// </summary>
        public bool CanInterruptJob()
        {
            if (CantInterruptJob) return false;
            if (ParentJobID > 0)
            {
                var pj = JobMgr.Instance.FindJobByID(ParentJobID);
                if (pj != null)
                {
                    if (!pj.CanInterruptJob()) return false;
                }
            }

            return true;
        }

        public void SetParentJob(JobBase job)
        {
            ParentJobID = job.ID;
        }

        /// <summary>
        /// Finished toils not marked AlwaysSave are stored as null so list indices stay aligned.
        /// For example [A finished, B running] saves as [null, B], and curTolisIndex 1 still points
        /// at B after load.
        /// </summary>
        public override ObnoVo.SaveLoad.SL_Job GetSaveData()
        {
            var data = new ObnoVo.SaveLoad.SL_Job();
            if (CMD != null)
                data.CMD = CMD.ID;
            data.State = state;
            foreach (var i in m_lisToils)
            {
                if (i != null)
                {
                    var t = i as ToilBase;
                    if (!i.IsFinished || t.AlwaysSave)
                    {
                        data.Toils.Add(i);
                        continue;
                    }
                }

                data.Toils.Add(null);
            }

            try
            {
                // If the subclass hook throws, the job is finished and the partly filled data is
                // still returned.
                OnGetSaveData(data);
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
                FinishJob();
            }

            return data;
        }

        /// <summary>
        /// Toils are appended to the existing list; the command ID is kept for LoadStart and the
        /// raw data for AfterLoad.
        /// </summary>
        public override void LoadSaveData(ObnoVo.SaveLoad.SL_Job data)
        {
            foreach (var i in data.Toils)
            {
                m_lisToils.Add(i);
            }

            loadcmdid = data.CMD;
            state.LoadFrom(data.State);
            TempLoadData = data;
        }

        public void LoadStart(Npc npc)
        {
            if (loadcmdid > 0)
                CMD = CommandMgr.Instance.FindCommandByID(loadcmdid);
        }

        /// <summary>
        /// Worker is assigned before the try so the error path can still interrupt the job.
        /// </summary>
        public void Start(Npc npc)
        {
            Worker = npc;
            try
            {
                // Child jobs record the animation the worker is currently playing.
                if (ParentJobID > 0)
                    ParentAni = npc.CurAni;

                OnPreStart(npc);
                var toils = GetToilList();
                if (toils != null)
                {
                    m_lisToils = toils;
                    for (int i = 0; i < m_lisToils.Count; ++i)
                    {
                        m_lisToils[i].npc = npc;
                        m_lisToils[i].Job = this;
                        m_lisToils[i].FinishEvent += ToilFinish;
                    }
                }

                // An empty list gets a ToilIdle so index 0 is always valid for OnToilBegin and
                // StepJob.
                if (m_lisToils.Count == 0)
                {
                    m_lisToils.Add(new ToilIdle());
                }
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
                // Returns before state.Run, so a job that fails to start never enters EnterJob.
                InterruptJob("Error", false);
                return;
            }

            OnToilBegin(m_lisToils[curTolisIndex]);
            state.Run();
        }

        private void ToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (state == g_emJobToilState.Interrupt)
            {
                // 移动类防止打印太多
                if (!(toil is ToilGoto))
                {
                    KLog.Dbg("Toil {0} in Job: {1} Interrupt! {2}{3}", toil, this.jobdef.Name, this.Worker.GetName(),
                        this.Worker.ID);
                }
            }

            // Every toil outcome, interrupted or not, reaches the subclass hook.
            OnToilFinish(toil, state);
        }

        public void Step(float dt)
        {
            if (IsFinished) return;
            // With no current unit, State is forced to Runing first because InterruptJob refuses
            // to act on a paused job.
            if (state.CurState == null)
            {
                State = g_emJobToilState.Runing;
                InterruptJob("state.CurState == null");
            }

            state.Step(dt);
        }

        protected virtual void LockCommand()
        {
            if (CMD != null)
                CMD.Lock(Worker);
        }

        protected virtual void UnLockCommand()
        {
            if (CMD != null)
                CMD.UnLock(Worker);
        }

        /// <summary>
        /// Returns true while the job may continue. It fails if the worker is invalid, or if a
        /// required command is invalid or has an invalid owner (the &amp;&amp; binds before ||).
        /// Otherwise the subclass check decides, and any exception counts as failure.
        /// </summary>
        private bool CheckFaildCondition()
        {
            try
            {
                bool ism = true;
                if (!Worker.IsValid)
                {
                    ism = false;
                }
                else if (CMD != null && NeedCMD)
                {
                    if (!CMD.IsValid() || CMD.OwnerThing != null && !CMD.OwnerThing.IsValid)
                        ism = false;
                }

                if (!ism) return false;
                ism = OnCheckFaildCondition();
                return ism;
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
                return false;
            }
        }


        /// <summary>
        /// Damage strength is drawn between 0.1 and 0.5; jobs without damage entries or a valid
        /// worker do nothing.
        /// </summary>
        public void RandomDamage()
        {
            if (jobdef.Damages == null ||
                jobdef.Damages.Count == 0 ||
                Worker == null ||
                !Worker.IsValid)
                return;
            GameDefine.RandomDamage(Worker, jobdef.Damages, World.RandomRange(0.1f, 0.5f), jobdef.DisplayName);
        }

        public string GetDebugLog()
        {
            var msg = jobdef.Name + ":" + State.ToString();
            msg += " Toil: " + m_lisToils[curTolisIndex].ToString() + " State:" + m_lisToils[curTolisIndex].State;
            return msg;
        }

        /// <summary>
        /// Only legal while running. A finished current toil not marked AlwaysSave is replaced in
        /// place and begun at once. Otherwise the toil is inserted after the current one, clamped
        /// to the list end. Errors are logged and the toil is still returned.
        /// </summary>
        public ToilBase AddToil(ToilBase toil)
        {
            GException.G_Assert(State == g_emJobToilState.Runing);
            try
            {
                if ((m_lisToils[curTolisIndex] as ToilBase).IsFinished &&
                    !(m_lisToils[curTolisIndex] as ToilBase).AlwaysSave)
                {
                    m_lisToils[curTolisIndex] = toil;
                    OnToilBegin(toil);
                }
                else
                {
                    var i = curTolisIndex + m_nAddOffset;
                    if (i > m_lisToils.Count)
                        i = m_lisToils.Count;
                    m_lisToils.Insert(i, toil);
                    m_nAddOffset++;
                }

                toil.npc = Worker;
                toil.Job = this;
                toil.FinishEvent += ToilFinish;
                toil.OnAdd2Job();
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
            }

            return toil;
        }

        /// <summary>
        /// Registers and locks the command before the failure check, so a job failing here still
        /// goes through LeaveJob, which undoes both.
        /// </summary>
        private void EnterJob(KStateQUnit unit)
        {
            State = g_emJobToilState.Runing;
            if (CMD != null)
                CMD.AddWorkOn(Worker);
            OnEnterJob(unit);
            LockCommand();
            if (!CheckFaildCondition())
            {
                // Ending the unit with Did false makes LeaveJob report Interrupt.
                unit.IsFinished = true;
                Did = false;
                return;
            }
        }

        /// <summary>
        /// Only toggles between Runing and Pause; finished jobs are left alone. While paused,
        /// StepJob skips the toils but still calls OnStepJob.
        /// </summary>
        public void PauseOrContinue()
        {
            if (State == g_emJobToilState.Runing)
                State = g_emJobToilState.Pause;
            else if (State == g_emJobToilState.Pause)
                State = g_emJobToilState.Runing;
        }

        private void StepJob(float dt, KStateQUnit unit)
        {
            try
            {
                if (State == g_emJobToilState.Runing)
                {
                    m_nAddOffset = 1;
                    if (!CheckFaildCondition())
                    {
                        unit.IsFinished = true;
                        Did = false;
                        if (!m_lisToils[curTolisIndex].IsFinished)
                            m_lisToils[curTolisIndex].InterruptToil();
                        return;
                    }

                    m_lisToils[curTolisIndex].Step(dt);
                    // A null slot or a succeeded toil advances to the next toil, which is begun
                    // and stepped in the same frame, so several instant toils can complete at
                    // once. The loop stops at a toil still running or when GoNextToil finishes the
                    // unit.
                    while (!unit.IsFinished && (m_lisToils[curTolisIndex] == null ||
                                                m_lisToils[curTolisIndex].State == g_emJobToilState.Succeeded))
                    {
                        GoNextToil();
                        if (!unit.IsFinished)
                        {
                            OnToilBegin(m_lisToils[curTolisIndex]);
                            m_lisToils[curTolisIndex].Step(dt);
                        }
                    }

                    // An interrupted toil ends the whole job as interrupted.
                    if (m_lisToils[curTolisIndex].State == g_emJobToilState.Interrupt)
                    {
                        unit.IsFinished = true;
                        Did = false;
                        return;
                    }
                }

                OnStepJob(dt, unit);
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
                InterruptJob("StepError");
            }
        }

        /// <summary>
        /// At the last index the job is marked done and its unit finished instead of advancing, so
        /// the index never runs past the list.
        /// </summary>
        private void GoNextToil()
        {
            if (curTolisIndex == m_lisToils.Count - 1)
            {
                Did = true;
                state.CurState.IsFinished = true;
            }
            else
            {
                curTolisIndex += 1;
            }
        }

        /// <summary>
        /// Love 1 gives a 1.2 multiplier and a Work mood, love 2 gives 3 and a FavoriteWork mood,
        /// and higher levels keep 1 with no mood. The fun gain is 0.16 × multiplier × (1 − 0.1 ×
        /// tiredness): love 2 at tiredness 2 gives 0.16 × 3 × 0.8 = 0.384. Tiredness then rises by
        /// 0.075.
        /// </summary>
        public void DoLoveJob()
        {
            if (GameDefine.BehaviourLinkSkill.ContainsKey(BehaviourWorkKind))
            {
                var skill = GameDefine.BehaviourLinkSkill[BehaviourWorkKind];
                var love = Worker.PropertyMgr.SkillData.GetSkillLove(skill);
                if (love > 0)
                {
                    float fun = 1;
                    if (love == 1)
                    {
                        fun = 1.2f;
                        Worker.AddMood("Work", jobdef.DisplayName);
                    }
                    else if (love == 2)
                    {
                        fun = 3f;
                        Worker.AddMood("FavoriteWork", jobdef.DisplayName);
                    }

                    var curtired = Worker.Fun.GetTired(skill.ToString());
                    Worker.Needs.AddNeedValue(g_emNeedType.Fun, 0.16f * fun * (1 - 0.1f * curtired));
                    Worker.Fun.AddTired(skill.ToString(), 0.075f);
                }
            }
        }

        private void LeaveJob(KStateQUnit unit)
        {
            // A job already settled is skipped, so the interrupt error path is not released twice.
            if (State == g_emJobToilState.Succeeded || State == g_emJobToilState.Interrupt)
                return;
            try
            {
                if (CMD != null)
                    CMD.RemoveWorkOn(Worker);
                OnLeaveJob(unit);
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
            }

            UnLockCommand();
            // State is set before EventJobFinish fires so listeners see the final outcome.
            State = Did ? g_emJobToilState.Succeeded : g_emJobToilState.Interrupt;

            // JobFaceIdle is excluded from the idle animation, the hand clearing and the downed
            // animation.
            if (!(this is JobFaceIdle))
                Worker.PlayAnimation("Idle");
            if (EventJobFinish != null)
                EventJobFinish(this, State);
            if (!(this is JobFaceIdle))
            {
                if (!DontDrop)
                {
                    Worker.ClearHand();
                }

                if (Worker.CheckHealthState(g_emNpcHealthState.Coma) ||
                    Worker.CheckHealthState(g_emNpcHealthState.Downed))
                {
                    Worker.PlayAnimation("Down", false);
                }
            }
        }

        /// <summary>
        /// Returns false when blocked by CanInterruptJob or when the job is paused or already
        /// interrupted, and true otherwise. If interrupting throws, the catch settles State and
        /// releases the command directly, and the State check makes a later LeaveJob return early.
        /// </summary>
        public bool InterruptJob(string msg = null, bool checkInterrupt = true)
        {
            if (checkInterrupt && !CanInterruptJob()) return false;
            if (State == g_emJobToilState.Pause || State == g_emJobToilState.Interrupt) return false;
            if (!string.IsNullOrEmpty(msg))
            {
                KLog.Dbg("InterruptJob Msg:" + msg);
            }

            try
            {
                if (curTolisIndex < m_lisToils.Count && !m_lisToils[curTolisIndex].IsFinished)
                    m_lisToils[curTolisIndex].InterruptToil();
                if (!state.CurState.IsFinished)
                    state.Jump2End();
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
                State = g_emJobToilState.Interrupt;
                if (CMD != null)
                    CMD.RemoveWorkOn(Worker);
                UnLockCommand();
            }

            return true;
        }

        /// <summary>
        /// Null when the index is past the list, as before toils are set.
        /// </summary>
        public ToilBase GetCurToil()
        {
            if (curTolisIndex < m_lisToils.Count)
                return m_lisToils[curTolisIndex];
            return null;
        }

        public virtual string GetDesc()
        {
            if (jobdef == null)
            {
                return string.Empty;
            }

            if (curTolisIndex < m_lisToils.Count)
            {
                return string.Format("({0}){1}..", jobdef.DisplayName, m_lisToils[curTolisIndex].GetDesc());
            }

            return jobdef.DisplayName;
        }
    }
}
