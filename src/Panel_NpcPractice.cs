/*
 * Shows an NPC's cultivation state in a FairyGUI panel and keeps it current. The caller sets the
 * target NPC with UpdateData(Npc) before OnShow; OnShow then does a full rebuild through the
 * parameterless UpdateData and subscribes to practice-change events for that NPC. The full rebuild
 * fills in the technique, the bottleneck markers, the skill lists and the magic-treasure stats.
 * OnUpdate runs every frame. It picks which page mode to show and refreshes the fast-changing
 * numbers, including the countdown label that UpdateData stores in ColdDown. OnHide unsubscribes
 * the event handler and drops that label reference.
 */
using System;
using System.Collections.Generic;
using ObnoVo.UI.InGame;
using FairyGUI;
using ObnoVo.Fight;
using UnityEngine;
using ObnoVo;

public class Panel_NpcPractice : Panel_Base
{
    /// <summary>
    /// Generated FairyGUI component tree that this class fills in; it is given once in the
    /// constructor and never replaced.
    /// </summary>
    private UI_NpcPracticePanel Panel;
    /// <summary>
    /// Target NPC. Almost every method dereferences it without a check, so UpdateData(Npc) must set
    /// it before OnShow or OnUpdate run.
    /// </summary>
    private global::ObnoVo.Npc npc;
    /// <summary>
    /// Eight marker items laid along the progress bar, one per bottleneck of the current stage;
    /// markers beyond the stage's Necks count are hidden.
    /// </summary>
    private UI_NickItem[] flags;
    /// <summary>
    /// Countdown label of the active bottleneck, set by UpdateData only when a countdown is
    /// running; OnUpdate rewrites its text each frame while it is non-null.
    /// </summary>
    private GObject ColdDown;
    public Panel_NpcPractice(UI_NpcPracticePanel p)
    {
        Panel = p;

        // Promotion button: waiting recipients count against the limit too, so with a maximum of
        // 10, 8 disciples plus 2 waiting already blocks another promotion.
        Panel.m_n149.onClick.Add(delegate
        {
            if (SchoolMgr.Instance.GetSchoolData(g_emSchoolData.NumDisciple)
                   + SchoolMgr.Instance.GetSchoolData(g_emSchoolData.WaitReceive)
                   >= SchoolMgr.Instance.GetDiscipleMax())
            {
                Wnd_Message.Show(string.Format(TFMgr.Get("内门弟子数量达到上限:{0}。\n内门弟子数量受门派规模影响。\n你可以扩大门派规模或者将其他弟子踢出门派。"), SchoolMgr.Instance.GetDiscipleMax()));
            }
            else
            {
                SchoolMgr.Instance.UpNpc2Disciple(npc);
                Wnd_NpcInfo.Instance.Hide();
            }
        }
        );

        // Order matters: index i in this array is matched to CurStage.Necks[i] in UpdateData.
        flags = new UI_NickItem[] { Panel.m_n106.m_nick1,Panel.m_n106.m_nick2,Panel.m_n106.m_nick3,
            Panel.m_n106.m_nick4,Panel.m_n106.m_nick5,Panel.m_n106.m_nick6,
            Panel.m_n106.m_nick7,Panel.m_n106.m_nick8 };

        Panel.m_gongname.onClick.Add(ShowGong);
        Panel.m_stagename.onClick.Add(ShowGong);
        Panel.m_n249.onClick.Add(delegate
        {
            Wnd_SkillTree.Instance.ShowTree(npc);
        });

        // The checkbox shows the inverse of CloseEatP, so a checked box means the flag is false.
        Panel.m_n261.onClick.Add(delegate
        {
            if (npc != null)
            {
                npc.CloseEatP = !Panel.m_n261.selected;
            }
        });

        Panel.m_n262.onClick.Add(delegate
        {
            if (npc != null)
            {
                npc.HardZJ = Panel.m_n262.selected;
            }
        });
    }

    /// <summary>
    /// Opens the technique picker with the current technique's name; if the NPC has no technique,
    /// Gong is null and this throws.
    /// </summary>
    private void ShowGong()
    {
        Wnd_SelectGongs2.Instance.Select(npc, null, npc.PropertyMgr.Practice.Gong.Name);
    }

