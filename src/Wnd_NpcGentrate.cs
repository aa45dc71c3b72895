/*
 * Drives the character creation screen that runs before play starts: it rolls or hand-builds the
 * starting NPCs through the shared NpcRandomMechine, shows their stats, relations and a rendered
 * model, then assigns starting jobs and closes. The list selection index is the NPC index used by
 * every handler. Rerolling NPC 0 first trims the slot count to 3, then replays slot changes
 * buffered by OnNpcSlotChanged while the randoming flag was set. A 3D model refresh is deferred
 * through the updateMod countdown and finished by the NpcView render callback.
 */
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;
using UnityEngine;

public class Wnd_NpcGentrate : Window
{
	private UI_NpcGenerate UIInfo;

	private UI_NpcPropertyPanel PPanel;

	/// <summary>
	/// Holds the NPC array that every handler indexes with the list's selectedIndex; InitData must
	/// set it before OnUpdate runs, because OnUpdate reads npcs[0].
	/// </summary>
	public NpcRandomMechine Mechine;

	/// <summary>
	/// Set from the first argument of OnShowUpdate. When true, EnterGame calls
	/// World.Instance.PlayerReady.
	/// </summary>
	public bool Frist;

	private Panel_NpcPropertyPanel NpcPropertyPanel;

	private NpcView ModView;

	private Npc lastnpc;

	private bool pause;

	/// <summary>
	/// True only while Mechine.RandomNpc runs. During that time OnNpcSlotChanged adds slot changes
	/// to newslot instead of applying them.
	/// </summary>
	private bool randoming;

	/// <summary>
	/// Net slot change buffered during a reroll. ClearNpcSolt applies it and then resets it to 0.
	/// </summary>
	private int newslot;

	private Dictionary<int, string[]> Names = new Dictionary<int, string[]>();

	private Dictionary<int, int> Sexs = new Dictionary<int, int>();

	private Dictionary<g_emNpcSkillType, float> NpcsMaxSkillScore = new Dictionary<g_emNpcSkillType, float>();

	/// <summary>
	/// Characters stripped from entered names.
	/// </summary>
	private char[] cs = new char[3] { '\n', '\0', '\t' };

	/// <summary>
	/// Work kinds filled by skill-based choice in EnterGame. Kinds without a
	/// GameDefine.BehaviourLinkSkill entry are skipped.
	/// </summary>
	private List<g_emBehaviourWorkKind> NeedFix = new List<g_emBehaviourWorkKind>
	{
		g_emBehaviourWorkKind.Build,
		g_emBehaviourWorkKind.Cooking,
		g_emBehaviourWorkKind.Mine,
		g_emBehaviourWorkKind.Hunting,
		g_emBehaviourWorkKind.Plant,
		g_emBehaviourWorkKind.Sew,
		g_emBehaviourWorkKind.Smithing,
		g_emBehaviourWorkKind.Treat
	};

	/// <summary>
	/// Work kinds given to the NPC with the fewest counted jobs, with no skill involved.
	/// </summary>
	private List<g_emBehaviourWorkKind> NeedFix2 = new List<g_emBehaviourWorkKind> { g_emBehaviourWorkKind.Cutoff };

	/// <summary>
	/// Seconds left before the model is rebuilt. The small starting value makes the first OnUpdate
	/// build it almost at once.
	/// </summary>
	private float updateMod = 0.001f;

	public static Wnd_NpcGentrate Instance => UILogicMgr.GetWindow<Wnd_NpcGentrate>();

