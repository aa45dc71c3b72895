/*
 * Modal picture window that fills the screen each time it is shown and closes when any part of it
 * is clicked.
 */
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_PicMsg : Window
{
    private UI_WindowShowPic UIInfo;
    public static Wnd_PicMsg Instance { get { return UILogicMgr.GetWindow<Wnd_PicMsg>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_WindowShowPic.CreateInstance();
        this.contentPane = UIInfo;
        UIInfo.opaque = false;
        this.modal = true;
        // The click-to-close handler is attached once, at init.
        UIInfo.onClick.Add(() => { Hide(); });
        
    }


    protected override void OnShowUpdate(params object[] objs)
    {
        MakeFullScreen();
    }
    protected override void OnUpdate()
    {
        base.OnUpdate();
    }

    protected override void OnHide()
    {
        
    }
}