    /// <summary>
    /// Only the first chosen id is used; FindThingByID's result is cast with 'as', so a non-Npc
    /// thing is passed on as null.
    /// </summary>
    private void OnSelectMaster(List<int> npcids)
    {
        if (npcids != null && npcids.Count > 0)
        {
            int key = npcids[0];
            npc.PropertyMgr.Practice.PreApprentice(null, ThingMgr.Instance.FindThingByID(key) as Npc);
        }
    }

    /// <summary>
    /// Full rebuild of the slower-changing content. It is called from OnShow and again whenever a
    /// NpcPracticeChange event names this NPC.
    /// </summary>
    private void UpdateData()
    {
        // Only player-owned NPCs that are not visitors, puppets or zombies may toggle the option,
        // and the second checkbox is shown only when the first is enabled.
        Panel.m_n261.enabled = npc.IsPlayerThing && !npc.IsVistor && !npc.IsPuppet && !npc.IsZombie;
        Panel.m_n261.selected = !npc.CloseEatP;
        Panel.m_n262.visible = Panel.m_n261.enabled;

        Panel.m_n262.selected = npc.HardZJ;

        Panel.m_canwu.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
        Panel.m_prank.text = GameDefine.GongStageLevelTxt[npc.PropertyMgr.Practice.GongStateLevel];

        // Cleared first so a countdown label from a previous rebuild is not updated once the
        // bottleneck it belongs to is no longer active.
        ColdDown = null;
        NpcPractice p = npc.PropertyMgr.Practice;
        if (p.Gong != null)
        {
            Panel.m_gongelement.m_Fouls.selectedIndex = (int)p.Gong.ElementKind;
            Panel.m_gongname.title = p.Gong.DisplayName;
            Panel.m_gongname.tooltips = p.Gong.Desc;
            if (p.CurStage != null)
            {
                for (int i = 0; i < flags.Length; i++)
                {
                    UI_NickItem item = flags[i];
                    item.visible = false;
                    // Each marker has a left and a right button and only one is used: the left one
                    // when m_Dir's index is not 0, otherwise the right one.
                    GButton gbnt = item.m_Dir.selectedIndex != 0 ? item.m_left.asButton : item.m_right.asButton;

                    // Both buttons start grayed; only the active bottleneck's button is un-grayed
                    // below, which is what makes the grayed check in the click handler ignore
                    // stale handlers on other markers.
                    item.m_left.grayed = true;
                    item.m_right.grayed = true;
                    if (i < p.CurStage.Necks.Count)
                    {
                        item.visible = true;
                        GongStageNeck neck = p.CurStage.Necks[i];
                        gbnt.title = string.Format("{0}", neck.DisplayName);
                        // Location is a fraction of the bar measured from its bottom: with the bar
                        // at y=40, height 200 and Location 0.25, the marker goes to 40+200-50 =
                        // 190.
                        item.SetXY(item.x, Panel.m_n106.m_bar_v.y + Panel.m_n106.m_bar_v.height - Panel.m_n106.m_bar_v.height * neck.Location);
                        item.tooltips = neck.Desc;
                        GObject cd = gbnt.GetChild("ColdDown");
                        cd.text = string.Empty;
                        // A marker is live only when it is the NPC's current bottleneck, the NPC
                        // is touching it, it can do magic and it belongs to the player.
                        if (p.NeckIndex == i && p.TouchNeck && npc.CanDoMagic()
                            && npc.IsPlayerThing)
                        {
                            gbnt.grayed = false;
                            // Clearing before adding keeps repeated rebuilds from stacking several
                            // handlers on the same button.
                            gbnt.onClick.Clear();
                            // Per FairyGUI's Play(times, delay, callback), -1 loops the first
                            // transition until the Stop call in the else branch.
                            gbnt.GetTransitionAt(0).Play(-1, 0, null);

                            if (npc.IsPlayerThing && !npc.IsVistor)
                            {
                                gbnt.onClick.Add(delegate
                                {
                                    if(gbnt.grayed)
                                    {
                                        return;
                                    }
                                    Wnd_BrokenNeck.Instance.ShowOrUpdate(new object[] { npc });
                                });
                            }

                            // The countdown is shown only for bottlenecks that define one and not
                            // while the NPC carries the FLAG_PRACTICEDIE flag.
                            if (neck.NeckCountdown > 0 && !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE))
                            {
                                cd.text = GameDefine.Time2String(p.GetNeckCountdown(), false);
                                ColdDown = cd;
                            }
                        }
                        else
                        {
                            gbnt.GetTransitionAt(0).Stop();
                        }
                    }
                }
            }
        }