	protected override void OnInit()
	{
		UIInfo = UI_NpcGenerate.CreateInstance();
		base.contentPane = UIInfo;
		UIInfo.m_n67.onClickItem.Add(__clickSelectIndex);
		UIInfo.m_entergame.onClick.Add(__clickOK);
		UIInfo.m_back.onClick.Add(delegate
		{
			MapCamera.Instance.CloseCamaeras();
			GameWatch.Instance.Back2Menu();
		});
		NpcPropertyPanel = new Panel_NpcPropertyPanel(UIInfo.m_PropertyPanel);
		UIInfo.m_PropertyPanel.m_n48.onClick.Add(__clickRandom);
		UIInfo.m_PropertyPanel.m_Mode.SetSelectedIndex(0);
		UIInfo.m_PropertyPanel.m_n78.onClick.Add(__clickInputNpc);
		UIInfo.m_PropertyPanel.m_n76.onClick.Add(SetName);
		// The model camera renders into NpcViewTex, which UpdateMod binds, so this image shows the
		// NPC model.
		UIInfo.m_PropertyPanel.m_mod.texture = new NTexture(RenderPool.Instance.NpcViewTex);
		base.modal = true;
		MakeFullScreen();
	}

	private void UpdateNpcsMaxSkillScore()
	{
		NpcsMaxSkillScore.Clear();
		// Iterates the enum numerically, which requires every skill from Fight to Entertain to be
		// contiguous values. The max starts at 0, so a skill where every score is negative is
		// recorded as 0.
		for (g_emNpcSkillType skillType = g_emNpcSkillType.Fight; skillType <= g_emNpcSkillType.Entertain; skillType++)
		{
			float maxScore = 0f;
			Npc[] npcs = Mechine.npcs;
			foreach (Npc npc in npcs)
			{
				float x = npc.PropertyMgr.SkillData.GetSkillEvaluate(skillType).x;
				if (x > maxScore)
				{
					maxScore = x;
				}
			}
			NpcsMaxSkillScore[skillType] = maxScore;
		}
		NpcPropertyPanel.SetUpdateNpcsMaxSkillScore(NpcsMaxSkillScore);
	}

	private void OnSexChange()
	{
	}

	private void OnNameChange()
	{
	}

	private void SetName()
	{
		// NPCs with ComeNpc set cannot be renamed. UpdateHead(mod: false) below refreshes the
		// button titles without reloading the model.
		if (Mechine.npcs[UIInfo.m_n67.selectedIndex].ComeNpc)
		{
			Wnd_Message.Show(TFMgr.Get("轮回者不能改变姓名。"));
		}
		else
		{
			Wnd_InputNpc.Instance.InputName(delegate(string f, string l, string n, g_emNpcSex sex)
			{
				int selectedIndex = UIInfo.m_n67.selectedIndex;
				Npc[] npcs = Mechine.npcs;
				foreach (Npc npc in npcs)
				{
					// The duplicate check skips the selected NPC, so re-entering its own current
					// name is accepted.
					if (npc.PropertyMgr.PrefixName == f && npc.PropertyMgr.SuffixName == l && npc != Mechine.npcs[selectedIndex])
					{
						Wnd_Message.Show(TFMgr.Get("这个姓名已经存在了"));
						return;
					}
				}
				if (GameUlt.WordCheck(f + l))
				{
					Wnd_Message.Show(TFMgr.Get("文中含有敏感词汇，请斟酌后重书。"));
				}
				else
				{
					Mechine.npcs[selectedIndex].PropertyMgr.ChangeName(f, l);
					Mechine.npcs[selectedIndex].SetName();
					NpcPropertyPanel.UpdateData(Mechine.npcs[selectedIndex]);
					UpdateHead(mod: false);
				}
			}, Mechine.npcs[UIInfo.m_n67.selectedIndex].PropertyMgr.PrefixName, Mechine.npcs[UIInfo.m_n67.selectedIndex].PropertyMgr.SuffixName);
		}
	}

