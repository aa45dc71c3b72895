/*
 * Keeps one scaled shadow object per grid key, sized to the largest footprint among all entries
 * registered at that key. AddGridShadow and RemoveGridShadow edit the per-key table of id to size
 * in m_ShadowDatas, then call UpdateShadow, which creates the prefab under the shared root on
 * first use and then resizes or hides it. The map is read from World.Instance on every access.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    public class ShadowRender
    {
        private GameObject shadowroot;
        private Map map
        {
            get
            {
                return World.Instance.map;
            }
        }
        /// <summary>
        /// Shadow objects by grid key; once created, an object stays here and is only deactivated
        /// when its key has no entries left.
        /// </summary>
        Dictionary<int, GameObject> m_mapShadowobjs= new Dictionary<int, GameObject>();
        /// <summary>
        /// Per key, the width and height requested by each id; adding the same id again overwrites
        /// its earlier size.
        /// </summary>
        Dictionary<int, Dictionary<int,Vector2>> m_ShadowDatas = new Dictionary<int, Dictionary<int, Vector2>>();
        public ShadowRender(Map m)
        {
            shadowroot = new GameObject("_shadowObjs");
        }

        public void AddGridShadow(int key,int id,float w=1,float h=2)
        {
            Dictionary<int, Vector2> objs;
            if (!m_ShadowDatas.TryGetValue(key, out objs))
            {
                objs = new Dictionary<int, Vector2>();
                m_ShadowDatas[key] = objs;
            }

            objs[id] = new Vector2(w,h);
            UpdateShadow(key);
        }

        /// <summary>
        /// Creates the object at Key2Position(key) the first time, then hides it and shows it again
        /// only if entries remain. Example: entries (1,2) and (1.5,1) give w 1.5 and h 2, so the
        /// scale is (1.5,1.5,2).
        /// </summary>
        void UpdateShadow(int key)
        {
            GameObject preobj;
            if(!m_mapShadowobjs.TryGetValue(key,out preobj))
            {
                preobj = UnityEngine.Object.Instantiate(Resources.Load("ShadowObject"), map.World.Key2Position(key), Quaternion.identity) as GameObject;
                preobj.transform.SetParent(shadowroot.transform);
                m_mapShadowobjs.Add(key, preobj);
            }


            preobj.SetActive(false); //清除影响
            Dictionary<int, Vector2> objs;

            if (!m_ShadowDatas.TryGetValue(key, out objs))
            {
                return;
            }

            //查找到最大的范围
            if (objs.Count == 0)
            {
                return;
            }

            float w = 0;
            float h = 0;
            foreach(var pair in objs)
            {
                if (pair.Value.x > w)
                    w = pair.Value.x;
                if (pair.Value.y > h)
                    h = pair.Value.y;
            }

            preobj.SetActive(true);
            preobj.transform.localScale = new Vector3(w, w, h);
        }

        public void RemoveGridShadow(int key,int id)
        {
            Dictionary<int, Vector2> objs;
            if (!m_ShadowDatas.TryGetValue(key, out objs))
            {
                return;
            }

            // Only a removal that actually happened triggers a refresh; unknown keys and ids are
            // ignored.
            if (objs.Remove(id))
                UpdateShadow(key);
        }
    }

}
