/*
 * Each method gets the sender that caught the event along with the event system's own data, so one
 * receiver can serve many senders. Pointer and drag methods take PointerEventData, OnMove takes
 * AxisEventData, and the selection, submit and cancel methods take BaseEventData.
 */
using UnityEngine.EventSystems;

/// <summary>
/// Gets the pointer and navigation events that the event senders below it pass on.
/// </summary>
public interface IUIEventReceiver
{
    void OnPointerEnter(BaseEventSender cSender, PointerEventData eventData);
    void OnPointerExit(BaseEventSender cSender, PointerEventData eventData);
    void OnPointerDown(BaseEventSender cSender, PointerEventData eventData);
    void OnPointerUp(BaseEventSender cSender, PointerEventData eventData);
    void OnPointerClick(BaseEventSender cSender, PointerEventData eventData);
    void OnBeginDrag(BaseEventSender cSender, PointerEventData eventData);
    void OnInitializePotentialDrag(BaseEventSender cSender, PointerEventData eventData);
    void OnDrag(BaseEventSender cSender, PointerEventData eventData);
    void OnEndDrag(BaseEventSender cSender, PointerEventData eventData);
    void OnDrop(BaseEventSender cSender, PointerEventData eventData);
    void OnScroll(BaseEventSender cSender, PointerEventData eventData);
    void OnUpdateSelected(BaseEventSender cSender, BaseEventData eventData);
    void OnSelect(BaseEventSender cSender, BaseEventData eventData);
    void OnDeselect(BaseEventSender cSender, BaseEventData eventData);
    void OnMove(BaseEventSender cSender, AxisEventData eventData);
    void OnSubmit(BaseEventSender cSender, BaseEventData eventData);
    void OnCancel(BaseEventSender cSender, BaseEventData eventData);
}
