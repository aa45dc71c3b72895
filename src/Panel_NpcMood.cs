/*
 * Shows an NPC's mood as a bar and a list of active mood modifiers. OnUpdate refreshes the bar
 * every frame from the mood data. UpdateData rebuilds the modifier list, and a mood event for the
 * shown NPC calls it again while the panel is subscribed between OnShow and OnHide.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;
using FairyGUI;

public class Panel_NpcMood : Panel_Base
{
    UI_Panel_NpcMood Panel;
    Npc npc;
    public Panel_NpcMood(UI_Panel_NpcMood p)
    {
        Panel = p;
    }

    public override void OnShow(object[] objs = null)
    {
        EventMgr.Instance.RegisterEvent(g_emEvent.ModifierMood, UpdateMood);
    }
    public override void OnHide()
    {
        EventMgr.Instance.RemoveEvent(g_emEvent.ModifierMood, UpdateMood);
    }


    public override void OnUpdate(float dt)
    {
        Panel.m_n76.value = npc.PropertyMgr.MoodData.RealMoodValue;
        // The bar shows the real mood, the flag shows the current mood, and the tooltip shows both
        // as "real(current)".
        Panel.m_n76.m_Flag.value = npc.PropertyMgr.MoodData.CurMoodValue;
        Panel.m_n76.tooltips = string.Format("{0}({1})", npc.PropertyMgr.MoodData.RealMoodValue, npc.PropertyMgr.MoodData.CurMoodValue);
        // Direction index is 1 when current is below real, 0 when they are equal and 2 when
        // current is above real.
        if (npc.PropertyMgr.MoodData.CurMoodValue < npc.PropertyMgr.MoodData.RealMoodValue)
        {
            Panel.m_n76.m_Dir.selectedIndex = 1;
        }else if(npc.PropertyMgr.MoodData.CurMoodValue == npc.PropertyMgr.MoodData.RealMoodValue)
        {
            Panel.m_n76.m_Dir.selectedIndex = 0;
        }else
        {
            Panel.m_n76.m_Dir.selectedIndex = 2;
        }
        
    }
    void UpdateMood(Thing t, object[] objs)
    {
        if (t != npc)
        {
            return;
        }
        UpdateData(npc);
    }
    public void UpdateData(Npc n)
    {
        npc = n;
        Panel.m_n77.RemoveChildrenToPool();
        ListFix temp = new ListFix(true);
        bool hasTD = false;
        foreach (KeyValuePair<string,List<NpcMoodMgr.NpcMood>> pair in npc.PropertyMgr.MoodData.MoodList)
        {
            for(int i=0;i<pair.Value.Count;i++)
            {
                NpcMoodDef nmd = pair.Value[i].def;
                
                // Each entry's value is max(Stack, 1) × Value × StackRatio^i, where i is its
                // position in its key's list. For example, Value 10, Stack 2 and StackRatio 0.5 at
                // i = 1 give 10.
                temp.AddItem(nmd.DisplayName, Mathf.Max(pair.Value[i].Stack, 1) * nmd.Value * Mathf.Pow(nmd.StackRatio,i),null,pair.Value[i]);
                // A Temperature group mood of −25 or lower triggers the temperature-difference
                // mini help once after the loop.
                if(nmd.Group== "Temperature"&&nmd.Value<=-25)
                {
                    hasTD = true;
                }
            }
        }
        if (hasTD)
        {
            UILogicMgr.Instance.ShowMiniHelp(g_emMiniHelpType.NpcTemperatureDifference);
        }
        temp.ItemDid((name, value,des,d)=> {
            UI_InfoListItem gi = (UI_InfoListItem)Panel.m_n77.AddItemFromPool();
            gi.m_Mode.selectedIndex = 0;
            // Values of −10 or less use mode 3, values of 10 or more use mode 4, and anything
            // between uses mode 0. A plus sign is shown for zero and positive values.
            if(value<0&&value<= -10)
            {
                gi.m_Mode.selectedIndex = 3;
            }else if (value > 0 && value >= 10)
            {
                gi.m_Mode.selectedIndex = 4;
            }
            gi.title = string.Format("{0}{1}{2:N0}", name,value>=0?"+":string.Empty, value);
            gi.SetTooltip(GetTip, d);
        });
    }

    string GetTip(GObject gobj,object obj)
    {
        List<object> olist = obj as List<object>;
        string tip = string.Empty;
        // The tooltip data is read as a list of mood entries. Timed moods append their remaining
        // time, computed as Duration × 600 minus KeepTime, and are separated by blank lines.
        foreach(NpcMoodMgr.NpcMood item in olist)
        {
            NpcMoodDef nmd = item.def;
            string temp = GameDefine.GetFixedStory(npc, nmd.Desc,null,item.ExDesc);
            if (nmd.Duration>0)
            {
                string time = string.Format(TFMgr.Get("\n剩余: {0}"), GameDefine.Time2String(nmd.Duration * 600f - item.KeepTime, false));
                temp +=time;
                tip += temp + "\n\n";
            }else
            {
                tip = temp;
            }
        }
        return tip;
    }
}
