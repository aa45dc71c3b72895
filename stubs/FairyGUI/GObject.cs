// Stands in for FairyGUI's GObject: the stored state of one UI element (no drawing).
using System;
using UnityEngine;

namespace FairyGUI
{
    public class GObject : EventDispatcher
    {
        public string name = string.Empty;
        public object data;
        public object data2;
        public object data3;
        public float pivotX;
        public float pivotY;
        public bool touchable = true;
        public bool grayed;
        public bool visible = true;
        public float x;
        public float y;
        public float width;
        public float height;
        public Vector2 scale = Vector2.one;

        public GObject()
        {
            onClick = new EventListener(this);
            onRightClick = new EventListener(this);
            onRollOver = new EventListener(this);
            onRollOut = new EventListener(this);
            onChanged = new EventListener(this);
        }

        public EventListener onClick { get; private set; }
        public EventListener onRightClick { get; private set; }
        public EventListener onRollOver { get; private set; }
        public EventListener onRollOut { get; private set; }
        public EventListener onChanged { get; private set; }

        public GComponent parent { get; internal set; }

        public GRoot root
        {
            get
            {
                GObject p = this;
                while (p != null)
                {
                    if (p is GRoot r)
                        return r;
                    p = p.parent;
                }
                return GRoot.inst;
            }
        }

        string _tooltips;
        Func<GObject, object, string> _tooltipsFunc;
        object _tooltipsData;

        /// <summary>The tooltip text; with SetTooltip it is worked out when read.</summary>
        public string tooltips
        {
            get { return _tooltipsFunc != null ? _tooltipsFunc(this, _tooltipsData) : _tooltips; }
            set { _tooltips = value; }
        }

        public void SetTooltip(Func<GObject, object, string> func, object data = null)
        {
            _tooltipsFunc = func;
            _tooltipsData = data;
        }

        public virtual string text { get { return null; } set { } }
        public virtual string icon { get { return null; } set { } }

        public bool enabled
        {
            get { return !grayed && touchable; }
            set
            {
                grayed = !value;
                touchable = value;
            }
        }

        public Vector2 xy
        {
            get { return new Vector2(x, y); }
            set { SetXY(value.x, value.y); }
        }

        public Vector3 position
        {
            get { return new Vector3(x, y, 0); }
            set { SetXY(value.x, value.y); }
        }

        public float scaleX { get { return scale.x; } set { scale.x = value; } }
        public float scaleY { get { return scale.y; } set { scale.y = value; } }

        public GButton asButton { get { return this as GButton; } }
        public GGraph asGraph { get { return this as GGraph; } }
        public GLabel asLabel { get { return this as GLabel; } }

        public void SetXY(float xv, float yv)
        {
            x = xv;
            y = yv;
        }

        public void SetSize(float wv, float hv)
        {
            width = wv;
            height = hv;
        }

        public void Center()
        {
            GObject r = parent != null ? (GObject)parent : root;
            SetXY((int)((r.width - width) / 2), (int)((r.height - height) / 2));
        }

        public void MakeFullScreen()
        {
            SetSize(GRoot.inst.width, GRoot.inst.height);
        }

        public Vector2 LocalToGlobal(Vector2 pt)
        {
            for (GObject p = this; p != null && !(p is GRoot); p = p.parent)
            {
                // Pivot and rotation are ignored here, unlike FairyGUI, and only offsets and
                // scales apply, so x = 10 and scaleX = 2 with no parent map local 5 to 20.
                pt.x = p.x + pt.x * p.scaleX;
                pt.y = p.y + pt.y * p.scaleY;
            }
            return pt;
        }

        public Vector2 GlobalToLocal(Vector2 pt)
        {
            Vector2 origin = LocalToGlobal(Vector2.zero);
            Vector2 s = GetGlobleScale();
            return new Vector2((pt.x - origin.x) / s.x, (pt.y - origin.y) / s.y);
        }

        public Vector2 GetGlobleScale()
        {
            Vector2 s = Vector2.one;
            for (GObject p = this; p != null && !(p is GRoot); p = p.parent)
            {
                s.x *= p.scaleX;
                s.y *= p.scaleY;
            }
            return s;
        }

        /// <summary>
        /// The end value is set at once and duration is ignored, unlike FairyGUI, which moves the
        /// object there over duration seconds.
        /// </summary>
        public GTweener TweenMove(Vector2 endValue, float duration)
        {
            xy = endValue;
            return new GTweener();
        }

        public GTweener TweenResize(Vector2 endValue, float duration)
        {
            SetSize(endValue.x, endValue.y);
            return new GTweener();
        }

        public void RemoveFromParent()
        {
            if (parent != null)
                parent.RemoveChild(this);
        }

        /// <summary>
        /// Dispose here only detaches the object, whereas FairyGUI also removes its event listeners
        /// and destroys what it displays.
        /// </summary>
        public virtual void Dispose()
        {
            RemoveFromParent();
        }
    }
}
