/*
 * Binds the InGame NickProgressBar, a progress bar whose constructor adds an image named bar_v,
 * then eight UI_NickItem children, nick1 to nick8, in that order. Each item brings its own Dir
 * controller and its left and right NickButtons, so the bar holds sixteen NickButtons in all.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NickProgressBar : GProgressBar
    {
        public const string URL = "ui://InGame/NickProgressBar";

        public GImage m_bar_v;
        public UI_NickItem m_nick1;
        public UI_NickItem m_nick2;
        public UI_NickItem m_nick3;
        public UI_NickItem m_nick4;
        public UI_NickItem m_nick5;
        public UI_NickItem m_nick6;
        public UI_NickItem m_nick7;
        public UI_NickItem m_nick8;

        public static UI_NickProgressBar CreateInstance()
        {
            return new UI_NickProgressBar();
        }

        public UI_NickProgressBar()
        {
            // bar_v is added first, ahead of all eight items in the child list.
            AddChild(m_bar_v = new GImage()).name = "bar_v";
            // Each item is a separate CreateInstance call, so no controller or button is shared
            // between items.
            AddChild(m_nick1 = UI_NickItem.CreateInstance()).name = "nick1";
            AddChild(m_nick2 = UI_NickItem.CreateInstance()).name = "nick2";
            AddChild(m_nick3 = UI_NickItem.CreateInstance()).name = "nick3";
            AddChild(m_nick4 = UI_NickItem.CreateInstance()).name = "nick4";
            AddChild(m_nick5 = UI_NickItem.CreateInstance()).name = "nick5";
            AddChild(m_nick6 = UI_NickItem.CreateInstance()).name = "nick6";
            AddChild(m_nick7 = UI_NickItem.CreateInstance()).name = "nick7";
            AddChild(m_nick8 = UI_NickItem.CreateInstance()).name = "nick8";
        }
    }
}
