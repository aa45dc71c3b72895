/*
 * Dims the screen during a tutorial step, leaving a see-through hole over one UI object or over a
 * rectangle at a world position. LockObject or LockRect shows the window, pauses the game and
 * animates the hole into place. While an object is bound, OnUpdate keeps the hole on it once the
 * entry tween ends. Clicking the bound object hides the window, and OnHide undoes the input lock,
 * the click block, the arrow, the selection change and the pause.
 */
using FairyGUI;
using System.Collections;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_TeachMash : Window
{
    private UI_WindowTeachMask UIInfo;

    public static Wnd_TeachMash Instance
    {
        get
        {
            return UILogicMgr.GetWindow<Wnd_TeachMash>();
        }
    }

    protected override void OnInit()
    {
        UIInfo = UI_WindowTeachMask.CreateInstance();
        contentPane = UIInfo;
        this.UIInfo.opaque = false;

        this.modal = false;
        // Until a lock call resizes it, the hole covers the whole window.
        this.UIInfo.m_Hole.SetXY(0, 0);
        this.UIInfo.m_Hole.width = this.UIInfo.width;
        this.UIInfo.m_Hole.height = this.UIInfo.height;
    }
    public void LockThing(Thing t) 
    { 
    
    }
    /// <summary>
    /// Coroutine helper that locks onto obj and resumes once the window is no longer showing, such
    /// as after the player clicks obj.
    /// </summary>
    public static IEnumerator LockObjectWait(GObject obj) 
    {
        Instance.LockObject(obj);
        yield return new WaitUntil(() => { return !Instance.isShowing; });
    }
    public void LockObject(GObject obj)
    {
        ShowOrUpdate();

        // The current selection is stored so OnHide can restore it, and -1 clears it while the
        // mask is up.
        this.oldselect = UILogicMode_Select.Instance.JustThing;
        UILogicMode_Select.Instance.JustThing = -1;
        TeachExMgr.Instance.LockInput();
        // Drops the capture on a previously bound object so its clicks no longer close the mask.
        if (BindObj != null)
        {
            this.BindObj.onClick.RemoveCapture(OnClickObj);
            this.BindObj = null;
        }

        UILogicMgr.Instance.NoClick = true;
        Vector2 pos = UIInfo.GlobalToLocal(obj.LocalToGlobal(Vector2.zero));

        UIInfo.m_Hole.pivotX = obj.pivotX;
        UIInfo.m_Hole.pivotY = obj.pivotY;
        // Along each axis longer than 50, the hole is inset by 5 on both sides. A 100x40 object at
        // scale 1 gets a 90x40 hole that is shifted 5 right and 0 down.
        var scale = obj.GetGlobleScale();
        EnterT = UIInfo.m_Hole.TweenResize(new Vector2(obj.width * scale.x - (obj.width > 50f ? 10 : 0), obj.height * scale.y - (obj.height > 50f ? 10 : 0)), 0.2f);
        pos.x = pos.x + (obj.width > 50f ? 5 : 0);
        pos.y = pos.y + (obj.height > 50f ? 5 : 0);
        UIInfo.m_Hole.TweenMove(pos, 0.2f);
        this.BindObj = obj;

        // The capture handler lets OnClickObj close the mask on the same click that reaches the
        // object.
        obj.onClick.AddCapture(this.OnClickObj);
        if (this.BindObj != null)
        {
            Wnd_Arrow.Instance.ArrowUI(obj, 2);
            Window.NoMove = true;
        }
    }
    public void LockRect(Vector3 pos, float w, float h)
    {
        ShowOrUpdate();
        if (BindObj != null)
        {
            this.BindObj.onClick.RemoveCapture(OnClickObj);
            this.BindObj = null;
        }

        // The world position is turned into a screen point, then y is flipped because Unity screen
        // coordinates start at the bottom while FairyGUI's start at the top. The hole is then
        // offset by half its size so that it is centered on pos.
        Vector3 vec1 = MapCamera.Instance.MainCamera.WorldToScreenPoint(pos);
        vec1.y = Screen.height - vec1.y;
        pos = UIInfo.GlobalToLocal((Vector2)vec1);
        pos.x = pos.x - w / 2;
        pos.y = pos.y - h / 2;

        UIInfo.m_Hole.TweenMove(pos, 0.2f);
        UIInfo.m_Hole.TweenResize(new Vector2(w, h), 0.2f);
    }
    void OnClickObj(EventContext context)
    {
        UIInfo.m_Hole.SetSize(0, 0);
        Hide();
    }
    protected override void OnShowUpdate(params object[] objs)
    {
        MakeFullScreen();
        GRoot.inst.LockBringTop = true;
        if (!pause)
        {
            MainManager.Instance.Pause(true);
            pause = true;
        }
    }
    protected override void OnUpdate()
    {
        if (BindObj != null)
        {
            // Waits for the entry resize tween so per-frame placement does not fight it, then
            // repeats LockObject's sizing so the hole follows the object if it moves or scales.
            if (EnterT == null || !EnterT.IsPlaying())
            {
                Vector2 pos = UIInfo.GlobalToLocal(BindObj.LocalToGlobal(Vector2.zero));
                UIInfo.m_Hole.pivotX = BindObj.pivotX;
                UIInfo.m_Hole.pivotY = BindObj.pivotY;
                pos.x = pos.x + (BindObj.width > 50f ? 5 : 0);
                pos.y = pos.y + (BindObj.height > 50f ? 5 : 0);
                UIInfo.m_Hole.position = pos;
                var scale = BindObj.GetGlobleScale();
                UIInfo.m_Hole.SetSize(BindObj.width * scale.x - (BindObj.width > 50f ? 10 : 0), BindObj.height * scale.y - (BindObj.height > 50f ? 10 : 0));
            }
        }
        base.OnUpdate();
    }
    GTweener EnterT;
    int oldselect;
    protected override void OnHide()
    {
        UILogicMgr.Instance.NoClick = false;
        GRoot.inst.LockBringTop = false;
        UILogicMode_Select.Instance.JustThing = oldselect;
        if (TeachExMgr.Instance != null)
        {
            TeachExMgr.Instance.UnLockInput();
        }
        if (this.BindObj != null)
        {
            Wnd_Arrow.Instance.Hide();
            Window.NoMove = false;
            this.BindObj.onClick.RemoveCapture(OnClickObj);
            this.BindObj = null;
        }
        // pause is set only by OnShowUpdate, so the game is resumed only if this window paused it.
        if (pause)
        {
            MainManager.Instance.Play(0, true);
            pause = false;
        }
    }

    GObject BindObj;
    private bool pause = false;
}
