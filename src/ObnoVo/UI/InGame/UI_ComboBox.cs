/*
 * Binds the InGame ComboBox as a bare GComboBox subclass with a CreateInstance factory.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_ComboBox : GComboBox
    {
        public const string URL = "ui://InGame/ComboBox";

        public static UI_ComboBox CreateInstance()
        {
            return new UI_ComboBox();
        }

        public UI_ComboBox()
        {
        }
    }
}
