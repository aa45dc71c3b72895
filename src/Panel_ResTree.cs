/*
 * Builds a two-level resource tree. The root holds seven group nodes, and each group holds item
 * nodes that are created lazily from warehouse item names whose label maps to that group. Init
 * rebuilds the group row and reveals the groups that have items on the ground. Warehouse change
 * events queue item names, and OnUpdate flushes that queue at most once every four frames,
 * refreshing item titles and group totals. All nodes are cached by key in NodeObjs. Clicking an
 * item cell cycles through matching ground items and selects and focuses the next one.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Panel_ResTree : Panel_Base
{
    /// <summary>
    /// Maps item labels to a 1-based group index. Index minus one addresses GroupNames, GroupIcon
    /// and the count arrays; for example Metal maps to 5, the fifth entry of each. Labels absent
    /// from this map never get a tree node.
    /// </summary>
    private static Dictionary<g_emItemLable, int> LableType = new Dictionary<g_emItemLable, int>
    {
        {
            g_emItemLable.Food,
            1
        },
        {
            g_emItemLable.Ingredient,
            1
        },
        {
            g_emItemLable.Meat,
            1
        },
        {
            g_emItemLable.Drug,
            2
        },
        {
            g_emItemLable.Wood,
            3
        },
        {
            g_emItemLable.WoodBlock,
            3
        },
        {
            g_emItemLable.Rock,
            4
        },
        {
            g_emItemLable.RockBlock,
            4
        },
        {
            g_emItemLable.Metal,
            5
        },
        {
            g_emItemLable.MetalBlock,
            5
        },
        {
            g_emItemLable.PlantProduct,
            6
        },
        {
            g_emItemLable.Leather,
            6
        },
        {
            g_emItemLable.Cloth,
            6
        },
        {
            g_emItemLable.LingStone,
            7
        },
        {
            g_emItemLable.SpellPaper,
            7
        },
        {
            g_emItemLable.Spell,
            7
        },
        {
            g_emItemLable.Dan,
            7
        },
        {
            g_emItemLable.SoulCrystal,
            7
        }
    };

    /// <summary>
    /// Keys are translated group names and item def names, with one cached node per key.
    /// </summary>
    private Dictionary<string, TreeNode> NodeObjs = new Dictionary<string, TreeNode>();

    /// <summary>
    /// Item names queued by warehouse events; duplicates are allowed and are simply refreshed
    /// twice.
    /// </summary>
    private List<string> ItemNeedUpdate = new List<string>();

    /// <summary>
    /// Order must match GroupIcon and the indices 1 to 7 used in LableType.
    /// </summary>
    private static List<string> GroupNames = new List<string>
    {
        TFMgr.Get("食物"),
        TFMgr.Get("药物"),
        TFMgr.Get("木头"),
        TFMgr.Get("石头"),
        TFMgr.Get("金属"),
        TFMgr.Get("皮毛布料"),
        TFMgr.Get("修行相关")
    };

    private static List<string> GroupIcon = new List<string>
    {
        "object_food001",
        "object_herbal",
        "object_wood",
        "object_stone",
        "object_ironingot",
        "object_ApieceOfFur",
        "object_fuzhou03b"
    };

    /// <summary>
    /// OnUpdate does nothing while the world frame count is at or below this value.
    /// </summary>
    private int lastItemupdate;

    private UI_panel_Res Panel;

    private TreeViewRes Restree;

    /// <summary>
    /// Position in the item thing list of the last item focused by OnClick, or -1 before any click.
    /// </summary>
    private int lastindex = -1;

    public Panel_ResTree(UI_panel_Res p)
    {
        this.Panel = p;
        p.m_n76.foldInvisibleItems = true;
        TreeViewRes treeViewRes = new TreeViewRes(p.m_n76);
        treeViewRes.treeNodeRender = new TreeView.TreeNodeRenderDelegate(this.RenderTreeNode);
        treeViewRes.OnAfterExpanded += new Action<TreeNode>(this.OnAfterExpanded);
        this.Restree = treeViewRes;
        this.Panel.opaque = false;
        ((GComponent)p.m_n76).opaque = false;
    }

    /// <summary>
    /// Creates a childless node on first lookup and caches it, but does not attach it to any
    /// parent.
    /// </summary>
    private TreeNode GetNode(string key)
    {
        TreeNode treeNode = null;
        if (!this.NodeObjs.TryGetValue(key, out treeNode))
        {
            treeNode = new TreeNode(false);
            this.NodeObjs[key] = treeNode;
        }
        return treeNode;
    }

    /// <summary>
    /// The index is 1-based, so 0 or anything above 7 is out of range for the list.
    /// </summary>
    private string GetGroupName(int index)
    {
        string result = null;
        result = GroupNames [index - 1];
        return result;
    }

    public void Init()
    {
        // Only detaches the root's children; cached group nodes keep their item children and are
        // re-added below.
        this.Restree.root.RemoveChildren(0, -1);
        int num = 1;
        foreach (string key in Panel_ResTree.GroupNames)
        {
            TreeNode node = this.GetNode(key);
            node.ndata = num;
            node.SetHasChild(true);
            this.Restree.root.AddChild(node);
            // Groups start hidden and are shown once one of their items is found on the ground.
            node.cell.visible = false;
            num++;
        }
        // GetItemNode attaches each ground item under its group and returns null when its label
        // has no group.
        Dictionary<string, int[]> m_mapItemsAtGround = World.Instance.Warehouse.m_mapItemsAtGround;
        foreach (KeyValuePair<string, int[]> keyValuePair in m_mapItemsAtGround)
        {
            TreeNode itemNode = this.GetItemNode(keyValuePair.Key);
            if (itemNode != null)
            {
                itemNode.parent.cell.visible = true;
            }
        }
        this.UpdateLableCount();
    }

    public override void OnShow(object[] objs = null)
    {
        EventMgr.Instance.RegisterEvent(g_emEvent.WarehouseItemChange, new EventMgr.EventHandler(this.OnWarehouseItemChange));
    }

    private void OnWarehouseItemChange(Thing sender, object[] obs)
    {
        this.ItemNeedUpdate.Add((string)obs[0]);
    }

    private void UpdateLableCount()
    {
        // Sized 7, one slot per group. Only countMax reaches the title, so Wood totals of 10 plus
        // WoodBlock totals of 4 show "14" on group 3.
        int[] countMax = new int[7];
        int[] count = new int[7];
        foreach (KeyValuePair<g_emItemLable, int> keyValuePair in Panel_ResTree.LableType)
        {
            int[] itemLableData = World.Instance.Warehouse.GetItemLableData(keyValuePair.Key);
            if (itemLableData != null)
            {
                int value = keyValuePair.Value;
                countMax[value - 1] += itemLableData[0];
                count[value - 1] += itemLableData[1];
            }
        }
        for (int i = 0; i < countMax.Length; i++)
        {
            string groupName = this.GetGroupName(i + 1);
            TreeNode nd = this.GetNode(groupName);
            (nd.cell as GButton).title = string.Format("{0}", countMax[i]);
        }
    }

    /// <summary>
    /// Refreshes every child when a group opens, because UpdateItem leaves the titles of collapsed
    /// or hidden cells untouched.
    /// </summary>
    private void OnAfterExpanded(TreeNode node)
    {
        for (int i = 0; i < node.numChildren; i++)
        {
            TreeNode childAt = node.GetChildAt(i);
            this.UpdateItem(childAt.data2 as string);
        }
    }

    private void UpdateData()
    {
    }

    /// <summary>
    /// Item nodes carry the item name in data2, and group nodes carry their 1-based index in ndata.
    /// Clearing onClick first keeps handlers from stacking when a cell is rendered again.
    /// </summary>
    private void RenderTreeNode(TreeNode node)
    {
        UI_ResTreeNode ui_ResTreeNode = (UI_ResTreeNode)node.cell;
        ui_ResTreeNode.onClick.Clear();
        if (node.data2 != null)
        {
            ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, node.data2 as string);
            // The icon URL encodes the thing type and def name, with an empty third field.
            ui_ResTreeNode.icon = string.Format("thing://{0},{1},{2}", (int)def.Type, def.Name, null);
            ui_ResTreeNode.m_icon.color = def.Color;
            ui_ResTreeNode.data3 = def.Name;
            ui_ResTreeNode.onClick.Add(new EventCallback1(this.OnClick));
            ui_ResTreeNode.tooltips = def.ThingName + "\n" + def.Desc;
        }
        if (node.ndata != 0)
        {
            ui_ResTreeNode.icon = "res\\Sprs\\object\\" + Panel_ResTree.GroupIcon[node.ndata - 1];
            ui_ResTreeNode.tooltips = this.GetGroupName(node.ndata);
        }
        // Every cell, whether group or item, toggles its own node's expansion on click.
        ui_ResTreeNode.onClick.Add((EventCallback0)delegate()
        {
            node.expanded = !node.expanded;
        });
    }

    /// <summary>
    /// Starts one past lastindex, wraps to 0, and checks at most every entry once. It focuses the
    /// first item thing that is on the ground, found, and of the clicked def. With 5 things and
    /// lastindex 3, the checks run at 4, 0, 1, 2, 3. On the first click, -1 is clamped to 0, so
    /// index 1 is checked first.
    /// </summary>
    private void OnClick(EventContext context)
    {
        GButton gbutton = (GButton)context.sender;
        string value = (string)gbutton.data3;
        List<Thing> thingList = ThingMgr.Instance.GetThingList(g_emThingType.Item);
        this.lastindex = Mathf.Clamp(this.lastindex, 0, thingList.Count - 1);
        for (int i = 0; i < thingList.Count; i++)
        {
            this.lastindex++;
            if (this.lastindex == thingList.Count)
            {
                this.lastindex = 0;
            }
            ItemThing itemThing = thingList[this.lastindex] as ItemThing;
            if (itemThing != null && itemThing.AtG && itemThing.BeFound && itemThing.def.Name == value)
            {
                UILogicMode_Select.Instance.SelectThing(thingList[this.lastindex]);
                MapCamera.Instance.LookKey(thingList[this.lastindex].Key);
                return;
            }
        }
    }

    public override void OnHide()
    {
    }

    /// <summary>
    /// Returns the cached node, or creates it and attaches it under its group. An unmapped label
    /// returns null without caching, so that lookup repeats on every call.
    /// </summary>
    private TreeNode GetItemNode(string name)
    {
        TreeNode treeNode = null;
        if (!this.NodeObjs.TryGetValue(name, out treeNode))
        {
            ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, name);
            int index = 0;
            if (!Panel_ResTree.LableType.TryGetValue(def.Item.Lable, out index))
            {
                return null;
            }
            treeNode = this.GetNode(name);
            treeNode.data2 = name;
            TreeNode node = this.GetNode(this.GetGroupName(index));
            node.AddChild(treeNode);
            return treeNode;
        }
        return treeNode;
    }

    private void UpdateItem(string name)
    {
        TreeNode itemNode = this.GetItemNode(name);
        if (itemNode == null)
        {
            return;
        }
        // The group is shown even when the item's own title cannot be refreshed yet.
        itemNode.parent.cell.visible = true;
        if (itemNode.cell == null || !itemNode.cell.visible)
        {
            return;
        }
        int[] itemData = World.Instance.Warehouse.GetItemData(name);
        int count = 0;
        int needed = 0;
        if (itemData != null)
        {
            count = itemData[0];
            needed = itemData[1];
        }
        // Shows the stock count, followed by "(-needed)" only when needed is positive. Count 3
        // with 5 needed gives "3(-5)", which is then coloured red.
        string text = string.Format("{0}{1}", count, (needed <= 0) ? string.Empty : string.Format("(-{0})", needed));
        if (count < needed)
        {
            text = GameDefine.BindUBBColor(Color.red, text);
        }
        itemNode.cell.asButton.title = text;
    }

    /// <summary>
    /// After a run at frame F, lastItemupdate becomes F+3, so the next run happens at F+4.
    /// </summary>
    public override void OnUpdate(float dt)
    {
        if (this.lastItemupdate >= World.Instance.FrameCount)
        {
            return;
        }
        this.lastItemupdate = World.Instance.FrameCount + 3;
        foreach (string name in this.ItemNeedUpdate)
        {
            this.UpdateItem(name);
        }
        // Group totals are recomputed only when at least one item changed.
        if (this.ItemNeedUpdate.Count > 0)
        {
            this.UpdateLableCount();
        }
        this.ItemNeedUpdate.Clear();
    }
}
