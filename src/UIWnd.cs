/*
 * Base component for a top-level UI window. In Awake it persists across scenes, binds events and
 * name nodes in its hierarchy, and reports itself to UIMgr.OnUILoadFinish, which opens it or parks
 * it. UIMgr then calls CanOpen, OnOpen and OnClose and assigns canvas depths through SetDepth. The
 * window is the root name scope: direct name nodes register in m_dictNameNode, and Get and
 * GetGameObject resolve name paths from there. Every event handler is an empty virtual except
 * pointer click, which forwards the sender's name path.
 */
using UnityEngine;

using UnityEngine.EventSystems;
using System.Collections.Generic;


public class UIWnd : UIComponent,IUIEventReceiver, INameSpliteNode
{
    /// <summary>
    /// UIMgr matches loaded windows to queued requests by this value, and UiSetting looks up the
    /// prefab and layer by it.
    /// </summary>
    public string eWndID;

	/// <summary>
	/// Base depth from the previous SetDepth; canvases are shifted by the change from it.
	/// </summary>
	int nLastDepth;
    /// <summary>
    /// Highest sorting order after the last shift; -1 forces the first call to apply.
    /// </summary>
    int nMaxDepth = -1;
	/// <summary>
	/// Shared scratch list, cleared before each canvas lookup.
	/// </summary>
	static List<Canvas> m_lstCanvas = new List<Canvas>();
    static List<UINameNode> m_lstNameNode = new List<UINameNode>();

	public void Awake()
	{
		DontDestroyOnLoad(gameObject);
		BaseEventCreater.CreateAll(gameObject);
        UINameNode.SetAllNameNode(gameObject);
        // Reporting comes last, so name lookups already work when UIMgr calls OnOpen.
        ObnoVo.UIMgr.OnUILoadFinish(this);
	}

	public int SetDepth( int nDepth )
	{
		// Canvases are shifted by the change in base depth, so their relative orders are kept.
		// Example: nLastDepth starts at 0, and a first call with 2000 on canvases ordered 0 and 2
		// makes them 2000 and 2002 and returns 2003. Calling again with 2000 skips the work and
		// returns 2003.
		int dif = nDepth - nLastDepth;
		nLastDepth = nDepth;
		if(dif != 0 || nMaxDepth < 0)
		{
			nMaxDepth = nDepth;
			m_lstCanvas.Clear();
			GetComponentsInChildren<Canvas>(true, m_lstCanvas);
			for(int i = 0;i<m_lstCanvas.Count;++i)
			{
				Canvas cCanvas = m_lstCanvas[i];
				// Override-sorting canvases keep their order and do not count toward the returned
				// depth.
				if(cCanvas.overrideSorting)
					continue;
				int nSortingOrder = cCanvas.sortingOrder + dif;
				nMaxDepth = Mathf.Max(nMaxDepth, nSortingOrder);
				cCanvas.sortingOrder = nSortingOrder;
			}
		}

		return nMaxDepth+1;
	}

	//子类主要重载的
	public virtual bool CanOpen(params object[] aObjs) { return true; }
	public virtual void OnOpen(params object[] aObjs) { }
    public virtual void OnClose() { }
	public virtual void OnPointerEnter(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnPointerExit(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnPointerDown(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnPointerUp(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnPointerClick(BaseEventSender cSender, PointerEventData eventData)
	{
		OnPointerClick(cSender.NameNode.GetName());
	}
	public virtual void OnBeginDrag(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnInitializePotentialDrag(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnDrag(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnEndDrag(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnDrop(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnScroll(BaseEventSender cSender, PointerEventData eventData) { }
	public virtual void OnUpdateSelected(BaseEventSender cSender, BaseEventData eventData) { }
	public virtual void OnSelect(BaseEventSender cSender, BaseEventData eventData) { }
	public virtual void OnDeselect(BaseEventSender cSender, BaseEventData eventData) { }
	public virtual void OnMove(BaseEventSender cSender, AxisEventData eventData) { }
	public virtual void OnSubmit(BaseEventSender cSender, BaseEventData eventData) { }
	public virtual void OnCancel(BaseEventSender cSender, BaseEventData eventData) { }
	public virtual void OnPointerClick(string[] names) { }

    //ui更新接口
    public virtual void OnUpdate(float dt)
    {

    }

    public void AddChild(UINameNode nameNode)
    {
        //子类
        if (nameNode != null)
        {
            // Name nodes whose nearest INameSpliteNode is this window land here; a second child
            // with the same name replaces the first.
            m_dictNameNode[nameNode.name] = nameNode;
        }
    }

    public void RemoveChild(UINameNode nameNode)
    {
        //子类
        if (nameNode != null)
        {
            m_dictNameNode.Remove(nameNode.name);
        }
    }

    private Dictionary<string, UINameNode> m_dictNameNode = new Dictionary<string, UINameNode>();
   
    public T Get<T>(params string[] aNames) where T : Component
    {
        T nameObj = null;
        // A null or empty path returns null.
        if (aNames == null || aNames.Length == 0)
        {
        }
        else
        {
            string szCur = aNames[0];
            if (m_dictNameNode.ContainsKey(szCur))
            {
                UINameNode cObj = m_dictNameNode[szCur];
                // One name returns a direct child's component. Longer paths continue only through
                // a UINameSpliteNode; otherwise the result is null.
                if (aNames.Length == 1)
                {
                    nameObj = cObj.GetComponent<T>();
                }
                else if (cObj is UINameSpliteNode)
                {
                    nameObj = (cObj as UINameSpliteNode).Get<T>(aNames, 1);
                }
            }
        }
        return nameObj;
    }

    public bool IsNameEqual(string[] aNames, params string[] checknames)
    {
        if (checknames == null || aNames == null)
            return false;
        // Compares the whole path from the window, so a path from OnPointerClick(string[]) such as
        // [Bag, Btn] matches checknames Bag and Btn.
        if (checknames.Length != aNames.Length)
            return false;
        for (int i = 0; i < checknames.Length; ++i)
        {
            if (checknames[i] != aNames[i])
                return false;
        }
        return true;
    }

    public GameObject GetGameObject(params string[] aNames)
    {
        GameObject nameObj = null;
        if (aNames == null || aNames.Length == 0)
        {
        }
        else
        {
            string szCur = aNames[0];
            if (m_dictNameNode.ContainsKey(szCur))
            {
                UINameNode cObj = m_dictNameNode[szCur];
                if (aNames.Length == 1)
                {
                    // A one-name path returns the direct child's GameObject; longer paths need a
                    // UINameSpliteNode, as in Get.
                    nameObj = cObj.gameObject;
                }
                else if (cObj is UINameSpliteNode)
                {
                    nameObj = (cObj as UINameSpliteNode).GetGameObject(aNames, 1);
                }
            }
        }
        return nameObj;
    }
}
