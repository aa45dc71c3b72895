using System.Collections;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// A teaching page: a text and a picture, closed with OK.
/// </summary>
public class Wnd_Teach : Window
{
    private UI_Wnd_Teach UIInfo;

    public static Wnd_Teach Instance { get { return UILogicMgr.GetWindow<Wnd_Teach>(); } }

    /// <summary>
    /// Shows the page and waits until it is closed; delay is the seconds to wait before.
    /// </summary>
    public static IEnumerator ShowTeach(float delay, string txt, string pic)
    {
        if (delay > 0f)
        {
            yield return new UnityEngine.WaitForSeconds(delay);
        }
        Instance.Show(txt, pic);
        while (Instance.isShowing)
        {
            yield return null;
        }
    }

    public void Show(string txt, string pic)
    {
        Show(new object[0]);
        UIInfo.m_txt.text = txt;
        UIInfo.m_pic.url = pic;
        Center();
        BringToFront();
    }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_Teach.CreateInstance();
        contentPane = UIInfo;
        modal = true;
        UIInfo.m_ok.onClick.Add(delegate () { Hide(); });
    }
}
