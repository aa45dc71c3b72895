// Stands in for FairyGUI's GLabel: a title (kept in its "title" child when it has one) and an icon.
namespace FairyGUI
{
    public class GLabel : GComponent
    {
        string _title;
        string _icon;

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
    }
}
