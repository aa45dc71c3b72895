/*
 * Keeps an npc's known entertainment ids and a tiredness value per string key, then chooses the
 * least tired known entertainment and builds its job. Step lowers every tiredness value over time,
 * and the save methods copy the tiredness map.
 */
using System.Collections.Generic;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 人物的娱乐：会的娱乐项目与各项的厌倦度(0-1，随时间慢慢恢复)
    /// </summary>
    public class NpcFun
    {
        private Npc me;
        private List<int> m_lisFuns = new List<int>();
        /// <summary>
        /// Keys read by GetFun have the form "Fun" + id; a missing key reads as 0.
        /// </summary>
        private Dictionary<string, float> m_mapTired = new Dictionary<string, float>();

        public NpcFun(Npc npc)
        {
            me = npc;
        }

        public void AddFun(int id)
        {
            if (!m_lisFuns.Contains(id))
                m_lisFuns.Add(id);
        }

        public FunBase GetFunBase(int id)
        {
            FunBase fun;
            FunDefine.Instance.FunDefs.TryGetValue(id, out fun);
            return fun;
        }

        public float GetTired(string key)
        {
            float v;
            m_mapTired.TryGetValue(key, out v);
            return v;
        }

        /// <summary>
        /// 加厌倦度，max小于等于0时上限为1
        /// </summary>
        public void AddTired(string key, float v, float max = -1f)
        {
            // With the default cap, 0.8 plus 0.5 stores 1, and 0.3 minus 0.5 stores 0.
            float cap = max > 0 ? max : 1f;
            m_mapTired[key] = Mathf.Clamp(GetTired(key) + v, 0, cap);
        }

        /// <summary>
        /// 选最不厌倦的娱乐并建出它的工作；force为true时厌倦了也去
        /// </summary>
        public JobBase GetFun(out FunBase fun, bool force)
        {
            fun = null;
            List<FunBase> funs = new List<FunBase>();
            foreach (int id in m_lisFuns)
            {
                FunBase f = GetFunBase(id);
                // Undefined ids, entries without a job name and JobPlayWithBuilding entries are
                // never offered.
                if (f == null || string.IsNullOrEmpty(f.JobName) || f.JobName == "JobPlayWithBuilding")
                    continue;
                if (!force && GetTired("Fun" + f.ID) >= 1f)
                    continue;
                funs.Add(f);
            }
            // The least tired entry comes first. The first entry whose job is created wins, so a
            // failed creation falls through to the next.
            funs.Sort((a, b) => GetTired("Fun" + a.ID).CompareTo(GetTired("Fun" + b.ID)));
            foreach (FunBase f in funs)
            {
                JobBase job;
                if (f.JobName == "JobLookAtSky")
                {
                    // A LookType of 0 takes the sky type from the current weather.
                    g_emFunLookSkyType type = f.LookType != 0 ? f.LookType : me.world.Weather.GetFunLookSkyType();
                    JobLookAtSky look = JobMgr.Instance.CreateJob(f.JobName, null, type) as JobLookAtSky;
                    if (look != null)
                        look.FunID = f.ID;
                    job = look;
                }
                else
                {
                    job = JobMgr.Instance.CreateJob(f.JobName, null);
                }
                if (job != null)
                {
                    fun = f;
                    return job;
                }
            }
            return null;
        }

        public void Step(float dt)
        {
            if (m_mapTired.Count == 0)
                return;
            // Values are changed through a copied key list, because writing to a Dictionary while
            // enumerating its keys invalidates the enumerator.
            List<string> keys = new List<string>(m_mapTired.Keys);
            foreach (string k in keys)
            {
                // For example, tiredness 1 falls to 0 after 2000 seconds of dt.
                m_mapTired[k] = Mathf.Max(0, m_mapTired[k] - dt * 0.0005f);
            }
        }

        public void GetSaveData(SL_Npc data)
        {
            data.Fun = new Dictionary<string, float>(m_mapTired);
        }

        public void AfterLoad(SL_Npc data)
        {
            if (data.Fun != null)
                m_mapTired = new Dictionary<string, float>(data.Fun);
        }
    }
}
