/*
 * Chooses and runs an npc's jobs. Behaviours are sorted by kind, VIP work and priority. FindJob
 * asks them in that order, skips work kinds that are disabled or banned, and StartJob registers
 * the first job offered with JobMgr. A child job pauses the running job, which is pushed onto
 * m_lisParentJobs; Step pops it and resumes it when the child finishes. Only ids, settings and
 * bans are serialized, so Relink turns the saved job ids back into JobMgr jobs after load.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// An npc's behaviours and the job it runs; a child job pauses the job below it until done.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobNpcEngine
    {
        /// <summary>
        /// Saved so the npc can be looked up again by id after load, when _npc is null.
        /// </summary>
        [JsonProperty] public int NpcID;
        /// <summary>
        /// Priority per work kind. A negative value means disabled and holds the priority as -v -
        /// 1, so turning the kind back on restores it.
        /// </summary>
        [JsonProperty] public Dictionary<g_emBehaviourWorkKind, int> BehaviouSetting = new Dictionary<g_emBehaviourWorkKind, int>();
        [JsonProperty] private List<g_emBehaviourWorkKind> m_lisBan = new List<g_emBehaviourWorkKind>();
        [JsonProperty] public g_emBehaviourWorkKind VipWork { get; private set; }
        /// <summary>
        /// Saved id of the running job. Relink resolves it through JobMgr.FindJobByID.
        /// </summary>
        [JsonProperty] private int m_nCurJobID;
        /// <summary>
        /// Runs parallel to m_lisParentJobs, index for index. Only the ids are saved, and every
        /// push and pop must change both lists.
        /// </summary>
        [JsonProperty] private List<int> m_lisParentJobIDs = new List<int>();
        private Npc _npc;
        /// <summary>
        /// Not serialized. The behaviours must be added again after load.
        /// </summary>
        private List<BehaviourBase> m_lisBehaviours = new List<BehaviourBase>();
        private List<JobBase> m_lisParentJobs = new List<JobBase>();
        /// <summary>
        /// Cleared by AddBehaviour and SetVipWork, because both change the order that SortKey
        /// gives.
        /// </summary>
        private bool m_bSorted;
        /// <summary>
        /// ClearBehaviour sets this to false; nothing in this class sets it to true.
        /// </summary>
        public bool Inited;

        public JobBase CurJob { get; private set; }

        public JobNpcEngine(Npc npc)
        {
            _npc = npc;
            if (npc != null)
                NpcID = npc.ID;
        }

        /// <summary>
        /// Looks the npc up lazily by NpcID when no reference is held. The result is null while
        /// NpcID is 0 or the thing is gone.
        /// </summary>
        private Npc npc
        {
            get
            {
                if (_npc == null && NpcID > 0)
                    _npc = ThingMgr.Instance.FindThingByID(NpcID) as Npc;
                return _npc;
            }
        }

        /// <summary>
        /// The first behaviour of a work kind sets that kind's setting. Later ones with the same
        /// kind keep the existing value, including a disabled one.
        /// </summary>
        public void AddBehaviour(BehaviourBase behaviour)
        {
            if (_npc != null)
                NpcID = _npc.ID;
            m_lisBehaviours.Add(behaviour);
            m_bSorted = false;
            if (behaviour.WorkKind != g_emBehaviourWorkKind.None && !BehaviouSetting.ContainsKey(behaviour.WorkKind))
                BehaviouSetting[behaviour.WorkKind] = behaviour.Priority;
        }

        public void ClearBehaviour(bool clearsetting)
        {
            m_lisBehaviours.Clear();
            Inited = false;
            if (clearsetting)
            {
                BehaviouSetting.Clear();
                m_lisBan.Clear();
                VipWork = g_emBehaviourWorkKind.None;
            }
        }

        /// <summary>
        /// Banning the VIP work kind also clears VipWork. Unbanning does not restore it.
        /// </summary>
        public void ChangeBehaviourBan(g_emBehaviourWorkKind kind, bool ban)
        {
            if (ban && !m_lisBan.Contains(kind))
                m_lisBan.Add(kind);
            else if (!ban)
                m_lisBan.Remove(kind);
            if (ban && VipWork == kind)
                VipWork = g_emBehaviourWorkKind.None;
        }

        public bool CheckBehaviourBan(g_emBehaviourWorkKind kind)
        {
            return m_lisBan.Contains(kind);
        }

        /// <summary>
        /// A setting of zero or more is on, a negative one is off; kinds the npc has no behaviour for are off.
        /// </summary>
        public void ChangeBehaviourEnable(g_emBehaviourWorkKind kind, bool enable)
        {
            int v;
            // A kind with no setting cannot be enabled; it stays off.
            if (!BehaviouSetting.TryGetValue(kind, out v))
                return;
            // The value is flipped only when its state differs from the one asked for. For
            // example, 5 becomes -6, and enabling again gives -(-6) - 1 = 5; priority 0 flips to
            // -1.
            if (enable != v >= 0)
                BehaviouSetting[kind] = -v - 1;
            if (!enable && VipWork == kind)
                VipWork = g_emBehaviourWorkKind.None;
        }

        public bool CheckBehaviourEnable(g_emBehaviourWorkKind kind)
        {
            int v;
            return BehaviouSetting.TryGetValue(kind, out v) && v >= 0;
        }

        /// <summary>
        /// Returns false when the kind is already the VIP kind, or when it has no setting or is
        /// banned. Setting a kind also enables it, and None clears the VIP work.
        /// </summary>
        public bool SetVipWork(g_emBehaviourWorkKind kind)
        {
            if (kind == VipWork)
                return false;
            if (kind != g_emBehaviourWorkKind.None)
            {
                if (!BehaviouSetting.ContainsKey(kind) || CheckBehaviourBan(kind))
                    return false;
                ChangeBehaviourEnable(kind, true);
            }
            VipWork = kind;
            m_bSorted = false;
            return true;
        }

        /// <summary>
        /// A lower rank is asked first: needs, then magic, then work, then everything else.
        /// </summary>
        private static int KindRank(g_emBehaviourKind kind)
        {
            switch (kind)
            {
                case g_emBehaviourKind.Need: return 0;
                case g_emBehaviourKind.Magic: return 1;
                case g_emBehaviourKind.Work: return 2;
                default: return 3;
            }
        }

        /// <summary>
        /// A lower key is asked first. A Need with priority 3 gives 300. The VIP work with priority
        /// 2 gives 200200, while other work with priority 2 gives 210200. So VIP work comes before
        /// other work but after needs and magic.
        /// </summary>
        private int SortKey(BehaviourBase b)
        {
            int key = KindRank(b.Kind) * 100000;
            if (b.Kind == g_emBehaviourKind.Work && (VipWork == g_emBehaviourWorkKind.None || b.WorkKind != VipWork))
                key += 10000;
            return key + b.Priority * 100;
        }

        private void SortBehaviours()
        {
            if (m_bSorted) return;
            // List.Sort is not stable, so ties are broken by each behaviour's position in this
            // snapshot.
            var order = new List<BehaviourBase>(m_lisBehaviours);
            // Stable: equal keys keep the order they were added in.
            m_lisBehaviours.Sort((a, b) =>
            {
                int c = SortKey(a).CompareTo(SortKey(b));
                return c != 0 ? c : order.IndexOf(a).CompareTo(order.IndexOf(b));
            });
            m_bSorted = true;
        }

        /// <summary>
        /// Asks the behaviours in order and returns the first job offered, or null; the job is not started.
        /// </summary>
        public JobBase TryFindJob()
        {
            return FindJob(true);
        }

        /// <summary>
        /// Behaviours with no work kind are always asked. One that throws is logged and treated as
        /// offering no job, and the search goes on.
        /// </summary>
        private JobBase FindJob(bool tryfind)
        {
            if (npc == null) return null;
            SortBehaviours();
            for (int i = 0; i < m_lisBehaviours.Count; i++)
            {
                var b = m_lisBehaviours[i];
                if (b.WorkKind != g_emBehaviourWorkKind.None && (!CheckBehaviourEnable(b.WorkKind) || CheckBehaviourBan(b.WorkKind)))
                    continue;
                JobBase job = null;
                try
                {
                    job = b.Check(npc, 10000, tryfind);
                }
                catch (Exception e)
                {
                    KLog.Err(e.ToString());
                }
                if (job != null)
                {
                    // Records the behaviour's index in the sorted list and its work kind on the
                    // job.
                    job.BehavioursSort = i;
                    job.BehaviourWorkKind = b.WorkKind;
                    return job;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing while a job is running. Both CurJob and its parents must end before a new
        /// choice is made here.
        /// </summary>
        public void FindAndStartJob()
        {
            // Someone who cannot act picks nothing himself; others may still start jobs on him.
            if (CurJob != null || npc == null || !npc.CanDoAction) return;
            var job = FindJob(false);
            if (job != null)
                StartJob(job);
        }

        /// <summary>
        /// The id is stored so that Relink can find the job through JobMgr after a load.
        /// </summary>
        private void StartJob(JobBase job)
        {
            JobMgr.Instance.RegisterJob(job);
            CurJob = job;
            m_nCurJobID = job.ID;
            job.Start(npc);
        }

        /// <summary>
        /// Starts the job in place of the current one, if the current one lets itself be interrupted.
        /// </summary>
        public bool BeginJob(JobBase job)
        {
            if (job == null) return false;
            if (CurJob != null && !InterruptJob("BeginJob"))
                return false;
            StartJob(job);
            return true;
        }

        /// <summary>
        /// Ends all jobs without asking whether they can be interrupted.
        /// </summary>
        public void BeginJobImmediately(JobBase job)
        {
            if (job == null) return;
            ClearJob();
            StartJob(job);
        }

        /// <summary>
        /// Pauses the running job (or the given parent) and runs the child job; the parent goes on when it ends.
        /// </summary>
        public void BeginChildJob(JobBase job, JobBase parent = null)
        {
            if (job == null) return;
            if (parent == null)
                parent = CurJob;
            if (parent != null && CurJob == parent && !parent.IsFinished)
            {
                job.SetParentJob(parent);
                if (parent.State == g_emJobToilState.Runing)
                    parent.PauseOrContinue();
                m_lisParentJobs.Add(parent);
                m_lisParentJobIDs.Add(parent.ID);
            }
            else if (CurJob != null)
            {
                InterruptJob("ChildJob", false);
            }
            StartJob(job);
        }

        public bool CanInterruptJob()
        {
            return CurJob == null || CurJob.CanInterruptJob();
        }

        /// <summary>
        /// Matches the job def name of the running job and of every paused parent.
        /// </summary>
        public bool IsInJob(string name)
        {
            if (CurJob != null && CurJob.jobdef != null && CurJob.jobdef.Name == name)
                return true;
            foreach (var j in m_lisParentJobs)
            {
                if (j.jobdef != null && j.jobdef.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ends the running job and the jobs it paused; with check, a job that refuses interruption stays.
        /// </summary>
        public bool InterruptJob(string msg = null, bool check = true)
        {
            if (CurJob == null) return true;
            if (check && !CurJob.CanInterruptJob()) return false;
            var all = new List<JobBase>(m_lisParentJobs);
            all.Add(CurJob);
            for (int i = all.Count - 1; i >= 0; i--)
            {
                var j = all[i];
                if (j.IsFinished) continue;
                if (j.State == g_emJobToilState.Pause)
                    j.PauseOrContinue();
                j.InterruptJob(msg, false);
            }
            EndJobs();
            return true;
        }

        /// <summary>
        /// Drops every job without asking.
        /// </summary>
        public void ClearJob()
        {
            InterruptJob("ClearJob", false);
        }

        /// <summary>
        /// Removes the running job and every parent from JobMgr, then clears both parallel lists
        /// and the saved id.
        /// </summary>
        private void EndJobs()
        {
            if (CurJob != null)
                JobMgr.Instance.RemoveJob(CurJob);
            foreach (var j in m_lisParentJobs)
                JobMgr.Instance.RemoveJob(j);
            m_lisParentJobs.Clear();
            m_lisParentJobIDs.Clear();
            CurJob = null;
            m_nCurJobID = 0;
        }

        /// <summary>
        /// Relinks on a later Step when the current job is null but an id is saved and Relink could
        /// not run earlier. The fight check runs every step, even while a job is running, before
        /// the job is stepped.
        /// </summary>
        public void Step(float dt)
        {
            if (CurJob == null && m_nCurJobID > 0)
                Relink();
            // 敌人看到目标就打，战斗优先于一切行为
            if (npc != null && npc.FightBody != null && npc.CanDoAction)
            {
                Thing target = npc.FightBody.FindAttackTarget();
                if (target != null)
                    npc.FightWith(target);
            }
            if (CurJob == null) return;
            CurJob.Step(dt);
            // Loops so that a resumed parent that has already finished is popped as well. A
            // resumed parent is not stepped until the next call.
            while (CurJob != null && CurJob.IsFinished)
            {
                JobMgr.Instance.RemoveJob(CurJob);
                CurJob = null;
                m_nCurJobID = 0;
                int n = m_lisParentJobs.Count;
                if (n > 0)
                {
                    CurJob = m_lisParentJobs[n - 1];
                    m_lisParentJobs.RemoveAt(n - 1);
                    m_lisParentJobIDs.RemoveAt(n - 1);
                    m_nCurJobID = CurJob.ID;
                    if (CurJob.State == g_emJobToilState.Pause)
                        CurJob.PauseOrContinue();
                }
            }
        }

        private void Relink()
        {
            // Returns early and keeps the ids, so the next Step tries again.
            if (JobMgr.Instance == null || npc == null) return;
            CurJob = JobMgr.Instance.FindJobByID(m_nCurJobID);
            // When the running job is gone, the parent ids are dropped too, because a stack
            // without its top cannot be resumed.
            if (CurJob == null)
            {
                m_nCurJobID = 0;
                m_lisParentJobIDs.Clear();
                return;
            }
            CurJob.LoadStart(npc);
            m_lisParentJobs.Clear();
            for (int i = 0; i < m_lisParentJobIDs.Count; i++)
            {
                var j = JobMgr.Instance.FindJobByID(m_lisParentJobIDs[i]);
                if (j == null)
                {
                    // i-- keeps the index in step after the removal, so no id is skipped.
                    m_lisParentJobIDs.RemoveAt(i--);
                    continue;
                }
                j.LoadStart(npc);
                m_lisParentJobs.Add(j);
            }
        }

        /// <summary>
        /// Fills in any lists the JSON left null, then rebuilds CurJob and the stack from the saved
        /// ids.
        /// </summary>
        public void AfterLoad()
        {
            if (m_lisBan == null) m_lisBan = new List<g_emBehaviourWorkKind>();
            if (m_lisParentJobIDs == null) m_lisParentJobIDs = new List<int>();
            if (BehaviouSetting == null) BehaviouSetting = new Dictionary<g_emBehaviourWorkKind, int>();
            CurJob = null;
            if (m_nCurJobID > 0)
                Relink();
        }

        /// <summary>
        /// Ends all jobs without a check before dropping the behaviours.
        /// </summary>
        public void Destroy()
        {
            ClearJob();
            m_lisBehaviours.Clear();
        }
    }
}
