using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// A small help: a text, closed with OK.
/// </summary>
public class Wnd_MiniHelp : Window
{
    private UI_Wnd_MiniHelp UIInfo;
    /// <summary>The helps that wait for this one to be closed.</summary>
    public List<int> Waiting = new List<int>();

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
        UIInfo.m_ok.onClick.Add(delegate ()
        {
            Hide();
            if (Waiting.Count > 0)
            {
                int id = Waiting[0];
                Waiting.RemoveAt(0);
                UILogicMgr.Instance.ShowMiniHelp(id);
            }
        });
    }
}
