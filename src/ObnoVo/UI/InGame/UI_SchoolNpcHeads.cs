/*
 * Builds a component holding one button and a list whose default item is UI_Bnt_NpcHead. The list
 * starts empty. UI_SchoolJiegouUnit embeds this component.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_SchoolNpcHeads : GComponent
    {
        public const string URL = "ui://InGame/SchoolNpcHeads";

        public GList m_n132;
        public GButton m_n134;

        public static UI_SchoolNpcHeads CreateInstance()
        {
            return new UI_SchoolNpcHeads();
        }

        public UI_SchoolNpcHeads()
        {
            AddChild(m_n132 = new GList { defaultItem = UI_Bnt_NpcHead.URL }).name = "n132";
            AddChild(m_n134 = new GButton()).name = "n134";
        }
    }
}
