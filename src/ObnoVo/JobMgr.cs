/*
 * Loads job definitions from XML files at Init, builds jobs by definition name with increasing
 * IDs, tracks registered jobs by ID, and keeps removed jobs per definition name for reuse.
 * CreateJob takes a cached instance or makes one by reflection from the definition's DriverClass,
 * then calls JobBase.Init to reset it. Saving keeps only unfinished jobs with a worker plus the
 * next ID, and AfterLoad lets each loaded job restore its references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class JobMgr : IManagerModule
    {
        //----------------字段----------------   
        private Dictionary<string, JobDef> JobDefs = new Dictionary<string, JobDef>();
        /// <summary>
        /// Next job ID; starting at 1 keeps 0 free, which JobBase treats as no parent. Saved and
        /// restored with the jobs.
        /// </summary>
        private int sID = 1;
        private Dictionary<int, JobBase> m_mapJobs = new Dictionary<int, JobBase>();
        /// <summary>
        /// Jobs handed back by RemoveJob, keyed by definition name and reused last-in first-out.
        /// </summary>
        private Dictionary<string, List<JobBase>> m_mapJobCache = new Dictionary<string, List<JobBase>>();
        public FunDefine fundefine;

        //----------------构造函数----------------
        public JobMgr()
        {
        }

        //----------------公有属性----------------
        public static JobMgr Instance { get; private set; }

        //----------------公有函数----------------
        public JobDef GetDef(string name)
        {
            // An unknown name throws from the dictionary indexer.
            return JobDefs[name];
        }

        /// <summary>
        /// Reuses the most recently cached job of this definition before creating a new one.
        /// </summary>
        private JobBase GetJobClass(string name)
        {
            List<JobBase> lis = null;
            if (m_mapJobCache.TryGetValue(name, out lis))
            {
                if (lis.Count > 0)
                {
                    var job = lis[lis.Count - 1];
                    lis.RemoveAt(lis.Count - 1);
                    return job;
                }
            }

            var def = JobDefs[name];
            // DriverClass names a class in the ObnoVo namespace; lookup ignores case and throws
            // if the class is not found.
            Type type = Type.GetType ("ObnoVo." + def.DriverClass, true, true);
			JobBase o = (JobBase)Activator.CreateInstance (type);
			return o;
        }

        public JobBase CreateJob(string name, Command cmd = null, params object[] param)
        {
            // The definition lookup sits outside the try, so an unknown name throws. Failures
            // inside are logged and may return null or a job left uninitialised. A new ID is used
            // only when Init is reached.
            var def = JobDefs[name];
            JobBase job = null;
            try
            {
                job = GetJobClass(name);
                job.CMD = cmd;
                job.Init(def, sID++, param);
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
            }

            return job;
        }

        /// <summary>
        /// Created jobs are not tracked until registered here; a second job with an ID already
        /// present is ignored.
        /// </summary>
        public void RegisterJob(JobBase job)
        {
            if (!m_mapJobs.ContainsKey(job.ID))
            {
                m_mapJobs.Add(job.ID, job);
            }
        }

        public JobBase FindJobByID(int id)
        {
            JobBase n = null;
            m_mapJobs.TryGetValue(id, out n);
            return n;
        }

        public override void Save(SL_GAME data)
        {
            var slb = new SL_JOBS();
            data.Jobs = slb;
            slb.JobID = sID;
            foreach (var i in m_mapJobs)
            {
                // Finished jobs and jobs with no worker are left out of the save.
                if (i.Value.IsFinished || i.Value.Worker==null)
                {
                    continue;
                }

                slb.jobs.Add(i.Value);
            }
        }

        public override IEnumerator Load(SL_GAME data)
        {
            foreach (var j in data.Jobs.jobs)
            {
                // Jobs are indexed by their saved ID, replacing any entry with the same ID.
                m_mapJobs[j.ID] = j;
            }

            sID = data.Jobs.JobID;
            yield break;
        }

        public override void AfterLoad(SL_GAME data)
        {
            foreach (var i in data.Jobs.jobs)
            {
                // Runs after every manager has loaded, so workers and parent jobs can be looked up
                // by ID.
                i.AfterLoad();
            }

            base.AfterLoad(data);
        }

        /// <summary>
        /// 移除job
        /// </summary>
        /// <param name="job"></param>
        public void RemoveJob(JobBase job)
        {
            if (m_mapJobs.Remove(job.ID))
            {
                if (job.jobdef != null)
                {
                    List<JobBase> lis = null;
                    if (!m_mapJobCache.TryGetValue(job.jobdef.Name, out lis))
                    {
                        lis = new List<JobBase>();
                        m_mapJobCache[job.jobdef.Name] = lis;
                    }

                    lis.Add(job);
                }
            }

            job = null;
        }

        /// <summary>
        /// Sets the singleton, then reads every XML file under Settings/JobDef and its subfolders,
        /// skipping empty files. A duplicate definition name throws from Dictionary.Add.
        /// </summary>
        public override void Init()
        {
            Instance = this;

            fundefine =new FunDefine();
            fundefine.Init();
            
            KLog.Log(KLogLevel.KLogLevel_Info, "Load JobDef");

            foreach (var i in Directory.GetFiles(GFileUtil.LocateFile("Settings/JobDef"), "*.xml",
                SearchOption.AllDirectories))
            {
                string xmlcontent = GFileUtil.ReadTXT(i.Replace("\\", "/"), true);
                if (xmlcontent.Length == 0)
                {
                    continue;
                }

                XmlSerializer xml = new XmlSerializer(typeof(JobDefs));
                JobDefs fileXml = (JobDefs) xml.Deserialize(new StringReader(xmlcontent));
                foreach (var def in fileXml.Defs)
                {
                    JobDefs.Add(def.Name, def);
                }
            }

            // Applies language data to the loaded definitions after all files are read.
            ModsMgr.Instance.DoXmlDefsLanguage("Settings/JobDef", this.JobDefs);
            KLog.Log(KLogLevel.KLogLevel_Info, "Load JobDef Count:" + JobDefs.Count);
        }

        public override void Destroy()
        {
            Instance = null;
        }
    }
}
