// Stands in for FairyGUI's GButton: a label (title, icon) with a selected state (check and radio modes toggle on click) and onChanged.
using UnityEngine;

namespace FairyGUI
{
    public enum ButtonMode
    {
        Common,
        Check,
        Radio
    }

    public class GButton : GLabel
    {
        public ButtonMode mode = ButtonMode.Common;
        public Color titleColor = Color.black;
        bool _selected;

        public GButton()
        {
            onClick.ownerHandler = __click;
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

        /// <summary>
        /// The body is empty in this stub, so nothing is clicked, unlike FairyGUI, which plays the
        /// press and runs the click.
        /// </summary>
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
