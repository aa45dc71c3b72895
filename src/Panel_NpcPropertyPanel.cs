/*
 * Fills an NPC property panel from one Npc: its name, race and age text, a six-point chart, its
 * backstories, skill bars, banned jobs, features and relations, and, for lead NPCs, a list of
 * selectable experience buttons. UpdateData is the entry point. It stores the npc that the event
 * handlers, tooltips and experience logic read later, then calls UpdateSkill and, when asked,
 * UpdateExperience. OnShow registers two event handlers and OnHide removes them; each handler
 * refreshes only when the event's Thing is the current npc. Clicking an experience goes through
 * OnClickItem, which changes the npc's experiences, adjusts the running EPoint total and
 * re-evaluates which buttons are grayed.
 */
using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using FairyGUI;
using UnityEngine;
using ObnoVo.UI.InGame;
using System;

public class Panel_NpcPropertyPanel : Panel_Base
{
	private StarofDavid SoDObj;

	/// <summary>
	/// Skills whose bars UpdateSkill hides for Disciple-rank NPCs.
	/// </summary>
	private List<g_emNpcSkillType> WorkNotHave = new List<g_emNpcSkillType>
	{
		g_emNpcSkillType.Cooking,
		g_emNpcSkillType.Building,
		g_emNpcSkillType.Farming,
		g_emNpcSkillType.Mining
	};

	/// <summary>
	/// Display order of the skill bars. UpdateSkill sums them into three totals by index i / 4, so
	/// entries 0-3, 4-7 and 8-11 form the groups. A thirteenth entry would index past the
	/// three-slot total array.
	/// </summary>
	private g_emNpcSkillType[] skills = new g_emNpcSkillType[]
	{
		g_emNpcSkillType.Mining,
		g_emNpcSkillType.Farming,
		g_emNpcSkillType.Building,
		g_emNpcSkillType.Manual,
		g_emNpcSkillType.SocialContact,
		g_emNpcSkillType.Art,
		g_emNpcSkillType.Cooking,
		g_emNpcSkillType.Medicine,
		g_emNpcSkillType.Fight,
		g_emNpcSkillType.Qi,
		g_emNpcSkillType.DouFa,
		g_emNpcSkillType.DanQi
	};

	private UI_NpcPropertyPanel Panel;

	private Npc npc;

	/// <summary>
	/// Set from outside. When it is non-null, UpdateSkill reads it for every visible skill type, so
	/// it needs an entry for each of them.
	/// </summary>
	private Dictionary<g_emNpcSkillType, float> GNpcSkillMaxScore;

	private bool doorani;

    public Panel_NpcPropertyPanel(UI_NpcPropertyPanel p)
	{
		this.Panel = p;
		// Subscribed once here, so clicks on experience buttons reach OnClickItem however often
		// the list is rebuilt.
		this.Panel.m_n143.m_n149.onClickItem.Add(new EventCallback1(this.OnClickItem));
	}

    /// <summary>
    /// Passing null hides the global comparison bar (m_G index 0) on the next UpdateSkill.
    /// </summary>
    public void SetUpdateNpcsMaxSkillScore(Dictionary<g_emNpcSkillType, float> datas)
	{
		this.GNpcSkillMaxScore = datas;
	}

