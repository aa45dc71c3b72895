/*
 * Drives the sect management window. OnInit builds the FairyGUI content pane once and wires its
 * buttons to SchoolMgr actions and to the NPC, choice and message dialogs. Each time the window is
 * shown, OnShowUpdate rebuilds the disciple tree, the sect relations, the statistics list and the
 * branch-hall structure from SchoolMgr and ThingMgr. While the window is visible, OnShown
 * subscribes to the UpdateSchool event so any sect change re-runs OnShowUpdate, and OnHide
 * unsubscribes and writes the food and auto-cook controls back into SchoolMgr. Of the edit
 * actions, only CreateTang redraws the hall list itself; the others only call SchoolMgr.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

	public class Wnd_School : Window
	{
		/// <summary>
		/// The window is fetched from UILogicMgr on every access rather than cached here, so
		/// callers always get whatever instance the manager has registered.
		/// </summary>
		public static Wnd_School Instance {
			get {
				return UILogicMgr.GetWindow<Wnd_School>();
			}
		}

        /// <summary>
        /// UIInfo is the generated view, assigned in OnInit and read by every other method, so no
        /// refresh method may run before OnInit has completed.
        /// </summary>
        UI_WindowSchool UIInfo;
        TreeView _treeView;

        protected override void OnInit()
        {
            UIInfo = UI_WindowSchool.CreateInstance();
            contentPane = UIInfo;

            // Assigning the frame's m_n5 as closeButton lets the base Window class handle closing
            // through that button.
            closeButton = UIInfo.m_frame.m_n5;

            UIInfo.m_n103.onClick.Add(delegate ()
            {
                Wnd_SelectGongs2.Instance.Select(null, null, null, null);
            });

            // CreateSchool is bound directly as the handler; whether the button can be pressed is
            // decided later in OnShowUpdate from the disciple count.
            UIInfo.m_create.onClick.Add(SchoolMgr.Instance.CreateSchool);
            UIInfo.m_n114.onClick.Add(delegate ()
            {
                SchoolMgr.Instance.SelectSchoolName();
            });
            // The tree view draws each node through RenderTreeNode. Toggling m_n115 rebuilds the
            // tree because UpdateNpcs reads m_n115.selected to decide whether dead, puppet and
            // zombie NPCs are listed.
            _treeView = new TreeView(UIInfo.m_n46);
            _treeView.treeNodeRender = RenderTreeNode;
            UIInfo.m_n115.onChanged.Add(UpdateNpcs);

            UIInfo.m_n136.onClick.Add(delegate ()
            {
                // Sect master picker at Elder rank with the current MasterID preselected. Only the
                // first returned id is used, and it is cast to Npc before being passed to
                // SetMaster.
                Wnd_SelectNpc.Instance.Select(delegate (List<int> rs) {
                    if (rs != null && rs.Count > 0)
                    {
                        var npc = ThingMgr.Instance.FindThingByID(rs[0]) as Npc;
                        SchoolMgr.Instance.SetMaster(npc);
                    }
                }, g_emNpcRank.Elder, 1, 1, new List<int> { SchoolMgr.Instance.MasterID }, delegate (Npc npc)
                {
                    // Every condition must hold: the candidate must be alive, valid, a disciple
                    // and have AtG set, and it must not be a puppet, zombie, visitor or god.
                    if (npc != null && !npc.IsDeath && npc.IsDisciple && !npc.IsPuppet && !npc.IsZombie && npc.IsValid && !npc.IsVistor && !npc.IsGod && npc.AtG)
                        return true;
                    return false;
                }, null, delegate (Npc npc)
                {
                    // Each candidate's extra text is the same master-power block shown in the
                    // master tooltip, plus a trailing newline.
                    var desc = string.Format("{0}\n", GetMasterPowerDesc(npc));
                    return desc;
                });
            });
            Center();
        }

        /// <summary>
        /// Lookup indexed by GongStateLevel cast to int. The table has six entries, so it covers
        /// levels 0 to 5. For example, level 3 yields 3, and levels 0 and 1 yield 0.
        /// </summary>
        private static int[] GRank2MasterPower = new int[] {0, 0, 1, 3, 5, 5 };
        private string GetMasterPowerDesc(Npc npc)
        {

            // Placeholder {3}, the power label from TangMasterPowerDesc, comes first. Charisma
            // minus 5 is clamped to [-5, 5], so 8 gives 3 and 12 gives 5. The SocialContact skill
            // level minus 15 is clamped the same way, so 12 gives -3. The third value comes from
            // the GRank2MasterPower table.
            string str = string.Format(TFMgr.Get("[color=#bf642f]掌管能力：{3}[/color]\n魅力加成：{0}\n处世加成：{1}\n境界加成：{2}\n"), 
                GameUlt.GetPlusFlagString(Mathf.Clamp(npc.PropertyMgr.BaseData.GetValue(g_emNpcBasePropertyType.Charisma) - 5, -5, 5)), 
                GameUlt.GetPlusFlagString(Mathf.Clamp(npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.SocialContact) - 15,  -5, 5)),
                GameUlt.GetPlusFlagString(GRank2MasterPower[(int)npc.PropertyMgr.Practice.GongStateLevel]),
                GameDefine.GetValueByMap(GameDefine.TangMasterPowerDesc,SchoolMgr.Instance.GetMasterPower(npc)));
            return str;
        }
        /// <summary>
        /// Double-clicking a folder node toggles its expansion. Single clicks and leaf nodes are
        /// ignored.
        /// </summary>
        void __clickNode(EventContext context)
        {
            TreeNode node = (TreeNode)context.data;
            if (context.inputEvent.isDoubleClick)
            {
                if (node.isFolder)
                    node.expanded = !node.expanded;
            }
        }

        /// <summary>
        /// Runs every frame, but only while the created-sect mode (index 1, set in OnShowUpdate)
        /// and the first show tab are active. This keeps the reputation numbers live without
        /// rebuilding the heavier lists.
        /// </summary>
        protected override void OnUpdate()
        {
            if (UIInfo.m_Mode.selectedIndex == 1)
            {
                if (UIInfo.m_Show.selectedIndex == 0)
                {
                    UpdateBaseData();
                }
            }
        }

        /// <summary>
        /// Tooltip provider for a hall master button. obj is the Tang handed to SetTooltip in
        /// UpdateJiegou, and the text pairs the hall's pressure label with the mastery definition's
        /// power description for that hall's master.
        /// </summary>
        string GetTangInfo(GObject gobj, object obj)
        {
            var tang = obj as SchoolMgr.Tang;
            var npc = ThingMgr.Instance.FindThingByID(tang.Master) as Npc;
            var tangMastery = SchoolGlobleMgr.Instance.GetTangMasteryDef(tang.Mastery);
            return string.Format(TFMgr.Get("[color=#bf642f]分堂掌管压力：{0}[/color]\n{1}"), GameDefine.GetValueByMap(GameDefine.TangMasterPressureDesc,tang.GetTangMasterPressure()), tangMastery.GetPowerDesc(npc));
        }

        /// <summary>
        /// The master is looked up from MasterID when the tooltip is shown, so the text follows the
        /// current master rather than the one present when the tooltip was attached.
        /// </summary>
        string GetMasterInfo(GObject gobj, object obj)
        {
            var Master = ThingMgr.Instance.FindThingByID(SchoolMgr.Instance.MasterID) as Npc;
            return string.Format(TFMgr.Get("[color=#bf642f]掌管压力：{0}[/color]\n{1}"), GameDefine.GetValueByMap(GameDefine.TangMasterPressureDesc, SchoolMgr.Instance.GetMasterPressure()), GetMasterPowerDesc(Master));
        }

        /// <summary>
        /// Rebuilds the hall structure view in three parts: the sect master button, one unit per
        /// Tang, then one trailing unit that holds the create-hall button.
        /// </summary>
        void UpdateJiegou()
        {
            // A MasterID of zero or below is treated as having no master, and no lookup is made.
            var Master = SchoolMgr.Instance.MasterID > 0 ? ThingMgr.Instance.FindThingByID(SchoolMgr.Instance.MasterID) as Npc : null;
            if (Master != null)
            {
                UIInfo.m_n136.text = Master.GetName();
                UIInfo.m_n136.SetTooltip(GetMasterInfo);
            }
            else
            {
                UIInfo.m_n136.text = TFMgr.Get("选择掌门");
                // Both the plain tooltip text and the callback tooltip are cleared so that nothing
                // from a previous master is left behind.
                UIInfo.m_n136.tooltips = null;
                UIInfo.m_n136.SetTooltip(null);
            }

            // Existing units are returned to the pool so that AddItemFromPool below can reuse
            // them.
            UIInfo.m_n133.RemoveChildrenToPool();
            if (SchoolMgr.Instance.Tangs != null)
            {
                foreach (var item in SchoolMgr.Instance.Tangs)
                {
                    UI_SchoolJiegouUnit unit = UIInfo.m_n133.AddItemFromPool() as UI_SchoolJiegouUnit;
                    // Every clickable child stores the hall Id in data. The handlers read it back
                    // with an int cast from the sender's data, so the value stored here must be
                    // the boxed int Id.
                    unit.data = item.Id;
                    unit.m_n168.data = item.Id;
                    unit.m_n168.onClick.Add(ChangeTangMaster);

                    unit.m_n144.data = item.Id;
                    unit.m_n144.onClick.Add(ChangeMastery);

                    unit.m_n132.m_n134.data = item.Id;
                    unit.m_n132.m_n134.onClick.Add(SetTangNpc);

                    unit.m_n170.data = item.Id;
                    unit.m_n170.onClick.Add(ChangeTangName);

                    unit.m_n159.data = item.Id;
                    unit.m_n159.onClick.Add(RemoveTang);


                    // Mode 1 is the hall layout; mode 0 is used only for the trailing create unit.
                    unit.m_Mode.selectedIndex = 1;
                    unit.m_n170.text = item.Name;
                    unit.m_Active.selectedIndex = (item.IsActive()) ? 1 : 0;

                    // For an inactive hall, the tooltip lists in red each missing prerequisite: no
                    // sect master (MasterID 0), no mastery, or no hall master (Master 0). If none
                    // of these apply, the tooltip is an empty string.
                    if (unit.m_Active.selectedIndex == 0)
                    {
                        unit.m_n177.text = TFMgr.Get("未激活");
                        var tips = string.Empty;
                        if (SchoolMgr.Instance.MasterID == 0)
                            tips += string.Format(TFMgr.Get("[color=#FF0000]未指定掌门[/color]\n"));
                        if (string.IsNullOrEmpty(item.Mastery))
                            tips += string.Format(TFMgr.Get("[color=#FF0000]未指定专精[/color]\n"));
                        if (item.Master == 0)
                            tips += string.Format(TFMgr.Get("[color=#FF0000]未指定堂主[/color]\n"));

                        unit.m_n177.tooltips = tips;
                    }
                    else
                    {
                        unit.m_n177.text = TFMgr.Get("已激活");
                        unit.m_n177.tooltips = null;
                    }

                    // If the id does not resolve to an Npc, for example when Master is 0, the
                    // button shows the set-master prompt and has no tooltip.
                    var Npc = ThingMgr.Instance.FindThingByID(item.Master) as Npc;
                    if (Npc != null)
                    {
                        unit.m_n168.text = Npc.GetName();
                        unit.m_n168.SetTooltip(GetTangInfo, item);
                    }
                    else
                    {
                        unit.m_n168.text = TFMgr.Get("设置堂主");
                        unit.m_n168.SetTooltip(null);
                        unit.m_n168.tooltips = null;
                    }

                    //分堂加专精
                    if (string.IsNullOrEmpty(item.Mastery))
                    {
                        // A fixed placeholder icon is used when no mastery has been chosen.
                        unit.m_n144.icon = "Res/Sprs/ui/xrui_bg42";
                        unit.m_n144.tooltips = TFMgr.Get("更换分堂专精");
                    }
                    else
                    {
                        // A chosen mastery supplies its definition's icon, and its name and
                        // description become the tooltip.
                        var tangMaster = SchoolGlobleMgr.Instance.GetTangMasteryDef(item.Mastery);
                        unit.m_n144.icon = tangMaster.Icon;
                        unit.m_n144.tooltips = tangMaster.DisplayName + "\n" + tangMaster.Desc;
                    }

                    // Member heads are rebuilt from item.Npcs. Ids that do not resolve to an Npc
                    // are skipped, so fewer heads can appear than the list holds.
                    unit.m_n132.m_n132.RemoveChildrenToPool();
                    if (item.Npcs != null)
                    {
                        foreach (var npc in item.Npcs)
                        {
                            var npcObj = ThingMgr.Instance.FindThingByID(npc) as Npc;
                            if (npcObj != null)
                            {
                                var btn = unit.m_n132.m_n132.AddItemFromPool() as UI_Bnt_NpcHead;
                                Wnd_GameMain.UpdateNpcHead(btn, npcObj);
                            }
                        }
                    }
                }
            }

            // The create unit is added after the loop even when Tangs is null, so the list always
            // ends with it.
            var jiegou = UIInfo.m_n133.AddItemFromPool() as UI_SchoolJiegouUnit;
            jiegou.m_Mode.selectedIndex = 0;
            jiegou.m_n155.onClick.Add(CreateTang);
        }

        void CreateTang()
        {
            // Enum order is compared here, so any sect level below BlessCave is refused with a
            // message and no prompt is shown.
            if (SchoolMgr.Instance.Level < g_emSchoolLevel.BlessCave)
            {
                Wnd_Message.Show(TFMgr.Get("门派规模达到洞天才可以建立分堂。"));
                return;
            }
            // The name prompt skips empty input and the string "0". Input is limited to the CJK
            // ideograph range by the regex and to 5 characters. A successful create redraws the
            // structure immediately.
            Wnd_Message.Show(TFMgr.Get("分堂名"), 2, delegate (string name)
            {
                if (!string.IsNullOrEmpty(name) && name != "0")
                {
                    SchoolMgr.Instance.CreateTang(name);
                    UpdateJiegou();
                }
            }, true, TFMgr.Get("输入分堂名称"), 1).SetInputRestrict("^[一-龥]*$").SetInputLength(5);
        }

        void RemoveTang(EventContext context)
        {
            int tangid = (int)(context.sender as GObject).data;
            var tang = SchoolMgr.Instance.GetTang(tangid);
            // The hall is removed only when the dialog result is "1". Nothing is redrawn here.
            Wnd_Message.Show(string.Format(TFMgr.Get("确定要取消[{0}]吗？"),tang.Name), 2, rs=>{
                if(rs=="1")
                {
                    SchoolMgr.Instance.RemoveTang(tangid);
                }
            });
        }

        void ChangeTangName(EventContext context)
        {
            int tangid = (int)(context.sender as GObject).data;
            var tang = SchoolMgr.Instance.GetTang(tangid);
            // The current name is passed as the dialog text. Acceptance rules match CreateTang:
            // empty input and "0" are skipped, with the same character and length limits.
            Wnd_Message.Show(tang.Name, 2, delegate (string name)
            {
                if (!string.IsNullOrEmpty(name) && name != "0")
                {
                    SchoolMgr.Instance.ChangeTangName(tangid, name);
                }
            }, true, TFMgr.Get("输入分堂名称"), 1).SetInputRestrict("^[一-龥]*$").SetInputLength(5);
        }

        void SetTangNpc(EventContext context)
        {
            int tangid = (int)(context.sender as GObject).data;
            var tang = SchoolMgr.Instance.GetTang(tangid);

            // Member picker at Normal rank with the current members preselected. A null result is
            // ignored, but any non-null list, including an empty one, replaces the hall's members.
            Wnd_SelectNpc.Instance.Select(delegate (List<int> rs) {
                if (rs != null)
                {
                    SchoolMgr.Instance.SetTangNpcs(tangid, rs);
                }
            }, g_emNpcRank.Normal, 0, 50, tang.Npcs, delegate (Npc npc) {
                // Unusable NPCs are dropped unless they are already members of this hall, so
                // existing members stay listed and can be deselected.
                if (npc == null || npc.IsDeath || npc.IsPuppet || npc.IsZombie || !npc.IsValid || npc.IsVistor || npc.IsGod || !npc.AtG)
                {
                    if (!tang.Npcs.Contains(npc.ID))
                        return false;
                }
                // Anyone mastering any hall, and the sect master, can never be picked as a member.
                if (npc.TangMaster.Count > 0)
                    return false;
                if (SchoolMgr.Instance.MasterID == npc.ID)
                    return false;

                return true;
            }, null, delegate (Npc n)
            {
                var txt = string.Empty;
                // Shows the other hall's name for NPCs that belong elsewhere; NPCs in this hall or
                // in no hall get empty text.
                if (n.TangJoined > 0 && n.TangJoined != tangid)
                {
                    var otherTang = SchoolMgr.Instance.GetTang(n.TangJoined);
                    return string.Format(TFMgr.Get("[color=#bf642f]已归属：{0}[/color]"), otherTang.Name);
                }
                return txt;
            }, null, false, delegate (UI_Bnt_SelectNpcItem item, Npc npc)
            {
                // The m_n45 marker uses the same test, so it appears exactly on the NPCs that
                // carry the other-hall note.
                item.m_n45.visible = npc.TangJoined > 0 && npc.TangJoined != tangid;
            }, true
);
        }

        void ChangeMastery(EventContext context)
        {
            int tangid = (int)(context.sender as GObject).data;
            var tang = SchoolMgr.Instance.GetTang(tangid);
            // Mastery names come as a list, and the picked index maps back into that same list.
            // FindIndex gives -1 when the hall has no mastery or its mastery is not in the list.
            var names = SchoolGlobleMgr.Instance.GetTangMasteryName();
            Wnd_SelectCommon.Instance.Select<string>(names, delegate (List<int> name)
            {
                if (name != null && name.Count > 0)
                {
                    SchoolMgr.Instance.ChangeTangMastery(tangid, names[name[0]]);
                }
            }, 1, 1, new List<int>() { names.FindIndex(n => n == tang.Mastery) },
            null, null, null, TFMgr.Get("选择分堂专精"), delegate (UI_NormlSelectItem item, int index)
            {
                // Each choice item takes its icon, title and tooltip from the mastery definition
                // at that index.
                var mastery = SchoolGlobleMgr.Instance.GetTangMasteryDef(names[index]);
                item.icon = mastery.Icon;
                item.title = mastery.DisplayName;
                item.tooltips = mastery.Desc;
            });
        }

        void ChangeTangMaster(EventContext context)
        {
            int tangid = (int)(context.sender as GObject).data;
            var tang = SchoolMgr.Instance.GetTang(tangid);
            // A mastery is required first because the candidate text below is built from the
            // hall's mastery definition.
            if (string.IsNullOrEmpty(tang.Mastery))
            {
                Wnd_Message.Show(TFMgr.Get("请先为分堂选择专精。"));
                return;
            }

            // An empty or null selection passes null, which clears the hall master. Otherwise the
            // first id becomes the new master.
            Wnd_SelectNpc.Instance.Select(delegate (List<int> rs) {
                if (rs != null && rs.Count > 0)
                {
                    var npc = ThingMgr.Instance.FindThingByID(rs[0]) as Npc;
                    SchoolMgr.Instance.ChangeTangMaster(tangid, npc);
                }
                else
                    SchoolMgr.Instance.ChangeTangMaster(tangid, null);
            }, g_emNpcRank.Elder, 0, 1, new List<int> { tang.Master }, delegate (Npc npc)
            {
                // Eligibility is identical to the sect master picker in OnInit.
                if (npc != null && !npc.IsDeath && npc.IsDisciple && !npc.IsPuppet && !npc.IsZombie && npc.IsValid && !npc.IsVistor && !npc.IsGod && npc.AtG)
                    return true;
                return false;
            }, null, delegate (Npc npc)
            {
                var TangMastery = SchoolGlobleMgr.Instance.GetTangMasteryDef(tang.Mastery);
                var desc = TangMastery.GetPowerDesc(npc) + "\n";
                return desc;
            });
        }

        /// <summary>
        /// 更新基本数据
        /// </summary>
        void UpdateBaseData()
        {
            var val = SchoolMgr.Instance.Score;
            UIInfo.m_n97.text = string.Format("{0:F0}", val);
            UIInfo.m_n98.tooltips = string.Format(TFMgr.Get("门派声望：{0:F0}\n声望来自于门派各个方面的行为。\n声望会影响来袭敌人的强度。\n声望会影响门派规模:\n山寨: 0\n门派: 500\n洞天: 2000"), val);
            // The score is mapped through SchoolScore2EnemeyLevel and truncated to int, and that
            // int is the index into SchoolScoreLevelTxts.
            int SchoolLevel = (int)GameDefine.GetValueByMap(GameDefine.SchoolScore2EnemeyLevel, SchoolMgr.Instance.Score);
            UIInfo.m_n95.text = GameDefine.SchoolScoreLevelTxts[SchoolLevel];

            // The bad and good bars show each side's share of BadScore plus GoodScore. Both bars
            // are set to 0 when the score is not positive or the total is not positive, which also
            // avoids dividing by zero.
            if (val > 0)
            {
                if (SchoolMgr.Instance.BadScore + SchoolMgr.Instance.GoodScore > 0)
                    UIInfo.m_n81.m_bad.fillAmount = SchoolMgr.Instance.BadScore / (SchoolMgr.Instance.BadScore + SchoolMgr.Instance.GoodScore);
                else
                    UIInfo.m_n81.m_bad.fillAmount = 0;

                if (SchoolMgr.Instance.BadScore + SchoolMgr.Instance.GoodScore > 0)
                    UIInfo.m_n81.m_good.fillAmount = SchoolMgr.Instance.GoodScore / (SchoolMgr.Instance.BadScore + SchoolMgr.Instance.GoodScore);
                else
                    UIInfo.m_n81.m_good.fillAmount = 0;
            }
            else
            {
                UIInfo.m_n81.m_bad.fillAmount = 0;
                UIInfo.m_n81.m_good.fillAmount = 0;
            }

            UIInfo.m_n81.tooltips = string.Format(TFMgr.Get("正邪倾向:\n正 {0:F0}  邪 {1:F0}\n正邪倾向会影响事件的选择和发展方向"), SchoolMgr.Instance.GoodScore, SchoolMgr.Instance.BadScore);

            UIInfo.m_n110.title = GameDefine.PrestigeTxts[SchoolMgr.Instance.PrestigeRank];

            // The FengShui value is used both as the controller index and as the key into
            // SchoolFengshuiTxts.
            UIInfo.m_n87.m_Fs.selectedIndex = (int)SchoolMgr.Instance.FengShui;
            UIInfo.m_n94.title = GameDefine.SchoolFengshuiTxts[SchoolMgr.Instance.FengShui];
            UIInfo.m_n87.tooltips = TFMgr.Get("门派风水\n风水会影响整个门派方方面面");
        }

        void UpdateData()
        {
            // Rows are filled by position: indices 0 to 15 each map to one fixed statistic, and
            // any row past 15 is left untouched. The list's item count and order must therefore
            // match these cases.
            for (int i = 0; i < UIInfo.m_FightPs.numItems; i++)
            {
                var unit = UIInfo.m_FightPs.GetChildAt(i) as UI_FightInfoLable;

                switch (i)
                {
                    case 0:
                        unit.title = string.Format(TFMgr.Get("规模：{0}"), GameDefine.SchoolLevelTxts[SchoolMgr.Instance.Level]);
                        unit.tooltips = string.Format(TFMgr.Get("门派规模会影响门派的人数上限。\n山寨: {0}个\n门派: {1}个\n洞天: {2}个"), GameDefine.SchoolMaxNpc[(int)g_emSchoolLevel.ZhaiZai], GameDefine.SchoolMaxNpc[(int)g_emSchoolLevel.Fort], GameDefine.SchoolMaxNpc[(int)g_emSchoolLevel.BlessCave]);
                        break;
                    case 1:
                        Npc Master = null;
                        if (SchoolMgr.Instance.MasterID > 0)
                            Master = ThingMgr.Instance.FindThingByID(SchoolMgr.Instance.MasterID) as Npc;
                        unit.title = string.Format(TFMgr.Get("掌门：{0}"), Master == null ? TFMgr.Get("无") : Master.GetName());
                        unit.tooltips = TFMgr.Get("门派掌门");
                        break;
                    case 2:
                        // The first number is workers plus disciples; the second is the cap for
                        // the current sect level.
                        unit.title = string.Format(TFMgr.Get("弟子数量：{0}/{1}"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumWorker) + SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDisciple), GameDefine.GetSchoolMaxNpc(SchoolMgr.Instance.Level));
                        unit.tooltips = string.Format(TFMgr.Get("门派弟子总数\n人数上限受门派规模影响：\n山寨: {0}个\n门派: {1}个\n洞天: {2}个"), GameDefine.SchoolMaxNpc[(int)g_emSchoolLevel.ZhaiZai], GameDefine.SchoolMaxNpc[(int)g_emSchoolLevel.Fort], GameDefine.SchoolMaxNpc[(int)g_emSchoolLevel.BlessCave]);

                        break;
                    case 3:
                        unit.title = string.Format(TFMgr.Get("外门弟子：{0}"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumWorker));
                        unit.tooltips = TFMgr.Get("门派外门弟子总数");
                        break;
                    case 4:
                        unit.title = string.Format(TFMgr.Get("内门弟子：{0}"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDisciple));
                        unit.tooltips = TFMgr.Get("门派内门弟子总数");
                        break;
                    case 5:
                        unit.title = string.Format(TFMgr.Get("死亡弟子：{0}"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDie));
                        unit.tooltips = TFMgr.Get("门派已死亡弟子个数");
                        break;
                    case 6:
                        unit.title = string.Format(TFMgr.Get("击败普通人：{0}个"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.KillNormal));
                        unit.tooltips = TFMgr.Get("在战斗中击败普通敌人的数量");
                        break;
                    case 7:
                        unit.title = string.Format(TFMgr.Get("击败修行者：{0}个"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.KillDisciple));
                        unit.tooltips = TFMgr.Get("在战斗中击败修行敌人的数量");
                        break;
                    case 8:
                        unit.title = string.Format(TFMgr.Get("提供帮助：{0}次"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Help));
                        unit.tooltips = TFMgr.Get("给路人提供帮助的次数");
                        break;
                    case 9:
                        unit.title = string.Format(TFMgr.Get("历练次数：{0}次"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Explore));
                        unit.tooltips = TFMgr.Get("派遣内门弟子历练的次数");
                        break;
                    case 10:
                        unit.title = string.Format(TFMgr.Get("发现地点：{0}个"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.FoundPlace));
                        unit.tooltips = TFMgr.Get("在世界发现新地点的个数");
                        break;
                    case 11:
                        unit.title = string.Format(TFMgr.Get("发现秘籍：{0}本"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.FoundEsoterica));
                        unit.tooltips = TFMgr.Get("发现并练习新秘籍的数量");
                        break;
                    case 12:
                        unit.title = string.Format(TFMgr.Get("炼制法宝：{0}件"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Fabao));
                        unit.tooltips = TFMgr.Get("炼制成功的法宝数量");
                        break;
                    case 13:
                        unit.title = string.Format(TFMgr.Get("炼制丹药：{0}颗"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Danyao));
                        unit.tooltips = TFMgr.Get("炼制成功的丹药数量");
                        break;
                    case 14:
                        unit.title = string.Format(TFMgr.Get("绘制符咒：{0}张"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Fu));
                        unit.tooltips = TFMgr.Get("绘制符咒的张数");
                        break;
                    case 15:
                        unit.title = string.Format(TFMgr.Get("施展神通：{0}次"), SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Magic));
                        unit.tooltips = TFMgr.Get("施展神通的次数");
                        break;
                }
            }
        }

        void RenderTreeNode(TreeNode node)
        {
            // Called by the tree for each cell. Clearing onClick stops a reused cell from keeping
            // an earlier handler. A null data marks one of the two folder headers; otherwise data
            // is an NPC id.
            var unit = node.cell as UI_NpcTreeNode;
            unit.text = node.data2 as string;
            unit.onClick.Clear();
            if (node.data != null)
            {
                var npc = ThingMgr.Instance.FindThingByID((int)node.data) as Npc;
                unit.m_Sex.selectedIndex = npc.Sex == g_emNpcSex.Male ? 0 : 1;
                // Corpses, the dead, puppets and zombies are grayed out and lose the expel button.
                // Their tooltip shows the age at death instead of race and ascension.
                unit.grayed = npc.IsCorpse || npc.IsDeath || npc.IsPuppet || npc.IsZombie;
                unit.m_n11.visible = !unit.grayed;

                unit.m_Mode.selectedIndex = npc.IsDisciple ? 1 : 0;
                if (unit.grayed)
                    unit.tooltips = string.Format(TFMgr.Get("{0}\n已死亡\n享年{1:N0}岁"), npc.GetName(), npc.Age);
                else
                    unit.tooltips = string.Format(TFMgr.Get("{0}\n{2}\n{1:N0}岁\n{3}"), npc.GetName(), npc.Age, npc.Sex == g_emNpcSex.Female ? npc.Race.FemaleName : npc.Race.MaleName, npc.IsGod ? TFMgr.Get("(已飞升)") : string.Empty);

                if (unit.m_n11.visible)
                {
                    // The id is captured before the dialog opens, and the NPC is kicked only when
                    // the result is "1".
                    var id = npc.ID;
                    unit.m_n11.onClick.Clear();
                    unit.m_n11.onClick.Add(delegate ()
                    {
                        Wnd_Message.Show(string.Format(TFMgr.Get("要将{0}驱逐出门派么？这将影响其他角色的情绪。"), npc.GetName()), 2, rs =>
                        {
                            if (rs == "1")
                                SchoolMgr.Instance.KickNpc(id);
                        }, true, TFMgr.Get("驱逐"));
                    });
                }
            }
            else
            {
                unit.tooltips = null;
                unit.grayed = false;
                unit.m_n11.visible = false;

                // The header mode is chosen by comparing the translated label text, so the label
                // must come from the same TFMgr key used in UpdateNpcs.
                if ((string)node.data2 == TFMgr.Get("内门"))
                    unit.m_Mode.selectedIndex = 1;
                else
                    unit.m_Mode.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Also invoked with no arguments by OnUpdateSchool, so it must redraw everything from
        /// SchoolMgr state alone.
        /// </summary>
        protected override void OnShowUpdate(params object[] objs)
        {
            UILogicMgr.Instance.ShowMiniHelp(6, true);

            UIInfo.m_gongGroup.visible = SchoolMgr.Instance.GongList.Count > 0;

            UIInfo.m_Mode.selectedIndex = SchoolMgr.Instance.Created ? 1 : 0;
            // Before a sect exists, only the create button state and its hint are set. Create is
            // enabled only when there is at least one disciple, and the method returns before any
            // list is built.
            if (!SchoolMgr.Instance.Created)
            {
                UIInfo.m_create.enabled = SchoolMgr.Instance.DiscipleCount > 0;
                UIInfo.m_createtip.visible = SchoolMgr.Instance.DiscipleCount == 0;
                return;
            }
            else if (SchoolMgr.Instance.Created)
                UIInfo.m_frame.title = SchoolMgr.Instance.Name;

            UIInfo.m_n32.selected = SchoolMgr.Instance.AutoCook;
            // Restores the food choice and auto-cook state that OnHide saved into SchoolMgr.
            UIInfo.m_n31.AddSelection(SchoolMgr.Instance.FoodIndex, false);
            UpdateNpcs();
            UpdateSchoolRelation();
            UpdateData();

            UpdateJiegou();
        }

        private void UpdateNpcs()
        {
            // Removes every root child so the two folders can be rebuilt from the current NPC
            // list.
            _treeView.root.RemoveChildren(0, -1);

            TreeNode InNode = null;
            TreeNode outNode = null;

            InNode = new TreeNode(true);
            InNode.data2 = TFMgr.Get("内门");
            InNode.data = null;
            outNode = new TreeNode(true);
            outNode.data2 = TFMgr.Get("外门");
            outNode.data = null;

            _treeView.root.AddChild(InNode);
            _treeView.root.AddChild(outNode);

            var childTree = new Dictionary<Npc, TreeNode>();

            // Only player-owned NPCs that are not visitors are considered.
            foreach (var npc in ThingMgr.Instance.NpcList)
            {
                if (!npc.IsPlayerThing || npc.IsVistor)
                    continue;

                // With m_n115 unchecked, puppets, zombies and dead NPCs without an apprentice list
                // are skipped. Since && binds tighter than ||, a dead NPC with an apprentice list
                // is kept, so its apprentices still have a parent node.
                if (!UIInfo.m_n115.selected)
                    if (npc.IsDeath && (npc.PropertyMgr.Practice.ApprenticeList == null) || 
                        npc.IsPuppet || npc.IsZombie)
                        continue;

                //外门
                if (!npc.IsDisciple)
                {
                    // Non-disciples go under the outer folder unless their race type is Puppet.
                    if (npc.Race.RaceType != g_emNpcRaceType.Puppet)
                    {
                        outNode.AddChild(new TreeNode(false) { data2 = npc.GetName(), data = npc.ID });
                    }
                }
                else
                {
                    // A disciple node is a folder only if it has at least one apprentice. Disciple
                    // nodes are held in the dictionary until every disciple has been seen.
                    var v = new TreeNode(npc.PropertyMgr.Practice.ApprenticeList!=null && npc.PropertyMgr.Practice.ApprenticeList.Count>0) { data2 = npc.GetName(), data = npc.ID };
                    childTree[npc] = v;
                    continue;
                }
            }

            //内门
            foreach(var pair in childTree)
            {
                // Attaching in a second pass lets a master's node exist regardless of list order.
                // Disciples with no master, or flagged WaitReceive, sit at the inner root. So do
                // those whose master was filtered out or is not a disciple.
                if(pair.Key.PropertyMgr.Practice.Master == null || pair.Key.HasSpecialFlag(g_emNpcSpecailFlag.WaitReceive))
                {//没有师傅
                    InNode.AddChild(pair.Value);
                }else if(pair.Key.PropertyMgr.Practice.Master != null)
                {
                    TreeNode Master;
                    if (childTree.TryGetValue(pair.Key.PropertyMgr.Practice.Master, out Master) && Master != null)
                    {
                        Master.AddChild(pair.Value);
                    }else
                        InNode.AddChild(pair.Value);
                }
            }

            // The whole tree is expanded after each rebuild, so earlier collapse states are not
            // kept.
            _treeView.ExpandAll(_treeView.root);
        }

        private void UpdateSchoolRelation()
        {
            UIInfo.m_relation.RemoveChildrenToPool();
            if (SchoolMgr.Instance.SchoolRelation != null)
                foreach (var pair in SchoolMgr.Instance.SchoolRelation)
                {
                    // Relations whose key has no sect definition are skipped.
                    var def = SchoolGlobleMgr.Instance.GetSchoolData(pair.Key);
                    if (def != null)
                    {
                        var relationSlider = UIInfo.m_relation.AddItemFromPool() as UI_SchoolSlider;
                        relationSlider.touchable = false;
                        relationSlider.m_schoolname.text = def.Name;
                        // Maps a relation value from -1200..1200 onto 0..100: 0 gives 50, 600
                        // gives 75, -1200 gives 0.
                        relationSlider.value = (pair.Value + 1200f) / 2400f * 100f;
                        relationSlider.m_value.text = pair.Value.ToString();
                        relationSlider.tooltips = string.Format(TFMgr.Get("与{0}的好感度为:{1:N0}"), def.Name, pair.Value);
                    }
                }
        }
        protected override void OnHide()
        {
            // Unsubscribes the handler registered in OnShown so a hidden window is not redrawn on
            // sect updates.
            EventMgr.Instance.RemoveEvent(g_emEvent.UpdateSchool, OnUpdateSchool);
            // The food choice is clamped to 0..2 before being stored, so an unselected list (-1)
            // is saved as 0.
            SchoolMgr.Instance.FoodIndex = Mathf.Clamp(UIInfo.m_n31.selectedIndex, 0, 2);
            SchoolMgr.Instance.AutoCook = UIInfo.m_n32.selected;
            UILogicMode_Select.Instance.ClearSelect();
        }

        void OnUpdateSchool(Thing t, params object[] objs)
        {
            // Event arguments are ignored, and every sect update triggers a full redraw.
            OnShowUpdate();
        }

        protected override void OnShown(params object[] objs)
        {
            // Subscribes on every show; OnHide removes the same handler, keeping the two calls
            // paired.
            EventMgr.Instance.RegisterEvent(g_emEvent.UpdateSchool, OnUpdateSchool);
        }
    }
