/*
 * Forwards nine pointer and drag events to a receiver found on this object or above it, passing
 * itself so the receiver can tell its senders apart. The receiver is looked up on the first event
 * and kept, and each handler does nothing while none is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Sits on a UI object and passes the events the event system gives it on to the nearest
/// IUIEventReceiver above, with itself as the sender.
/// </summary>
public class BaseEventSender : UIComponent
{
    private IUIEventReceiver m_Receiver;

    public UINameNode NameNode
    {
        // Looked up on every access, and null when the object has no such node.
        get { return GetComponent<UINameNode>(); }
    }

    private IUIEventReceiver Receiver
    {
        get
        {
            // A lookup that finds nothing is not kept, so it is tried again at the next event;
            // once found, the receiver is never looked up again.
            if (m_Receiver == null)
            {
                m_Receiver = GetComponentInParent(typeof(IUIEventReceiver)) as IUIEventReceiver;
            }
            return m_Receiver;
        }
    }

    public void OnPointerEnter(PointerEventData eventData) { if (Receiver != null) Receiver.OnPointerEnter(this, eventData); }
    public void OnPointerExit(PointerEventData eventData) { if (Receiver != null) Receiver.OnPointerExit(this, eventData); }
    public void OnPointerDown(PointerEventData eventData) { if (Receiver != null) Receiver.OnPointerDown(this, eventData); }
    public void OnPointerUp(PointerEventData eventData) { if (Receiver != null) Receiver.OnPointerUp(this, eventData); }
    public void OnPointerClick(PointerEventData eventData) { if (Receiver != null) Receiver.OnPointerClick(this, eventData); }
    public void OnBeginDrag(PointerEventData eventData) { if (Receiver != null) Receiver.OnBeginDrag(this, eventData); }
    public void OnDrag(PointerEventData eventData) { if (Receiver != null) Receiver.OnDrag(this, eventData); }
    public void OnEndDrag(PointerEventData eventData) { if (Receiver != null) Receiver.OnEndDrag(this, eventData); }
    public void OnScroll(PointerEventData eventData) { if (Receiver != null) Receiver.OnScroll(this, eventData); }
}
