/*
 * Forwards pointer input on the world map's Panel to UILogicMgr, along with the mouse's world
 * position and grid key. Update recomputes those two values by casting the mouse ray onto the
 * plane of the first tilemap, then drives UILogicMgr's update, so the event handlers use the
 * values from the latest Update.
 */
using UnityEngine;
using ObnoVo;
using FairyGUI;
using UnityEngine.EventSystems;
using DG.Tweening;
using CreativeSpore.SuperTilemapEditor;

public class UI_WorldLayer : UIWnd
{
    public static UI_WorldLayer Instance { get; private set; }
    public Vector3 MousePostion { get; private set; }
    public int MouseGridKey { get; private set; }

    Camera mcamera;
    public UI_WorldLayer()
    {
    }

    public override void OnOpen(params object[] aObjs)
    {
        Instance = this;
        base.OnOpen(aObjs);
    }

    public override void OnPointerClick(BaseEventSender cSender, PointerEventData eventData)
    {
        // A click counts only with no active IMGUI control, the pointer off FairyGUI elements and
        // no popup or modal window; the button index follows PointerEventData.InputButton, where
        // left is 0, right 1 and middle 2.
        if (GUIUtility.hotControl == 0 && cSender.name == "Panel" && !Stage.isTouchOnUI && !GRoot.inst.hasAnyPopup && !GRoot.inst.hasModalWindow)
        {
            UILogicMgr.Instance.OnMapClick(MousePostion, MouseGridKey, (int)eventData.button);
        }
    }

    public override void OnBeginDrag(BaseEventSender cSender, PointerEventData eventData)
    {
        if (cSender.name == "Panel" && !Stage.isTouchOnUI && !GRoot.inst.hasAnyPopup && !GRoot.inst.hasModalWindow)
        {
            UILogicMgr.Instance.OnMapDragBegin(MousePostion, MouseGridKey, (int)eventData.button);
        }
    }

    public override void OnEndDrag(BaseEventSender cSender, PointerEventData eventData)
    {
        // Unlike drag begin, drag and drag end skip the isTouchOnUI check, so a drag begun on the
        // map keeps reporting while the pointer crosses UI.
        if (cSender.name == "Panel" && !GRoot.inst.hasAnyPopup && !GRoot.inst.hasModalWindow)
        {
            UILogicMgr.Instance.OnMapDragEnd(MousePostion, MouseGridKey, (int)eventData.button);
        }
    }

    public override void OnDrag(BaseEventSender cSender, PointerEventData eventData)
    {
        if (cSender.name == "Panel" && !GRoot.inst.hasAnyPopup && !GRoot.inst.hasModalWindow)
        {
            UILogicMgr.Instance.OnMapDraging(MousePostion, MouseGridKey, (int)eventData.button);
        }
    }

    public override void OnMove(BaseEventSender cSender, AxisEventData eventData)
    {
        base.OnMove(cSender, eventData);
    }

    public override void OnScroll(BaseEventSender cSender, PointerEventData eventData)
    {
        if (!Stage.isTouchOnUI)
        {
            UILogicMgr.Instance.OnScroll(eventData.scrollDelta);
        }
    }

    void Update()
    {
        // While Paint is set, the mouse position is not updated and UILogicMgr gets no update.
        if (GameMain.Instance.Paint)
        {
            return;
        }

        if (mcamera == null) mcamera = Camera.main;
        var map = MapRender.Instance.Tilemaps.Tilemaps[0];
        var plane = new Plane(map.transform.forward, map.transform.position);
        float h;
        var k = mcamera.ScreenPointToRay(Input.mousePosition);
        // If the ray misses the map plane, MousePostion and MouseGridKey keep their previous
        // values.
        if(plane.Raycast(k,out h))
        {
            MousePostion = k.GetPoint(h);
            Vector2 mpos = map.transform.InverseTransformPoint(MousePostion);
            var gridx = BrushUtil.GetGridX(mpos, map.CellSize);
            var gridy = BrushUtil.GetGridY(mpos, map.CellSize);
            MouseGridKey = GridMgr.Inst.P2Key(gridx, gridy);
        }

        UILogicMgr.Instance.OnUpdate(Time.deltaTime);
    }
}