	private void __clickInputNpc()
	{
		if (GameWatch.Instance.NewbeeMode)
		{
			Wnd_Message.Show(TFMgr.Get("新人模式下不能改变角色，请直接进入游戏。"));
		}
		else
		{
			Wnd_InputNpc.Instance.Show(delegate(string f, string l, string n, g_emNpcSex sex)
			{
				// Unlike SetName, this path trims newline, null and tab from both ends before
				// checking names.
				f = f.Trim(cs);
				l = l.Trim(cs);
				int selectedIndex = UIInfo.m_n67.selectedIndex;
				Npc[] npcs = Mechine.npcs;
				foreach (Npc npc in npcs)
				{
					if (npc.PropertyMgr.PrefixName == f && npc.PropertyMgr.SuffixName == l && npc != Mechine.npcs[selectedIndex])
					{
						Wnd_Message.Show(TFMgr.Get("这个姓名已经存在了"));
						return;
					}
				}
				if (GameUlt.WordCheck(f + l))
				{
					Wnd_Message.Show(TFMgr.Get("文中含有敏感词汇，请斟酌后重书。"));
					return;
				}
				// The seed is built from first name, last name, nick and sex, with those
				// characters removed. Identical input gives the same GameUlt.SeedOf value, so the
				// same NPC is rolled.
				string text = f + l + n + sex;
				text = text.Replace("\n", string.Empty);
				text = text.Replace("\0", string.Empty);
				text = text.Replace("\t", string.Empty);
				// For the lead, the slot count is first forced to 3. Slot changes raised while
				// randoming is true are then applied by ClearNpcSolt(). RefreshNpcCount rebuilds
				// the whole list because the count may have changed.
				if (selectedIndex == 0)
				{
					ClearNpcSolt(3);
				}
				randoming = true;
				Npc newNpc = Mechine.RandomNpc(selectedIndex, true, sex, GameUlt.SeedOf(text), selectedIndex == 0, f, l, true);
				if (selectedIndex == 0)
				{
					ClearNpcSolt();
				}
				randoming = false;
				newNpc.Nick = n;
				if (selectedIndex == 0)
				{
					newNpc.IsLead = true;
					RefreshNpcCount();
				}
				else
				{
					UpdateNpcsMaxSkillScore();
					NpcPropertyPanel.UpdateData(Mechine.npcs[selectedIndex]);
					UpdateHead();
				}
			});
		}
	}

	/// <summary>
	/// Calls AddNpcSlot or RemoveNpcSlot |count − npcs.Length| times. Example: count 3 with 5 NPCs
	/// gives diff −2, so two removals. With count 0 the target is npcs.Length + newslot, so only
	/// the buffered change is applied. Example: newslot 1 gives one AddNpcSlot.
	/// </summary>
	private void ClearNpcSolt(int count = 0)
	{
		if (count == 0)
		{
			count = Mechine.npcs.Length + newslot;
		}
		int diff = count - Mechine.npcs.Length;
		for (int i = 0; i < Mathf.Abs(diff); i++)
		{
			if (diff > 0)
			{
				Mechine.AddNpcSlot();
			}
			else
			{
				Mechine.RemoveNpcSlot();
			}
		}
		newslot = 0;
	}

