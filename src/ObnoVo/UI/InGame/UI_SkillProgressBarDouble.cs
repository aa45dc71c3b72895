/*
 * Defines a progress bar with three controllers, a second bar image, a nested progress bar, a
 * loader and two text fields. It is the default item of the n11 list in UI_NpcPropertyPanel. The
 * nested globle bar is a separate GProgressBar, so its value is set apart from the outer bar's
 * value.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_SkillProgressBarDouble : GProgressBar
    {
        public const string URL = "ui://InGame/SkillProgressBarDouble";

        public Controller m_Ban;
        public Controller m_G;
        public Controller m_Love;
        public GImage m_bar2;
        public GProgressBar m_globle;
        public GLoader m_icon;
        public GTextField m_level;
        public GTextField m_text;

        public static UI_SkillProgressBarDouble CreateInstance()
        {
            return new UI_SkillProgressBarDouble();
        }

        public UI_SkillProgressBarDouble()
        {
            m_Ban = AddController("Ban", 12);
            m_G = AddController("G", 12);
            m_Love = AddController("Love", 12);
            AddChild(m_bar2 = new GImage()).name = "bar2";
            AddChild(m_globle = new GProgressBar()).name = "globle";
            // Created through UIObjectFactory, so a loader class registered with the factory
            // replaces plain GLoader.
            AddChild(m_icon = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "icon";
            AddChild(m_level = new GTextField()).name = "level";
            AddChild(m_text = new GTextField()).name = "text";
        }
    }
}
