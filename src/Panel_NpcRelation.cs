/*
 * Shows how one NPC regards another: a favour value bar with its trend, and a list of favour
 * labels whose tooltips describe each label. UpdateData stores the pair and rebuilds the label
 * list. OnUpdate refreshes the value every frame, and a ModifierFavour event for the stored npc
 * rebuilds the list while the panel is shown.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;
using UnityEngine;

public class Panel_NpcRelation : Panel_Base
{
    public UI_Panel_NpcFavour Panel;

    private Npc npc;

    private Npc him;

    public Panel_NpcRelation(UI_Panel_NpcFavour p)
	{
		this.Panel = p;
		// m_n106 is a virtual list, emptied by setting numItems to 0.
		this.Panel.m_n106.SetVirtual();
	}

    public void ClearMemery()
	{
		this.Panel.m_n106.numItems = 0;
	}

    /// <summary>
    /// Shows the value on a bar offset by +100 against the max of 200 set in UpdateData, so -40
    /// fills 60. The trend icon follows the sign of CurValue, and the tooltip shows CurValue *
    /// 0.0033 per second.
    /// </summary>
    public void UpdateValue(Npc me, Npc him)
	{
		NpcRelation.NpcRelationData relationData = me.PropertyMgr.RelationData.GetRelationData(him);
		if (relationData == null)
		{
			return;
		}
		this.Panel.m_n93.m_value.text = relationData.Value.ToString();
		this.Panel.m_n93.m_Flag.value = (double)(relationData.Value + 100f);
		this.Panel.m_n93.tooltips = $"{relationData.Value}({relationData.CurValue * 0.0033f}/s)";
		if (relationData.CurValue == 0f)
		{
			this.Panel.m_n93.m_Dir.selectedIndex = 0;
		}
		else if (relationData.CurValue < 0f)
		{
			this.Panel.m_n93.m_Dir.selectedIndex = 1;
		}
		else if (relationData.CurValue > 0f)
		{
			this.Panel.m_n93.m_Dir.selectedIndex = 2;
		}
	}

    public void UpdateData(Npc me, Npc h)
	{
		this.npc = me;
		this.him = h;
		// The list is cleared before the null checks, so a null me or a missing relation leaves it
		// empty.
		this.Panel.m_n108.RemoveChildrenToPool();
		if (me == null)
		{
			return;
		}
		NpcRelation.NpcRelationData relationData = me.PropertyMgr.RelationData.GetRelationData(h);
		if (relationData == null)
		{
			return;
		}
		this.Panel.m_n93.m_Small.selectedIndex = 2;
		this.Panel.m_n93.m_Flag.max = 200.0;
		// Each label of each favour kind is added with the name and value of the def variant that
		// GetRealDef picks for the current favour value, carrying the label itself as data.
		ListFix listFix = new ListFix(true);
		foreach (KeyValuePair<string, List<NpcRelation.NpcRelationData.FavourLable>> kv in relationData.FavourLables)
		{
			NpcFavourDef def = NpcMgr.Instance.GetFavourDef(kv.Key);
			NpcFavourDef realDef = def.GetRealDef(relationData.Value);
			for (int i = 0; i < kv.Value.Count; i++)
			{
				NpcRelation.NpcRelationData.FavourLable loopTarget = kv.Value[i];
				listFix.AddItem(GameDefine.GetFixedStory(this.npc, realDef.DisplayName, h, loopTarget.ExTxt, null), realDef.Value, null, loopTarget);
			}
		}
		listFix.ItemDid(delegate(string name, float value, string des, List<object> ds)
		{
			UI_NpcInfoListItem ui_NpcInfoListItem = null;
			NpcRelation.NpcRelationData.FavourLable favourLable = ds[0] as NpcRelation.NpcRelationData.FavourLable;
			ui_NpcInfoListItem = (this.Panel.m_n108.AddItemFromPool() as UI_NpcInfoListItem);
			// Mode 1 marks labels with no duration (Duration <= 0), mode 0 timed ones.
			ui_NpcInfoListItem.m_Mode.selectedIndex = ((favourLable.def.Duration <= 0f) ? 1 : 0);
			// Positive values get a "+": 5 shows "+5", -3 shows "-3".
			ui_NpcInfoListItem.text = string.Format("{0} {1}{2}", name, (value <= 0f) ? string.Empty : "+", value);
			ui_NpcInfoListItem.SetTooltip(new Func<FairyGUI.GObject, object, string>(this.GetTip), ds);
		}, (KeyValuePair<string, ListFix.ListFixItem> d) => (d.Value.value - (d.Value.datas[0] as NpcRelation.NpcRelationData.FavourLable).def.Duration <= 0f) ? 0 : -1000);
	}

    /// <summary>
    /// One block per label in ds, separated by "--". Timed labels add their remaining time,
    /// Duration * DaySecond minus KeepTime.
    /// </summary>
    private string GetTip(FairyGUI.GObject gobj, object obj)
	{
		List<object> list = obj as List<object>;
		string tip = string.Empty;
		foreach (object item in list)
		{
			NpcRelation.NpcRelationData.FavourLable favourLable = (NpcRelation.NpcRelationData.FavourLable)item;
			NpcRelation.NpcRelationData relationData = this.npc.PropertyMgr.RelationData.GetRelationData(this.him);
			NpcFavourDef def = favourLable.def;
			NpcFavourDef realDef = def.GetRealDef(relationData.Value);
			string line = GameDefine.GetFixedStory(this.npc, realDef.Desc, this.him, favourLable.ExTxt, null);
			if (def.Duration > 0f)
			{
				line += string.Format(TFMgr.Get("\n剩余:{0}"), GameDefine.Time2String(def.Duration * World.DaySecond - favourLable.KeepTime, false));
			}
			tip = tip + line + "\n--\n";
		}
		return tip;
	}

    public override void OnShow(object[] objs = null)
	{
		EventMgr.Instance.RegisterEvent(g_emEvent.ModifierFavour, new EventMgr.EventHandler(this.UpdateFavour));
	}

    public override void OnHide()
	{
		EventMgr.Instance.RemoveEvent(g_emEvent.ModifierFavour, new EventMgr.EventHandler(this.UpdateFavour));
	}

    /// <summary>
    /// Keeps the value, bar and trend current each frame once a pair is set.
    /// </summary>
    public override void OnUpdate(float dt)
	{
		if (this.npc != null && this.him != null)
		{
			this.UpdateValue(this.npc, this.him);
		}
	}

    /// <summary>
    /// Rebuilds the labels only for events about the stored npc.
    /// </summary>
    private void UpdateFavour(Thing t, object[] objs)
	{
		if (t != this.npc)
		{
			return;
		}
		this.UpdateData(this.npc, this.him);
	}
}
