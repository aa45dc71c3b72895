// Stands in for FairyGUI's GButton: title, icon, selected state (check and radio modes toggle on click) and onChanged.
using UnityEngine;

namespace FairyGUI
{
    public enum ButtonMode
    {
        Common,
        Check,
        Radio
    }

    public class GButton : GComponent
    {
        public ButtonMode mode = ButtonMode.Common;
        public Color titleColor = Color.black;
        string _title;
        string _icon;
        bool _selected;

        public GButton()
        {
            onClick.ownerHandler = __click;
        }

        public string title
        {
            get
            {
                GObject t = GetChild("title");
                return t != null ? t.text : _title;
            }
            set
            {
                _title = value;
                GObject t = GetChild("title");
                if (t != null)
                    t.text = value;
            }
        }

        public override string text { get { return title; } set { title = value; } }

        public override string icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                GObject t = GetChild("icon");
                if (t != null)
                    t.icon = value;
            }
        }

        public bool selected
        {
            get { return _selected; }
            set
            {
                if (mode == ButtonMode.Common)
                    return;
                _selected = value;
            }
        }

        public void FireClick(bool downEffect = true)
        {
        }

        void __click()
        {
            if (!touchable)
                return;
            if (mode == ButtonMode.Check)
            {
                _selected = !_selected;
                onChanged.Call();
            }
            else if (mode == ButtonMode.Radio && !_selected)
            {
                _selected = true;
                onChanged.Call();
            }
        }
    }
}