	private void EnterGame()
	{
		for (int i = 0; i < Mechine.npcs.Length; i++)
		{
			Npc npc = Mechine.npcs[i];
			// Every NPC is set to Worker and placed on the map before any job is chosen.
			npc.ChangeRank(g_emNpcRank.Worker, true, false, true);
		}
		Mechine.PutDownAllNpc();
		Dictionary<int, List<g_emBehaviourWorkKind>> bestJobs = new Dictionary<int, List<g_emBehaviourWorkKind>>();
		// First pass: for each linked work kind, the highest skill evaluation wins. Ties go to the
		// earlier NPC. NPCs whose skill is banned or whose job is banned are skipped. bestJobs
		// records, per NPC ID, the kinds each NPC is best at.
		foreach (g_emBehaviourWorkKind needFix in NeedFix)
		{
			if (!GameDefine.BehaviourLinkSkill.ContainsKey(needFix))
			{
				continue;
			}
			Npc bestNpc = null;
			float bestScore = -100f;
			g_emNpcSkillType skillType = GameDefine.BehaviourLinkSkill[needFix];
			for (int j = 0; j < Mechine.npcs.Length; j++)
			{
				Npc candidate = Mechine.npcs[j];
				ObnoVo.NpcSkillData.NpcSkillUnit skill = candidate.PropertyMgr.SkillData.GetSkill(skillType);
				if (!skill.Ban && !candidate.PropertyMgr.IsJobBan(needFix))
				{
					Vector2 skillEvaluate = candidate.PropertyMgr.SkillData.GetSkillEvaluate(skillType);
					float x = skillEvaluate.x;
					if (x > bestScore)
					{
						bestNpc = candidate;
						bestScore = x;
					}
				}
			}
			if (bestNpc != null)
			{
				if (bestJobs.ContainsKey(bestNpc.ID))
				{
					bestJobs[bestNpc.ID].Add(needFix);
				}
				else
				{
					bestJobs[bestNpc.ID] = new List<g_emBehaviourWorkKind> { needFix };
				}
			}
		}
		Dictionary<int, int> jobCounts = new Dictionary<int, int>();
		foreach (g_emBehaviourWorkKind kind in NeedFix)
		{
			if (!GameDefine.BehaviourLinkSkill.ContainsKey(kind))
			{
				continue;
			}
			Npc chosen = null;
			float chosenScore = -100f;
			g_emNpcSkillType skillType = GameDefine.BehaviourLinkSkill[kind];
			for (int k = 0; k < Mechine.npcs.Length; k++)
			{
				Npc candidate = Mechine.npcs[k];
				// The kind is disabled for every NPC in the loop, including banned ones, so at
				// most the chosen NPC ends up with it enabled.
				candidate.JobEngine.ChangeBehaviourEnable(kind, enable: false);
				ObnoVo.NpcSkillData.NpcSkillUnit skill = candidate.PropertyMgr.SkillData.GetSkill(skillType);
				if (!skill.Ban && !candidate.PropertyMgr.IsJobBan(kind))
				{
					Vector2 skillEvaluate = candidate.PropertyMgr.SkillData.GetSkillEvaluate(skillType);
					// Score is evaluation + Love × 3 + a random offset from World.RandomRange(−10,
					// 10). Anyone at or below −100 is never chosen.
					float score = skillEvaluate.x + skill.Love * 3f + (float)World.RandomRange(-10, 10);
					List<g_emBehaviourWorkKind> value = null;
					if (bestJobs.TryGetValue(candidate.ID, out value) && !value.Contains(kind))
					{
						// An NPC that is best at more than three other kinds, but not this one, is
						// penalised. Example: best at 5 kinds, penalty (5 − 3) × 5 = 10.
						score -= (float)Mathf.Max(0, value.Count - 3) * 5f;
					}
					if (score > chosenScore)
					{
						chosen = candidate;
						chosenScore = score;
					}
				}
			}
			if (chosen != null)
			{
				chosen.JobEngine.ChangeBehaviourEnable(kind, enable: true);
				if (jobCounts.ContainsKey(chosen.ID))
				{
					jobCounts[chosen.ID]++;
				}
				else
				{
					jobCounts[chosen.ID] = 1;
				}
			}
		}
		foreach (g_emBehaviourWorkKind item in NeedFix2)
		{
			Npc chosen = null;
			// An NPC missing from jobCounts counts as 999, which never beats the starting 999.
			// Only NPCs given a job above can take these kinds, and ties go to the earliest NPC.
			int fewestJobs = 999;
			for (int l = 0; l < Mechine.npcs.Length; l++)
			{
				Npc candidate = Mechine.npcs[l];
				candidate.JobEngine.ChangeBehaviourEnable(item, enable: false);
				if (!candidate.PropertyMgr.IsJobBan(item))
				{
					int jobs = 999;
					if (jobCounts.ContainsKey(candidate.ID))
					{
						jobs = jobCounts[candidate.ID];
					}
					if (jobs < fewestJobs)
					{
						chosen = candidate;
						fewestJobs = jobs;
					}
				}
			}
			if (chosen != null)
			{
				chosen.JobEngine.ChangeBehaviourEnable(item, enable: true);
				if (jobCounts.ContainsKey(chosen.ID))
				{
					jobCounts[chosen.ID]++;
				}
				else
				{
					jobCounts[chosen.ID] = 1;
				}
			}
		}
		if (Frist)
		{
			World.Instance.PlayerReady();
		}
		// Runs after jobs are set and before the window hides.
		Resources.UnloadUnusedAssets();
		Hide();
	}

