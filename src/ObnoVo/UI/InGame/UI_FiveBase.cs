/*
 * Binds the InGame FiveBase component: a graph named FiveBase, followed by six UI_TxtFive
 * children, n91 to n96, each created through UI_TxtFive.CreateInstance.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_FiveBase : GComponent
    {
        public const string URL = "ui://InGame/FiveBase";

        /// <summary>
        /// The graph is added first, so it comes before all six text items in the child list.
        /// </summary>
        public GGraph m_FiveBase;
        public UI_TxtFive m_n91;
        public UI_TxtFive m_n92;
        public UI_TxtFive m_n93;
        public UI_TxtFive m_n94;
        public UI_TxtFive m_n95;
        public UI_TxtFive m_n96;

        public static UI_FiveBase CreateInstance()
        {
            return new UI_FiveBase();
        }

        public UI_FiveBase()
        {
            AddChild(m_FiveBase = new GGraph()).name = "FiveBase";
            // The six items are added in numeric order, n91 through n96, which sets their order in
            // the child list.
            AddChild(m_n91 = UI_TxtFive.CreateInstance()).name = "n91";
            AddChild(m_n92 = UI_TxtFive.CreateInstance()).name = "n92";
            AddChild(m_n93 = UI_TxtFive.CreateInstance()).name = "n93";
            AddChild(m_n94 = UI_TxtFive.CreateInstance()).name = "n94";
            AddChild(m_n95 = UI_TxtFive.CreateInstance()).name = "n95";
            AddChild(m_n96 = UI_TxtFive.CreateInstance()).name = "n96";
        }
    }
}
