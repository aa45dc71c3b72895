/*
 * Keeps one current request and a queue of waiting ones. Each static Show builds a Request, and
 * Push shows it at once if no message is open or queues it otherwise. OnShowUpdate lays out the
 * box from the current request's type and input kind. Close reads the inputs, hides the box, calls
 * the request's callback and then shows the next waiting request. The pause flag makes a freezing
 * message pause a running game once, and the game resumes only when no message is left.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Message box: type 1 has one button, type 2 has OK and cancel. The callback gets "1" for OK and
/// "0" for cancel, or the typed text when the box asks for input. A message shown while another is
/// open waits until that one closes.
/// </summary>
public class Wnd_Message : Window
{
    private class Request
    {
        public string msg;
        public int type;
        public string title;
        public bool freeze;
        /// <summary>
        /// Input kind: 0 none, 1 one text field, 2 slider, 3 two name fields.
        /// </summary>
        public int input;
        public string txt;
        /// <summary>
        /// At most one of cb, slidercb and namecb is called per request; Close checks slidercb
        /// first, then namecb, then cb.
        /// </summary>
        public Action<string> cb;
        public Action<float> slidercb;
        public Func<float, string> slidertip;
        public int max;
        public bool allowInput;
        public Action<string, string> namecb;
    }

    private UI_Wnd_Message UIInfo;
    private Request cur;
    private Queue<Request> waits = new Queue<Request>();
    /// <summary>
    /// Applies only to the message open when it is set, because OnShowUpdate resets both this and
    /// the length.
    /// </summary>
    private string restrict;
    private int length;
    private bool pause;

    public static Wnd_Message Instance { get { return UILogicMgr.GetWindow<Wnd_Message>(); } }

    public static Wnd_Message Show(string msg, int type = 1, Action<string> cb = null, bool Freeze = true, string title = null, int input = 0, int inputType = 0, string txt = null)
    {
        return Instance.Push(new Request { msg = msg, type = type, cb = cb, freeze = Freeze, title = title, input = input, txt = txt });
    }

    public static Wnd_Message Show(string msg, MessageShowType type, Action<string> cb = null, bool Freeze = true, string title = null)
    {
        // Choose maps to the two-button type 2; anything else maps to type 1.
        return Show(msg, type == MessageShowType.Choose ? 2 : 1, cb, Freeze, title);
    }

    /// <summary>
    /// Asks for a value from 0 to max, which allowInput also lets the player type; cancel gives 0.
    /// </summary>
    public static Wnd_Message ShowSlider(string msg, int type, Action<float> cb, bool allowInput = false, Func<float, string> tip = null, int max = 200)
    {
        return Instance.Push(new Request { msg = msg, type = type, slidercb = cb, freeze = true, slidertip = tip, max = max, input = 2, allowInput = allowInput });
    }

    /// <summary>
    /// Asks for the name of the sect and its suffix; cancel gives "0".
    /// </summary>
    public static Wnd_Message ShowSchoolNamed(Action<string, string> cb, bool Freeze = true)
    {
        return Instance.Push(new Request { msg = TFMgr.Get("请输入门派名称"), type = 2, namecb = cb, freeze = Freeze, input = 3 });
    }

    /// <summary>
    /// Returns the window so it can be chained on a Show call; the next OnShowUpdate clears it
    /// again.
    /// </summary>
    public Wnd_Message SetInputRestrict(string r)
    {
        restrict = r;
        if (UIInfo != null)
        {
            UIInfo.m_input.m_title.restrict = r;
        }
        return this;
    }

    public Wnd_Message SetInputLength(int l)
    {
        length = l;
        return this;
    }

    private Wnd_Message Push(Request r)
    {
        // While a message is open, a new one waits in arrival order.
        if (cur != null)
        {
            waits.Enqueue(r);
        }
        else
        {
            cur = r;
            Show(new object[0]);
        }
        return this;
    }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_Message.CreateInstance();
        contentPane = UIInfo;
        UIInfo.m_ok.onClick.Add(delegate () { Close(true); });
        UIInfo.m_cancel.onClick.Add(delegate () { Close(false); });
        UIInfo.m_frame.m_n5.onClick.Add(delegate () { Close(false); });
        UIInfo.m_slider.onChanged.Add(UpdateSliderTip);
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        restrict = null;
        length = 0;
        UIInfo.m_input.m_title.restrict = null;
        UIInfo.m_msg.text = cur.msg;
        UIInfo.m_frame.title = cur.title;
        UIInfo.m_Mode.selectedIndex = cur.type == 2 ? 1 : 0;
        // Input 3 falls on the same controller page as the slider, page 2; the visibility lines
        // below then hide the slider and show both fields.
        UIInfo.m_Input.selectedIndex = Math.Min(cur.input, 2);
        UIInfo.m_input.visible = cur.input == 1 || cur.input == 3 || cur.allowInput;
        UIInfo.m_input2.visible = cur.input == 3;
        UIInfo.m_slider.visible = cur.input == 2;
        UIInfo.m_slidertip.visible = cur.input == 2;
        // A slider box always gets a cancel button, whatever its type.
        UIInfo.m_cancel.visible = cur.type == 2 || cur.input == 2;
        // The text input starts with txt, or with the message itself when txt is null.
        UIInfo.m_input.text = cur.input == 1 ? (cur.txt ?? cur.msg) : null;
        UIInfo.m_input2.text = null;
        if (cur.input == 2)
        {
            UIInfo.m_slider.max = cur.max;
            UIInfo.m_slider.value = 0;
            UpdateSliderTip();
        }
        modal = true;
        // A freezing message pauses a running game until the last waiting message is closed.
        if (cur.freeze && !pause && MainManager.Instance != null && MainManager.Instance.Runing)
        {
            MainManager.Instance.Pause(true);
            pause = true;
        }
        Center();
        BringToFront();
    }

    /// <summary>
    /// Hidden from outside (back to the menu): the open and waiting messages are dropped.
    /// </summary>
    protected override void OnHide()
    {
        // Close sets cur to null before it hides, so this early return keeps the queue; only a
        // hide from elsewhere reaches the clearing below.
        if (cur == null)
        {
            return;
        }
        cur = null;
        waits.Clear();
        if (pause)
        {
            pause = false;
            if (MainManager.Instance != null)
            {
                MainManager.Instance.Play(0f, true);
            }
        }
    }

    private void UpdateSliderTip()
    {
        if (cur != null && cur.slidertip != null)
        {
            UIInfo.m_slidertip.text = cur.slidertip((float)UIInfo.m_slider.value);
        }
    }

    private string InputText(UI_InputLabel input)
    {
        string s = input.text ?? string.Empty;
        // Text that fails the restrict pattern is discarded whole, not trimmed.
        if (!string.IsNullOrEmpty(restrict) && !Regex.IsMatch(s, restrict))
        {
            s = string.Empty;
        }
        if (length > 0 && s.Length > length)
        {
            // For example, with length 4, "abcdef" gives "abcd".
            s = s.Substring(0, length);
        }
        return s;
    }

    /// <summary>
    /// Hides first and then answers, so the callback may open the next message.
    /// </summary>
    private void Close(bool ok)
    {
        Request r = cur;
        // The inputs are read before Hide and before the callback, because the callback may show
        // the next message and reset the fields.
        string name = InputText(UIInfo.m_input);
        string end = InputText(UIInfo.m_input2);
        float v = (float)UIInfo.m_slider.value;
        float typed;
        if (r.allowInput && float.TryParse(UIInfo.m_input.text, out typed))
        {
            // A typed number overrides the slider and is clamped to 0..max, e.g. 350 with max 200
            // gives 200. Text that does not parse leaves the slider value.
            v = UnityEngine.Mathf.Clamp(typed, 0f, r.max);
        }
        cur = null;
        Hide();
        if (r.slidercb != null)
        {
            r.slidercb(ok ? v : 0f);
        }
        else if (r.namecb != null)
        {
            // On cancel the sect name is "0" and the suffix is null.
            r.namecb(ok ? name : "0", ok ? end : null);
        }
        else if (r.cb != null)
        {
            // Cancel gives "0"; OK gives the typed text for input 1, or "1" otherwise.
            r.cb(!ok ? "0" : (r.input == 1 ? name : "1"));
        }
        // If the callback opened a message itself, cur is already set and the queue keeps waiting;
        // otherwise the oldest waiting request is shown.
        if (cur == null && waits.Count > 0)
        {
            cur = waits.Dequeue();
            Show(new object[0]);
        }
        // The game resumes only when no message is open or waiting.
        if (cur == null && pause)
        {
            pause = false;
            if (MainManager.Instance != null)
            {
                MainManager.Instance.Play(0f, true);
            }
        }
    }
}