        // Pooled lists are emptied back to the pool before refilling, so a rebuild never
        // duplicates entries.
        Panel.m_mijis.RemoveChildrenToPool();
        if (npc.PropertyMgr.Practice.Magics != null)
        {
            for (int i = 0; i < npc.PropertyMgr.Practice.Magics.Count; i++)
            {
                string skillName = npc.PropertyMgr.Practice.Magics[i];
                MagicDef skillDef = PracticeMgr.Instance.GetMagicDef(skillName);
                UI_ItemMiji item = Panel.m_mijis.AddItemFromPool() as UI_ItemMiji;
                item.title = skillDef.DisplayName;
                item.tooltips = skillDef.Desc;
                item.icon = skillDef.Icon;
            }
        }
        Panel.m_shufa.RemoveChildrenToPool();

        foreach (KeyValuePair<string, float> kv in npc.FightBody.Skills)
        {
            FightSkillDef skillDef = FightMgr.Instance.GetSkillDef(kv.Key);
            // Fight skills whose ShowInUI is 0 or less are kept off the panel.
            if (skillDef.ShowInUI<=0)
            {
                continue;
            }
            UI_ItemMiji item = Panel.m_shufa.AddItemFromPool() as UI_ItemMiji;
            item.title = skillDef.DisplayName;
            item.tooltips = FightDefine.GetSkillDesc(skillDef.Name, npc);
            item.icon = skillDef.GetIcon();
        }
        //法宝
        {
            // Format strings indexed by child position in m_FightPs, so the children must stay in
            // this order and number at most ten.
            string[] msgs = {
                TFMgr.Get("法宝战斗强度:{0:N0}"),
                TFMgr.Get("法宝灵气容量:{0:N0}"),
                TFMgr.Get("法宝回灵速度:{0:F1}/秒"),
                TFMgr.Get("法宝攻击间隔:{0:F1}秒"),
                TFMgr.Get("法宝飞行速度:{0:F0}米/秒"),
                TFMgr.Get("法宝转弯速度:{0:F0}度/秒"),
                TFMgr.Get("术法伤害加成:{0:P1}"),
                TFMgr.Get("术法冷却缩短:{0:P1}"),
                TFMgr.Get("术法消耗加成:{0:P1}"),
                TFMgr.Get("护盾强度:{0:N2}点/灵气"),
                
            };

            ItemThing f = npc.Equip.GetEquip(g_emEquipType.AtkFabao);
            for (int i = 0; i < Panel.m_FightPs.numChildren; i++)
            {
                GLabel label = Panel.m_FightPs.GetChildAt(i).asLabel;
                float value = 0;
                // Without an equipped attack treasure, the six treasure-based rows (0 to 5) show
                // 0; rows 6 to 9 come only from NPC properties and still display.
                if (f == null && i>=0 && i<=5)
                {
                    value = 0;
                }
                else
                {
                    switch (i)
                    {
                        // Treasure values are scaled by the NPC's percentage bonus: base power 100
                        // with a bonus of 0.2 shows as 120.
                        case 0: value = f.Fabao.GetProperty(g_emFaBaoP.AttackPower) * (1 + npc.GetProperty("NpcFight_FabaoPowerAddP")); break;
                        case 1: value = f.MaxLing ; break;
                        case 2: value = f.Fabao.GetProperty(g_emFaBaoP.LingRecover) * (1+npc.GetProperty("NpcFight_FabaoLingRecoverAddP")); break;
                        case 3: value = f.Fabao.GetProperty(g_emFaBaoP.AttackRate) * (1 + npc.GetProperty("NpcFight_FabaoCoolDownAddP")); break;
                        case 4: value = f.Fabao.GetProperty(g_emFaBaoP.FlySpeed)*(1 + npc.GetProperty("NpcFight_FabaoFlySpeedAddP")); break;
                        case 5: value = f.Fabao.GetProperty(g_emFaBaoP.RotSpeed) * (1 + npc.GetProperty("NpcFight_FabaoTurnSpeedAddP")); break;
                        case 6: value = npc.GetProperty("NpcFight_SpellPowerAddP"); break;
                        case 7: value = npc.GetProperty("NpcFight_SpellCoolDownAddP"); break;
                        case 8: value = npc.GetProperty("NpcFight_SpellLingCostAddP"); break;
                        // Shield rate is multiplied by its bonus and then the flat equipment
                        // amount is added: 2 * (1 + 0.5) + 1 = 4.
                        case 9: value = (npc.GetProperty("NpcFight_ShieldConversionRate") * (1 + npc.GetProperty("NpcFight_ShieldConversionRateAddP")))+npc.GetProperty("NpcFight_ShieldConversionEquipAdd"); break;
                    }
                }
                label.title = string.Format(msgs[i],value);
                label.tooltips = label.title;
            }

        }
    }

    public override void OnShow(object[] objs = null)
    {
        UpdateData();
        // Registered after the first rebuild; OnHide removes the same handler, so each show should
        // be paired with a hide to avoid double registration.
        EventMgr.Instance.RegisterEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
    }

    private void OnNpcPracticeChange(Thing t, object[] objs)
    {
        // The event is global, so changes to other NPCs are ignored.
        if (t != npc)
        {
            return;
        }
        UpdateData();
    }

    public override void OnHide()
    {
        ColdDown = null;
        EventMgr.Instance.RemoveEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
    }

    public override void OnUpdate(float dt)
    {
        NpcPractice practice = npc.PropertyMgr.Practice;

        // Mode 0 (foundation building) applies when a non-disciple has no technique or is waiting
        // to be received. It becomes mode 3 if SchoolMgr.Practice is off, and WorkBroken overrides
        // both with mode 2; mode 3 refreshes nothing here.
        Panel.m_Mode.selectedIndex = (npc.PropertyMgr.Practice.Gong == null || npc.HasSpecialFlag(g_emNpcSpecailFlag.WaitReceive)) && !npc.IsDisciple ?
            0 : 1;
        if (Panel.m_Mode.selectedIndex == 0 && !SchoolMgr.Instance.Practice)
        {
            Panel.m_Mode.selectedIndex = 3;
        }
        if (npc.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
        {
            Panel.m_Mode.selectedIndex = 2;
        }

        if (Panel.m_Mode.selectedIndex == 1)
        {
            Panel.m_n251.visible = npc.PropertyMgr.Practice.TreeActived;
            // Progress bar value in percent: 30 stage points of a 120-point stage gives 25.
            Panel.m_n106.value = (practice.StageValue / practice.CurStage.Value) * 100;
            Panel.m_n126.text = string.Format("{0:0}/{1}", practice.StageValue, practice.CurStage.Value);

            Panel.m_stagename.title = practice.CurStage.DisplayName;
            Panel.m_stagename.tooltips = practice.CurStage.Desc;
            // MasterRank is zero-based, so rank 0 is shown as generation one.
            Panel.m_masterrank.text = string.Format(TFMgr.Get("{0}代弟子"), GameUlt.Num2Chinese(practice.MasterRank + 1));
            if (practice.NextStage != null)
            {
                Panel.m_nextstage.title = practice.NextStage.DisplayName;
                Panel.m_nextstage.tooltips = practice.NextStage.Desc;
            }
            else
            {
                // At the last stage, the next-stage slot shows either a plain placeholder or the
                // GodCount counter.
                if (npc.PropertyMgr.Practice.GodCount == 0)
                {
                    Panel.m_nextstage.tooltips = string.Empty;
                    Panel.m_nextstage.title = TFMgr.Get("无");

                }
                else
                {
                    Panel.m_nextstage.tooltips = TFMgr.Get("飞升滞留次数");
                    Panel.m_nextstage.title = string.Format(TFMgr.Get("滞留{0}次"), npc.PropertyMgr.Practice.GodCount);
                }
            }

            Panel.m_n127.value = npc.Needs.GetNeedValue(g_emNeedType.MindState);
            int curLevel = npc.Needs.GetNeedLevel(g_emNeedType.MindState);
            Panel.m_n119.text = GameDefine.MindState2Txt[curLevel];

            if (npc.PropertyMgr.Practice.Master != null)
            {
                Panel.m_master.visible = true;
                Panel.m_master.text = TFMgr.Get("师父:") + npc.PropertyMgr.Practice.Master.GetName();
            }
            else
            {
                Panel.m_master.visible = false;
            }


            // The golden-core block and its tooltip appear only for a GoldLevel above 0.
            if (practice.GoldLevel > 0)
            {

                Panel.m_Gold.visible = true;
                Panel.m_n155.text = string.Format(TFMgr.Get("{0}品"), practice.GoldLevel.Num2BigString());
                Panel.m_n226.tooltips = string.Format(TFMgr.Get(
@"金丹灵气：{0:N0}
上品金丹(1-3)：丹成上品，此世有成仙之契机。
中品金丹(4-6):丹成中品，修成元婴已是极限，若想飞升，倍加艰难。
下品金丹(7-9):丹成下品，想修成元婴也将阻难重重。"), practice.GoldLing);
            }
            else
            {
                Panel.m_Gold.visible = false;
                Panel.m_n155.text = string.Empty;
            }

            Panel.m_Neck.selectedIndex = practice.TouchNeck ? 1 : 0;

            if (ColdDown != null)
            {
                ColdDown.text = GameDefine.Time2String(practice.GetNeckCountdown(), false);
            }
            Panel.m_tianqian.text = string.Format("     {0:F0}", npc.PropertyMgr.Practice.GetPenalty());
            UpdataSpeed();
        }
        else if (Panel.m_Mode.selectedIndex == 0)
        {
            // Foundation-building progress is shown against the fixed ZhuJiMax constant instead of
            // a stage value.
            Panel.m_zhuji.value = (practice.ZhuJiValue / NpcPractice.ZhuJiMax) * 100;
            Panel.m_n125.text = string.Format("{0:0}/{1}", practice.ZhuJiValue, NpcPractice.ZhuJiMax);
            Panel.m_n149.visible = npc.PropertyMgr.Practice.IsZhuJi;
            Panel.m_n149.enabled = !npc.PropertyMgr.Practice.IsWaitReceive() && npc.CanDoAction;

            // While promotion is unavailable, the hint names the master's current job, or a
            // default idle text if the master has none; without a master, a separate fixed text is
            // shown.
            if (!Panel.m_n149.enabled)
            {
                Npc master = npc.PropertyMgr.Practice.Master;
                if (master != null)
                {
                    string job = TFMgr.Get("发呆");
                    if (master.JobEngine.CurJob != null)
                    {
                        job = master.JobEngine.CurJob.jobdef.DisplayName;
                    }
                    Panel.m_n156.text = string.Format(TFMgr.Get("等待师父{1}完成{0}。"), job,master.GetName());
                }
                else
                {
                    Panel.m_n156.text = TFMgr.Get("正在感悟天地");
                }
            }
            else
            {
                Panel.m_n156.text = string.Empty;
            }
        }
        else if (Panel.m_Mode.selectedIndex == 2)
        {
            if (!World.Instance.IsRealMode)
            {
                // UnderstandV is read on a 0–500 scale: 250 gives a bar of 50 and text "50%",
                // because P0 formats 0.5. In real mode the value is hidden.
                Panel.m_broken.value = (practice.UnderstandV / 500) * 100;
                Panel.m_n163.text = string.Format("{0:P0}", Panel.m_broken.value / 100);
            }
            else
            {
                Panel.m_broken.value = 0;
                Panel.m_n163.text = TFMgr.Get("未知");
            }

        }
        base.OnUpdate(dt);
    }

    /// <summary>
    /// Turns each speed factor into a ten-step indicator through GetPlusFlag, with each factor
    /// having its own neutral baseline and step size. It runs only in mode 1.
    /// </summary>
    private void UpdataSpeed()
    {
        //五行
        float v = npc.PropertyMgr.Practice.GetFiveBaseEfficiency();
        Panel.m_n215.m_Mode.selectedIndex = GetPlusFlag(v, 1, 0.1f);

        //元素
        v = 1;
        // A technique with no element gives a neutral 1; otherwise the map's element power at the
        // NPC's tile is converted through a lookup table.
        if (npc.PropertyMgr.Practice.Gong.ElementKind != g_emElementKind.None)
        {
            float power = npc.map.GetElementPower(npc.Key, npc.PropertyMgr.Practice.Gong.ElementKind);
            v = GameDefine.GetValueByMap(GameDefine.ElementPower2PracticeEfficiency, power);
        }
        Panel.m_n212.m_Mode.selectedIndex = GetPlusFlag(v, 1, 0.1f);

        //导师
        v = npc.PropertyMgr.Practice.GetMasterEffect();
        Panel.m_n213.m_Mode.selectedIndex = GetPlusFlag(v, 1, 0.1f);

        //场景
        v = 1;
        if (npc.InBuilding != null)
        {
            v = npc.InBuilding.PracticeEffectiveness;
        }
        else
        {
            TerrainDef td = npc.map.Terrain.GetTerrain(npc.Key);
            v = td.PracticeEffectiveness;
        }
        Panel.m_n208.m_Mode.selectedIndex = GetPlusFlag(v, 1, 0.3f);

        //灵气
        float ling = 0;
        ling = npc.map.GetLing(npc.Key);
        // The spirit-energy factor is neutral at 50 energy, since 0.2 + 50/50 equals the baseline
        // of 1.2; at 100 energy it is 2.2, and (2.2 - 1.2) / 0.1 = 10 is clamped to the top index
        // 10.
        v = 0.2f + (ling / 50);
        Panel.m_n209.m_Mode.selectedIndex = GetPlusFlag(v, 1.2f, 0.1f);

        //情绪
        v = npc.GetProperty("EmotionEfficiency");
        Panel.m_n210.m_Mode.selectedIndex = GetPlusFlag(v, 0.9f, 0.1f);

        //心境
        v = GameDefine.MindState2PracticeSpeed[npc.Needs.GetNeedLevel(g_emNeedType.MindState)];
        Panel.m_n211.m_Mode.selectedIndex = GetPlusFlag(v, 1.0f, 0.1f);

        //四季
        v = npc.PropertyMgr.Practice.Season2Practice(g_emElementKind.None,-1f);
        Panel.m_n259.m_Mode.selectedIndex = GetPlusFlag(v, 1f, 0.06f);
    }

    /// <summary>
    /// Maps v to an index from 0 to 10, with 5 meaning v equals the baseline b. Each offset above b
    /// adds one step, up to five steps, and any shortfall below b lowers it by at least one. For
    /// example, with b=1 and offset 0.1, v=1.25 gives ceil(2.5)=3 and returns 8, while v=0.85 gives
    /// ceil(1.5)=2 and returns 3.
    /// </summary>
    private int GetPlusFlag(float v, float b, float offset)
    {
        int index = 0;
        int factor = 1;
        if (v>=b)
        {
            v -= b;
            index = Mathf.Clamp(Mathf.CeilToInt(v / offset),0,5);            
        }
        else
        {
            v = b - v;
            index = Mathf.Clamp(Mathf.CeilToInt(v / offset),0,5);
            factor = -1;
        }
        return index * factor + (5);
    }


    /// <summary>
    /// Only stores the target NPC and redraws nothing; the parameterless UpdateData or OnShow must
    /// follow to show it.
    /// </summary>
    public void UpdateData(Npc me)
    {
        npc = me;
    }
}
