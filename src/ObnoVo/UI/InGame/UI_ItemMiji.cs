/*
 * Binds the InGame ItemMiji as a bare GButton subclass; two lists in UI_NpcPracticePanel use it as
 * their default item.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_ItemMiji : GButton
    {
        public const string URL = "ui://InGame/ItemMiji";

        public static UI_ItemMiji CreateInstance()
        {
            return new UI_ItemMiji();
        }

        public UI_ItemMiji()
        {
        }
    }
}
