/*
 * Lists gong names beside the description of the current one. Select builds one pooled button per
 * name in the order of gongs, so a button's child index indexes gongs; clicks only move cur
 * through SetCur, and OK hands cur to the callback.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// The sect's practice methods (gongs) with their descriptions. With an npc the player picks one
/// for him: OK gives its name, closing gives null. Without one it only shows them.
/// </summary>
public class Wnd_SelectGongs2 : Window
{
    private UI_Wnd_SelectGongs2 UIInfo;
    private Action<string> cb;
    private List<string> gongs = new List<string>();
    private string cur;

    public static Wnd_SelectGongs2 Instance { get { return UILogicMgr.GetWindow<Wnd_SelectGongs2>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_SelectGongs2.CreateInstance();
        contentPane = UIInfo;
        UIInfo.m_frame.m_n5.onClick.Add(delegate () { Finish(null); });
        UIInfo.m_ok.onClick.Add(delegate () { Finish(cur); });
        UIInfo.m_list.onClickItem.Add(delegate (EventContext context)
        {
            SetCur(gongs[UIInfo.m_list.GetChildIndex(context.data as GObject)]);
        });
    }

    public void Select(Npc npc, Action<string> cb, string cur = null, List<string> gongs = null)
    {
        Show(new object[0]);
        this.cb = cb;
        // A copy, so appending cur below doesn't change the caller's list or GongList.
        this.gongs = new List<string>(gongs ?? SchoolMgr.Instance.GongList);
        // A current gong missing from the list is appended so it is still shown and marked.
        if (!string.IsNullOrEmpty(cur) && !this.gongs.Contains(cur))
        {
            this.gongs.Add(cur);
        }
        UIInfo.m_frame.title = npc != null ? npc.GetName() : TFMgr.Get("功法");
        // Without an npc only the close button is left, and it gives null.
        UIInfo.m_ok.visible = npc != null;
        UIInfo.m_list.RemoveChildrenToPool();
        foreach (string name in this.gongs)
        {
            GongDef def = PracticeMgr.Instance.GetGongDef(name);
            GObject item = UIInfo.m_list.AddItemFromPool();
            item.name = name;
            // A name with no GongDef shows as itself.
            item.text = def != null ? def.DisplayName : name;
        }
        // Falls back to the first gong; with an empty list cur is null and the description empty.
        SetCur(cur ?? (this.gongs.Count > 0 ? this.gongs[0] : null));
        Center();
        BringToFront();
    }

    private void SetCur(string name)
    {
        cur = name;
        GongDef def = string.IsNullOrEmpty(name) ? null : PracticeMgr.Instance.GetGongDef(name);
        UIInfo.m_desc.text = def != null ? def.Desc : null;
        for (int i = 0; i < UIInfo.m_list.numChildren; i++)
        {
            (UIInfo.m_list.GetChildAt(i) as GButton).selected = gongs[i] == name;
        }
    }

    private void Finish(string rs)
    {
        // The callback is cleared before hiding so it runs at most once.
        Action<string> call = cb;
        cb = null;
        Hide();
        if (call != null)
        {
            call(rs);
        }
    }
}
