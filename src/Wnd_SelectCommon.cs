/*
 * Runs a pick over a pooled list of buttons whose child index is the item index. Select fills the
 * entries and the preselection; clicks toggle indices in selected, and UpdateSelected mirrors that
 * into the buttons and enables OK from min picks. Finish clears the callback before hiding, so it
 * runs at most once.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Picks from min to max entries of a list. OK gives the indices of the picked entries in list
/// order, closing the window gives null. Entries whose enables value is false can't be picked.
/// </summary>
public class Wnd_SelectCommon : Window
{
    private UI_Wnd_SelectCommon UIInfo;
    private Action<List<int>> cb;
    private int min;
    private int max;
    private List<int> selected = new List<int>();

    public static Wnd_SelectCommon Instance { get { return UILogicMgr.GetWindow<Wnd_SelectCommon>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_SelectCommon.CreateInstance();
        contentPane = UIInfo;
        modal = true;
        UIInfo.m_frame.m_n5.onClick.Add(delegate () { Finish(null); });
        UIInfo.m_ok.onClick.Add(delegate ()
        {
            if (selected.Count >= min)
            {
                // Sorted so indices come in list order, not click order.
                selected.Sort();
                // The callback gets a copy, so later clicks don't change it.
                Finish(new List<int>(selected));
            }
        });
        UIInfo.m_list.onClickItem.Add(delegate (EventContext context)
        {
            GObject item = context.data as GObject;
            int index = UIInfo.m_list.GetChildIndex(item);
            // Grayed entries, those whose enables value is false, ignore clicks.
            if (item.grayed)
            {
                return;
            }
            if (selected.Contains(index))
            {
                selected.Remove(index);
            }
            else
            {
                // With max 1 a click replaces the pick; with a larger max a click at the limit
                // does nothing, e.g. max 2 with 0 and 3 picked ignores a click on 5.
                if (max == 1)
                {
                    selected.Clear();
                }
                if (selected.Count < max)
                {
                    selected.Add(index);
                }
            }
            UpdateSelected();
        });
    }

    public void Select<T>(List<T> items, Action<List<int>> cb, int min = 1, int max = 1, List<int> selected = null, List<string> icons = null, List<string> tips = null, List<bool> enables = null, string title = null, Action<UI_NormlSelectItem, int> render = null)
    {
        Show(new object[0]);
        this.cb = cb;
        this.min = min;
        this.max = max;
        // A fresh list, so picks from the previous call don't carry over.
        this.selected = new List<int>();
        UIInfo.m_frame.title = title;
        UIInfo.m_list.RemoveChildrenToPool();
        for (int i = 0; i < items.Count; i++)
        {
            UI_NormlSelectItem item = UIInfo.m_list.AddItemFromPool() as UI_NormlSelectItem;
            item.name = i.ToString();
            item.title = Convert.ToString(items[i]);
            item.icon = icons != null && i < icons.Count ? icons[i] : null;
            item.tooltips = tips != null && i < tips.Count ? tips[i] : null;
            // Entries past the end of icons, tips or enables get no icon or tip and stay enabled.
            item.grayed = enables != null && i < enables.Count && !enables[i];
            if (render != null)
            {
                render(item, i);
            }
        }
        if (selected != null)
        {
            foreach (int i in selected)
            {
                // Preselected indices outside the item range are dropped.
                if (i >= 0 && i < items.Count)
                {
                    this.selected.Add(i);
                }
            }
        }
        UpdateSelected();
        Center();
        BringToFront();
    }

    private void UpdateSelected()
    {
        for (int i = 0; i < UIInfo.m_list.numChildren; i++)
        {
            (UIInfo.m_list.GetChildAt(i) as GButton).selected = selected.Contains(i);
        }
        // OK is disabled below min; with min 0 it stays enabled even with nothing picked.
        UIInfo.m_ok.enabled = selected.Count >= min;
    }

    private void Finish(List<int> rs)
    {
        Action<List<int>> call = cb;
        cb = null;
        Hide();
        if (call != null)
        {
            call(rs);
        }
    }
}
