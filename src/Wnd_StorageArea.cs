using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// What a storage area takes: every item def, selected while it is stored; a click moves the item
/// in or out of the area's exclude list.
/// </summary>
public class Wnd_StorageArea : Window
{
    private UI_Wnd_StorageArea UIInfo;
    private AreaStorage Area;
    private List<string> names = new List<string>();

    public static Wnd_StorageArea Instance { get { return UILogicMgr.GetWindow<Wnd_StorageArea>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_StorageArea.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        UIInfo.m_list.onClickItem.Add(delegate (EventContext context)
        {
            string name = names[UIInfo.m_list.GetChildIndex(context.data as GObject)];
            if (!Area.ExcludeItems.Remove(name))
            {
                Area.ExcludeItems.Add(name);
            }
            (context.data as GButton).selected = !Area.ExcludeItems.Contains(name);
            EventMgr.Instance.EventTrigger(g_emEvent.AreaUpdate, null, Area);
        });
    }

    public void Select(AreaStorage area)
    {
        Show(new object[0]);
        Area = area;
        UIInfo.m_name.text = area.def.Name;
        UIInfo.m_list.RemoveChildrenToPool();
        names.Clear();
        foreach (KeyValuePair<string, ThingDef> kv in ThingMgr.Instance.m_mapThingDefs[(int)g_emThingType.Item])
        {
            // Defs ending in "Base" are only parents of other item defs.
            if (kv.Key.EndsWith("Base"))
            {
                continue;
            }
            names.Add(kv.Key);
            UI_NormlSelectItem item = UIInfo.m_list.AddItemFromPool() as UI_NormlSelectItem;
            item.name = kv.Key;
            item.title = kv.Value.ThingName;
            item.selected = !area.ExcludeItems.Contains(kv.Key);
        }
        Center();
    }

    protected override void OnHide()
    {
        Area = null;
    }
}
