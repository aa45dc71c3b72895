/*
 * Drives the window where a disciple NPC spends its insight points (TreeExp) on three lists:
 * esoterica books it has equipped or already learned (m_equptskill), five base skills
 * (m_workskill), and the node tree of its main gong (m_tree rows). ShowTree stores the NPC that
 * every other method reads. OnShowUpdate rebuilds all lists through UpdateDate and subscribes to
 * equipment and esoterica change events, which OnHide removes. OnUpdate refreshes the same lists
 * in place once per second. Each button's m_State controller means 0 learnable, 1 not yet
 * learnable and 2 learned or maxed, and the three click handlers act only on state 0 after a
 * confirmation dialog, then rebuild.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.UI.InGame;

namespace ObnoVo
{
    public class Wnd_SkillTree : Window
    {
        /// <summary>
        /// Generated content pane created in OnInit; every list and label below is reached through
        /// it.
        /// </summary>
        UI_WindowSkillTree UIInfo;
        /// <summary>
        /// NPC being shown, set by ShowTree before the first rebuild; the handlers and UpdateDate
        /// assume it is set.
        /// </summary>
        Npc npc;
        /// <summary>
        /// Seconds gathered since the last periodic refresh in OnUpdate; it goes back to 0 once it
        /// reaches 1.
        /// </summary>
        float latupdatedate = 0;
        /// <summary>
        /// Position i here matches skillicons[i] and child i of m_workskill, so m_workskill needs
        /// at least as many children as this list has entries.
        /// </summary>
        List<g_emNpcSkillType> AddSkills = new List<g_emNpcSkillType>() { g_emNpcSkillType.Fabao,
        g_emNpcSkillType.FightSkill,
        g_emNpcSkillType.Barrier,
        g_emNpcSkillType.Medicine,
        g_emNpcSkillType.Manual};
        /// <summary>
        /// Icon paths parallel to AddSkills, one per entry in the same order.
        /// </summary>
        string[] skillicons = new string[] { "res/Sprs/ui/icon_jichuyujian", "res/Sprs/ui/icon_jichushufa", "res/Sprs/ui/icon_jichuhuti", "res/Sprs/ui/icon_jichuliandan", "res/Sprs/ui/icon_jichulianqi" };
        public Wnd_SkillTree()
        {

        }

        /// <summary>
        /// Window instance looked up through UILogicMgr instead of being stored in a static field.
        /// </summary>
        public static Wnd_SkillTree Instance
        {
            get
            {
                return UILogicMgr.GetWindow<Wnd_SkillTree>();
            }
        }

        /// <summary>
        /// Runs once to build the pane and wire click handlers, so the handlers are not added again
        /// on each show.
        /// </summary>
        protected override void OnInit()
        {
            UIInfo = UI_WindowSkillTree.CreateInstance();
            this.contentPane = UIInfo;
            this.closeButton = UIInfo.m_frame.m_n5;
            //道树
            foreach (GObject g in UIInfo.m_tree.GetChildren())
            {
                var row = g as UI_SkillTreeRow;
                // With foldInvisibleItems off, hidden buttons keep their layout slots, so a node's
                // Index always lands in the same place in its row even when the buttons around it
                // are hidden.
                row.m_n144.foldInvisibleItems = false;
                row.m_n144.onClickItem.Add(OnClickItem);
            }

            //功法技能
            UIInfo.m_workskill.onClickItem.Add(OnClickSkillItem);
            //功法装备秘籍
            UIInfo.m_equptskill.onClickItem.Add(OnClickEquptItem);
            Center();
        }

        public void ShowTree(Npc n)
        {
            // Set before ShowOrUpdate because the rebuild reads npc.
            npc = n;
            ShowOrUpdate();
            UIInfo.m_frame.title = string.Format(TFMgr.Get("秘籍参悟({0})"), npc.GetName());
        }

        void OnClickEquptItem(EventContext context)
        {
            // The button's data holds the equipped ItemThing, set in UpdateDate's equipped-book
            // loop.
            UI_BntSkillTree bnt = context.data as UI_BntSkillTree;
            ItemThing thing = bnt.data as ItemThing;
            if (bnt.m_State.selectedIndex != 0)
                return;
            if (!npc.IsPlayerThing || npc.IsVistor)
                return;
            var data = EsotericaMgr.Instance.GetEsoterica(thing.EsotericaID);
            // Cost depends only on the book's Difficulty, the same value UpdateDate compares
            // against TreeExp.
            float exp = npc.PropertyMgr.Practice.GetTreeExpNeed(data.Difficulty);
            Wnd_Message.Show(string.Format(TFMgr.Get("确定要消耗{0:F0}点参悟值领悟{1}么？\n这将消耗掉这本秘籍。"),
                exp, data.DisplayName),
            2, (string rs) =>
            {
                // "1" is the confirm answer of the two-button dialog; any other answer does
                // nothing.
                if (rs == "1")
                {
                    if (World.Instance.NewBee)
                        TeachMgr.Instance.FinishTask(23);
                    npc.PropertyMgr.Practice.LearnTreeEquptNode(thing);
                    // Full rebuild so the consumed book and the reduced TreeExp show at once.
                    OnShowUpdate();
                }
            });
        }
        
        protected override void OnShowUpdate(params object[] objs)
        {
            // Calls ShowMiniHelp and then rebuilds. The event subscriptions are paired with the
            // removals in OnHide.
            UILogicMgr.Instance.ShowMiniHelp(39);
            UpdateDate();
            EventMgr.Instance.RegisterEvent(g_emEvent.EquipUpdate, OnEquipUpdate);
            EventMgr.Instance.RegisterEvent(g_emEvent.EsotericaChanged, OnEquipUpdate);
        }
        /// <summary>
        /// With updatevalue false the book list goes back to the pool and is refilled. With true,
        /// existing children are reused by position and pool items are added only when there are
        /// more entries than children. A non-disciple NPC closes the window instead.
        /// </summary>
        void UpdateDate(bool updatevalue = false)
        {
            if (!npc.IsDisciple)
            {
                Hide();
                return;
            }
            if (!updatevalue)
            {
                UIInfo.m_equptskill.RemoveChildrenToPool();
            }
            // Shared position counter across the equipped and learned loops, so in reuse mode both
            // sections fill one sequence of children.
            int index = 0;
            //秘籍
            for (g_emEquipType i = g_emEquipType.Tool1; i < g_emEquipType.End; i++)
            {
                ItemThing thg = npc.GetEquip(i);
                if (thg == null || !thg.IsEsoterica)
                    continue;
                var data = EsotericaMgr.Instance.GetEsoterica(thg.EsotericaID);
                UI_BntSkillTree item = null;
                if (!updatevalue)
                {
                    item = UIInfo.m_equptskill.AddItemFromPool() as UI_BntSkillTree;
                }
                else
                {
                    if (index < UIInfo.m_equptskill.numItems)
                    {
                        item = UIInfo.m_equptskill.GetChildAt(index) as UI_BntSkillTree;
                    }
                    else
                    {
                        item = UIInfo.m_equptskill.AddItemFromPool() as UI_BntSkillTree;
                    }
                }
                index++;
                item.title = data.DisplayName;
                var def = EsotericaMgr.Instance.GetEsotericaTemplate(data.TID);
                float exp = npc.PropertyMgr.Practice.GetTreeExpNeed(data.Difficulty);
                string tip = string.Format(TFMgr.Get("提高道行: {0}\n"), data.Difficulty);
                tip += TFMgr.Get("秘籍内容:\n");
                item.m_icon.url = def.GetIcon();
                item.m_Level.selectedIndex = Mathf.Clamp(def.StarLevel, 0, 2);
                // State 0 needs all four checks: enough TreeExp, GLevel within GongStateLevel,
                // CheckDaoHang passing and the NPC alive. The next check then turns any book
                // already learned by Name into state 2.
                item.m_State.selectedIndex = exp <= npc.PropertyMgr.Practice.TreeExp
                    && data.GLevel <= npc.PropertyMgr.Practice.GongStateLevel
                    && npc.PropertyMgr.Practice.CheckDaoHang(data.Difficulty)
                    && !npc.IsDeath
                    ? 0 : 1;
                if (npc.PropertyMgr.Practice.CheckIsLearnedEsoteric(data.Name))
                    item.m_State.selectedIndex = 2;

                tip += string.Format("[{2}]\n<font color=#9e6404>{0}</font>\n{1}", GameDefine.GetFixedStory(null, def.GetEffectDesc(data)), data.Desc, data.DisplayName);
                // The tooltip is built back to front: each later format puts a line in front. Top
                // to bottom it reads: dao-hang limit warning, required realm, insight cost, then
                // the difficulty and content text. A line turns red when its check fails.
                if (exp > npc.PropertyMgr.Practice.TreeExp)
                    tip = string.Format(TFMgr.Get("[color=#ff0000]参悟值：{0:F0}/{1:F0}[color]\n{2}"), exp, npc.PropertyMgr.Practice.TreeExp, tip);
                else
                    tip = string.Format(TFMgr.Get("参悟值：{0:F0}/{1:F0}\n{2}"), exp, npc.PropertyMgr.Practice.TreeExp, tip);
                //境界
                if (data.GLevel > npc.PropertyMgr.Practice.GongStateLevel)
                    tip = string.Format(TFMgr.Get("[color=#ff0000]所需境界：{0}[color]\n{1}"), GameDefine.GongStageLevelTxt[data.GLevel], tip);
                else
                    tip = string.Format(TFMgr.Get("所需境界：{0}\n{1}"), GameDefine.GongStageLevelTxt[data.GLevel], tip);
                //道行
                if (!npc.PropertyMgr.Practice.CheckDaoHang(data.Difficulty))
                    tip = string.Format(TFMgr.Get("[color=#ff0000]已达到道行上限[color]\n{0}"), tip);


                item.tooltips = tip;
                item.data = thg;
            }
            //已学会的
            if (npc.PropertyMgr.Practice.EsotericaList != null)
                foreach (var key in npc.PropertyMgr.Practice.EsotericaList)
                {
                    EsotericaData e = EsotericaMgr.Instance.GetEsoterica(key);
                    EsoteriacDef esotericacDef = EsotericaMgr.Instance.GetEsotericaTemplate(e.TID);
                    if (esotericacDef.Hide > 0)
                        continue;
                    UI_BntSkillTree item = null;
                    if (!updatevalue)
                    {
                        item = UIInfo.m_equptskill.AddItemFromPool() as UI_BntSkillTree;
                    }
                    else
                    {
                        if (index < UIInfo.m_equptskill.numItems)
                        {
                            item = UIInfo.m_equptskill.GetChildAt(index) as UI_BntSkillTree;
                        }
                        else
                        {
                            item = UIInfo.m_equptskill.AddItemFromPool() as UI_BntSkillTree;
                        }
                    }
                    index++;
                    item.m_icon.url = esotericacDef.GetIcon();
                    item.m_Level.selectedIndex = Mathf.Clamp(esotericacDef.StarLevel, 0, 2);
                    item.m_State.selectedIndex = 2;
                    item.title = e.DisplayName;
                    string tip = TFMgr.Get("[color=#0000FF]已参悟[/color]\n");
                    tip += string.Format(TFMgr.Get("提高道行: {0}\n"), e.Difficulty);
                    tip += string.Format(TFMgr.Get("[{2}]\n所需境界:{3}\n<font color=#9e6404>{0}</font>\n{1}"),
                        GameDefine.GetFixedStory(null, esotericacDef.GetEffectDesc(e)), e.Desc, e.DisplayName, GameDefine.GongStageLevelTxt[e.GLevel]);
                    item.tooltips = tip;
                }
            //选中时会自动发放的
            for (int i = 0; i < AddSkills.Count; i++)
            {
                UI_BntSkillTree item = UIInfo.m_workskill.GetChildAt(i) as UI_BntSkillTree;
                int lv = npc.PropertyMgr.SkillData.GetSkillLevel(AddSkills[i]);
                item.title = string.Format("{0}({1})", GameDefine.GetSkillName(AddSkills[i], npc.IsDisciple), lv);
                item.data = AddSkills[i];
                item.m_icon.url = skillicons[i];
                string tip = GameDefine.GetSkillDesc(AddSkills[i], npc);
                // Level 20 or higher counts as maxed and gets state 2 with no cost line.
                if (lv >= 20)
                {
                    item.m_State.selectedIndex = 2;
                }
                else
                {
                    // Tier is ceil((lv+1)/5): levels 0–4 give 1, 5–9 give 2, and so on. For
                    // example, lv 7 gives 8/5 = 1.6, which rounds up to 2. This tier sets both the
                    // cost and the dao-hang check.
                    int index1 = Mathf.CeilToInt((lv + 1) / 5.0f);
                    float exp = npc.PropertyMgr.Practice.GetTreeExpNeed(index1);
                    int love = npc.PropertyMgr.SkillData.GetSkillLove(AddSkills[i]);
                    // A love value of 1 cuts the cost to 71% and 2 to 33%; for example, a cost of
                    // 100 becomes 71 or 33. OnClickSkillItem repeats the same formula so the
                    // prompt matches the tooltip.
                    if (love == 1)
                        exp *= 0.71f;
                    if (love == 2)
                        exp *= 0.33f;
                    item.m_State.selectedIndex = exp <= npc.PropertyMgr.Practice.TreeExp && !npc.IsDeath && npc.PropertyMgr.Practice.CheckDaoHang(index1) ? 0 : 1;
                    if (item.m_State.selectedIndex == 1)
                        tip = string.Format(TFMgr.Get("[color=#ff0000]下一级参悟值：{0:F0}/{1:F0}[color]\n提高道行: {3}\n{2}"),
                            exp, npc.PropertyMgr.Practice.TreeExp, tip, index1);
                    else
                        tip = string.Format(TFMgr.Get("下一级参悟值：{0:F0}/{1:F0}\n提高道行: {3}\n{2}"),
                            exp, npc.PropertyMgr.Practice.TreeExp, tip, index1);
                    if (!npc.PropertyMgr.Practice.CheckDaoHang(index1))
                        tip = string.Format(TFMgr.Get("[color=#ff0000]已达到道行上限[color]\n{0}"), tip);
                }
                item.tooltips = tip;
            }
            //主线
            if (npc.PropertyMgr.Practice.Gong == null)
                return;
            string gongname = npc.PropertyMgr.Practice.Gong.Name;
            List<string> gongtree = PracticeMgr.Instance.SkillTree.GetGongTree(gongname);
            int level = 0;
            // First pass over rows. Row index level is 0-based, and a row is grayed once level
            // reaches GongStateLevel: with GongStateLevel 2, rows 0 and 1 stay active. Every
            // button is hidden and cleared so only nodes of the current gong show.
            foreach (GObject g in UIInfo.m_tree.GetChildren())
            {
                UI_SkillTreeRow row = g as UI_SkillTreeRow;
                row.m_n144.foldInvisibleItems = false;
                row.grayed = (int)npc.PropertyMgr.Practice.GongStateLevel <= level;
                foreach (GObject gs in row.m_n144.GetChildren())
                {
                    var bnt = gs as UI_BntSkillTree;
                    bnt.visible = false;
                    bnt.data = null;
                }
                level++;
            }
            if (gongtree != null)
                foreach (string s in gongtree)
                {
                    NpcSkillTreeDef unit = PracticeMgr.Instance.SkillTree.GetDef(s);
                    // unit.Level is 1-based, hence the minus 1, and unit.Index is the button's
                    // slot within that row.
                    UI_SkillTreeRow row = UIInfo.m_tree.GetChildAt(unit.Level - 1) as UI_SkillTreeRow;
                    var bnt = row.m_n144.GetChildAt(unit.Index) as UI_BntSkillTree;
                    bnt.visible = true;
                    // Mode 0 marks a node tied to an esoterica. Mode 1, with an empty Esoteriac,
                    // is a plain node that gets no tooltip or state and that OnClickItem ignores.
                    bnt.m_Mode.selectedIndex = string.IsNullOrEmpty(unit.Esoteriac) ? 1 : 0;
                    if (bnt.m_Mode.selectedIndex == 0)
                    {
                        var data = EsotericaMgr.Instance.GetSysEsoterica(unit.Esoteriac);
                        if (data == null)
                        {
                            KLog.Err("cant find esoterica:" + unit.Esoteriac);
                        }
                        else
                        {
                            var def = EsotericaMgr.Instance.GetEsotericaTemplate(data.TID);
                            // Star level is clamped, as in the manual lists, to match the
                            // three-frame level controller.
                            bnt.m_Level.selectedIndex = Mathf.Clamp(def.StarLevel, 0, 2);
                            bnt.m_icon.url = def.GetIcon();
                        }
                    }
                    bnt.data = unit;
                    bnt.title = unit.DisplayName;
                    UpdateUniteLine(bnt, unit.Line);
                    if (bnt.m_Mode.selectedIndex == 0)
                    {
                        bnt.SetTooltip(GetTip, null);
                        // Maps the learn check to state: 0 gives learned (2), a negative value
                        // gives not learnable (1), and a positive value gives learnable (0).
                        int nret = npc.PropertyMgr.Practice.CheckTreeUnitCanLearn(s, false);
                        if (nret == 0)
                        {
                            bnt.m_State.selectedIndex = 2;
                        }
                        else if (nret < 0)
                        {
                            bnt.m_State.selectedIndex = 1;
                        }
                        else
                        {
                            bnt.m_State.selectedIndex = 0;
                        }
                    }
                    else
                    {
                        bnt.SetTooltip(null, null);
                    }
                }
            UIInfo.m_n155.text = string.Format(TFMgr.Get("参悟值：{0:F0}"), npc.PropertyMgr.Practice.TreeExp);

        }
        void OnEquipUpdate(Thing t, params object[] objs)
        {
            // Events for other things are ignored; a match triggers a full rebuild, not the
            // in-place one.
            if (t != npc)
                return;
            UpdateDate();
        }
        /// <summary>
        /// Tip的回调函数
        /// </summary>
        /// <param name="gobj">Tip附着的物体（即触发者）</param>
        string GetTip(GObject gobj, object obj)
        {
            UI_BntSkillTree bnt = gobj as UI_BntSkillTree;
            NpcSkillTreeDef unit = gobj.data as NpcSkillTreeDef;
            EsotericaData esotericaData = EsotericaMgr.Instance.GetSysEsoterica(unit.Esoteriac);
            EsoteriacDef esotericacDef = EsotericaMgr.Instance.GetEsotericaTemplate(esotericaData.TID);
            string tip = string.Empty;
            if (bnt.m_State.selectedIndex != 2)
            {
                tip = string.Format(TFMgr.Get("[{2}]\n参悟值：{0:F0}/{1:F0}"), npc.PropertyMgr.Practice.GetTreeExpNeed(unit), npc.PropertyMgr.Practice.TreeExp, esotericaData.DisplayName);
            }
            else
            {
                tip = string.Format(TFMgr.Get("[color=#0000FF]已参悟[/color][{0}]"), esotericaData.DisplayName);
            }
            tip += string.Format(TFMgr.Get("\n提高道行: {0}"), esotericaData.Difficulty);
            // Lists the display names of nodes that cannot be learned alongside this one,
            // separated by spaces.
            if (unit.MutexUnit != null && unit.MutexUnit.Count > 0)
            {
                tip = string.Format(TFMgr.Get("{0}\n[color=#9e6404]不能共存：[/color]"), tip);
                foreach (string s in unit.MutexUnit)
                    tip += PracticeMgr.Instance.SkillTree.GetDef(s).DisplayName + " ";
                tip += "\n";
            }
            if (bnt.m_State.selectedIndex != 2)
            {
                // The reason text from GetTreeUnitCanLearnString is shown only while the node is
                // not learned.
                tip = string.Format("{3}\n{2}\n{0}\n[color=#ff0000]{1}[/color]", GameDefine.GetFixedStory(null, esotericacDef.GetEffectDesc(esotericaData)),
                npc.PropertyMgr.Practice.GetTreeUnitCanLearnString(unit.Name), esotericacDef.Desc, tip);
            }
            else
            {
                tip = string.Format("{2}\n{0}\n{1}", esotericaData.Desc, GameDefine.GetFixedStory(null, esotericacDef.GetEffectDesc(esotericaData)), tip);
            }

            return tip;
        }
        /// <summary>
        /// Hides all eight connector lines, then maps comma-separated entries by position to B0–B3
        /// and S0–S3. "0" leaves a line hidden, "1" shows arrow frame 0, and any other value shows
        /// frame 1. For example, "1,0,2" shows B0 with frame 0 and B2 with frame 1.
        /// </summary>
        void UpdateUniteLine(UI_BntSkillTree unit, string line)
        {
            List<UI_TreeLine> lines = new List<UI_TreeLine>() { unit.m_B0,unit.m_B1,unit.m_B2,unit.m_B3,unit.m_S0,unit.m_S1,unit.m_S2,unit.m_S3 };
            foreach (var v in lines)
            {
                v.visible = false;
            }
            if (string.IsNullOrEmpty(line))
                return;
            var infos = line.Split(',');
            for (int i = 0; i < infos.Length; i++)
            {
                string l = infos[i];
                if (l == "0")
                    continue;
                lines[i].visible = true;
                lines[i].m_Arraw.selectedIndex = l == "1" ? 0 : 1;
            }
        }
        void OnClickSkillItem(EventContext context)
        {
            UI_BntSkillTree bnt = context.data as UI_BntSkillTree;
            // Button data holds the skill type set in UpdateDate's base-skill loop.
            g_emNpcSkillType skill = (g_emNpcSkillType)bnt.data;
            if (bnt.m_State.selectedIndex != 0)
                return;
            if (!npc.IsPlayerThing || npc.IsVistor)
                return;
            int lv = npc.PropertyMgr.SkillData.GetSkillLevel(skill);
            // Same tier formula as UpdateDate; Ceil cast to int gives the same result as CeilToInt
            // there.
            float exp = npc.PropertyMgr.Practice.GetTreeExpNeed((int)Mathf.Ceil((lv + 1) / 5.0f));
            int love = npc.PropertyMgr.SkillData.GetSkillLove(skill);
            if (love == 1)
                exp *= 0.71f;
            if (love == 2)
                exp *= 0.33f;
            Wnd_Message.Show(string.Format(TFMgr.Get("确定要消耗{0:F0}点参悟值提高{1}等级么？"), exp, GameDefine.GetSkillName(skill, true)),
            2, (string rs) =>
            {
                if (rs == "1")
                {
                    if (World.Instance.NewBee)
                        TeachMgr.Instance.FinishTask(23);
                    // Raises the skill by one level; the success message shows lv+1, computed from
                    // the level read before learning.
                    npc.PropertyMgr.Practice.LearnTreeSkillNode(skill, 1);
                    Wnd_Message.Show(string.Format(TFMgr.Get("成功将{0}提升到{1}级！"), GameDefine.GetSkillName(skill, true), lv + 1), 1, null, true, TFMgr.Get("参悟"));
                    OnShowUpdate();
                }
            });
        }
        void OnClickItem(EventContext context)
        {
            UI_BntSkillTree bnt = context.data as UI_BntSkillTree;
            NpcSkillTreeDef unit = bnt.data as NpcSkillTreeDef;
            // Only esoterica nodes in learnable state, owned by the player and not visiting,
            // continue.
            if (bnt.m_Mode.selectedIndex != 0)
                return;
            if (bnt.m_State.selectedIndex != 0)
                return;
            if (!npc.IsPlayerThing || npc.IsVistor)
                return;
            Wnd_Message.Show(string.Format(TFMgr.Get("确定要消耗{0:F0}点参悟值参悟{1}么？"), npc.PropertyMgr.Practice.GetTreeExpNeed(unit), unit.DisplayName),
            2, (string rs) =>
            {
                if (rs == "1")
                {
                    // Learns the node and then counts the tutorial step, which is the reverse
                    // order from the other two handlers.
                    npc.PropertyMgr.Practice.LearnTreeNode(unit, 1f, true);
                    if (World.Instance.NewBee)
                        TeachMgr.Instance.FinishTask(23);
                    OnShowUpdate();
                }
            });
        }
        /// <summary>
        /// Refreshes in place once a second while shown and the game runs, keeping the existing
        /// list children instead of clearing them.
        /// </summary>
        protected override void OnUpdate()
        {
            if (!isShowing || !MainManager.Instance.Runing)
                return;
            latupdatedate += Time.deltaTime;
            if (latupdatedate >= 1)
            {
                UpdateDate(true);
                latupdatedate = 0;
            }
            base.OnUpdate();
        }
        protected override void OnHide()
        {
            // RefuseTreeActive is called only for disciples; the event removal always runs and
            // undoes the registration in OnShowUpdate.
            if (npc.IsDisciple)
            {
                npc.PropertyMgr.Practice.RefuseTreeActive();
            }
            EventMgr.Instance.RemoveEvent(g_emEvent.EquipUpdate, OnEquipUpdate);
            EventMgr.Instance.RemoveEvent(g_emEvent.EsotericaChanged, OnEquipUpdate);
        }
    }
}
