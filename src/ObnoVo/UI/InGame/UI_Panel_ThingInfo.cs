/*
 * Builds the information panel as one component: three controllers, then every child in a fixed
 * order, then a few lists pre-filled with a set number of items. Each child is stored in a public
 * field and also named, so it can be reached either way. AddItemFromPool with no argument builds
 * the item from the list's defaultItem. The pre-filling runs at the very end of the constructor
 * because it reads list fields that must already be assigned. Lists such as buffs, cmdbnts and
 * magicbnts are created empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Panel_ThingInfo : GComponent
    {
        public const string URL = "ui://InGame/Panel_ThingInfo";

        public Controller m_ExInfo;
        public Controller m_Mode;
        public Controller m_Priority;
        public GProgressBar m_Hp;
        public GList m_Level;
        public GImage m_MindState;
        public GList m_NpcInfoBnts;
        public GGroup m_NpcProgress;
        public GProgressBar m_NpcProgressBar;
        public GTextField m_NpcProgressName;
        public GTextField m_NpcProgressValue;
        public GComboBox m_Permission;
        public GComponent m_Producelist;
        public GGroup m_RoomFengshuiGroup;
        public UI_Fengshui m_Roomfengshui;
        public UI_BntAtk m_atk;
        public GButton m_atkleave;
        public GList m_buffs;
        public GList m_cmdbnts;
        public GTextField m_count;
        public UI_BntDef m_def;
        public GGroup m_fabao;
        public GProgressBar m_fabaoLing;
        public UI_Fengshui m_fengshui;
        public GProgressBar m_lingvalue;
        public GTextField m_lvl;
        public GList m_magicbnts;
        public GGroup m_magicplane;
        public GTextField m_n102;
        public GButton m_n109;
        public GButton m_n110;
        public GButton m_n112;
        public GButton m_n114;
        public GButton m_n12;
        public GTextField m_n130;
        public GList m_n131;
        public UI_Element m_n16;
        public GButton m_n24;
        public UI_FlagProgressBar m_n28;
        public GTextField m_n35;
        public GProgressBar m_n39;
        public GList m_n47;
        public GButton m_n60;
        public GList m_npcjineng;
        public GGroup m_pra;
        public UI_BntTarget m_target;
        public GProgressBar m_zhuji;

        public static UI_Panel_ThingInfo CreateInstance()
        {
            return new UI_Panel_ThingInfo();
        }

        public UI_Panel_ThingInfo()
        {
            m_ExInfo = AddController("ExInfo", 12);
            // Unlike the other controllers, Mode is built from eleven string arguments instead of
            // a number. The arguments are passed in this order, so inserting or reordering one
            // moves the position of every later entry.
            m_Mode = AddController("Mode", "npc", "item", "building", "plant", "room", "area", "wildnpc", "Dnpc", "puppet", "buildingWithProduce", "npcs");
            m_Priority = AddController("Priority", 12);
            AddChild(m_Hp = new GProgressBar()).name = "Hp";
            AddChild(m_Level = new GList()).name = "Level";
            AddChild(m_MindState = new GImage()).name = "MindState";
            // The five pooled items added at the end of the constructor are built from this
            // default item, UI_Button_NpcData.
            AddChild(m_NpcInfoBnts = new GList { defaultItem = UI_Button_NpcData.URL }).name = "NpcInfoBnts";
            AddChild(m_NpcProgress = new GGroup()).name = "NpcProgress";
            AddChild(m_NpcProgressBar = new GProgressBar()).name = "NpcProgressBar";
            AddChild(m_NpcProgressName = new GTextField()).name = "NpcProgressName";
            AddChild(m_NpcProgressValue = new GTextField()).name = "NpcProgressValue";
            AddChild(m_Permission = new GComboBox()).name = "Permission";
            // The combo box gets four entries whose texts are the digits 0 to 3. Each index
            // matches its text, so entry 2 reads "2".
            m_Permission.items = new string[] { "0", "1", "2", "3" };
            AddChild(m_Producelist = new GComponent()).name = "Producelist";
            AddChild(m_RoomFengshuiGroup = new GGroup()).name = "RoomFengshuiGroup";
            AddChild(m_Roomfengshui = UI_Fengshui.CreateInstance()).name = "Roomfengshui";
            AddChild(m_atk = UI_BntAtk.CreateInstance()).name = "atk";
            AddChild(m_atkleave = new GButton()).name = "atkleave";
            // buffs, and the cmdbnts and magicbnts lists below, get a default item but no entries
            // in this constructor, so they start empty.
            AddChild(m_buffs = new GList { defaultItem = UI_bufficon.URL }).name = "buffs";
            AddChild(m_cmdbnts = new GList { defaultItem = UI_ThingCMDButton.URL }).name = "cmdbnts";
            AddChild(m_count = new GTextField()).name = "count";
            AddChild(m_def = UI_BntDef.CreateInstance()).name = "def";
            AddChild(m_fabao = new GGroup()).name = "fabao";
            AddChild(m_fabaoLing = new GProgressBar()).name = "fabaoLing";
            AddChild(m_fengshui = UI_Fengshui.CreateInstance()).name = "fengshui";
            AddChild(m_lingvalue = new GProgressBar()).name = "lingvalue";
            AddChild(m_lvl = new GTextField()).name = "lvl";
            AddChild(m_magicbnts = new GList { defaultItem = UI_ThingMagicButton.URL }).name = "magicbnts";
            AddChild(m_magicplane = new GGroup()).name = "magicplane";
            AddChild(m_n102 = new GTextField()).name = "n102";
            AddChild(m_n109 = new GButton()).name = "n109";
            AddChild(m_n110 = new GButton()).name = "n110";
            AddChild(m_n112 = new GButton()).name = "n112";
            AddChild(m_n114 = new GButton()).name = "n114";
            AddChild(m_n12 = new GButton()).name = "n12";
            AddChild(m_n130 = new GTextField()).name = "n130";
            // n131 uses the same UI_Bnt_NpcHead item type as the list inside UI_SchoolNpcHeads and
            // also starts empty.
            AddChild(m_n131 = new GList { defaultItem = UI_Bnt_NpcHead.URL }).name = "n131";
            AddChild(m_n16 = UI_Element.CreateInstance()).name = "n16";
            AddChild(m_n24 = new GButton()).name = "n24";
            AddChild(m_n28 = UI_FlagProgressBar.CreateInstance()).name = "n28";
            AddChild(m_n35 = new GTextField()).name = "n35";
            AddChild(m_n39 = new GProgressBar()).name = "n39";
            AddChild(m_n47 = new GList()).name = "n47";
            AddChild(m_n60 = new GButton()).name = "n60";
            // Filled with five UI_SkillProgressBar items at the end of the constructor.
            AddChild(m_npcjineng = new GList { defaultItem = UI_SkillProgressBar.URL }).name = "npcjineng";
            AddChild(m_pra = new GGroup()).name = "pra";
            AddChild(m_target = UI_BntTarget.CreateInstance()).name = "target";
            AddChild(m_zhuji = new GProgressBar()).name = "zhuji";
            // Labels the level list 1 through 5. With i running from 0 to 4 the text is i + 1, so
            // the first item reads "1" and the last reads "5".
            for (int i = 0; i < 5; i++)
            {
                m_Level.AddItemFromPool().text = (i + 1).ToString();
            }
            // Adds one item per name, in this order. Each item's name is set rather than its text,
            // so it can be found by name inside the list. The spellings Parctice and Equpt are the
            // lookup keys exactly as written.
            foreach (string n in new[] { "Info", "Mood", "Health", "Parctice", "Equpt" })
            {
                m_NpcInfoBnts.AddItemFromPool().name = n;
            }
            // Adds four pooled items to n47 and, in the next loop, five to npcjineng. None of
            // these items is configured here.
            for (int i = 0; i < 4; i++)
            {
                m_n47.AddItemFromPool();
            }
            for (int i = 0; i < 5; i++)
            {
                m_npcjineng.AddItemFromPool();
            }
        }
    }
}