	public void __clickOK(EventContext context)
	{
		// m_NeedEPoint is shown by OnUpdate when the lead NPC has no experiences. Only the answer
		// "1" from the confirm dialog proceeds.
		if (UIInfo.m_NeedEPoint.visible)
		{
			Wnd_Message.Show(TFMgr.Get("主要角色未选择经历,确定要直接进入游戏吗？"), 2, delegate(string rs)
			{
				if (rs == "1")
				{
					EnterGame2();
				}
			});
		}
		else
		{
			EnterGame2();
		}
	}

	private void EnterGame2()
	{
		string text = string.Empty;
		// Only players with NewCount of 3 or below are warned. Fewer than 2 or more than 4 NPCs
		// triggers the confirm; otherwise the game starts directly.
		if (GlobleDataMgr.Instance.NewCount <= 3)
		{
			if (Mechine.npcs.Length < 2)
			{
				text = TFMgr.Get("初始人员偏少，可能会因为人手的不足带来生存的压力。");
			}
			if (Mechine.npcs.Length > 4)
			{
				text = TFMgr.Get("初始人员偏多，可能会因为物资不够而带来生存的压力。");
			}
		}
		if (text != string.Empty)
		{
			Wnd_Message.Show(text + TFMgr.Get("\n因为你尚未完全熟悉游戏,建议使用二到四人开局。\n要直接进入吗？"), 2, delegate(string rs)
			{
				if (rs == "1")
				{
					EnterGame();
				}
			});
		}
		else
		{
			EnterGame();
		}
	}

	public void RefreshNpcCount()
	{
		InitData(Mechine);
	}

	public void InitData(NpcRandomMechine mechine)
	{
		Mechine = mechine;
		// Newbee mode rolls four fixed NPCs from GameDefine.NewbeeNpcs. Each row is read as sex
		// number, first name, last name, and seeded like manual input but without a nick. After
		// NPC 0 the slot count is set to 4.
		if (GameWatch.Instance.NewbeeMode)
		{
			for (int i = 0; i < 4; i++)
			{
				randoming = true;
				string[] array = GameDefine.NewbeeNpcs[i];
				string firstName = array[1];
				string lastName = array[2];
				g_emNpcSex sex = (g_emNpcSex)int.Parse(array[0]);
				string seed = firstName + lastName + sex;
				seed = seed.Replace("\n", string.Empty);
				seed = seed.Replace("\0", string.Empty);
				seed = seed.Replace("\t", string.Empty);
				Npc npc = Mechine.RandomNpc(i, true, (g_emNpcSex)int.Parse(array[0]), GameUlt.SeedOf(seed), i == 0, array[1], array[2], true);
				randoming = false;
				if (i == 0)
				{
					ClearNpcSolt(4);
				}
				if (i == 0)
				{
					npc.IsLead = true;
				}
			}
		}
		// The list is rebuilt from the pool with one button per NPC. NPC 0 is always marked lead
		// and selected.
		UIInfo.m_n67.RemoveChildrenToPool();
		for (int j = 0; j < Mechine.npcs.Length; j++)
		{
			GObject item = UIInfo.m_n67.AddItemFromPool();
			item.asButton.title = Mechine.npcs[j].GetName();
			if (j == 0)
			{
				Mechine.npcs[j].IsLead = true;
			}
		}
		UIInfo.m_n67.selectedIndex = 0;
		UpdateHead();
		UpdateNpcsMaxSkillScore();
		NpcPropertyPanel.UpdateData(Mechine.npcs[0]);
	}

