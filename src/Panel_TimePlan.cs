/*
 * Shows 24 rows, one per hour, each labelled with the hour and the name of that hour's plan from
 * SchoolMgr. A click steps that hour's plan and rebuilds every row. Each update does not rebuild
 * the rows; it only moves the selection to the world's current hour.
 */
using FairyGUI;
using ObnoVo;

/// <summary>
/// The sect's day plan: one button per hour showing what the disciples do; a click moves that
/// hour to the next plan. The current hour is shown selected.
/// </summary>
public class Panel_TimePlan : Panel_Base
{
    private GComponent Panel;
    private GList List;
    private static string[] PlanNames = { "自由", "睡觉", "进食", "修炼" };

    public Panel_TimePlan(GComponent p)
    {
        Panel = p;
        List = p.GetChild("list") as GList;
        if (List == null)
        {
            List = new GList();
            List.name = "list";
            p.AddChild(List);
        }
        List.onClickItem.Add(delegate (EventContext context)
        {
            int h = List.GetChildIndex(context.data as GObject);
            g_emTimePlanning cur = SchoolMgr.Instance.TimePlanning[h];
            // The plan moves to the next enum value and Practice wraps back to None, so repeated
            // clicks cycle through the plans.
            SchoolMgr.Instance.SetPlan(h, cur == g_emTimePlanning.Practice ? g_emTimePlanning.None : cur + 1);
            UpdatePlan();
        });
    }

    public override void OnShow(object[] objs = null)
    {
        UpdatePlan();
    }

    public override void OnUpdate(float dt)
    {
        // With no world the hour is -1, so no button is selected.
        int hour = World.Instance != null ? (int)World.Instance.DayHour : -1;
        for (int i = 0; i < List.numChildren; i++)
        {
            GButton b = List.GetChildAt(i) as GButton;
            if (b != null)
            {
                b.selected = i == hour;
            }
        }
    }

    private void UpdatePlan()
    {
        List.RemoveChildrenToPool();
        for (int h = 0; h < 24; h++)
        {
            GObject item = List.AddItemFromPool();
            item.name = h.ToString();
            // PlanNames is indexed by the plan's enum value, and {0:00} pads the hour, e.g. 7
            // shows as 07.
            item.text = string.Format("{0:00} {1}", h, TFMgr.Get(PlanNames[(int)SchoolMgr.Instance.TimePlanning[h]]));
        }
    }
}
