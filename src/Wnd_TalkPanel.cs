using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Words of a speaker. The text is split into pages at blank lines; "next" turns the page and
/// after the last one closes the panel and calls back.
/// </summary>
public class Wnd_TalkPanel : Window
{
    private UI_Wnd_TalkPanel UIInfo;
    private List<string> pages = new List<string>();
    private Action cb;

    public static Wnd_TalkPanel Instance { get { return UILogicMgr.GetWindow<Wnd_TalkPanel>(); } }

    public static Wnd_TalkPanel Talk(string name, string txt, Action cb)
    {
        Wnd_TalkPanel wnd = Instance;
        wnd.Show(new object[0]);
        wnd.cb = cb;
        wnd.UIInfo.m_name.text = name;
        wnd.pages.Clear();
        if (!string.IsNullOrEmpty(txt))
        {
            wnd.pages.AddRange(txt.Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries));
        }
        wnd.NextPage();
        return wnd;
    }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_TalkPanel.CreateInstance();
        contentPane = UIInfo;
        UIInfo.m_next.onClick.Add(NextPage);
    }

    private void NextPage()
    {
        if (pages.Count == 0)
        {
            Action call = cb;
            cb = null;
            Hide();
            if (call != null)
            {
                call();
            }
            return;
        }
        UIInfo.m_txt.text = pages[0];
        pages.RemoveAt(0);
    }
}
