/*
 * Builds a framed window with a list of NormlSelectItem entries, a plain child component and a
 * button, all created in code and named for lookup.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_BuildingProduce : GComponent
    {
        public UI_WindowFrame m_frame;
        public GList m_list;
        public GComponent m_Producelist;
        public GButton m_loop;

        public static UI_Wnd_BuildingProduce CreateInstance()
        {
            return new UI_Wnd_BuildingProduce();
        }

        public UI_Wnd_BuildingProduce()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_list = new GList { defaultItem = "ui://InGame/NormlSelectItem" }).name = "list";
            AddChild(m_Producelist = new GComponent()).name = "Producelist";
            // In Check mode the loop button keeps its selected state after a click, so the state
            // can be read later.
            AddChild(m_loop = new GButton { mode = ButtonMode.Check }).name = "loop";
        }
    }
}
