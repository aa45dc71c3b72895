/*
 * Binds a plain GButton subclass at a fixed URL, with only a CreateInstance factory and an empty
 * constructor.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_BntPlace_Npc : GButton
    {
        public const string URL = "ui://0xrxw6g7eb9i4n";

        public static UI_BntPlace_Npc CreateInstance()
        {
            return new UI_BntPlace_Npc();
        }

        public UI_BntPlace_Npc()
        {
        }
    }
}