	private void UpdateHead(bool mod = true)
	{
		Npc npc = Mechine.npcs[UIInfo.m_n67.selectedIndex];
		if (mod)
		{
			// Restarts a 0.2-second delay, so quick selection changes rebuild the model only once,
			// after the last one.
			updateMod = 0.2f;
			UIInfo.m_loading.visible = true;
		}
		for (int i = 0; i < Mechine.npcs.Length; i++)
		{
			UI_WndBnt_NpcGenerate button = UIInfo.m_n67.GetChildAt(i) as UI_WndBnt_NpcGenerate;
			Npc other = Mechine.npcs[i];
			button.title = other.Name;
			button.m_Mode.selectedIndex = ((!other.IsLead) ? 0 : 1);
			// Relations are read from the selected NPC toward each listed NPC, including itself. A
			// null relation clears the tooltip.
			ObnoVo.NpcRelation.NpcRelationData relationData = npc.PropertyMgr.RelationData.GetRelationData(other);
			if (relationData != null)
			{
				float favour = 0f;
				string text = string.Empty;
				foreach (KeyValuePair<string, List<ObnoVo.NpcRelation.NpcRelationData.FavourLable>> pair in relationData.FavourLables)
				{
					for (int j = 0; j < pair.Value.Count; j++)
					{
						ObnoVo.NpcRelation.NpcRelationData.FavourLable label = pair.Value[j];
						// GetRealDef receives the running favour total, so label order affects
						// results. Labels of value 0 are omitted. Example: +5 then −3 gives favour
						// 5, then 2, and two lines "+5" and "-3".
						NpcFavourDef realDef = label.def.GetRealDef(favour);
						if (realDef.Value != 0)
						{
							favour += (float)realDef.Value;
							text += $"[{GameDefine.GetFixedStory(npc, realDef.DisplayName, other, label.ExTxt)}] {((realDef.Value > 0) ? "+" : string.Empty)}{realDef.Value}\n";
						}
					}
				}
				text = string.Format(TFMgr.Get("{0}与{1}感情基础\n{2}"), npc.GetName(), other.GetName(), text);
				button.tooltips = text;
			}
			else
			{
				button.tooltips = string.Empty;
			}
		}
	}

	private void UpdateMod(int index)
	{
		Npc npc = Mechine.npcs[index];
		// The NpcShow prefab is created once and reused. It is destroyed in OnHide.
		if (ModView == null)
		{
			GameObject gameObject = Object.Instantiate(Resources.Load("NpcShow")) as GameObject;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			gameObject.GetComponentInChildren<Camera>().targetTexture = RenderPool.Instance.NpcViewTex;
			ModView = gameObject.AddComponent<NpcView>();
			ModView.OnRenderFinished += OnRenderFinished;
			ModView.JustShow = true;
			ModView.RotHandle = ModView.transform;
			ModView.ShadowHandle = ModView.transform;
			ModView.SetLayer(10);
		}
		// The model stays hidden until OnRenderFinished fires for the new NPC.
		ModView.SetVisable(false);
		ModView.transform.localScale = Vector3.one * npc.Scale;
		ModView.npc = npc;
		ModView.needUpdateMod = true;
		NpcPropertyPanel.PlayDoorAni(play: false);
	}

	private void OnRenderFinished()
	{
		ModView.SetVisable(true);
		// IsF is 1 only when GetLogicSex is Female.
		int isFemale = ((ModView.npc.GetLogicSex() != g_emNpcSex.Female) ? 0 : 1);
		ModView.DoPlayAnimation("Idle", 0f);
		ModView.SetAniFloat("IsF", isFemale);
		ModView.skinrender.sharedMaterial.color = Color.white;
		UIInfo.m_loading.visible = false;
		NpcPropertyPanel.PlayDoorAni(play: true);
	}

	private void __clickSelectIndex(EventContext context)
	{
		GButton gButton = (GButton)context.data;
		// Selection uses the clicked button's child index, which matches the NPC index because
		// InitData adds one button per NPC in order.
		int childIndex = UIInfo.m_n67.GetChildIndex(gButton);
		NpcPropertyPanel.UpdateData(Mechine.npcs[childIndex]);
		UpdateHead();
	}

