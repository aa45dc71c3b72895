using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Shows a story with its title. On OK the callback, if any, gets the choice (0) and may give the
/// next text to show; null or empty ends the story. Stories shown while one is open wait.
/// </summary>
public class Wnd_StorySelect : Window
{
    private class Story
    {
        public string title;
        public string txt;
        public Func<int, string> cb;
    }

    private UI_Wnd_StorySelect UIInfo;
    private Story cur;
    private Queue<Story> waits = new Queue<Story>();
    public int TargetKey { get; private set; }

    public static Wnd_StorySelect Instance { get { return UILogicMgr.GetWindow<Wnd_StorySelect>(); } }

    public static Wnd_StorySelect Select(string title, string txt, Func<int, string> cb = null)
    {
        Story s = new Story { title = title, txt = txt, cb = cb };
        Wnd_StorySelect wnd = Instance;
        if (wnd.cur != null)
        {
            wnd.waits.Enqueue(s);
        }
        else
        {
            wnd.cur = s;
            wnd.Show(new object[0]);
        }
        return wnd;
    }

    /// <summary>
    /// The map cell the story is about; the camera looks at it.
    /// </summary>
    public void SetTarget(int key)
    {
        TargetKey = key;
        if (MapCamera.Instance != null)
        {
            MapCamera.Instance.LookKey(key);
        }
    }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_StorySelect.CreateInstance();
        contentPane = UIInfo;
        modal = true;
        UIInfo.m_ok.onClick.Add(OnOK);
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        TargetKey = 0;
        UIInfo.m_frame.title = cur.title;
        UIInfo.m_txt.text = cur.txt;
        Center();
        BringToFront();
    }

    /// <summary>
    /// Hidden from outside (back to the menu): the open and waiting stories are dropped.
    /// </summary>
    protected override void OnHide()
    {
        if (cur != null)
        {
            cur = null;
            waits.Clear();
        }
    }

    private void OnOK()
    {
        string next = cur.cb != null ? cur.cb(0) : null;
        if (!string.IsNullOrEmpty(next))
        {
            cur.txt = next;
            cur.cb = null;
            UIInfo.m_txt.text = next;
            return;
        }
        cur = null;
        Hide();
        if (waits.Count > 0)
        {
            cur = waits.Dequeue();
            Show(new object[0]);
        }
    }
}
