/*
 * Shows a two-level menu: Roots, filled by other code, and the children of the entry opened last.
 * Rows are built in list order, so a click's row index picks its entry directly. Opening an entry
 * replaces the child list, so deeper levels reuse that same list.
 */
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// The GM menu: the root entries, and the children of the opened one. An entry with an action runs
/// it, one without opens its children.
/// </summary>
public class Wnd_GM : Window
{
    private UI_Wnd_GM UIInfo;
    public List<GM_MenuData> Roots = new List<GM_MenuData>();
    private GM_MenuData CurMenuData;

    public static Wnd_GM Instance { get { return UILogicMgr.GetWindow<Wnd_GM>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_GM.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        UIInfo.m_roots.onClickItem.Add(delegate (EventContext context)
        {
            OnClick(Roots[UIInfo.m_roots.GetChildIndex(context.data as GObject)]);
        });
        UIInfo.m_childs.onClickItem.Add(delegate (EventContext context)
        {
            OnClick(CurMenuData.Childs[UIInfo.m_childs.GetChildIndex(context.data as GObject)]);
        });
    }

    private void OnClick(GM_MenuData md)
    {
        if (md.Action != null)
        {
            md.Action(md);
            return;
        }
        // Clicking the open entry again closes it. A child without an action becomes the new open
        // entry, and its own children replace the list.
        CurMenuData = CurMenuData == md ? null : md;
        UpdateList(UIInfo.m_childs, CurMenuData != null ? CurMenuData.Childs : null);
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        UpdateList(UIInfo.m_roots, Roots);
        // CurMenuData is kept between shows, so the last opened entry reappears.
        UpdateList(UIInfo.m_childs, CurMenuData != null ? CurMenuData.Childs : null);
    }

    private void UpdateList(GList list, List<GM_MenuData> datas)
    {
        list.RemoveChildrenToPool();
        // A null list leaves the rows cleared.
        if (datas == null)
        {
            return;
        }
        foreach (GM_MenuData md in datas)
        {
            GObject item = list.AddItemFromPool();
            item.name = md.name;
            item.text = md.name;
        }
    }
}
