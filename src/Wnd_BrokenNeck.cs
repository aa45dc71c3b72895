/*
 * Shows a breakthrough panel for one NPC's current practice bottleneck and keeps it in step with
 * the game. OnShowUpdate stores the NPC, subscribes to command and practice events, and calls
 * UpdateCancelBnt, which loads the current neck and resets the chosen location key. OnUpdate then
 * redraws every frame: countdown, success rate or pill grade, factor rows, and the resource and
 * item costs checked in UpdateNeed. Event handlers track the location the player picks, move the
 * window aside while picking, and restore it afterwards. OnHide removes the same event
 * subscriptions that OnShowUpdate added.
 */
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;
using ObnoVo.SaveLoad;

public class Wnd_BrokenNeck : Window
{
	private UI_WindowBrokenNeck UIInfo;

	private Npc npc;

	/// <summary>
	/// Target location chosen for the breakthrough. 0 means none is chosen yet; any value above 0
	/// turns on the location rows and the rate or grade text.
	/// </summary>
	private int key;

	/// <summary>
	/// Set only in UpdateCancelBnt, so OnUpdate and the click handlers depend on that call having
	/// run after the window was shown.
	/// </summary>
	private GongStageNeck neck;

	/// <summary>
	/// Window position saved before RightBottom moves the window during location picking, and
	/// restored when picking ends.
	/// </summary>
	private Vector2 oldXy;

	public static Wnd_BrokenNeck Instance
	{
		get
		{
			return UILogicMgr.GetWindow<Wnd_BrokenNeck>();
		}
	}

	protected override void OnInit()
	{
		UIInfo = UI_WindowBrokenNeck.CreateInstance();
		contentPane = UIInfo;
		closeButton = UIInfo.m_frame.m_n5;
		UIInfo.m_n145.onClick.Add(__clickBrokenNeck);
		UIInfo.m_n223.onClick.Add(__clickBrokenGodNeck);
		UIInfo.m_frame.title = string.Empty;
		Center();
	}

	/// <summary>
	/// Turns a factor value into a controller index from 0 to 10, where 5 means equal to the
	/// baseline b. Each started step of offset moves one index away from 5, capped at five steps.
	/// Example: v 1.25, b 1, offset 0.1 gives a ceiling of 2.5, which is 3, so the index is 8. v
	/// 0.85 gives a ceiling of 1.5, which is 2, below the baseline, so the index is 3.
	/// </summary>
	private int GetPlusFlag(float v, float b, float offset)
	{
		int steps = 0;
		int sign = 1;
		if (v >= b)
		{
			v -= b;
			steps = Mathf.Clamp(Mathf.CeilToInt(v / offset), 0, 5);
		}
		else
		{
			v = b - v;
			steps = Mathf.Clamp(Mathf.CeilToInt(v / offset), 0, 5);
			sign = -1;
		}
		return steps * sign + 5;
	}

