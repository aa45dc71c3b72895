/*
 * Presents a modal painting window in which the player draws a figure on the shared MapRender
 * paint panel, then matches that drawing against spell templates and reports the result through a
 * callback. Show stores the callback and optional Npc before ShowOrUpdate, because OnShowUpdate
 * reads the Npc to fill the list. OnShowUpdate pauses the game and lists a blank entry followed by
 * the spells. Picking an entry loads its template onto the paint material, and the confirm button
 * scores the drawing. OnHide turns the painter off and resumes play only if this window paused it.
 */
using FairyGUI;
using System;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_FuPatinter : Window
{
	public static Wnd_FuPatinter Instance
	{
		get { return UILogicMgr.GetWindow<Wnd_FuPatinter>(); }
	}

	private UI_WindowPainter UIInfo;

	private string SelectName;
	private Action<string, float, Texture2D, bool> CallBack;
	private Npc npc;

    private bool pause;
    private bool drawSave;

    protected override void OnInit()
    {
        this.UIInfo = UI_WindowPainter.CreateInstance();
        this.contentPane = this.UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        // Clicking a list entry changes the target spell, and the quick button skips drawing.
        UIInfo.m_n25.onClickItem.Add(OnSelectGong);
        UIInfo.m_n62.onClick.Add(QuickP);
        UIInfo.m_n51.onClick.Add(delegate
        {
            // In save mode the confirm button only saves the panel and leaves the window open.
            if (drawSave)
            {
                MapRender.Instance.PaintPanel.Save();
                return;
            }
            var v = MapRender.Instance.PaintPanel.GetPaintMainTexture("Painter");
            var tex = CompareTexture.GetSimple(v, 32);
            //数据已经画过，并选择了一个图像
            if (!string.IsNullOrEmpty(SelectName))
            {
                // A chosen spell passes at a similarity of 0.45 or more, and the last callback
                // argument is false because the player picked it.
                var per = CompareTexture.Compare(tex, PracticeMgr.Instance.GetSpellSimple(SelectName));
                Debug.Log(per);
                if (per >= 0.45f)
                {
                    //符合要求
                    if (CallBack != null)
                        CallBack(SelectName, per, tex, false);
                    Hide();
                    return;
                }
            }
            // If a chosen spell scores under 0.45, SelectName stays set, so this search is skipped
            // and the code falls through to the random result.
            if (string.IsNullOrEmpty(SelectName))
            {
                SelectName = CheckNearly(tex);
                if (!string.IsNullOrEmpty(SelectName))
                {
                    var per = CompareTexture.Compare(tex, PracticeMgr.Instance.GetSpellSimple(SelectName));
                    if (CallBack != null)
                        CallBack(SelectName, per, tex, true);
                    Hide();
                    return;
                }
            }
            //随机一个奇特的图像
            var key = CompareTexture.GetSimple(v, 8).GetKey();
            if (CallBack != null)
            {
                if (key == 0)
                    key = World.RandomRange(1, 4);
                CallBack(null, key, tex, true);
            }
            Hide();
        });
        UIInfo.m_n56.onClick.Add(delegate
        {
            MapRender.Instance.PaintPanel.ResetPaint();
        });

        this.modal = true;
        // Wrapping the panel's GameObject lets the FairyGUI graph in the center show the paint
        // surface.
        GoWrapper wrapper = new GoWrapper(MapRender.Instance.PaintPanel.gameObject);
        UIInfo.m_Center.asGraph.SetNativeObject(wrapper);
        Center();
    }

    public static void Show(Action<string, float, Texture2D, bool> cb, Npc n = null)
    {
        Instance.npc = n;
        Instance.CallBack = cb;
        Instance.ShowOrUpdate();
    }

    /// <summary>
    /// Returns the spell with the highest score above 0.7, or null if none reaches it; on equal
    /// scores the first one found wins, and spells with no Template are skipped.
    /// </summary>
    private string CheckNearly(Texture2D tex)
    {
        string sp = null;
        float mp = 0;
        foreach (var v in PracticeMgr.Instance.m_mapSpellDefs)
        {
            var def = PracticeMgr.Instance.GetSpellDef(v.Key);
            if (string.IsNullOrEmpty(def.Template))
                continue;
            var per = CompareTexture.Compare(tex, PracticeMgr.Instance.GetSpellSimple(v.Key));
            if (per > 0.7f && per > mp)
            {
                mp = per;
                sp = v.Key;
            }
        }
        return sp;
    }

    private void QuickP()
    {
        // When grayed the button does nothing; otherwise it reports a full score of 1 with no
        // texture.
        if (UIInfo.m_n62.grayed)
            return;
        if (CallBack != null)
            CallBack(SelectName, 1, null, false);
        Hide();
    }

    private void OnSelectGong(EventContext context)
    {
        var gname = (string)(context.data as GObject).data;
        // Clicking the current entry again keeps the drawing; any other choice clears it at the
        // end.
        if (SelectName == gname)
            return;
        SelectName = gname;
        // The blank entry carries null data, which clears the template and disables the quick
        // button.
        if (string.IsNullOrEmpty(gname))
        {
            MapRender.Instance.PainRender.sharedMaterial.SetTexture("_Temp", null);
            UIInfo.m_n62.grayed = true;
            UIInfo.m_n63.text = null;
        }
        else
        {
            var v = PracticeMgr.Instance.GetSpellDef(gname);
            MapRender.Instance.PainRender.sharedMaterial.SetTexture("_Temp", Resources.Load<Texture2D>(v.Template));
            var fuValue = World.Instance.GetFuValue(gname);
            fuValue = 1;
            if (fuValue > 0)
            {
                UIInfo.m_n62.grayed = false;
                UIInfo.m_n63.text = string.Format("{0:P0}", fuValue);
            }
            else
            {
                UIInfo.m_n62.grayed = true;
                UIInfo.m_n63.text = null;
            }
        }
        MapRender.Instance.PaintPanel.ResetPaint();
    }

    protected override 
 void OnUpdate()
    {
        base.OnUpdate();
        // Confirm is only clickable once something has been painted.
        UIInfo.m_n51.enabled = MapRender.Instance.PaintPanel.Painted;
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        // The flag makes repeated ShowOrUpdate calls pause only once and pairs with the resume in
        // OnHide.
        if (!pause)
        {
            MainManager.Instance.Pause(true);
            pause = true;
        }

        drawSave = false;
        // An optional first argument of true switches the confirm button to save mode.
        if (objs.Length > 0)
            drawSave = (bool)objs[0];

        UIInfo.m_n62.grayed = true;
        UIInfo.m_n63.text = null;
        MapRender.Instance.PaintPanel.ResetPaint();
        MapRender.Instance.PaintPanel.gameObject.SetActive(true);
        MapRender.Instance.MousePainter.enabled = true;
        UIInfo.m_n25.RemoveChildrenToPool();
        // The blank entry is always at index 0, so the reset below selects it.
        var nullG = UIInfo.m_n25.AddItemFromPool().asButton;
        nullG.title = TFMgr.Get("空白");
        nullG.data = null;
        nullG.tooltips = TFMgr.Get("似乎随便画画就可以得到神奇的结果。");
        MapRender.Instance.PainRender.sharedMaterial.SetTexture("_Temp", null);

        foreach (var v in PracticeMgr.Instance.m_mapSpellDefs)
        {
            var gong = PracticeMgr.Instance.GetSpellDef(v.Key);
            // A spell is listed when UnLock is above zero, when no Npc was given, or when the Npc
            // already knows it.
            if (gong.UnLock > 0 || npc == null || npc.PropertyMgr.Practice.Spells.Contains(gong.Name))
            {
                var but = UIInfo.m_n25.AddItemFromPool().asButton;
                but.title = gong.DisplayName;
                but.data = v.Key;
                but.tooltips = gong.Desc;
            }
        }
        SelectName = null;
        UIInfo.m_n25.selectedIndex = 0;
        UILogicMgr.Instance.ShowMiniHelp(12, true);
    }
    protected override void OnHide()
    {
        // Null checks guard the case where the paint objects are gone when the window hides.
        if (MapRender.Instance.PaintPanel != null)
            MapRender.Instance.PaintPanel.gameObject.SetActive(false);

        if (MapRender.Instance.MousePainter != null)
            MapRender.Instance.MousePainter.enabled = false;

        if(pause)
        {
            MainManager.Instance.Play(0, true);
            pause = false;
        }
    }
}
