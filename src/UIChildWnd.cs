/*
 * A named sub-panel inside a window that receives UI events and looks up descendant nodes by name
 * path relative to itself. Every event handler is an empty virtual except pointer click. That one
 * forwards the sender's full name path together with the length of this node's own path, so
 * overrides can index the names below it. IsNameEqual, Get and GetGameObject work in the same
 * relative terms.
 */
using UnityEngine;

using UnityEngine.EventSystems;


public class UIChildWnd : UINameSpliteNode, IUIEventReceiver
{
    public virtual void OnPointerEnter(BaseEventSender cSender, PointerEventData eventData) { }
    public virtual void OnPointerExit(BaseEventSender cSender, PointerEventData eventData) { }
    public virtual void OnPointerDown(BaseEventSender cSender, PointerEventData eventData) { }
    public virtual void OnPointerUp(BaseEventSender cSender, PointerEventData eventData) { }
    public virtual void OnPointerClick(BaseEventSender cSender, PointerEventData eventData)
    {
        // Paths start below the window. If this node's path is [Bag] and the clicked node's is
        // [Bag, Btn], the override gets that array and 1, so names[1] is Btn.
        OnPointerClick(cSender.NameNode.GetName(), GetName().Length);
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
    public virtual void OnMove(BaseEventSender cSender, AxisEventData eventData) {}
    public virtual void OnSubmit(BaseEventSender cSender, BaseEventData eventData) {}
    public virtual void OnCancel(BaseEventSender cSender, BaseEventData eventData) {}
    public virtual void OnPointerClick(string[] names, int nFirstChildNameIdx) { }


    public T Get<T>(params string[] aNames) where T : Component
    {
        // An empty path returns null, because UINameSpliteNode.Get reads aNames[0].
        if (aNames.Length == 0) return null;
        return base.Get<T>(aNames, 0);
    }
    public bool IsNameEqual(string[] aNames, params string[] checknames)
    {
        int nOffset = GetName().Length;
        if (checknames == null || aNames == null)
            return false;
        // Only the part of aNames after this node's own path is compared, and its length must
        // match exactly. With path [Bag], aNames [Bag, Btn] matches checknames [Btn], but [Bag,
        // Grid, Btn] does not.
        if (checknames.Length + nOffset != aNames.Length)
            return false;
        for (int i = 0; i < checknames.Length; ++i)
        {
            if (checknames[i] != aNames[i + nOffset])
                return false;
        }
        return true;
    }
    public GameObject GetGameObject(params string[] aNames)
    {
        if (aNames.Length == 0) return null;
        return base.GetGameObject(aNames, 0);
    }
}