	private void __clickRandom(EventContext context)
	{
		if (GameWatch.Instance.NewbeeMode)
		{
			Wnd_Message.Show(TFMgr.Get("新人模式下不能改变角色，请直接开始游戏。"));
			return;
		}
		int selectedIndex = UIInfo.m_n67.selectedIndex;
		RandomNpc(selectedIndex);
	}

	public void RandomNpc(int index)
	{
		if (index == 0)
		{
			ClearNpcSolt(3);
		}
		randoming = true;
		// A plain reroll with no sex, name or seed. For index 0 it uses the same slot handling and
		// list rebuild as the entered-NPC path.
		Npc npc = Mechine.RandomNpc(index, true, g_emNpcSex.None, 0, false, null, null, false);
		randoming = false;
		if (index == 0)
		{
			ClearNpcSolt();
		}
		if (index == 0)
		{
			npc.IsLead = true;
		}
		if (index == 0)
		{
			RefreshNpcCount();
		}
		UpdateNpcsMaxSkillScore();
		NpcPropertyPanel.UpdateData(Mechine.npcs[index]);
		UpdateHead();
	}

	protected override void OnHide()
	{
		// Undoes what OnShowUpdate set up: the pause, input lock, slot event and camera far clip.
		// The pause flag prevents a double resume.
		if (ModView != null)
		{
			ModView.OnRenderFinished -= OnRenderFinished;
			Object.Destroy(ModView.gameObject);
			ModView = null;
		}
		if (pause)
		{
			MainManager.Instance.Play(0f, true);
			pause = false;
		}
		if (TeachExMgr.Instance != null)
		{
			TeachExMgr.Instance.UnLockInput();
		}
		EventMgr.Instance.RemoveEvent(g_emEvent.NpcSlotChanged, OnNpcSlotChanged);
		if (MapCamera.Instance != null)
		{
			MapCamera.Instance.MainCamera.farClipPlane = 1000f;
		}
		base.OnHide();
	}

	protected override void OnShown(params object[] objs)
	{
		base.OnShown(objs);
		BringToFront();
	}

	protected override void OnUpdate()
	{
		if (updateMod > 0f)
		{
			updateMod -= Time.deltaTime;
			if (updateMod <= 0f)
			{
				updateMod = 0f;
				UpdateMod(UIInfo.m_n67.selectedIndex);
			}
		}
		// Evaluated every frame, so it follows changes to the lead's experiences immediately.
		UIInfo.m_NeedEPoint.visible = Mechine.npcs[0].PropertyMgr.ExperienceList.Count == 0;
		base.OnUpdate();
	}

	protected override void OnShowUpdate(params object[] objs)
	{
		base.OnShowUpdate(objs);
		Names.Clear();
		Sexs.Clear();
		Frist = false;
		// A missing argument leaves Frist false.
		if (objs.Length > 0)
		{
			Frist = (bool)objs[0];
		}
		if (!pause)
		{
			MainManager.Instance.Pause(true);
			pause = true;
		}
		TeachExMgr.Instance.LockInput();
		// Shortens the main camera's far clip while this window is open. OnHide sets it to 1000.
		MapCamera.Instance.MainCamera.farClipPlane = 0.31f;
		EventMgr.Instance.RegisterEvent(g_emEvent.NpcSlotChanged, OnNpcSlotChanged);
	}

	private void OnNpcSlotChanged(Thing t, params object[] objs)
	{
		// objs[0] is the signed slot change. Outside a reroll it is applied to Mechine at once,
		// one AddNpcSlot or RemoveNpcSlot per unit.
		int change = (int)objs[0];
		if (randoming)
		{
			newslot += change;
			return;
		}
		for (int i = 0; i < Mathf.Abs(change); i++)
		{
			if (change > 0)
			{
				Mechine.AddNpcSlot();
			}
			else
			{
				Mechine.RemoveNpcSlot();
			}
		}
	}
}
