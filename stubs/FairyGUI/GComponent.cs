// Stands in for FairyGUI's GComponent: a real list of named children, controllers and transitions.
using System.Collections.Generic;

namespace FairyGUI
{
    public class GComponent : GObject
    {
        readonly List<GObject> _children = new List<GObject>();
        readonly List<Controller> _controllers = new List<Controller>();
        readonly List<Transition> _transitions = new List<Transition>();
        ScrollPane _scrollPane;

        public bool opaque = true;

        public List<Controller> Controllers { get { return _controllers; } }

        public int numChildren { get { return _children.Count; } }

        /// <summary>
        /// This is never null here, because a pane is made on first read, whereas FairyGUI gives
        /// null for a component that does not scroll.
        /// </summary>
        public ScrollPane scrollPane
        {
            get
            {
                if (_scrollPane == null)
                    _scrollPane = new ScrollPane();
                return _scrollPane;
            }
        }

        public GObject AddChild(GObject child)
        {
            return AddChildAt(child, _children.Count);
        }

        public virtual GObject AddChildAt(GObject child, int index)
        {
            if (child.parent == this)
            {
                SetChildIndex(child, index);
                return child;
            }
            child.RemoveFromParent();
            child.parent = this;
            // An index past the end is clamped so the child is appended, where FairyGUI throws.
            _children.Insert(System.Math.Min(index, _children.Count), child);
            return child;
        }

        public GObject RemoveChild(GObject child)
        {
            int i = _children.IndexOf(child);
            if (i != -1)
                RemoveChildAt(i);
            return child;
        }

        public virtual GObject RemoveChildAt(int index)
        {
            GObject child = _children[index];
            _children.RemoveAt(index);
            child.parent = null;
            return child;
        }

        public GObject GetChildAt(int index)
        {
            return _children[index];
        }

        public GObject GetChild(string name)
        {
            return _children.Find(c => c.name == name);
        }

        public int GetChildIndex(GObject child)
        {
            return _children.IndexOf(child);
        }

        public void SetChildIndex(GObject child, int index)
        {
            int old = _children.IndexOf(child);
            // A child that is not in this component is ignored silently here, where FairyGUI
            // throws.
            if (old == -1)
                return;
            _children.RemoveAt(old);
            if (index < 0)
                index = 0;
            _children.Insert(System.Math.Min(index, _children.Count), child);
        }

        public GObject[] GetChildren()
        {
            return _children.ToArray();
        }

        public Controller AddController(string name, params string[] pages)
        {
            Controller c = new Controller(name, pages);
            _controllers.Add(c);
            return c;
        }

        /// <summary>A controller whose pages are named by their indexes, "0" to pageCount - 1.</summary>
        public Controller AddController(string name, int pageCount)
        {
            string[] pages = new string[pageCount];
            for (int i = 0; i < pageCount; i++)
                pages[i] = i.ToString();
            return AddController(name, pages);
        }


        public Transition AddTransition(string name)
        {
            Transition t = new Transition(name);
            _transitions.Add(t);
            return t;
        }

        public Transition GetTransition(string name)
        {
            return _transitions.Find(t => t.name == name);
        }

        public Transition GetTransitionAt(int index)
        {
            return _transitions[index];
        }

        public override void Dispose()
        {
            foreach (GObject c in _children.ToArray())
                c.Dispose();
            base.Dispose();
        }
    }
}
