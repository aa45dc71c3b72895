/*
 * Fills an NPC detail panel with the character's name, age, temperature ranges, combat and
 * movement stats, a six-point base-property chart, skill bars and a feature list. UpdateData
 * caches the NPC, fills every field and calls UpdateSkill at the end. OnShow subscribes to health
 * and property events, and OnHide removes them. While the panel is shown, a health change redraws
 * only the skill bars, and a property change redraws the whole panel for the cached NPC only.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;
using FairyGUI;

public class Panel_NpcInfoPanel : Panel_Base
{
    private StarofDavid SoDObj;
    UI_panel_NpcInfo Panel;
    Npc npc;
    /// <summary>
    /// Skill order used for NPCs that are not disciples (15 entries). Index i of this array drives
    /// the i-th bar in the skill list.
    /// </summary>
    static g_emNpcSkillType[] skills = new g_emNpcSkillType[] {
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
        g_emNpcSkillType.DanQi,
        g_emNpcSkillType.Fabao,
        g_emNpcSkillType.FightSkill,
        g_emNpcSkillType.Barrier,
    };

    /// <summary>
    /// Shorter skill order (9 entries) used instead of skills when the NPC is a disciple.
    /// </summary>
    static g_emNpcSkillType[] Dskills = new g_emNpcSkillType[] {
        g_emNpcSkillType.Fight,
        g_emNpcSkillType.SocialContact,
        g_emNpcSkillType.Art,
        g_emNpcSkillType.Qi,
        g_emNpcSkillType.Manual,
        g_emNpcSkillType.Medicine,
        g_emNpcSkillType.Fabao,
        g_emNpcSkillType.FightSkill,
        g_emNpcSkillType.Barrier,
    };

    private List<g_emNpcSkillType> WorkNotHave = new List<g_emNpcSkillType>()
    {
        g_emNpcSkillType.Cooking,
        g_emNpcSkillType.Building,
        g_emNpcSkillType.Farming,
        g_emNpcSkillType.Mining,
        g_emNpcSkillType.DouFa,
        g_emNpcSkillType.DanQi,
    };


    public Panel_NpcInfoPanel(UI_panel_NpcInfo p)
    {
        Panel = p;
        // Bars hidden in UpdateSkill then take no space in the list layout.
        Panel.m_n98.foldInvisibleItems = true;
    }

    public override void OnShow(object[] objs = null)
    {
        EventMgr.Instance.RegisterEvent(g_emEvent.NpcHealthChanged, OnNpcHealthChanged);
        EventMgr.Instance.RegisterEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyChange);
    }


    void OnNpcHealthChanged(Thing t, object[] objs)
    {
        // Events are raised for any Thing, so only the NPC currently shown triggers a refresh.
        if (t != npc)
        {
            return;
        }
        UpdateSkill();
    }
    void OnNpcPropertyChange(Thing t, object[] objs)
    {
        if (t != npc)
        {
            return;
        }
        UpdateData(npc);
    }

    public override void OnHide()
    {
        // Removes the same method groups registered in OnShow, so the handlers stop once the panel
        // is hidden.
        EventMgr.Instance.RemoveEvent(g_emEvent.NpcHealthChanged, OnNpcHealthChanged);
        EventMgr.Instance.RemoveEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyChange);
    }
    string GetTip(GObject gobj, object obj)
    {
        // The tooltip data is the skill type passed to SetTooltip in UpdateSkill.
        g_emNpcSkillType type = (g_emNpcSkillType)obj;
        return GameDefine.GetSkillDesc(type, npc);
    }
    private void UpdateSkill()
    {
        // The whole skill list is shown only for the Wisdom race type.
        Panel.m_n98.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
        g_emNpcSkillType[] list = npc.IsDisciple ? Dskills:skills;
        Panel.m_n98.layout = npc.IsDisciple ? ListLayoutType.FlowHorizontal : ListLayoutType.FlowVertical;
        // Walks the existing bar children. A bar whose index is past the chosen array's length is
        // hidden; for a disciple, bars 9 and later are hidden.
        for (int i = 0; i < Panel.m_n98.numItems; i++)
        {
            UI_SkillProgressBarDouble progress = (UI_SkillProgressBarDouble)Panel.m_n98.GetChildAt(i);
            if(i>= list.Length)
            {
                progress.visible = false;
                continue;
            }
            g_emNpcSkillType type = list[i];
            progress.visible = true;
            Vector2 skillValue = npc.PropertyMgr.SkillData.GetSkillEvaluate(type);
            NpcSkillData.NpcSkillUnit skillUnit = npc.PropertyMgr.SkillData.GetSkill(type);
            // A skill the character lacks has its bar hidden.
            if (skillUnit == null)
            {
                progress.visible = false;
                continue;
            }
            // The bar's value comes from y, and the second bar scales x against a fixed cap of 50.
            // For example, x = 25 gives scaleX 0.5, and x = 60 clamps to 1.
            progress.value = skillValue.y;
            progress.max = 50;
            progress.m_bar2.scaleX = Mathf.Clamp(skillValue.x / 50f, 0, 1);
            progress.SetTooltip(GetTip, type);
            progress.m_level.text = string.Format("{0:N0}", skillValue.x);
            progress.m_text.text = GameDefine.GetSkillName(type, npc.IsDisciple);
            progress.m_icon.url = GameDefine.GetSkillIcon(type,npc.IsDisciple);
            progress.m_Love.SetSelectedIndex(skillUnit.Love);
            progress.m_Ban.SetSelectedIndex(skillUnit.Ban ? 1 : 0);
            // A banned skill overrides the values just set, showing an empty bar, no love mark and
            // "-" as the level.
            if (skillUnit.Ban)
            {
                progress.m_Love.SetSelectedIndex(0);
                progress.value = 0;
                progress.m_level.text = "-";
            }
        }
    }
    public void UpdateData(Npc n)
    {
        npc = n;
        RaceDef rd = npc.Race;
        string name = npc.Sex == g_emNpcSex.Female ? rd.FemaleName : rd.MaleName;
        Panel.m_n81.title = name;
        Panel.m_n85.title = string.Format("{0:N0}", npc.Age);
        // Disciples show the larger of MaxAge and Age, floored. Everyone else shows "??".
        Panel.m_n87.title = npc.IsDisciple ? Mathf.FloorToInt(Mathf.Max(npc.MaxAge, npc.Age)).ToString() : "??";
        Panel.m_n131.title = npc.IsDisciple ? npc.PropertyMgr.Practice.GetDaoHang().ToString() : "-";
        float minComfy = npc.GetProperty("ComfyTMin");
        float maxComfy = npc.GetProperty("ComfyTMax");
        
        float minHardcy = npc.GetProperty("ToleranceTMin");
        float maxHardcy = npc.GetProperty("ToleranceTMax");

        Panel.m_n101.title = string.Format(TFMgr.Get("{0:N0}℃至{1:N0}℃"), minComfy, maxComfy);
        Panel.m_n116.title = string.Format(TFMgr.Get("{0:N0}℃至{1:N0}℃"), minHardcy, maxHardcy);

        Panel.m_n119.title = string.Format(TFMgr.Get("{0:N1}米"), npc.GetProperty("VisionRadius"));
        Panel.m_n122.title = string.Format(TFMgr.Get("{0:N1}米"), npc.PropertyMgr.GetProperty("MoveSpeed", true));
        Panel.m_n125.title = string.Format("{0:P0}", npc.GetProperty("NpcFight_BaseHitChance"));
        Panel.m_n128.title = string.Format("{0:P0}", npc.GetProperty("NpcFight_BaseDodgeChance"));

        float[] vs = new float[6];
        int v;
        float baseValue;
        // Fills chart points 0–4 from the first five base property types, each divided by 10, so a
        // base value of 7 plots at 0.7.
        for(v=0;v<5;v++)
        {
            baseValue = npc.PropertyMgr.BaseData.GetValue((g_emNpcBasePropertyType)v);
            vs[v] = baseValue / 10;
        }
        // Potential is scaled by 15 and then by 1/100. A potential of 10 gives 1.5, which is
        // clamped to 1 below after the tooltip has used the unclamped value.
        float potential = npc.PropertyMgr.Practice.Potential * 15;
        vs[5] = potential / 100;
        UI_TxtFive[] temp = new UI_TxtFive[] { Panel.m_n89.m_n91, Panel.m_n89.m_n92, Panel.m_n89.m_n93, Panel.m_n89.m_n94, Panel.m_n89.m_n95, Panel.m_n89.m_n96 };
        // Stops one short so the sixth entry, potential, gets its own tooltip format below.
        for (int i = 0; i < temp.Length - 1;i++)
        {
            g_emNpcBasePropertyType type = (g_emNpcBasePropertyType)i;
            float m = npc.PropertyMgr.BaseData.GetValue(type);
            temp[i].tooltips = string.Format("{1}:{2:F2}\n{0}", GameDefine.BasePDesc[i], GameDefine.GetBasePropertyName(type), m);
        }
        temp[5].tooltips = string.Format("{1}:{2:P}\n{0}", GameDefine.BasePDesc[5], TFMgr.Get("潜力"),vs[5]);
        // The chart view is created and attached to the graph only on the first call. Later calls
        // just push new points into it.
        if (SoDObj == null)
        {
            SoDObj = StarofDavid.NewView(new Color32(255, 142, 0, 230), 1);
            SoDObj.transform.localPosition = Vector3.zero;
            SoDObj.transform.localScale = Vector3.one * 60;
            GoWrapper SoDGoW = new GoWrapper(SoDObj.gameObject);
            Panel.m_n89.m_FiveBase.asGraph.SetNativeObject(SoDGoW);
        }
        vs[5] = Mathf.Min(1, vs[5]);
        SoDObj.UpdateData(vs);
        UpdateSkill();

        // Returns the old entries to the pool before refilling, so repeated refreshes don't stack
        // duplicate items.
        Panel.m_n99.RemoveChildrenToPool();
        foreach (NpcBackstoryData nb in npc.PropertyMgr.BackStory)
        {
            if (nb == null)
            {
                continue;
            }
            UI_FeatureItem item = (UI_FeatureItem)Panel.m_n99.AddItemFromPool();
            item.title = nb.Name;
            item.tooltips = GameDefine.GetFixedStory(npc, nb.Desc) + GameDefine.GetBackStoryLogicDesc(nb);
            // Mode index marks the entry kind: 2 for backstories, 1 for relations and 0 for
            // features.
            item.m_Mode.selectedIndex = 2;
        }
        foreach (var v2 in npc.PropertyMgr.RelationData.m_mapRelationShips)
        {
            NpcRelationDef temp1 = NpcMgr.Instance.GetRelationDef(v2.Key);
            // The relation's opposite definition decides both visibility and the displayed name,
            // so each entry is phrased from the related NPC's side.
            temp1 = NpcMgr.Instance.GetRelationDef(temp1.Opposite);
            if (temp1.Hide > 0)
            {
                continue;
            }
            for (int j = 0; j < v2.Value.Count; j++)
            {
                Npc npc1 = v2.Value[j];
                if (npc1 != null)
                {
                    UI_FeatureItem item = (UI_FeatureItem)Panel.m_n99.AddItemFromPool();
                    item.title = string.Format(TFMgr.Get("{0}的{1}"), npc1.GetName(), temp1.GetRelationName(npc1,npc));
                    item.tooltips = string.Format(TFMgr.Get("{0}是{1}"), npc.GetName(), item.title);
                    item.m_Mode.selectedIndex = 1;
                }
            }

        }
        for (int i = 0; i < npc.PropertyMgr.FeatureList.Count; i++)
        {
            NpcFeatureDef temp1 = npc.PropertyMgr.FeatureList[i];
            // Features flagged HideInUI are left out of the list.
            if (temp1.HideInUI > 0)
            {
                continue;
            }
            UI_FeatureItem item = (UI_FeatureItem)Panel.m_n99.AddItemFromPool();
            item.title = temp1.DisplayName;
            item.tooltips = GameDefine.GetFixedStory(npc, temp1.Desc);
            item.m_Mode.selectedIndex = 0;
        }
    }
}
