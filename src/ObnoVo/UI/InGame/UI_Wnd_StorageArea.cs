/*
 * Builds a framed window with a name text and a list of NormlSelectItem entries; it has no ok
 * button, and the list starts empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_StorageArea : GComponent
    {
        public UI_WindowFrame m_frame;
        public GTextField m_name;
        public GList m_list;

        public static UI_Wnd_StorageArea CreateInstance()
        {
            return new UI_Wnd_StorageArea();
        }

        public UI_Wnd_StorageArea()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_name = new GTextField()).name = "name";
            AddChild(m_list = new GList { defaultItem = "ui://InGame/NormlSelectItem" }).name = "list";
        }
    }
}
