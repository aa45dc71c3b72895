/*
 * Opens on the building currently selected in the select mode, lists its production menu, and
 * hands the same building to the queue panel. A click on a menu row queues that entry by its row
 * index. Each update closes the window once the building is invalid or not working, and otherwise
 * refreshes the queue. Hiding clears the building from both the window and the panel.
 */
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Production of the selected building: its menu, where a click queues a task, and the queue of
/// tasks below.
/// </summary>
public class Wnd_BuildingProduce : Window
{
    private UI_Wnd_BuildingProduce UIInfo;
    private Panel_BuildingProduceList ProduceList;
    private BuildingThing Building;

    public static Wnd_BuildingProduce Instance { get { return UILogicMgr.GetWindow<Wnd_BuildingProduce>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_BuildingProduce.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        ProduceList = new Panel_BuildingProduceList(UIInfo.m_Producelist);
        UIInfo.m_list.onClickItem.Add(delegate (EventContext context)
        {
            int index = UIInfo.m_list.GetChildIndex(context.data as GObject);
            if (Building != null && Building.ProduceMachine != null)
            {
                // The row index equals the index into m_lisProduceMenu because the rows are built
                // from that list in order.
                Building.ProduceMachine.AddTask(index);
                // with loop checked the task is made again and again
                if (UIInfo.m_loop.selected)
                {
                    // The new task is at the end of the queue, so count minus one addresses it.
                    Building.ProduceMachine.LoopTask(Building.ProduceMachine.GetTaskCount() - 1, -1);
                }
            }
        });
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        Building = UILogicMode_Select.Instance.CurSelectThing as BuildingThing;
        UIInfo.m_list.RemoveChildrenToPool();
        // A selection that is not a producing building closes the window instead of showing an
        // empty menu.
        if (Building == null || Building.ProduceMachine == null)
        {
            Hide();
            return;
        }
        UIInfo.m_frame.title = Building.GetName();
        foreach (BuildingProduce.BuildingProduceData menu in Building.ProduceMachine.m_lisProduceMenu)
        {
            UI_NormlSelectItem item = UIInfo.m_list.AddItemFromPool() as UI_NormlSelectItem;
            item.title = menu.thingDef != null ? menu.thingDef.ThingName : menu.name;
            item.icon = menu.thingDef != null ? menu.thingDef.GetTexPath() : null;
        }
        ProduceList.SetBuilding(Building);
        Center();
    }

    protected override void OnUpdate()
    {
        // The window closes when its building is gone or stops working.
        if (Building == null || !Building.IsValid || Building.BuildingState != g_emBuildingState.Working)
        {
            Hide();
            return;
        }
        ProduceList.OnUpdate(UnityEngine.Time.deltaTime);
    }

    protected override void OnHide()
    {
        Building = null;
        // Passing null also hides the queue panel.
        ProduceList.SetBuilding(null);
    }
}
