/*
 * Shows a text tip that follows the pointer. Show opens the shared window if needed and sets the
 * text, and OnUpdate moves it each frame to the popup position that GRoot computes for its
 * content.
 */
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_TipMouse : Window
{
    private UI_Tip_Mouse UIInfo;

    public static Wnd_TipMouse Instance
    {
        get
        {
            return UILogicMgr.GetWindow<Wnd_TipMouse>();
        }
    }

    protected override void OnInit()
    {
        UIInfo = UI_Tip_Mouse.CreateInstance();
        contentPane = UIInfo;

        UIInfo.opaque = false;
    }
    public void Show(string txt)
    {
        if (!isShowing)
        {
            ShowOrUpdate();
        }
        UIInfo.m_title.text = txt;
    }
    protected override void OnShowUpdate(params object[] objs)
    {
    }

    protected override void OnUpdate()
    {
        xy = GRoot.inst.GetPoupPosition(contentPane);
        base.OnUpdate();
    }

    protected override void OnHide()
    {
    }
}
