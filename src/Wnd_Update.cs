/*
 * Runs a modal update-notice window: OnShowUpdate plays a sound, centres the window and picks a
 * display mode from its first argument. While mode 0 is selected, each frame tells the main menu
 * that the notice was acknowledged.
 */
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_Update : Window
{
    private UI_WindowUpdate UIInfo;
    public Wnd_Update()
    {
    }

    protected override void OnInit()
    {
        this.UIInfo = UI_WindowUpdate.CreateInstance();
        this.contentPane = this.UIInfo;
        this.UIInfo.opaque = false;
        this.closeButton = UIInfo.m_frame.m_n5;
        this.modal = true;
    }
    public void SetUpdateText(string txt)
    {
        this.UIInfo.m_n175.text = txt;
    }
    protected override void OnShown(params object[] objs)
    {
    }
    protected override void OnShowUpdate(params object[] objs)
    {
        GameWatch.Instance.PlayUIAudio("Sound/UI/Story");
        base.Center();
        if (objs.Length > 0)
        {
            // The first argument must be a boxed int, or the cast throws; with no arguments the
            // previous mode is kept.
            UIInfo.m_Mode.selectedIndex = (int)objs[0];
        }
    }
    protected override void OnUpdate()
    {
        // This runs every frame, so UpdateGotIt is called repeatedly for as long as mode 0 stays
        // selected.
        if (UIInfo.m_Mode.selectedIndex == 0)
        {
            Wnd_MainMenu.Instance.UpdateGotIt();
        }
        base.OnUpdate();
    }
    protected override void OnHide()
    {
    }
    public override void Dispose()
    {
        base.Dispose();
    }
}
