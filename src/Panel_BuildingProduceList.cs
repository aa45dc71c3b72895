/*
 * Shows a building's production queue as a list rebuilt from its ProduceMachine on every update,
 * one row per task in queue order. A clicked row's index is therefore also the task's index, and
 * RemoveTask takes it directly. SetBuilding must be called before anything shows; with no building
 * the panel is hidden and the list stays empty.
 */
using FairyGUI;
using ObnoVo;

/// <summary>
/// The queue of a building's production: one row per task with its progress; a click on a row
/// removes the task.
/// </summary>
public class Panel_BuildingProduceList : Panel_Base
{
    private GComponent Panel;
    private GList List;
    private BuildingThing Building;

    public Panel_BuildingProduceList(GComponent p)
    {
        Panel = p;
        List = p.GetChild("list") as GList;
        // If the component has no child named "list", an empty GList is made and added, so every
        // later call has a list to work on.
        if (List == null)
        {
            List = new GList();
            List.name = "list";
            p.AddChild(List);
        }
        List.onClickItem.Add(delegate (EventContext context)
        {
            int index = List.GetChildIndex(context.data as GObject);
            // The index is checked against the current task count, so a miss (index -1) or a row
            // beyond the queue is ignored.
            if (Building != null && Building.ProduceMachine != null && index >= 0 && index < Building.ProduceMachine.GetTaskCount())
            {
                Building.ProduceMachine.RemoveTask(index);
            }
        });
    }

    public void SetBuilding(BuildingThing b)
    {
        Building = b;
        Panel.visible = b != null;
        UpdateList();
    }

    public override void OnUpdate(float dt)
    {
        UpdateList();
    }

    private void UpdateList()
    {
        List.RemoveChildrenToPool();
        if (Building == null || Building.ProduceMachine == null)
        {
            return;
        }
        BuildingProduce produce = Building.ProduceMachine;
        for (int i = 0; i < produce.GetTaskCount(); i++)
        {
            BuildingProduce.BuildingProduceData task = produce.GetTask(i);
            GObject item = List.AddItemFromPool();
            string name = task.thingDef != null ? task.thingDef.ThingName : task.name;
            // P0 turns the progress fraction into a whole percent, e.g. 0.45 shows as 45%.
            item.text = string.Format("{0} x{1} {2:P0}", name, task.Count, task.progress);
            item.data = task;
        }
    }
}
