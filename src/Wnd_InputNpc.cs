/*
 * A modal window asks for a name in one of two layouts and hands the typed texts and the chosen
 * sex to a callback. Show and InputName each open it, store the callback, pick a page of m_Mode
 * and fill the fields; the OK handler reads the fields, clears the callback, hides the window and
 * then calls it.
 */
using System;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Input of an NPC's family and given name; Show also asks for a nickname and the sex. OK hands
/// them to the callback.
/// </summary>
public class Wnd_InputNpc : Window
{
    private UI_Wnd_InputNpc UIInfo;
    /// <summary>
    /// Set by Show or InputName and cleared on OK before it runs, so one OK calls it at most once.
    /// </summary>
    private Action<string, string, string, g_emNpcSex> cb;
    private g_emNpcSex sex = g_emNpcSex.Male;

    public static Wnd_InputNpc Instance { get { return UILogicMgr.GetWindow<Wnd_InputNpc>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_InputNpc.CreateInstance();
        contentPane = UIInfo;
        modal = true;
        closeButton = UIInfo.m_frame.m_n5;
        UIInfo.m_male.onClick.Add(delegate () { SetSex(g_emNpcSex.Male); });
        UIInfo.m_female.onClick.Add(delegate () { SetSex(g_emNpcSex.Female); });
        // Copying cb and nulling it before Hide lets the callback open this window again with a
        // new callback that nothing then wipes. A null text becomes an empty string.
        UIInfo.m_ok.onClick.Add(delegate ()
        {
            Action<string, string, string, g_emNpcSex> call = cb;
            string f = UIInfo.m_first.text ?? string.Empty;
            string l = UIInfo.m_last.text ?? string.Empty;
            string n = UIInfo.m_nick.text ?? string.Empty;
            cb = null;
            Hide();
            if (call != null)
            {
                call(f, l, n, sex);
            }
        });
    }

    private void SetSex(g_emNpcSex s)
    {
        sex = s;
        UIInfo.m_male.selected = s == g_emNpcSex.Male;
        UIInfo.m_female.selected = s == g_emNpcSex.Female;
    }

    /// <summary>
    /// Name, nickname and sex, for a new character.
    /// </summary>
    public void Show(Action<string, string, string, g_emNpcSex> cb)
    {
        Show(new object[0]);
        this.cb = cb;
        UIInfo.m_Mode.selectedIndex = 1;
        UIInfo.m_first.text = null;
        UIInfo.m_last.text = null;
        UIInfo.m_nick.text = null;
        UIInfo.m_nick.visible = true;
        UIInfo.m_male.visible = true;
        UIInfo.m_female.visible = true;
        SetSex(g_emNpcSex.Male);
        Center();
    }

    /// <summary>
    /// Only the name, starting from the current one.
    /// </summary>
    public void InputName(Action<string, string, string, g_emNpcSex> cb, string first, string last)
    {
        Show(new object[0]);
        this.cb = cb;
        UIInfo.m_Mode.selectedIndex = 0;
        UIInfo.m_first.text = first;
        UIInfo.m_last.text = last;
        UIInfo.m_nick.text = null;
        // SetSex is not called here, so OK passes on the sex left by the last Show or click.
        UIInfo.m_nick.visible = false;
        UIInfo.m_male.visible = false;
        UIInfo.m_female.visible = false;
        Center();
    }
}
