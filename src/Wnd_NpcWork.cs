/*
 * Builds and drives a grid for assigning work kinds to worker NPCs. OnInit fills a header list
 * with one entry per visible work kind. OnShowUpdate then rebuilds one row per eligible worker,
 * each with a status state, a VIP-work combo box and one checkbox per visible work kind, in the
 * same order as the header. Checkbox clicks write the enable flag into the NPC's JobEngine, and
 * combo changes set the VIP work and trigger a full rebuild. Roll-over handlers highlight a whole
 * column by using a checkbox's child index to find the matching boxes and header entry. A
 * time-plan panel is shown with each refresh, ticked every frame and hidden with the window.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_NpcWork : Window
{	
	public UI_WindowNpcWork UIInfo;
    /// <summary>
    /// Time-plan panel built over the m_n24 child; shown at the end of each refresh, ticked in
    /// OnUpdate, and hidden on close or after a VIP change.
    /// </summary>
    private Panel_TimePlan PanelTime;
    public static Wnd_NpcWork Instance
    {
        get
        {
            return UILogicMgr.GetWindow<Wnd_NpcWork>();
        }
    }

    protected override void OnInit()
    {	
		this.UIInfo = ObnoVo.UI.InGame.UI_WindowNpcWork.CreateInstance();
        this.contentPane = UIInfo;
        this.closeButton = UIInfo.m_frame.m_n5;
        PanelTime = new Panel_TimePlan(UIInfo.m_n24);
        // Header entries come from the pool in the same enum order and with the same skips as each
        // row's checkboxes, so header child i and checkbox i refer to the same work kind, which
        // the roll-over handlers rely on.
        UIInfo.m_n23.RemoveChildrenToPool();
        UI_ItemTextOnlyWork item = null;         
        for (g_emBehaviourWorkKind index = g_emBehaviourWorkKind.OutFire; index < g_emBehaviourWorkKind.Count; index++)
        {

            #region 隐变量
            // These four kinds never get a header entry or a checkbox; Clean is instead switched
            // together with Carry in ClickItem.
            if (index == g_emBehaviourWorkKind.Xiulian ||
                index == g_emBehaviourWorkKind.Rest ||
                index == g_emBehaviourWorkKind.Care || 
                index == g_emBehaviourWorkKind.Clean)
            continue;
            #endregion

            item = UIInfo.m_n23.AddItemFromPool() as UI_ItemTextOnlyWork;
            item.title =  GameDefine.GetWorkName(index);
            item.tooltips = GameDefine.workBehaviourDesc[index];
    
        }
        Center();	

    }	

    /// <summary>
    /// Combo handler attached once per pooled row; data holds the row's NPC and each option value
    /// is the work kind's enum number as a string, so the selection can be parsed straight back
    /// into the enum.
    /// </summary>
    private void __clickVIP(FairyGUI.EventContext context)
    {
        UI_ComboBox combo = context.sender as UI_ComboBox;
        Npc npc = combo.data as Npc;        
        if (!npc.IsValid || npc.Rank != g_emNpcRank.Worker)
            return;
        g_emBehaviourWorkKind work = (g_emBehaviourWorkKind)int.Parse(combo.value);
        // Index 0 is the leading none option, whose value is "0"; it is mapped to None explicitly.
        if (combo.selectedIndex == 0) work = g_emBehaviourWorkKind.None;

        // Only when JobEngine accepts the change is the panel hidden and the whole grid rebuilt,
        // so VIP marks and tooltips move to the new work.
        if (npc.JobEngine.SetVipWork(work))
        {            
            PanelTime.OnHide();
            this.OnShowUpdate();
        }
    }

	protected override void OnShowUpdate(params object[] objs)
    {	
		ObnoVo.UILogicMgr.Instance.ShowMiniHelp(5, true);
        // Rows are rebuilt from scratch from the global NPC list on every refresh; only workers
        // with AtG set that are not visitors, puppets or zombies get a row, while dead ones still
        // appear.
        List<Npc> list = ObnoVo.ThingMgr.Instance.NpcList;
        
        UIInfo.m_n15.RemoveChildrenToPool();        

        for (int i = 0; i < list.Count;i++)
        {
            Npc npc = list[i];
            if (!npc.AtG || npc.Rank != g_emNpcRank.Worker || npc.IsVistor || npc.IsPuppet || npc.IsZombie)
                continue;

            UI_NpcWorkCheckList entry = UIInfo.m_n15.AddItemFromPool() as UI_NpcWorkCheckList;
            entry.m_n14.text = npc.Name;
            // m_Die states: 1 dead, 2 alive but unable to act, 0 otherwise; death is checked
            // first, so a dead NPC never shows state 2.
            if (npc.IsDeath)
            {
                entry.m_Die.selectedIndex = 1;
            }
            else if (!npc.CanDoAction)
            {
                entry.m_Die.selectedIndex = 2;
            }
            else
            {
                entry.m_Die.selectedIndex = 0;
            }

            // Pooled rows keep their combo handler, so the onChanged hook is added only the first
            // time a row is built; the option list is rebuilt for the current worker on each refresh.
            bool firstUse = entry.m_n17.items.Length == 0;
            {
                // Items and values are parallel arrays: the display name at i pairs with the enum
                // number at i. Treat is always offered, and later kinds only if the worker's
                // BehaviouSetting contains them.
                List<string> names = new List<string>() { TFMgr.Get("无") };
                List<string> vals = new List<string>() { "0" };
            
                names.Add(GameDefine.GetWorkName(g_emBehaviourWorkKind.Treat));
                vals.Add(((int)g_emBehaviourWorkKind.Treat).ToString());
                
                // The options are rebuilt on every refresh, so they reflect the worker now in this row.
                for (g_emBehaviourWorkKind w = g_emBehaviourWorkKind.Cooking; w < g_emBehaviourWorkKind.Xiulian; w++)
                {
                    if (!npc.JobEngine.BehaviouSetting.ContainsKey(w)) continue;
                    names.Add(GameDefine.GetWorkName(w));
                    vals.Add(((int)w).ToString());
                }
                
                entry.m_n17.items =names.ToArray();
                entry.m_n17.values = vals.ToArray();
                if (firstUse) entry.m_n17.onChanged.Add(__clickVIP);
            }
            // Setting value selects the option whose value string equals the current VipWork
            // number; data stores the NPC so the handler knows whose row changed.
            entry.m_n17.value = ((int)npc.JobEngine.VipWork).ToString();
            entry.m_n17.data = npc;
            
            entry.m_n13.RemoveChildrenToPool();

            Dictionary<g_emBehaviourWorkKind, int> dictionary = npc.JobEngine.BehaviouSetting;

            for (g_emBehaviourWorkKind tag = g_emBehaviourWorkKind.OutFire; tag < g_emBehaviourWorkKind.Count; tag++)
            {
            
                #region 隐变量
                if (tag == g_emBehaviourWorkKind.Xiulian ||
                    tag == g_emBehaviourWorkKind.Rest ||
                    tag == g_emBehaviourWorkKind.Care || 
                    tag == g_emBehaviourWorkKind.Clean)
                continue;
                #endregion

                
                UI_NpcWorkCheckbox item = entry.m_n13.AddItemFromPool() as UI_NpcWorkCheckbox;
                // Love is reset first because pooled boxes keep their earlier state, and kinds
                // missing from BehaviouSetting skip the block that sets it.
                item.m_Love.selectedIndex = 0;                
                // A checkbox is clickable only when the worker has that kind in BehaviouSetting
                // and it is not banned.
                if (!dictionary.ContainsKey(tag) || npc.JobEngine.CheckBehaviourBan(tag))
                {
                    item.enabled = false;
                }
                else
                {
                    item.enabled = true;
                }

                if (dictionary.ContainsKey(tag))
                {
                    int num2 = dictionary[tag];
                    // A stored value of zero or more counts as enabled; a negative value shows the
                    // box unchecked.
                    item.selected = num2 >= 0;
                    
                    string skillLevel = string.Empty;
                    int skill_love = 0;
                    string tooltips = GameDefine.GetWorkName(tag) + "\n";
                    if (npc.JobEngine.VipWork == tag)
                    {
                        tooltips += TFMgr.Get("(特别关注)\n");
                    }
                    if (GameDefine.BehaviourLinkSkill.ContainsKey(tag))
                    {
                        g_emNpcSkillType skillType = GameDefine.BehaviourLinkSkill[tag];
                        tooltips += string.Format(TFMgr.Get("技能关联:{0}"), GameDefine.GetSkillDesc(skillType, npc));
                        skill_love = npc.PropertyMgr.SkillData.GetSkillLove(skillType);
                        if (!npc.JobEngine.CheckBehaviourBan(tag))
                        {
                            // Skill level shows only for kinds that are not banned, as the ceiling
                            // of the evaluation's x; for example 3.2 is shown as 4. Banned kinds
                            // leave the text empty.
                            skillLevel = Mathf.CeilToInt(npc.PropertyMgr.SkillData.GetSkillEvaluate(skillType).x).ToString();
                        }

                    }
                    else
                    {
                        tooltips += string.Format(TFMgr.Get("技能关联:无"));
                    }
                    item.m_level.text = skillLevel;

                    
                    item.m_Love.selectedIndex =  skill_love;
                    item.tooltips = tooltips + "\n\n" + GameDefine.workBehaviourDesc[tag];
                    item.data = npc;
                    // data and data2 carry the NPC and the work kind to ClickItem, since the
                    // handler receives only the sender.
                    item.data2 = tag;
                    item.m_VIP.selectedIndex = (npc.JobEngine.VipWork == tag) ? 1 : 0;
                    item.onClick.Add(ClickItem);
                    item.onRollOver.Add(ItemRoolOver);
                    item.onRollOut.Add(ItemRoolOut);
                }
            }
        }

        PanelTime.OnShow();
    }

    private void ClickItem(FairyGUI.EventContext context)
    {
        UI_NpcWorkCheckbox item = context.sender as UI_NpcWorkCheckbox;
        // In teach mode an uncheck is undone by re-selecting the box and nothing is written;
        // checking still goes through.
        if (GameMain.Instance.TeachMode)
        {
            if (!item.selected)
            {
                item.selected = true;
                return;
            }
        }

        ObnoVo.Npc npc = item.data as ObnoVo.Npc;
        if (!npc.IsValid || npc.Rank != g_emNpcRank.Worker) return;

        ObnoVo.g_emBehaviourWorkKind work = (g_emBehaviourWorkKind)item.data2;
        npc.JobEngine.ChangeBehaviourEnable(work, item.selected);
        // Clean has no checkbox of its own, so it follows the Carry setting.
        if (work == g_emBehaviourWorkKind.Carry)
        {
            npc.JobEngine.ChangeBehaviourEnable(g_emBehaviourWorkKind.Clean, item.selected);
        }
    }

    private void ItemRoolOver(FairyGUI.EventContext context)
    {
        UI_NpcWorkCheckbox item = context.sender as UI_NpcWorkCheckbox;
        GComponent g = item.parent as GList;
        // The hovered box's index within its row is the column index; the same index picks the box
        // in every row and the header entry.
        int idx = g.GetChildIndex(item);        
        foreach (var chd in UIInfo.m_n15.GetChildren())
        {
            UI_NpcWorkCheckList list = chd as UI_NpcWorkCheckList;
            UI_NpcWorkCheckbox c = list.m_n13.GetChildAt(idx) as UI_NpcWorkCheckbox;
            if (c != null)
            {
                c.m_HighLight.selectedIndex = 1;
            }
        }        
        UI_ItemTextOnlyWork ctrl2 = UIInfo.m_n23.GetChildAt(idx) as UI_ItemTextOnlyWork;
        if (ctrl2 != null)
        {
            ctrl2.m_HighLight.selectedIndex = 1;
        }
    }

    private void ItemRoolOut(FairyGUI.EventContext context)
    {
        UI_NpcWorkCheckbox item = context.sender as UI_NpcWorkCheckbox;
        GComponent g = item.parent as GList;
        int idx = g.GetChildIndex(item);        
        
        foreach (var chd in UIInfo.m_n15.GetChildren())
        {
            UI_NpcWorkCheckList list = chd as UI_NpcWorkCheckList;
            UI_NpcWorkCheckbox c = list.m_n13.GetChildAt(idx) as UI_NpcWorkCheckbox;
            c.m_HighLight.selectedIndex = 0;
        }
        
        UI_ItemTextOnlyWork ctrl2 = UIInfo.m_n23.GetChildAt(idx) as UI_ItemTextOnlyWork;
        ctrl2.m_HighLight.selectedIndex = 0;
    }

	
    protected override void OnHide()
    {
        PanelTime.OnHide();
        // Closing the window also clears the current selection.
        ObnoVo.UILogicMode_Select.Instance.ClearSelect();
    }

    
	protected override void OnUpdate()
    {        
        PanelTime.OnUpdate(Time.deltaTime);
		base.OnUpdate();
    }

}
