using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Shows a story with its title, and its selections when it has some (else an OK button). The
/// callback gets the chosen selection (0 for OK) and may give the next text to show; null or empty
/// ends the story. Stories shown while one is open wait.
/// </summary>
public class Wnd_StorySelect : Window
{
    private class Story
    {
        public string title;
        public string txt;
        public List<string> sels;
        public Func<int, string> cb;
    }

    private UI_Wnd_StorySelect UIInfo;
    private Story cur;
    private Queue<Story> waits = new Queue<Story>();
    public int TargetKey { get; private set; }

    public static Wnd_StorySelect Instance { get { return UILogicMgr.GetWindow<Wnd_StorySelect>(); } }

    public static Wnd_StorySelect Select(string title, string txt, Func<int, string> cb = null)
    {
        return Select(title, txt, null, cb);
    }

    public static Wnd_StorySelect Select(string title, string txt, List<string> selections, Func<int, string> cb)
    {
        Story s = new Story { title = title, txt = txt, sels = selections != null && selections.Count > 0 ? selections : null, cb = cb };
        Wnd_StorySelect wnd = Instance;
        if (wnd.cur != null && wnd.isShowing)
        {
            wnd.waits.Enqueue(s);
        }
        else
        {
            wnd.waits.Clear();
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
        UIInfo.m_ok.onClick.Add(delegate () { OnChoose(0); });
        UIInfo.m_list.onClickItem.Add(delegate (EventContext context)
        {
            OnChoose(UIInfo.m_list.GetChildIndex(context.data as GObject));
        });
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        TargetKey = 0;
        UIInfo.m_frame.title = cur.title;
        UpdateStory();
        Center();
        BringToFront();
    }

    private void UpdateStory()
    {
        UIInfo.m_txt.text = cur.txt;
        UIInfo.m_list.RemoveChildrenToPool();
        if (cur.sels != null)
        {
            foreach (string s in cur.sels)
            {
                GObject item = UIInfo.m_list.AddItemFromPool();
                item.name = s;
                item.text = s;
            }
        }
        UIInfo.m_ok.visible = cur.sels == null;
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

    private void OnChoose(int index)
    {
        if (cur == null)
        {
            return;
        }
        string next = cur.cb != null ? cur.cb(index) : null;
        if (!string.IsNullOrEmpty(next))
        {
            cur.txt = next;
            cur.sels = null;
            cur.cb = null;
            UpdateStory();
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
