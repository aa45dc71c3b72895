/*
 * Builds a pooled list of thing names, optionally led by a null entry, and finishes on the first
 * click. names and the buttons share one order, so a button's child index is its name's index.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Picks one thing def of a type by name; a click on an entry gives its name, the empty entry and
/// closing give null.
/// </summary>
public class Wnd_SelectThing : Window
{
    private UI_Wnd_SelectThing UIInfo;
    private Action<string> cb;
    private List<string> names = new List<string>();

    public static Wnd_SelectThing Instance { get { return UILogicMgr.GetWindow<Wnd_SelectThing>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_SelectThing.CreateInstance();
        contentPane = UIInfo;
        modal = true;
        UIInfo.m_frame.m_n5.onClick.Add(delegate () { Finish(null); });
        // OK gives null, the same as closing.
        UIInfo.m_ok.onClick.Add(delegate () { Finish(null); });
        UIInfo.m_list.onClickItem.Add(delegate (EventContext context)
        {
            Finish(names[UIInfo.m_list.GetChildIndex(context.data as GObject)]);
        });
    }

    public void Select(List<string> things, Action<string> cb, string title = null, g_emThingType type = g_emThingType.Plant, bool allowNone = false)
    {
        Show(new object[0]);
        this.cb = cb;
        UIInfo.m_frame.title = title;
        // Rebuilt on each call, matching the list rebuilt below.
        names = new List<string>();
        // The empty entry stands for "nothing".
        if (allowNone)
        {
            // Added first, so it is the entry at index 0.
            names.Add(null);
        }
        if (things != null)
        {
            names.AddRange(things);
        }
        UIInfo.m_list.RemoveChildrenToPool();
        foreach (string name in names)
        {
            // Defs are looked up under type; a name with no def shows as the bare name.
            ThingDef def = name != null ? ThingMgr.Instance.GetDef(type, name) : null;
            UI_NormlSelectItem item = UIInfo.m_list.AddItemFromPool() as UI_NormlSelectItem;
            // The null entry gets the button name none.
            item.name = name ?? "none";
            item.title = def != null ? def.ThingName : (name ?? TFMgr.Get("无"));
            item.tooltips = def != null ? def.Desc : null;
        }
        Center();
        BringToFront();
    }

    private void Finish(string rs)
    {
        // The callback is cleared before hiding so it runs at most once per Select.
        Action<string> call = cb;
        cb = null;
        Hide();
        if (call != null)
        {
            call(rs);
        }
    }
}
