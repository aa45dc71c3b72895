/*
 * Builds the main in-game screen in code from text fields, two lists, a row of buttons, a graph
 * and two nested panels, each named so it can be found by name. No handlers are attached and no
 * list items are added here.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_GameMain : GComponent
    {
        public GTextField m_time;
        public GTextField m_headmsg;
        public GList m_npcs;
        public GList m_msgs;
        public GTextField m_bntmsg0;
        public GTextField m_bntmsg1;
        public GButton m_pause;
        public GButton m_speed1;
        public GButton m_speed2;
        public GButton m_speed3;
        public GButton m_save;
        public GButton m_menu;
        public GButton m_npcwork;
        public GButton m_school;
        public GButton m_world;
        public GButton m_build;
        public GButton m_area;
        public GButton m_bug;
        public GButton m_fengshui;
        public GGraph m_five;
        public GTextField m_elements;
        public UI_Panel_ThingInfo m_ThingInfo;
        public UI_panel_Res m_Res;

        public static UI_Wnd_GameMain CreateInstance()
        {
            return new UI_Wnd_GameMain();
        }

        public UI_Wnd_GameMain()
        {
            AddChild(m_time = new GTextField()).name = "time";
            AddChild(m_headmsg = new GTextField()).name = "headmsg";
            AddChild(m_npcs = new GList { defaultItem = "ui://InGame/Bnt_NpcHead" }).name = "npcs";
            // msgs has no default item, so anything added from its pool must give its URL.
            AddChild(m_msgs = new GList()).name = "msgs";
            AddChild(m_bntmsg0 = new GTextField()).name = "bntmsg0";
            AddChild(m_bntmsg1 = new GTextField()).name = "bntmsg1";
            // Every button here uses the default button mode; none is a check button.
            AddChild(m_pause = new GButton()).name = "pause";
            AddChild(m_speed1 = new GButton()).name = "speed1";
            AddChild(m_speed2 = new GButton()).name = "speed2";
            AddChild(m_speed3 = new GButton()).name = "speed3";
            AddChild(m_save = new GButton()).name = "save";
            AddChild(m_menu = new GButton()).name = "menu";
            AddChild(m_npcwork = new GButton()).name = "npcwork";
            AddChild(m_school = new GButton()).name = "school";
            AddChild(m_world = new GButton()).name = "world";
            AddChild(m_build = new GButton()).name = "build";
            AddChild(m_area = new GButton()).name = "area";
            AddChild(m_bug = new GButton()).name = "bug";
            AddChild(m_fengshui = new GButton()).name = "fengshui";
            // five is a bare graph; nothing is drawn into it in this constructor.
            AddChild(m_five = new GGraph()).name = "five";
            AddChild(m_elements = new GTextField()).name = "elements";
            // The two panels come from their own factories, so their children already exist when
            // they are added; being added last, they draw above the rest.
            AddChild(m_ThingInfo = UI_Panel_ThingInfo.CreateInstance()).name = "ThingInfo";
            AddChild(m_Res = UI_panel_Res.CreateInstance()).name = "Res";
        }
    }
}
