/*
 * Main menu window; its OnOpen and OnSelect overrides do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using ObnoVo;


public class UI_MainMenu:UIWnd
{

    public override void OnOpen(params object[] aObjs)
    {
    }

    public override void OnSelect(BaseEventSender cSender, BaseEventData eventData)
    {
    }
   
}
