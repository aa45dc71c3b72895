/*
 * A panel holding one list whose pooled items are UI_ResTreeNode components; the list starts
 * empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_panel_Res : GComponent
    {
        public const string URL = "ui://InGame/panel_Res";

        public GList m_n76;

        public static UI_panel_Res CreateInstance()
        {
            return new UI_panel_Res();
        }

        public UI_panel_Res()
        {
            AddChild(m_n76 = new GList { defaultItem = UI_ResTreeNode.URL }).name = "n76";
        }
    }
}