    /// <summary>
    /// OnHide removes these with new delegates built from the same instance methods, which delegate
    /// equality matches.
    /// </summary>
    public override void OnShow(object[] objs = null)
	{
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcHealthChanged, new EventMgr.EventHandler(this.OnNpcHealthChanged));
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcPropertyChange, new EventMgr.EventHandler(this.OnNpcPropertyChange));
	}

    /// <summary>
    /// A health change refreshes only the skill bars, not the whole panel.
    /// </summary>
    private void OnNpcHealthChanged(Thing t, object[] objs)
	{
		if (t != this.npc)
		{
			return;
		}
		this.UpdateSkill();
	}

    /// <summary>
    /// Runs a full refresh with updateex true, so the experience buttons are rebuilt as well.
    /// </summary>
    private void OnNpcPropertyChange(Thing t, object[] objs)
	{
		if (t != this.npc)
		{
			return;
		}
		this.UpdateData(this.npc, true, true);
	}

    public override void OnHide()
	{
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcHealthChanged, new EventMgr.EventHandler(this.OnNpcHealthChanged));
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcPropertyChange, new EventMgr.EventHandler(this.OnNpcPropertyChange));
	}

    /// <summary>
    /// Tooltip provider for skill bars; obj is the skill type that UpdateSkill passes to
    /// SetTooltip.
    /// </summary>
    private string GetTip(FairyGUI.GObject gobj, object obj)
	{
		g_emNpcSkillType skill_Type = (g_emNpcSkillType)obj;
		return GameDefine.GetSkillDesc(skill_Type, this.npc);
	}

	/// <summary>
	/// Rebuilds one pooled item per entry in skills, so item positions always match array indices
	/// even when items are hidden. The main bar shows evaluate.y out of 50, and the second bar's
	/// scale is evaluate.x / 50 clamped to [0,1]: x = 30 gives 0.6, and x = 80 clamps to 1.
	/// </summary>
	private void UpdateSkill()
	{
		this.Panel.m_n11.RemoveChildrenToPool();
		float[] array = new float[3];
		for (int i = 0; i < this.skills.Length; i++)
		{
			g_emNpcSkillType g_emNpcSkillType = this.skills[i];
			UI_SkillProgressBarDouble ui_SkillProgressBarDouble = this.Panel.m_n11.AddItemFromPool() as UI_SkillProgressBarDouble;
			if (this.npc.Rank == g_emNpcRank.Disciple && this.WorkNotHave.Contains(g_emNpcSkillType))
			{
				// The item stays in the list but invisible, which keeps later positions aligned
				// with skills.
				ui_SkillProgressBarDouble.visible = false;
			}
			else
			{
				ui_SkillProgressBarDouble.visible = true;
				Vector2 skillEvaluate = this.npc.PropertyMgr.SkillData.GetSkillEvaluate(g_emNpcSkillType);
				NpcSkillData.NpcSkillUnit skill = this.npc.PropertyMgr.SkillData.GetSkill(g_emNpcSkillType);
				// With no skill data, this item is not filled and adds nothing to its group total.
				if (skill == null)
				{
					continue;
				}
				// Groups: Mining..Manual go to 0, SocialContact..Medicine to 1, Fight..DanQi to 2.
				// The sum is taken before the Ban check below, so a banned skill still counts.
				array[i / 4] += skillEvaluate.y;
				ui_SkillProgressBarDouble.max = 50.0;
				ui_SkillProgressBarDouble.value = (double)skillEvaluate.y;
				ui_SkillProgressBarDouble.m_bar2.scaleX = Mathf.Clamp(skillEvaluate.x / 50f, 0f, 1f);
				ui_SkillProgressBarDouble.SetTooltip(new Func<FairyGUI.GObject, object, string>(GetTip), g_emNpcSkillType);
				ui_SkillProgressBarDouble.m_level.text = string.Format("{0:N0}", skillEvaluate.x);
				ui_SkillProgressBarDouble.m_text.text = GameDefine.GetSkillName(g_emNpcSkillType, this.npc.Rank == g_emNpcRank.Disciple);
				ui_SkillProgressBarDouble.m_Love.SetSelectedIndex(skill.Love);
				ui_SkillProgressBarDouble.m_icon.url = GameDefine.GetSkillIcon(g_emNpcSkillType, false);
				ui_SkillProgressBarDouble.m_Ban.SetSelectedIndex((!skill.Ban) ? 0 : 1);
				if (this.GNpcSkillMaxScore != null)
				{
					ui_SkillProgressBarDouble.m_G.selectedIndex = 1;
					ui_SkillProgressBarDouble.m_globle.value = (double)this.GNpcSkillMaxScore[g_emNpcSkillType];
				}
				else
				{
					ui_SkillProgressBarDouble.m_G.selectedIndex = 0;
				}
				// Ban overrides after filling: love is reset, the main bar drops to 0 and the
				// level shows "-". The second bar's scale and the tooltip stay as set above.
				if (skill.Ban)
				{
					ui_SkillProgressBarDouble.m_Love.SetSelectedIndex(0);
					ui_SkillProgressBarDouble.value = 0.0;
					ui_SkillProgressBarDouble.m_level.text = "-";
				}
			}
		}
		// All three are reset, and one is highlighted only if its total is strictly above both
		// others. Totals of 20, 20, 5 highlight none.
		this.Panel.m_Gl0.m_Level.selectedIndex = 0;
		this.Panel.m_Gl1.m_Level.selectedIndex = 0;
		this.Panel.m_Gl2.m_Level.selectedIndex = 0;
		if (array[0] > array[1] && array[0] > array[2])
		{
			this.Panel.m_Gl0.m_Level.selectedIndex = 1;
		}
		else if (array[1] > array[0] && array[1] > array[2])
		{
			this.Panel.m_Gl1.m_Level.selectedIndex = 1;
		}
		else if (array[2] > array[0] && array[2] > array[1])
		{
			this.Panel.m_Gl2.m_Level.selectedIndex = 1;
		}
	}

	public void PlayDoorAni(bool play = false)
	{
	}

    /// <summary>
    /// reverse true plays the ExpAni transition backwards.
    /// </summary>
    public void PlayExpAni(bool reverse = false)
	{
		if (!reverse)
		{
			this.Panel.GetTransition("ExpAni").Play();
		}
		else
		{
			this.Panel.GetTransition("ExpAni").PlayReverse();
		}
	}

	/// <summary>
	/// updateex false skips rebuilding the experience buttons. OnClickItem uses this so the button
	/// it just toggled and its EPoint are kept.
	/// </summary>
	public void UpdateData(Npc n, bool hasname = true, bool updateex = true)
	{
		// The previous npc decides the ExpAni direction. Switching from none or from a lead to a
		// non-lead plays it reversed. Switching from none or from a non-lead to a lead plays it
		// forward. Lead to lead, or non-lead to non-lead, plays nothing.
		Npc previous = this.npc;
		this.npc = n;
		this.Panel.m_n32.text = this.npc.Name;
		float aspect = ((float)Screen.width * 1f) / ((float)Screen.height);
		// An aspect ratio above 2.1 always selects 2. Otherwise it selects 1 for a lead and 0 for
		// others. For example, 2560x1080 is about 2.37, giving 2; 1920x1080 is about 1.78.
		this.Panel.m_VIP.selectedIndex = ((!(aspect > 2.1f)) ? ((!this.npc.IsLead) ? 0 : 1) : 2);
		if (previous == null || previous.IsLead)
		{
			if (!this.npc.IsLead)
			{
				this.PlayExpAni(true);
			}
		}
		if (previous == null || !previous.IsLead)
		{
			if (this.npc.IsLead)
			{
				this.PlayExpAni(false);
			}
		}
		RaceDef race = this.npc.Race;
		string arg = (this.npc.Sex != g_emNpcSex.Female) ? race.MaleName : race.FemaleName;

		// Max age is shown only for Disciple rank; other ranks show "?".
		this.Panel.m_n68.text = string.Format(TFMgr.Get("{1}({0})\n{2:F0}岁\n寿元:{3}"), new object[]
		{
			arg,
			race.DisplayName,
			Mathf.FloorToInt(this.npc.Age),
			(this.npc.Rank != g_emNpcRank.Disciple) ? "?" : Mathf.FloorToInt(this.npc.MaxAge).ToString()
		});

		// Chart values: the five base properties divided by 10, plus potential * 15 / 100 in slot
		// 5. A Potential of 2 gives 0.3, which the last tooltip's P format shows as about 30%.
		float[] chartValues = new float[6];
		this.Panel.m_n32.color = ((!this.npc.ComeNpc) ? GameUlt.HtmlString2Color("#F0ECBD") : GameUlt.HtmlString2Color("#9e6404"));
		// Casts 0..4 to g_emNpcBasePropertyType, so the first five enum values must be the charted
		// base properties.
		for (int i = 0; i < 5; i++)
		{
			float value = this.npc.PropertyMgr.BaseData.GetValue((g_emNpcBasePropertyType)i, null);
			chartValues[i] = value / 10f;
		}
		float potential = this.npc.PropertyMgr.Practice.Potential * 15f;
		chartValues[5] = potential / 100f;
		UI_TxtFive[] labels = new UI_TxtFive[]
		{
			this.Panel.m_n80.m_n91,
			this.Panel.m_n80.m_n92,
			this.Panel.m_n80.m_n93,
			this.Panel.m_n80.m_n94,
			this.Panel.m_n80.m_n95,
			this.Panel.m_n80.m_n96
		};
		// Stops one short so that only the five base-property labels are filled here; the sixth,
		// potential, is set just after.
		for (int j = 0; j < labels.Length - 1; j++)
		{
			g_emNpcBasePropertyType basetype = (g_emNpcBasePropertyType)j;
			float value = this.npc.PropertyMgr.BaseData.GetValue(basetype, null);
			labels[j].tooltips = string.Format("{1}:{2:F2}\n{0}", GameDefine.BasePDesc[j], GameDefine.GetBasePropertyName(basetype), value);
		}
		labels[5].tooltips = string.Format("{1}:{2:P}\n{0}", GameDefine.BasePDesc[5], TFMgr.Get("潜力"), chartValues[5]);
		// The chart view is created and attached to the graph once; later calls only push new
		// values into it.
		if (this.SoDObj == null)
		{
			this.SoDObj = StarofDavid.NewView(new Color32(byte.MaxValue, 142, 0, 230), 1f);
			this.SoDObj.transform.localPosition = Vector3.zero;
			this.SoDObj.transform.localScale = Vector3.one * 65f;
			GoWrapper visual = new GoWrapper(this.SoDObj.gameObject);
			this.Panel.m_n80.m_FiveBase.asGraph.SetNativeObject(visual);
		}
		this.SoDObj.UpdateData(chartValues, null);
		// Each of the three backstory slots shows its name and a combined story and logic tooltip,
		// or placeholder text with an empty tooltip.
		if (this.npc.PropertyMgr.BackStory[0] != null)
		{
			this.Panel.m_n18.text = this.npc.PropertyMgr.BackStory[0].Name;
			this.Panel.m_n18.tooltips = GameDefine.GetFixedStory(this.npc, this.npc.PropertyMgr.BackStory[0].Desc, null, null, null) + GameDefine.GetBackStoryLogicDesc(this.npc.PropertyMgr.BackStory[0]);
		}
		else
		{
			this.Panel.m_n18.text = TFMgr.Get("无");
			this.Panel.m_n18.tooltips = string.Empty;
		}
		if (this.npc.PropertyMgr.BackStory[1] != null)
		{
			this.Panel.m_n39.text = this.npc.PropertyMgr.BackStory[1].Name;
			this.Panel.m_n39.tooltips = GameDefine.GetFixedStory(this.npc, this.npc.PropertyMgr.BackStory[1].Desc, null, null, null) + GameDefine.GetBackStoryLogicDesc(this.npc.PropertyMgr.BackStory[1]);
		}
		else
		{
			this.Panel.m_n39.text = TFMgr.Get("无");
			this.Panel.m_n39.tooltips = string.Empty;
		}
		if (this.npc.PropertyMgr.BackStory[2] != null)
		{
			this.Panel.m_n41.text = this.npc.PropertyMgr.BackStory[2].Name;
			this.Panel.m_n41.tooltips = GameDefine.GetFixedStory(this.npc, this.npc.PropertyMgr.BackStory[2].Desc, null, null, null) + GameDefine.GetBackStoryLogicDesc(this.npc.PropertyMgr.BackStory[2]);
		}
		else
		{
			this.Panel.m_n41.text = TFMgr.Get("无");
			this.Panel.m_n41.tooltips = string.Empty;
		}
		this.UpdateSkill();
		bool visible = false;
		// Only job kinds with a positive ban count are listed, and m_CantDo is shown only if at
		// least one is.
		this.Panel.m_n45.RemoveChildrenToPool();
		foreach (KeyValuePair<g_emBehaviourWorkKind, int> kv in this.npc.PropertyMgr.BanJobMap)
		{
			if (kv.Value > 0)
			{
				visible = true;
				UI_NpcInfoListItem ui_NpcInfoListItem = this.Panel.m_n45.AddItemFromPool() as UI_NpcInfoListItem;
				g_emBehaviourWorkKind key = kv.Key;
				ui_NpcInfoListItem.title = GameDefine.GetWorkName(key, false);
				ui_NpcInfoListItem.tooltips = string.Empty;
			}
		}
		this.Panel.m_CantDo.visible = visible;
		if (this.npc.Reaincarnate > 0)
		{
			// Reaincarnate holds an ID when positive. The marker is shown only if that data has a
			// description.
			ReincarnateData reincarnateDataByID = NpcMgr.Instance.GetReincarnateDataByID(this.npc.Reaincarnate);
			if (!string.IsNullOrEmpty(reincarnateDataByID.Desc))
			{
				this.Panel.m_n152.visible = true;
				this.Panel.m_n152.tooltips = reincarnateDataByID.Desc;
			}
			else
			{
				this.Panel.m_n152.visible = false;
			}
		}
		else
		{
			this.Panel.m_n152.visible = false;
		}
		// Features and relations share the m_n37 list. Features use mode 0, relations mode 1. A
		// feature with HideInUI above 0 is skipped.
		this.Panel.m_n37.RemoveChildrenToPool();
		for (int k = 0; k < this.npc.PropertyMgr.FeatureList.Count; k++)
		{
			NpcFeatureDef npcFeatureDef = this.npc.PropertyMgr.FeatureList[k];
			if (npcFeatureDef.HideInUI <= 0)
			{
				UI_FeatureItem ui_FeatureItem = this.Panel.m_n37.AddItemFromPool() as UI_FeatureItem;
				ui_FeatureItem.title = npcFeatureDef.DisplayName;
				ui_FeatureItem.tooltips = GameDefine.GetFixedStory(this.npc, npcFeatureDef.Desc, null, null, null);
				ui_FeatureItem.m_Mode.selectedIndex = 0;
			}
		}
		foreach (KeyValuePair<string, List<Npc>> kv2 in this.npc.PropertyMgr.RelationData.m_mapRelationShips)
		{
			// The label comes from the Opposite of the stored relation key, and that opposite
			// def's Hide flag decides visibility. It reads as "<other>'s <relation>".
			NpcRelationDef relationDef = NpcMgr.Instance.GetRelationDef(kv2.Key);
			relationDef = NpcMgr.Instance.GetRelationDef(relationDef.Opposite);
			if (relationDef.Hide <= 0)
			{
				for (int l = 0; l < kv2.Value.Count; l++)
				{
					Npc npc2 = kv2.Value[l];
					if (npc2 != null)
					{
						UI_FeatureItem ui_FeatureItem2 = this.Panel.m_n37.AddItemFromPool() as UI_FeatureItem;
						ui_FeatureItem2.title = string.Format(TFMgr.Get("{0}的{1}"), npc2.GetName(), relationDef.GetRelationName(npc2, this.npc));
                        ui_FeatureItem2.tooltips = this.npc.GetName() + TFMgr.Get("是") + ui_FeatureItem2.title;
                        ui_FeatureItem2.m_Mode.selectedIndex = 1;
                    }
                }
			}
		}
		// Experience buttons exist only for lead NPCs, and are rebuilt only when updateex is true.
		if (this.npc.IsLead && updateex)
		{
			this.UpdateExperience();
		}
	}

	/// <summary>
	/// Experience point budget: 5 plus the LeadExperienceAddtion property. A value of 3 gives 8.
	/// </summary>
	private int GetMaxExpPoint()
	{
		return 5 + (int)this.npc.GetProperty("LeadExperienceAddtion");
	}

	/// <summary>
	/// On hover, lights every button whose def shares this one's Group. OnExpBntTouchEnd clears
	/// them the same way. An empty Group does nothing.
	/// </summary>
	private void OnExpBntTouchBegin(FairyGUI.EventContext context)
	{
		UI_BntExperience ui_BntExperience = context.sender as UI_BntExperience;
		NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef((string)ui_BntExperience.data);
		if (string.IsNullOrEmpty(def.Group))
		{
			return;
		}
		foreach (GObject gobject in this.Panel.m_n143.m_n149.GetChildren())
		{
			UI_BntExperience ui_BntExperience2 = (UI_BntExperience)gobject;
			NpcExperienceDef def2 = NpcMgr.Instance.ExperienceMgr.GetDef((string)ui_BntExperience2.data);
			if (def2.Group == def.Group)
			{
				ui_BntExperience2.m_Light.selectedIndex = 1;
			}
		}
	}

	private void OnExpBntTouchEnd(FairyGUI.EventContext context)
	{
		UI_BntExperience ui_BntExperience = context.sender as UI_BntExperience;
		NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef((string)ui_BntExperience.data);
		if (string.IsNullOrEmpty(def.Group))
		{
			return;
		}
		foreach (GObject gobject in this.Panel.m_n143.m_n149.GetChildren())
		{
			UI_BntExperience ui_BntExperience2 = (UI_BntExperience)gobject;
			NpcExperienceDef def2 = NpcMgr.Instance.ExperienceMgr.GetDef((string)ui_BntExperience2.data);
			if (def2.Group == def.Group)
			{
				ui_BntExperience2.m_Light.selectedIndex = 0;
			}
		}
	}

	/// <summary>
	/// Sum of Point over the npc's chosen experiences. UpdateExperience rebuilds it from zero and
	/// OnClickItem adjusts it incrementally; the remaining budget is max minus EPoint.
	/// </summary>
	private int EPoint;

	/// <summary>
	/// Lists every def that is not hidden, plus any hidden one the npc already has, then grays
	/// buttons by the current totals.
	/// </summary>
	private void UpdateExperience()
	{
		this.EPoint = 0;
		this.Panel.m_n143.m_n149.RemoveChildrenToPool();
		foreach (KeyValuePair<string, NpcExperienceDef> kv in NpcMgr.Instance.ExperienceMgr.m_mapcExperienceDefs)
		{
			NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef(kv.Key);
			if (def.Hide <= 0 || this.npc.PropertyMgr.ExperienceList.Contains(def))
			{
				UI_BntExperience ui_BntExperience = this.Panel.m_n143.m_n149.AddItemFromPool() as UI_BntExperience;
				ui_BntExperience.onRightClick.Clear();
				ui_BntExperience.title = def.DisplayName;
				ui_BntExperience.data = def.Name;
				// Mode 1 with red text for costs (Point >= 0), mode 2 with green text for
				// negative-point experiences.
				ui_BntExperience.m_Mode.selectedIndex = ((def.Point >= 0) ? 1 : 2);
				ui_BntExperience.m_n25.text = string.Format("{0}", def.Point);
				ui_BntExperience.m_n25.color = ((def.Point >= 0) ? Color.red : Color.green);
				ui_BntExperience.m_n48.visible = (def.Recommend > 0);
				ui_BntExperience.onRollOver.Add(new EventCallback1(this.OnExpBntTouchBegin));
				ui_BntExperience.onRollOut.Add(new EventCallback1(this.OnExpBntTouchEnd));
				string text = GameDefine.GetFixedStory(this.npc, def.Desc, null, null, null);
				if (def.Mutex != null)
				{
					text += TFMgr.Get("\n\n[color=#9e6404]不能共存：[/color]");
					foreach (string name in def.Mutex)
					{
						text = text + "\n" + NpcMgr.Instance.ExperienceMgr.GetDef(name).DisplayName;
					}
				}
				if (def.Recommend > 0)
				{
					text = TFMgr.Get("[新手推荐]\n") + text;
				}
				ui_BntExperience.tooltips = text;
				// Owned experiences start selected and count toward EPoint.
				if (this.npc.PropertyMgr.ExperienceList.Contains(def))
				{
					this.EPoint += def.Point;
					ui_BntExperience.selected = true;
				}
			}
		}
		this.UpdateExperienceState();
	}

	/// <summary>
	/// The button's selected state has already changed when this runs, so flipping it back cancels
	/// the click. Incoming (ComeNpc) NPCs and grayed buttons are refused this way.
	/// </summary>
	private void OnClickItem(EventContext context)
	{
		UI_BntExperience ui_BntExperience = context.data as UI_BntExperience;
		if (this.npc.ComeNpc)
		{
			ui_BntExperience.selected = !ui_BntExperience.selected;
			Wnd_Message.Show(TFMgr.Get("轮回者不能改变经历。"), 1, null, false, null, 0, 0, string.Empty);
			return;
		}
		if (ui_BntExperience.grayed)
		{
			ui_BntExperience.selected = !ui_BntExperience.selected;
			return;
		}
		NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef((string)ui_BntExperience.data);
		if (ui_BntExperience.selected)
		{
			this.npc.PropertyMgr.AddExperience((string)ui_BntExperience.data);
			this.EPoint += def.Point;
		}
		else
		{
			this.npc.PropertyMgr.RemoveExperience((string)ui_BntExperience.data);
			this.EPoint -= def.Point;
		}
		// Refresh without rebuilding the experience list, then regray the buttons against the new
		// EPoint.
		this.UpdateData(this.npc, true, false);
		this.UpdateExperienceState();
		// Defs with a non-zero NpcSlot make the generation window recount NPCs.
		if (def.NpcSlot != 0)
		{
			Wnd_NpcGentrate.Instance.RefreshNpcCount();
		}
	}

	/// <summary>
	/// Grays a button if it is not valid and not owned, or if it is an unowned cost larger than
	/// what remains, or if it is an owned negative entry whose removal would overspend. With max 5
	/// and EPoint 3 (2 left), an unowned Point 3 is grayed. An owned Point -3 is also grayed, since
	/// removing it would raise EPoint to 6.
	/// </summary>
	private void UpdateExperienceState()
	{
		int maxExpPoint = this.GetMaxExpPoint();
		for (int i = 0; i < this.Panel.m_n143.m_n149.numItems; i++)
		{
			UI_BntExperience ui_BntExperience = ((GComponent)this.Panel.m_n143.m_n149).GetChildAt(i) as UI_BntExperience;
			string name = (string)ui_BntExperience.data;
			NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef(name);
			ui_BntExperience.grayed = false;
			if (!this.npc.PropertyMgr.CheckExperienceVaild(def.Name) && !this.npc.PropertyMgr.ExperienceList.Contains(def))
			{
				ui_BntExperience.grayed = true;
			}
			else
			{
				ui_BntExperience.grayed = false;
			}
			if (!ui_BntExperience.grayed && def.Point > 0 && def.Point > maxExpPoint - this.EPoint && !this.npc.PropertyMgr.ExperienceList.Contains(def))
			{
				ui_BntExperience.grayed = true;
			}
			if (!ui_BntExperience.grayed && def.Point < 0 && -def.Point > maxExpPoint - this.EPoint && this.npc.PropertyMgr.ExperienceList.Contains(def))
			{
				ui_BntExperience.grayed = true;
			}
		}
		// Shows the remaining points, which go negative if EPoint exceeds the budget.
		this.Panel.m_n143.m_n147.text = (maxExpPoint - this.EPoint).ToString();
	}
}