	protected override void OnUpdate()
	{
		// Closes the window as soon as the NPC is gone or is no longer at a bottleneck. This check
		// must come before any use of neck.
		if (npc == null || !npc.IsValid || !npc.PropertyMgr.Practice.TouchNeck)
		{
			Hide();
			return;
		}
		if (!string.IsNullOrEmpty(neck.Desc) && !World.Instance.IsRealMode)
		{
			UIInfo.m_neckdesc.visible = true;
			UIInfo.m_n175.text = GameDefine.GetFixedStory(null, neck.Desc, null, null, null);
		}
		else
		{
			UIInfo.m_neckdesc.visible = false;
		}
		// The countdown is shown only while the neck has time left and the NPC does not carry the
		// practice-death flag.
		if (neck.NeckCountdown > 0f && !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
		{
			UIInfo.m_time.text = GameDefine.Time2String(npc.PropertyMgr.Practice.GetNeckCountdown());
		}
		else
		{
			UIInfo.m_time.text = string.Empty;
		}
		if (neck.Kind == g_emGongBottleNeckType.Chance)
		{
			// The rate needs a chosen location, because GetBrokenRate takes the key. Real mode
			// hides the number behind a fixed label.
			if (key > 0)
			{
				if (World.Instance.IsRealMode)
				{
					UIInfo.m_n153.text = TFMgr.Get("未知");
				}
				else
				{
					float brokenRate = npc.PropertyMgr.Practice.GetBrokenRate(0, key);
					UIInfo.m_n153.text = GameUlt.GetRateString(brokenRate);
				}
			}
			else
			{
				UIInfo.m_n153.text = TFMgr.Get("选择地点");
			}
			// Rows are filled by child position in m_ps. Children past the listed cases are
			// hidden, so adding a row means adding both a child and a case.
			for (int i = 0; i < UIInfo.m_ps.numChildren; i++)
			{
				UI_PracticeSpeedItem uI_PracticeSpeedItem = UIInfo.m_ps.GetChildAt(i) as UI_PracticeSpeedItem;
				uI_PracticeSpeedItem.visible = true;
				switch (i)
				{
				case 0:
					uI_PracticeSpeedItem.title = TFMgr.Get("经验加成");
					// Factors that are additive use a baseline of 0, and factors that multiply use
					// 1. Each offset sets how much change counts as one step.
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.FailedEffectBroken(1), 0f, 0.1f);
					uI_PracticeSpeedItem.tooltips = TFMgr.Get("从之前突破失败中获得的成功率加成。失败次数越多，成功率越高。");
					break;
				case 1:
					uI_PracticeSpeedItem.title = TFMgr.Get("心境加成");
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.MindStateEffectBroken(), 1f, 0.2f);
					uI_PracticeSpeedItem.tooltips = TFMgr.Get("突破时的心境对突破成功率的影响。");
					break;
				case 2:
					uI_PracticeSpeedItem.title = TFMgr.Get("附加加成");
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.DanEffectBroken(), 1f, 0.1f);
					uI_PracticeSpeedItem.tooltips = TFMgr.Get("突破时正在生效成功率造成影响的附加效果，例如丹药、奇遇等等。");
					break;
				case 3:
					uI_PracticeSpeedItem.title = TFMgr.Get("风水加成");
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.FengshuiEffectBroken(), 0f, 0.02f);
					uI_PracticeSpeedItem.tooltips = TFMgr.Get("突破时门派风水对突破成功率的影响。");
					break;
				case 4:
					uI_PracticeSpeedItem.title = TFMgr.Get("天气加成");
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.GetWeatherEffectBroken(), 0f, 0.02f);
					uI_PracticeSpeedItem.tooltips = TFMgr.Get("突破时的天气对突破成功率的影响。");
					break;
				case 5:
					uI_PracticeSpeedItem.title = TFMgr.Get("阴阳加成");
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.GetLightEffectBroken(), 0f, 0.008f);
					uI_PracticeSpeedItem.tooltips = TFMgr.Get("突破时的阴阳偏向对突破成功率的影响。\n在五行属性中，火木属阳性，在白天得到加成；金水属阴性，在夜晚得到加成；土则需要阴阳均衡。");
					break;
				case 6:
					uI_PracticeSpeedItem.title = TFMgr.Get("时节加成");
					uI_PracticeSpeedItem.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.GetSeasonEffectBroken(), 0f, 0.012f);
					uI_PracticeSpeedItem.tooltips = TFMgr.Get("突破时时节对突破成功率的影响。\n春属木，夏属火，秋属金，冬属水，土属性则在每季末尾最佳。");
					break;
				default:
					uI_PracticeSpeedItem.visible = false;
					break;
				}
			}
			if (key > 0)
			{
				for (int j = 0; j < UIInfo.m_keyps.numChildren; j++)
				{
					UI_PracticeSpeedItem uI_PracticeSpeedItem2 = UIInfo.m_keyps.GetChildAt(j) as UI_PracticeSpeedItem;
					uI_PracticeSpeedItem2.visible = true;
					switch (j)
					{
					case 0:
						uI_PracticeSpeedItem2.title = TFMgr.Get("五行匹配");
						uI_PracticeSpeedItem2.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.ElementEffectBroken(key), 0f, 0.02f);
						uI_PracticeSpeedItem2.tooltips = TFMgr.Get("突破地点的五行属性与功法的匹配度对突破成功率的影响。");
						break;
					case 1:
						uI_PracticeSpeedItem2.title = TFMgr.Get("灵气浓度");
						uI_PracticeSpeedItem2.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.LingEffectBroken(key), 0f, 0.05f);
						uI_PracticeSpeedItem2.tooltips = TFMgr.Get("突破地点的灵气浓度对突破成功率的影响。");
						break;
					default:
						uI_PracticeSpeedItem2.visible = false;
						break;
					}
				}
			}
		}
		else if (neck.Kind == g_emGongBottleNeckType.Gold)
		{
			if (key > 0)
			{
				if (World.Instance.IsRealMode)
				{
					UIInfo.m_n153.text = TFMgr.Get("未知");
				}
				else
				{
					// The grade input scales the location's gold speed by max ling over the base
					// gold absorb effect. GoldDanLevel maps that product to a grade number, which
					// is then shown in Chinese numerals.
					float value = npc.PropertyMgr.Practice.GoldEffectSpeed(key) * (npc.MaxLing / npc.PropertyMgr.Practice.BaseAbsorbEffectGold());
					int num = (int)GameDefine.GetValueByMap(GameDefine.GoldDanLevel, value);
					UIInfo.m_n153.text = string.Format(TFMgr.Get("{0}品"), GameUlt.Num2Chinese(num));
				}
			}
			else
			{
				UIInfo.m_n153.text = TFMgr.Get("选择地点");
			}
			for (int k = 0; k < UIInfo.m_ps.numChildren; k++)
			{
				UI_PracticeSpeedItem uI_PracticeSpeedItem3 = UIInfo.m_ps.GetChildAt(k) as UI_PracticeSpeedItem;
				uI_PracticeSpeedItem3.visible = true;
				switch (k)
				{
				case 0:
					uI_PracticeSpeedItem3.title = TFMgr.Get("心境加成");
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.MindStateEffectGold(), 1f, 0.2f);
					uI_PracticeSpeedItem3.tooltips = TFMgr.Get("结丹时的心境对丹品的影响。");
					break;
				case 1:
					uI_PracticeSpeedItem3.title = TFMgr.Get("天气加成");
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.WeatherEffectGold(), 1f, 0.1f);
					uI_PracticeSpeedItem3.tooltips = TFMgr.Get("结丹时的天气对丹品的影响。");
					break;
				case 2:
					uI_PracticeSpeedItem3.title = TFMgr.Get("阴阳加成");
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.LightEffectGold(), 1f, 0.04f);
					uI_PracticeSpeedItem3.tooltips = TFMgr.Get("结丹时的阴阳偏向对丹品的影响。\n在五行属性中，火木属阳性，在白天得到加成；金水属阴性，在夜晚得到加成；土则需要阴阳均衡。");
					break;
				case 3:
					uI_PracticeSpeedItem3.title = TFMgr.Get("时节加成");
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.SeasonEffectGold(), 1f, 0.06f);
					uI_PracticeSpeedItem3.tooltips = TFMgr.Get("结丹时时节对丹品的影响。\n春属木，夏属火，秋属金，冬属水，土属性则在每季末尾最佳。");
					break;
				case 4:
					uI_PracticeSpeedItem3.title = TFMgr.Get("功法匹配");
					uI_PracticeSpeedItem3.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.GetFiveBaseEfficiency(), 1f, 0.1f);
					uI_PracticeSpeedItem3.tooltips = TFMgr.Get("结丹时自身属性与功法的匹配度对丹品的影响。");
					break;
				default:
					uI_PracticeSpeedItem3.visible = false;
					break;
				}
			}
			if (key > 0)
			{
				for (int l = 0; l < UIInfo.m_keyps.numChildren; l++)
				{
					UI_PracticeSpeedItem uI_PracticeSpeedItem4 = UIInfo.m_keyps.GetChildAt(l) as UI_PracticeSpeedItem;
					uI_PracticeSpeedItem4.visible = true;
					switch (l)
					{
					case 0:
						uI_PracticeSpeedItem4.title = TFMgr.Get("灵气加成");
						// Ling is scaled by 3/200 before it is compared with a baseline of 1.5.
						// Example: ling 100 gives 1.5, which is index 5. Ling 140 gives 2.1, and
						// 0.6/0.3 gives 2 steps, which is index 7.
						uI_PracticeSpeedItem4.m_Mode.selectedIndex = GetPlusFlag(npc.map.GetLing(key) / 200f * 3f, 1.5f, 0.3f);
						uI_PracticeSpeedItem4.tooltips = TFMgr.Get("结丹地点的灵气浓度对结丹效果的影响。");
						break;
					case 1:
						uI_PracticeSpeedItem4.title = TFMgr.Get("五行匹配");
						uI_PracticeSpeedItem4.m_Mode.selectedIndex = GetPlusFlag(npc.PropertyMgr.Practice.ElementEffectGold(key), 1f, 0.1f);
						uI_PracticeSpeedItem4.tooltips = TFMgr.Get("结丹地点的五行属性与功法的匹配度对结丹效果的影响。");
						break;
					default:
						uI_PracticeSpeedItem4.visible = false;
						break;
					}
				}
			}
		}
		else if (neck.Kind == g_emGongBottleNeckType.God)
		{
			for (int m = 0; m < UIInfo.m_keyps.numChildren; m++)
			{
				UI_PracticeSpeedItem uI_PracticeSpeedItem5 = UIInfo.m_keyps.GetChildAt(m) as UI_PracticeSpeedItem;
				uI_PracticeSpeedItem5.visible = true;
				switch (m)
				{
				case 0:
					uI_PracticeSpeedItem5.title = string.Empty;
					// God necks show both location rows at a fixed index with no title or tooltip,
					// since there are no per-location factors to compute.
					uI_PracticeSpeedItem5.m_Mode.selectedIndex = 10;
					uI_PracticeSpeedItem5.tooltips = string.Empty;
					break;
				case 1:
					uI_PracticeSpeedItem5.title = string.Empty;
					uI_PracticeSpeedItem5.m_Mode.selectedIndex = 10;
					uI_PracticeSpeedItem5.tooltips = string.Empty;
					break;
				default:
					uI_PracticeSpeedItem5.visible = false;
					break;
				}
			}
		}
		else if (neck.Kind == g_emGongBottleNeckType.Explore)
		{
			if (World.Instance.IsRealMode)
			{
				UIInfo.m_n222.visible = false;
			}
			else
			{
				UIInfo.m_n222.visible = true;
				// Progress is one minus the consumed story value over the total, shown as a
				// percentage capped at 99. Example: a total of 1200 and 300 consumed gives 75.
				float num2 = npc.PropertyMgr.Practice.CurNeck.ExploreValue * 600f * npc.GetProperty("ExperienceNeckTimeCostCoefficient");
				UIInfo.m_n222.value = Mathf.Min(99f, (1f - npc.PropertyMgr.Practice.StoryBroken / num2) * 100f);
			}
		}
		// UpdateNeed runs every frame and sets the enabled state of both breakthrough buttons
		// last. It therefore overrides what UpdateCancelBnt set for Chance and Gold necks.
		UpdateNeed();
	}

	/// <summary>
	/// Reloads the neck and resets the key, then sets up the layout and buttons for the neck kind.
	/// finish is true when a practice-change event reports completion, and in that case a pending
	/// BrokenNeck command is not offered for cancelling.
	/// </summary>
	private void UpdateCancelBnt(bool finish = false)
	{
		if (!npc.PropertyMgr.Practice.TouchNeck || !npc.CanDoMagic())
		{
			Hide();
			return;
		}
		neck = npc.PropertyMgr.Practice.CurNeck;
		key = 0;
		if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
		{
			UIInfo.m_Mode.selectedIndex = 6;
		}
		else
		{
			// The layout index is the neck kind minus one. The practice-death flag overrides it
			// with index 6.
			UIInfo.m_Mode.selectedIndex = (int)(neck.Kind - 1);
		}
		if (neck.Kind == g_emGongBottleNeckType.Thunder)
		{
			if (World.Instance.IsRealMode)
			{
				UIInfo.m_n217.visible = false;
			}
			else
			{
				UIInfo.m_n217.visible = true;
				if (npc.PropertyMgr.Practice.Gong.ElementKind == g_emElementKind.None)
				{
					UIInfo.m_cloudelement.m_Fouls.selectedIndex = 0;
				}
				else
				{
					// Shows the element that counters the technique's element. None shows index 0
					// and skips the map lookup.
					UIInfo.m_cloudelement.m_Fouls.selectedIndex = GameDefine.ReverseElementContraryMap[(int)npc.PropertyMgr.Practice.Gong.ElementKind];
				}
			}
		}
		else if (neck.Kind == g_emGongBottleNeckType.God)
		{
			UIInfo.m_cloudelement.m_Fouls.selectedIndex = (int)npc.PropertyMgr.Practice.GodElement;
			UIInfo.m_n226.visible = npc.PropertyMgr.Practice.GodCount > 0;
			UIInfo.m_n226.title = npc.PropertyMgr.Practice.GodCount.ToString();
		}
		UIInfo.m_Select.selectedIndex = 0;
		UIInfo.m_element.m_Fouls.selectedIndex = (int)npc.PropertyMgr.Practice.Gong.ElementKind;
		UIInfo.m_neckname.text = $"({npc.GetName()}){neck.DisplayName}";
		UIInfo.m_n145.enabled = false;
		UIInfo.m_n223.enabled = false;
		UIInfo.m_n223.visible = npc.PropertyMgr.Practice.GodCount > 0;
		if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
		{
			UIInfo.m_n145.enabled = false;
			UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
		}
		else if (neck.Kind == g_emGongBottleNeckType.Work)
		{
			UIInfo.m_n145.enabled = (!npc.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken) && npc.CanDoMagic());
			UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
		}
		else
		{
			if (neck.Kind != g_emGongBottleNeckType.Chance)
			{
				// Only Chance necks go on to the cancel button setup, so other kinds leave
				// m_cancel as it was.
				return;
			}
			if (npc.CheckCommandSingle("BrokenNeck", false) is CommandBrokenNeck commandBrokenNeck && !finish)
			{
				UIInfo.m_Select.selectedIndex = 1;
				UIInfo.m_cancel.enabled = true;
				// Clears the handlers before adding the new one, because this method runs again on
				// every practice or command event and would otherwise stack duplicate handlers.
				UIInfo.m_cancel.onClick.Clear();
				UIInfo.m_cancel.onClick.Add(() => {
					if (UIInfo.m_cancel.grayed)
					{
						return;
					}
					npc.RemoveCommand("BrokenNeck");
					// After removing the command, refreshes the window so key and the select state
					// go back to no location.
					UpdateCancelBnt(finish: false);
				});
				// Takes the location from the pending command so the rate and location rows show
				// it without a new pick.
				key = commandBrokenNeck.targetkey;
			}
			else
			{
				UIInfo.m_cancel.enabled = false;
			}
		}
	}

	private void UpdateNeed()
	{
		UIInfo.m_NeedRes.visible = false;
		UIInfo.m_NeedItem.visible = false;
		// Dying or unable to cast, a Die neck, or the practice-death flag turns both buttons off
		// and shows no costs.
		if (!npc.CanDoMagic() || neck.Kind == g_emGongBottleNeckType.Die || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
		{
			UIInfo.m_n145.enabled = false;
			UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
			return;
		}
		UIInfo.m_n145.enabled = !npc.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck);
		UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
		// Only Chance and Gold necks have costs that gate the buttons. Other kinds keep the
		// enabled state set just above.
		if (neck.Kind != g_emGongBottleNeckType.Chance && neck.Kind != g_emGongBottleNeckType.Gold)
		{
			return;
		}
		bool enough = true;
		string text = string.Empty;
		if (neck.Kind == g_emGongBottleNeckType.Chance || neck.Kind == g_emGongBottleNeckType.Gold)
		{
			// Both kinds need 99% of max ling. Example: max ling 1000 requires 990, printed with
			// N0 grouping.
			string lingLine = string.Format("{0}:{1:N0}\n", GameDefine.PracticeResourcTxts[g_emPracticeResourceType.Ling], npc.MaxLing * 0.99f);
			if (!npc.PropertyMgr.Practice.CheckResource(g_emPracticeResourceType.Ling, npc.MaxLing * 0.99f))
			{
				enough = false;
				lingLine = $"<font color=#FF0000>{lingLine}</font>";
			}
			text += lingLine;
		}
		if (neck.ResourceCost != null)
		{
			foreach (GongStageNeck.BottleNeckCost item in neck.ResourceCost)
			{
				string costLine = $"{GameDefine.PracticeResourcTxts[item.kind]}:{item.value}\n";
				if (!npc.PropertyMgr.Practice.CheckResource(item.kind, item.value))
				{
					enough = false;
					costLine = $"<font color=#FF0000>{costLine}</font>";
				}
				text += costLine;
			}
		}
		// enough turns false on any unmet cost, and unmet lines are drawn in red.
		UIInfo.m_NeedRes.visible = !string.IsNullOrEmpty(text);
		UIInfo.m_rescost.text = text;
		text = string.Empty;
		// Returns the previous frame's item labels to the pool before rebuilding, so the list does
		// not grow every frame.
		UIInfo.m_itemcost.RemoveChildrenToPool();
		if (neck.ItemCost != null)
		{
			foreach (ItemCostData item2 in neck.ItemCost)
			{
				string itemLine = $"{GameDefine.GetItemCostDataName(item2)}x{item2.count}\n";
				UI_Lable_icon_text uI_Lable_icon_text = UIInfo.m_itemcost.AddItemFromPool() as UI_Lable_icon_text;
				uI_Lable_icon_text.m_Mode.selectedIndex = 0;
				int quality;
				// An item counts as available if it is in the bag or can be found on the map. The
				// missing state applies only when both lookups return null.
				if (npc.Bag.FindItem(item2.name, 1, out quality, freeze: false, item2.tag, item2.minlevel, item2.maxlevel) == null && npc.map.Things.FindItems(npc, 9999, item2.count, item2.name, 0, item2.tag, item2.minlevel, item2.maxlevel, null) == null)
				{
					uI_Lable_icon_text.m_Mode.selectedIndex = 1;
					enough = false;
				}
				uI_Lable_icon_text.title = itemLine;
				ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, item2.name);
				uI_Lable_icon_text.icon = def.GetTexPath(0);
				uI_Lable_icon_text.m_icon.color = def.Color;
				uI_Lable_icon_text.tooltips = def.Desc;
			}
		}
		UIInfo.m_NeedItem.visible = (UIInfo.m_itemcost.numItems > 0);
		UIInfo.m_itemcost.text = text;
		// Buttons are enabled only when every resource and item is met and the NPC can still cast.
		UIInfo.m_n145.enabled = (enough && npc.CanDoMagic());
		UIInfo.m_n223.enabled = UIInfo.m_n145.enabled;
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		// The first argument must be the Npc. The events subscribed here are removed in OnHide, so
		// showing the window again does not subscribe twice.
		npc = (Npc)objs[0];
		EventMgr.Instance.RegisterEvent(g_emEvent.IndividualEnter, OnIndividualEnter);
		EventMgr.Instance.RegisterEvent(g_emEvent.IndividualLeave, OnIndividualLeave);
		EventMgr.Instance.RegisterEvent(g_emEvent.IndividualUpdate, OnIndividualUpdate);
		EventMgr.Instance.RegisterEvent(g_emEvent.IndividualApply, OnIndividualApply);
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcPracticeChange, OnGongUpdate);
		UpdateCancelBnt();
	}

	private void OnGongUpdate(Thing t, object[] objs)
	{
		if (t != npc)
		{
			return;
		}
		bool finish = false;
		if (objs.Length > 0)
		{
			// A true first argument marks a finished breakthrough and is passed on to
			// UpdateCancelBnt.
			finish = (bool)objs[0];
		}
		UpdateCancelBnt(finish);
	}

	private void OnIndividualEnter(Thing t, object[] objs)
	{
		switch ((g_emIndividualCommandType)objs[0])
		{
		case g_emIndividualCommandType.BrokenNeck:
		case g_emIndividualCommandType.BrokenGodNeck:
			// Picking a location for either breakthrough command saves the position and moves the
			// window into a corner, which OnIndividualLeave undoes.
			oldXy = base.xy;
			RightBottom();
			if (neck.Kind != g_emGongBottleNeckType.God && neck.Kind != g_emGongBottleNeckType.Thunder)
			{
				UIInfo.m_A.selectedIndex = 1;
			}
			break;
		}
	}

	private void OnIndividualApply(Thing t, object[] objs)
	{
		switch ((g_emIndividualCommandType)objs[0])
		{
		case g_emIndividualCommandType.BrokenNeck:
		case g_emIndividualCommandType.BrokenGodNeck:
			UpdateCancelBnt();
			break;
		}
	}

	private void OnIndividualLeave(Thing t, object[] objs)
	{
		// Runs for any command leaving, not only breakthrough ones. It clears the selection and
		// key, then restores the saved position.
		UIInfo.m_Select.selectedIndex = 0;
		key = 0;
		UpdateCancelBnt();
		base.xy = oldXy;
		UIInfo.m_A.selectedIndex = 0;
	}

	private void OnIndividualUpdate(Thing t, object[] objs)
	{
		switch ((g_emIndividualCommandType)objs[0])
		{
		case g_emIndividualCommandType.BrokenNeck:
		case g_emIndividualCommandType.BrokenGodNeck:
			// The second argument carries the location currently picked, which drives the location
			// rows in OnUpdate.
			key = (int)objs[1];
			break;
		}
	}

	private void __clickBrokenNeck(EventContext context)
	{
		if (!UIInfo.m_n145.grayed)
		{
			Wnd_NpcInfo.Instance.Hide();
			if (neck.Kind != g_emGongBottleNeckType.Thunder && neck.Kind != g_emGongBottleNeckType.God)
			{
				UIInfo.m_Select.selectedIndex = 1;
			}
			else
			{
				UpdateCancelBnt();
			}
			// These kinds need a location to be picked first, so they enter individual command
			// mode. Other kinds start the breakthrough right away.
			if (neck.Kind == g_emGongBottleNeckType.Chance || neck.Kind == g_emGongBottleNeckType.Gold || neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
			{
				UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data
				{
					Icon = "res/Sprs/ui/icon_tupo01"
				}, updateToggle: false, npc, g_emIndividualCommandType.BrokenNeck);
			}
			else
			{
				npc.PropertyMgr.Practice.BeginBroken();
				UpdateCancelBnt();
			}
		}
	}

	private void __clickBrokenGodNeck(EventContext context)
	{
		if (!UIInfo.m_n223.grayed)
		{
			Wnd_NpcInfo.Instance.Hide();
			UpdateCancelBnt();
			UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, new UIMainMenuListDef_Data
			{
				Icon = "res/Sprs/ui/icon_tupo01"
			}, updateToggle: false, npc, g_emIndividualCommandType.BrokenGodNeck);
		}
	}

	protected override void OnHide()
	{
		UIInfo.m_Select.selectedIndex = 0;
		EventMgr.Instance.RemoveEvent(g_emEvent.IndividualEnter, OnIndividualEnter);
		EventMgr.Instance.RemoveEvent(g_emEvent.IndividualLeave, OnIndividualLeave);
		EventMgr.Instance.RemoveEvent(g_emEvent.IndividualUpdate, OnIndividualUpdate);
		EventMgr.Instance.RemoveEvent(g_emEvent.IndividualApply, OnIndividualApply);
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcPracticeChange, OnGongUpdate);
	}
}
