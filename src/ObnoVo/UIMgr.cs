/*
 * Opens and closes named UI windows in request order. An open request gets a unique name (window
 * ID plus an optional key) and a layer from UiSetting, then joins a FIFO queue. Its prefab is
 * instantiated through UILoader, and the window's Awake then calls OnUILoadFinish. A loaded window
 * whose ID matches the queue head is opened; any other is hidden and parked until its request
 * reaches the head. Opened windows are recorded in UIData by name and by layer, and a layer's
 * sorting orders are reassigned on each add. Closing drops the record and hands the window to
 * UICacher, which destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    public class UIMgr
    {
        /// <summary>
        /// A pending open request: the unique name keying the queue, the window ID selecting prefab
        /// and settings, the layer, and the arguments later passed to CanOpen and OnOpen.
        /// </summary>
        private class UILoadState
        {
            public int eOpenLayer;
            public string eWndID;
            public string szName;
            public object[] aObjs;
        }

        /// <summary>
        /// Record of an opened window, held both in the name dictionary and in its layer's list.
        /// </summary>
        private class UIWndState
        {
            public string szName;
            public int eLayer;        
            public string eWndID;
            public UIWnd cWnd;
        }

        /// <summary>
        /// All open windows sharing one layer number, kept in the order they were added.
        /// </summary>
        private class UILayerState
        {
            public int nLayer;
            public List<UIWndState> lstWnd;

            //默认层号为1000，每次重新刷新当前层的所有的排序号
            public void RefreshWndSortingOrder()
            {
                // Example: layer 2 starts at 2000, and each SetDepth returns one above that
                // window's highest canvas order. If the first window's canvases end at 2003, the
                // next window starts at 2004.
                int nMaxDepth = nLayer * 1000;
                for (int i = 0; i < lstWnd.Count; ++i)
                {
                    nMaxDepth = lstWnd[i].cWnd.SetDepth(nMaxDepth);
                }
            }
        }

        private class UIData
        {
            /// <summary>
            /// Layers sorted by ascending number; m_dictLayer indexes the same objects by number,
            /// and layers are never removed.
            /// </summary>
            List<UILayerState> m_lstLayer = new List<UILayerState>();
            Dictionary<int, UILayerState> m_dictLayer = new Dictionary<int, UILayerState>();
            /// <summary>
            /// Opened windows keyed by unique name; a name is present here only while its window is
            /// open.
            /// </summary>
            Dictionary<string, UIWndState> m_dictWndState = new Dictionary<string, UIWndState>();

            private UILayerState GetLayer(int eOpenLayer)
            {
                UILayerState cLayer = null;
                if (!m_dictLayer.ContainsKey(eOpenLayer))
                {
                    cLayer = _AddNewLayer(eOpenLayer);
                }
                else
                {
                    cLayer = m_dictLayer[eOpenLayer];
                }
                return cLayer;
            }

            private UILayerState _AddNewLayer(int eLayer)
            {
                UILayerState cLayer = new UILayerState() { lstWnd = new List<UIWndState>(), nLayer = eLayer };
                m_dictLayer[eLayer] = cLayer;
                // Inserts before the first larger layer number so the list stays sorted. For
                // example, adding 3 to [1, 5] gives [1, 3, 5], and a number larger than all goes
                // last.
                int insertIdx = m_lstLayer.Count;
                for (int i = 0; i < m_lstLayer.Count; ++i)
                {
                    if (m_lstLayer[i].nLayer > eLayer)
                    {
                        insertIdx = i;
                        break;
                    }
                }
                m_lstLayer.Insert(insertIdx, cLayer);
                return cLayer;
            }

            private UIWndState CreateWndState(UILoadState cLoadState, UIWnd cWnd)
            {
                UIWndState cWndState = new UIWndState();
                cWndState.cWnd = cWnd;
                cWndState.eWndID = cLoadState.eWndID;
                cWndState.szName = cLoadState.szName;
                cWndState.eLayer = cLoadState.eOpenLayer;
                return cWndState;
            }

            public UIWndState GetUI(string szName)
            {
                if (m_dictWndState.ContainsKey(szName))
                {
                    return m_dictWndState[szName];
                }
                return null;
            }

            public void DestroyUI(UIWndState cWndState)
            {
                if (cWndState == null)
                    return;
                // The layer always exists here, because AddUI created it through GetLayer. The
                // remaining windows keep their current sorting orders until the next AddUI to this
                // layer.
                UILayerState cLayer = m_dictLayer[cWndState.eLayer];
                cLayer.lstWnd.Remove(cWndState);
                m_dictWndState.Remove(cWndState.szName);
            }

            public void AddUI(UILoadState cLoadState, UIWnd cWnd)
            {
                // A name may be opened only once; OpenDynmicWnd closes an open window of the same
                // name before requesting it again.
                GException.G_Assert(GetUI(cLoadState.szName) == null, null);
                UIWndState cWndState = CreateWndState(cLoadState, cWnd);
                m_dictWndState[cWndState.szName] = cWndState;
                UILayerState cLayer = GetLayer(cWndState.eLayer);
                cLayer.lstWnd.Add(cWndState);
                // The new window is last in the list, so renumbering the whole layer places it
                // above every earlier window.
                cLayer.RefreshWndSortingOrder();
            }
        }

        private class UICacher
        {
            /// <summary>
            /// Destroys the window's GameObject immediately; nothing is kept for reuse.
            /// </summary>
            public void CacheUI(UIWnd cWnd)
            {
                if (cWnd != null && cWnd.gameObject != null)
                {
                    UnityEngine.Object.DestroyImmediate(cWnd.gameObject);
                }
            }

            /// <summary>
            /// Always returns null, so LoadUI always takes the resource-loading branch.
            /// </summary>
            public UIWnd GetUI(string eWndID)
            {
                return null;
            }
        }

        /// <summary>
        /// Names of pending requests, oldest first; only the head request can be opened.
        /// </summary>
        private static List<string> m_lstUILoadQueue = new List<string>();
        /// <summary>
        /// Pending request per name; every name in the queue has an entry here, and both are
        /// updated together.
        /// </summary>
        private static Dictionary<string, UILoadState> m_dictLoadState = new Dictionary<string, UILoadState>();
        /// <summary>
        /// Loaded windows waiting for their request to reach the queue head, parked inactive and
        /// grouped by window ID.
        /// </summary>
        private static Dictionary<string, List<UIWnd>> m_dictLoadUI = new Dictionary<string, List<UIWnd>>();


        private static UIData m_cUIData = new UIData();

        private static UICacher m_cUICacher = new UICacher();

        private static void LoadUI(UILoadState cLoadState)
        {
            string szName = cLoadState.szName;

            // A repeated request for a name already pending replaces its arguments and moves its
            // queue slot to the end, without reloading. The resource already requested still
            // arrives and is parked until the name reaches the head of the queue.
            if (m_dictLoadState.ContainsKey(szName))
            {
                m_lstUILoadQueue.Remove(szName);
                m_lstUILoadQueue.Add(szName);
                m_dictLoadState[szName] = cLoadState;
            }
            else
            {
                // The request is queued before the prefab is instantiated. Unity runs Awake during
                // Instantiate for an active prefab, so OnUILoadFinish may run before LoadUI
                // returns and must find the request already in the queue.
                m_dictLoadState[szName] = cLoadState;
                m_lstUILoadQueue.Add(szName);
                UIWnd cWnd = m_cUICacher.GetUI(cLoadState.eWndID); //从缓存中取
                if (cWnd != null)
                {
                    OnUILoadFinish(cWnd);
                }
                else
                {
                    WndSetting setting = UiSetting.GetWndSetting(cLoadState.eWndID);
                    UILoader.LoadUiRes(setting.szRes);
                }
            }
        }

        private static UILoadState GetFirstLoadState()
        {
            if (m_lstUILoadQueue.Count <= 0)
                return null;
            // Relies on the queue and the dictionary holding the same names.
            return m_dictLoadState[m_lstUILoadQueue[0]];
        }

        private static bool IsWaitForOpenWndID(string eWndID)
        {
            UILoadState cState = GetFirstLoadState();
            // Matches by window ID, not by name, so a loaded window can satisfy any request for
            // its ID, dynamic keys included.
            return cState != null && cState.eWndID == eWndID;
        }

        private static void RemoveFirstLoadState()
        {
            if (m_lstUILoadQueue.Count > 0)
            {
                string szName = m_lstUILoadQueue[0];
                m_lstUILoadQueue.RemoveAt(0);
                m_dictLoadState.Remove(szName);
            }
        }

        private static void TryCreateFirstLoadWnd()
        {
            // Opens heads one after another while a parked window exists for each head's ID. It
            // stops at the first head whose window has not arrived, which keeps the open order.
            UILoadState cLoadState = GetFirstLoadState();
            if(cLoadState == null)
            {
                return;
            }
            if (m_dictLoadUI.ContainsKey(cLoadState.eWndID))
            {
                List<UIWnd> lstUIWnd = m_dictLoadUI[cLoadState.eWndID];
                // Takes the most recently parked instance for this ID.
                UIWnd cWnd = lstUIWnd[lstUIWnd.Count - 1];
                lstUIWnd.RemoveAt(lstUIWnd.Count - 1);
                if (lstUIWnd.Count == 0)
                {
                    m_dictLoadUI.Remove(cLoadState.eWndID);
                }
                // The head is removed before opening so the recursive call looks at the next
                // request.
                RemoveFirstLoadState();
                cWnd.gameObject.SetActive(true);
                CreateWndState(cWnd, cLoadState);
                TryCreateFirstLoadWnd();
            }
        }

        private static void CreateWndState(UIWnd cWnd, UILoadState cLoadState)
        {
            // If CanOpen refuses, the window is destroyed; its request was already dequeued, so it
            // is simply dropped.
            if (cWnd.CanOpen(cLoadState.aObjs))
            {
                m_cUIData.AddUI(cLoadState, cWnd);
                // Renames the GameObject to the unique name, which may include the dynamic key.
                cWnd.name = cLoadState.szName;
                cWnd.OnOpen(cLoadState.aObjs);
            }
            else
            {
                m_cUICacher.CacheUI(cWnd);
            }
        }

        //加载完成回调
        public static void OnUILoadFinish(UIWnd cWnd)
        {
            string eWndID = cWnd.eWndID; ;

            if (IsWaitForOpenWndID(eWndID))
            {
                UILoadState cState = GetFirstLoadState();
                RemoveFirstLoadState();
                CreateWndState(cWnd, cState);
                TryCreateFirstLoadWnd();
            }
            else
            {
                // A window that arrives out of order is parked. For example, if B loads while A is
                // still the head, B is hidden; when A opens, TryCreateFirstLoadWnd opens B next.
                cWnd.gameObject.SetActive(false);
                if (m_dictLoadUI.ContainsKey(eWndID))
                {
                    m_dictLoadUI[eWndID].Add(cWnd);
                }
                else
                {
                    m_dictLoadUI[eWndID] = new List<UIWnd> { cWnd };
                }
            }
        }

        private static string CreateWndName(string eWndID, string szDynmicKey)
        {
            if (!string.IsNullOrEmpty(szDynmicKey))
            {
                // ID Bag with key 3 gives Bag-3. A null or empty key gives just the ID, so OpenUI
                // and OpenDynmicWnd without a key share one name.
                return string.Format("{0}-{1}", eWndID, szDynmicKey);
            }
            return eWndID;
        }
       
        public static void OpenDynmicWnd(string eWndID, string szDynmicKey, params object[] aObjs)
        {
            string szName = CreateWndName(eWndID, szDynmicKey);
            // Only an open window is closed here; a request that is still pending is replaced
            // inside LoadUI instead.
            if (m_cUIData.GetUI(szName) != null)
            {
                CloseUI(eWndID, szDynmicKey);
            }
            WndSetting cSetting = UiSetting.GetWndSetting(eWndID);
            UILoadState cState = new UILoadState()
            {
                szName = szName, eWndID = eWndID, aObjs = aObjs, eOpenLayer = cSetting.eLayer 
            };
            LoadUI(cState);
        }

        public static void OpenUI(string eWndID, params object[] aObjs)
        {
            OpenDynmicWnd(eWndID, null, aObjs);
        }

        public static void CloseUI(string eWndID, string szDynmicKey = null)
        {
            string szName = CreateWndName(eWndID, szDynmicKey);
            UIWndState state = m_cUIData.GetUI(szName);
            if (state == null)
                return;
            // OnClose runs while the window is still registered and alive; it is then unregistered
            // and destroyed.
            state.cWnd.OnClose();
            m_cUIData.DestroyUI(state);
            m_cUICacher.CacheUI(state.cWnd);
        }
    }
}
