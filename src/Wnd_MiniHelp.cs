using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// A small help: a text, closed with OK.
/// </summary>
public class Wnd_MiniHelp : Window
{
    private UI_Wnd_MiniHelp UIInfo;

    public static Wnd_MiniHelp Instance { get { return UILogicMgr.GetWindow<Wnd_MiniHelp>(); } }

    public void Show(string txt)
    {
        Show(new object[0]);
        UIInfo.m_txt.text = txt;
        BringToFront();
    }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_MiniHelp.CreateInstance();
        contentPane = UIInfo;
        UIInfo.m_ok.onClick.Add(delegate () { Hide(); });
    }
}
