/*
 * Instantiates a UI prefab loaded from Resources by path. On the first call it also makes sure an
 * EventSystem exists and persists across scenes, creating one with a StandaloneInputModule when
 * none is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;


namespace ObnoVo
{
    public class UILoader
    {       
        /// <summary>
        /// Cleared after the first call, so later calls skip the EventSystem lookup.
        /// </summary>
        private static bool firstLoad = true;
        public static void LoadUiRes(string szRes)
        {
            if(firstLoad)
            {
                var cEventSystem = UnityEngine.Object.FindObjectOfType<EventSystem>();
                if (cEventSystem == null)
                {
                    UnityEngine.Object.DontDestroyOnLoad(new GameObject("EventSystem", new Type[] { typeof(EventSystem), typeof(StandaloneInputModule) }));
                }
                else
                {
                    UnityEngine.Object.DontDestroyOnLoad(cEventSystem.gameObject);
                }
                firstLoad = false;
            }
            GameObject.Instantiate(Resources.Load<GameObject>(szRes));
        }


    }
}
