/*
 * Builds a window with a frame, two lists and a bare component. The n15 list defaults to
 * UI_NpcWorkCheckList, and each of those items holds its own list of UI_NpcWorkCheckbox items, so
 * the window nests two list levels. Both lists in the window start empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowNpcWork : GComponent
    {
        public const string URL = "ui://InGame/WindowNpcWork";

        public UI_WindowFrame m_frame;
        public GList m_n15;
        public GList m_n23;
        public GComponent m_n24;

        public static UI_WindowNpcWork CreateInstance()
        {
            return new UI_WindowNpcWork();
        }

        public UI_WindowNpcWork()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_n15 = new GList { defaultItem = UI_NpcWorkCheckList.URL }).name = "n15";
            AddChild(m_n23 = new GList { defaultItem = UI_ItemTextOnlyWork.URL }).name = "n23";
            AddChild(m_n24 = new GComponent()).name = "n24";
        }
    }
}
