// Stands in for FairyGUI's GRoot and StageEngine: the root holding the shown windows and popups; it runs each shown window's OnUpdate every frame.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public class GRoot : GComponent
    {
        static GRoot _inst;
        static StageEngine _engine;
        readonly List<GObject> _popups = new List<GObject>();

        public bool LockBringTop;

        public static GRoot inst
        {
            get
            {
                if (_inst == null)
                    _inst = new GRoot();
                if (_engine == null)
                {
                    // A destroyed (not just unset) driver means the engine was reset: the old scene's windows go too.
                    if (!ReferenceEquals(_engine, null))
                    {
                        while (_inst.numChildren > 0)
                            _inst.RemoveChildAt(0);
                        _inst._popups.Clear();
                    }
                    _engine = new GameObject("Stage").AddComponent<StageEngine>();
                }
                return _inst;
            }
        }

        GRoot()
        {
            name = "GRoot";
            SetSize(Screen.width > 0 ? Screen.width : 1920, Screen.height > 0 ? Screen.height : 1080);
        }

        public bool hasModalWindow
        {
            get
            {
                for (int i = 0; i < numChildren; i++)
                {
                    if (GetChildAt(i) is Window w && w.modal)
                        return true;
                }
                return false;
            }
        }

        public bool hasAnyPopup { get { return _popups.Count > 0; } }

        public void ShowWindow(Window win)
        {
            if (string.IsNullOrEmpty(win.name))
                win.name = win.GetType().Name;
            AddChild(win);
            if (!LockBringTop)
                SetChildIndex(win, numChildren - 1);
        }

        public void BringToFront(Window win)
        {
            if (!LockBringTop)
                SetChildIndex(win, numChildren - 1);
        }

        /// <summary>
        /// The popup is only recorded and added, and it is neither placed nor closed by a click
        /// outside it, both of which FairyGUI's ShowPopup does.
        /// </summary>
        public void ShowPopup(GObject popup)
        {
            if (!_popups.Contains(popup))
                _popups.Add(popup);
            AddChild(popup);
        }

        public void HidePopup(GObject popup = null)
        {
            foreach (GObject p in popup == null ? _popups.ToArray() : new[] { popup })
            {
                _popups.Remove(p);
                if (p.parent == this)
                    RemoveChild(p);
            }
        }

        /// <summary>Where a popup goes: below the target (or at the mouse), kept inside the root.</summary>
        public Vector2 GetPoupPosition(GObject popup, GObject target = null)
        {
            Vector2 pos;
            float sizeH = 0;
            if (target != null)
            {
                pos = target.LocalToGlobal(Vector2.zero);
                sizeH = target.height;
            }
            else
            {
                Vector3 m = Input.mousePosition;
                pos = new Vector2(m.x, Screen.height - m.y);
            }
            float xx = pos.x;
            if (xx + popup.width > width)
                xx = xx + (target != null ? target.width : 0) - popup.width;
            float yy = pos.y + sizeH;
            if (yy + popup.height > height)
                yy = pos.y - popup.height - 1;
            return new Vector2(Mathf.Max(0, xx), Mathf.Max(0, yy));
        }

        internal void UpdateWindows()
        {
            foreach (GObject c in GetChildren())
            {
                if (c is Window w && w.parent == this)
                    w.DoUpdate();
            }
        }
    }

    /// <summary>The stage's frame driver (FairyGUI's StageEngine); made again when a scene reset destroyed it.</summary>
    public class StageEngine : MonoBehaviour
    {
        void Update()
        {
            GRoot.inst.UpdateWindows();
        }
    }
}
