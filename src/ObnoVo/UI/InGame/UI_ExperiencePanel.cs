/*
 * Binds the InGame ExperiencePanel, which holds text field n147 and list n149. The list's default
 * item is UI_BntExperience's URL, so items it creates without a URL come from that resource.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_ExperiencePanel : GComponent
    {
        public const string URL = "ui://InGame/ExperiencePanel";

        public GTextField m_n147;
        public GList m_n149;

        public static UI_ExperiencePanel CreateInstance()
        {
            return new UI_ExperiencePanel();
        }

        public UI_ExperiencePanel()
        {
            AddChild(m_n147 = new GTextField()).name = "n147";
            AddChild(m_n149 = new GList { defaultItem = UI_BntExperience.URL }).name = "n149";
        }
    }
}
