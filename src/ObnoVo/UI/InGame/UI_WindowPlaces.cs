/*
 * Builds a places window entirely in code. Twenty-two children are added in a fixed order, each
 * stored in a public field and given the matching name, so the field and a FairyGUI name lookup
 * reach the same object. There are no controllers or transitions, and no list is pre-filled. The
 * map child is a UI_PlaceMap that carries its own n46 button.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowPlaces : GComponent
    {
        public const string URL = "ui://InGame/WindowPlaces";

        public GTextField m_allunlock;
        public GButton m_bang;
        public GButton m_callbacknpc;
        public GImage m_chanchu;
        public GButton m_close;
        public GTextField m_desc;
        public GTextField m_doing;
        public GTextField m_dotime;
        public GButton m_dxdf;
        public GButton m_goexp;
        public GButton m_gostay;
        public GComponent m_lilian;
        public GTextField m_ling;
        public UI_PlaceMap m_map;
        public GList m_miwenlist;
        public GComponent m_n48;
        public GList m_n79;
        public GButton m_n91;
        public GTextField m_name;
        public GComponent m_npc;
        public GTextField m_npcname;
        public GTextField m_school;

        public static UI_WindowPlaces CreateInstance()
        {
            return new UI_WindowPlaces();
        }

        public UI_WindowPlaces()
        {
            AddChild(m_allunlock = new GTextField()).name = "allunlock";
            AddChild(m_bang = new GButton()).name = "bang";
            AddChild(m_callbacknpc = new GButton()).name = "callbacknpc";
            AddChild(m_chanchu = new GImage()).name = "chanchu";
            AddChild(m_close = new GButton()).name = "close";
            AddChild(m_desc = new GTextField()).name = "desc";
            AddChild(m_doing = new GTextField()).name = "doing";
            AddChild(m_dotime = new GTextField()).name = "dotime";
            AddChild(m_dxdf = new GButton()).name = "dxdf";
            AddChild(m_goexp = new GButton()).name = "goexp";
            AddChild(m_gostay = new GButton()).name = "gostay";
            // lilian, n48 and npc are bare GComponent instances that get no children here, so they
            // stay empty until content is added to them.
            AddChild(m_lilian = new GComponent()).name = "lilian";
            AddChild(m_ling = new GTextField()).name = "ling";
            AddChild(m_map = UI_PlaceMap.CreateInstance()).name = "map";
            // Both miwenlist and n79 start empty. Calling AddItemFromPool on them without a URL
            // builds UI_BntPlaceMiWen and UI_Button_iconOnly items respectively.
            AddChild(m_miwenlist = new GList { defaultItem = UI_BntPlaceMiWen.URL }).name = "miwenlist";
            AddChild(m_n48 = new GComponent()).name = "n48";
            AddChild(m_n79 = new GList { defaultItem = UI_Button_iconOnly.URL }).name = "n79";
            AddChild(m_n91 = new GButton()).name = "n91";
            // This child's name is the literal string "name", so GetChild("name") on this window
            // returns this text field.
            AddChild(m_name = new GTextField()).name = "name";
            AddChild(m_npc = new GComponent()).name = "npc";
            AddChild(m_npcname = new GTextField()).name = "npcname";
            AddChild(m_school = new GTextField()).name = "school";
        }
    }
}
