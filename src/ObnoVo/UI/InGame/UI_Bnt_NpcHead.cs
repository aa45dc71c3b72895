/*
 * Binds the InGame Bnt_NpcHead button as a bare GButton subclass with a CreateInstance factory.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Bnt_NpcHead : GButton
    {
        public const string URL = "ui://InGame/Bnt_NpcHead";

        public static UI_Bnt_NpcHead CreateInstance()
        {
            return new UI_Bnt_NpcHead();
        }

        public UI_Bnt_NpcHead()
        {
        }
    }
}
