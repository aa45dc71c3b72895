// Stands in for FairyGUI's GList: items from a pool (made from defaultItem), numItems with itemRenderer, selection and onClickItem.
using System.Collections.Generic;

namespace FairyGUI
{
    public delegate void ListItemRenderer(int index, GObject item);

    public enum ListLayoutType
    {
        SingleColumn,
        SingleRow,
        FlowHorizontal,
        FlowVertical,
        Pagination
    }

    public class GList : GComponent
    {
        public string defaultItem;
        public ListItemRenderer itemRenderer;
        public bool foldInvisibleItems;
        public ListLayoutType layout;

        readonly Stack<GObject> _pool = new Stack<GObject>();

        public GList()
        {
            onClickItem = new EventListener(this);
        }

        public EventListener onClickItem { get; private set; }

        public GObject AddItemFromPool()
        {
            // With no pooled item and no package object for defaultItem, a radio GButton is made
            // here, a fallback FairyGUI does not have.
            GObject obj = _pool.Count > 0 ? _pool.Pop() : UIPackage.CreateObjectFromURL(defaultItem) ?? new GButton { mode = ButtonMode.Radio };
            obj.visible = true;
            return AddChild(obj);
        }

        public override GObject AddChildAt(GObject child, int index)
        {
            base.AddChildAt(child, index);
            if (child is GButton b)
                b.selected = false;
            child.onClick.Remove(__clickItem);
            child.onClick.Add(__clickItem);
            return child;
        }

        public override GObject RemoveChildAt(int index)
        {
            GObject child = base.RemoveChildAt(index);
            child.onClick.Remove(__clickItem);
            return child;
        }

        public void RemoveChildToPool(GObject child)
        {
            RemoveChild(child);
            _pool.Push(child);
        }

        public void RemoveChildToPoolAt(int index)
        {
            _pool.Push(RemoveChildAt(index));
        }

        public void RemoveChildrenToPool(int beginIndex = 0, int endIndex = -1)
        {
            if (endIndex < 0 || endIndex >= numChildren)
                endIndex = numChildren - 1;
            for (int i = beginIndex; i <= endIndex; i++)
                RemoveChildToPoolAt(beginIndex);
        }

        public int numItems
        {
            get { return numChildren; }
            set
            {
                while (numChildren > value)
                    RemoveChildToPoolAt(numChildren - 1);
                while (numChildren < value)
                    AddItemFromPool();
                if (itemRenderer != null)
                {
                    for (int i = 0; i < value; i++)
                        itemRenderer(i, GetChildAt(i));
                }
            }
        }

        /// <summary>Nothing is drawn, so a virtual list keeps every item like a plain one.</summary>
        public void SetVirtual()
        {
        }

        public int selectedIndex
        {
            get
            {
                for (int i = 0; i < numChildren; i++)
                {
                    if (GetChildAt(i) is GButton b && b.selected)
                        return i;
                }
                return -1;
            }
            set
            {
                if (value >= 0 && value < numChildren)
                    AddSelection(value, false);
                else
                    ClearSelection();
            }
        }

        public void AddSelection(int index, bool scrollItToView)
        {
            // Every call clears the other items first, so selection is always single here, whereas
            // FairyGUI clears only in single-selection mode and selects nothing when selection is
            // off.
            ClearSelection();
            if (GetChildAt(index) is GButton b)
            {
                // FairyGUI never changes a button's mode when it selects it.
                if (b.mode == ButtonMode.Common)
                    b.mode = ButtonMode.Radio;
                b.selected = true;
            }
            if (scrollItToView)
                scrollPane.ScrollToView(GetChildAt(index));
        }

        void ClearSelection()
        {
            for (int i = 0; i < numChildren; i++)
            {
                if (GetChildAt(i) is GButton b)
                    b.selected = false;
            }
        }

        void __clickItem(EventContext context)
        {
            GObject item = (GObject)context.sender;
            // check buttons (a grid of toggles) keep their own state; the list selects the others
            if (item is GButton b && b.mode != ButtonMode.Check)
                AddSelection(GetChildIndex(item), false);
            onClickItem.Call(item);
        }

    }
}
