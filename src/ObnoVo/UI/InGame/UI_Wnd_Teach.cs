/*
 * Builds a panel of a text, a picture loader and an ok button.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_Teach : GComponent
    {
        public GTextField m_txt;
        public GLoader m_pic;
        public GButton m_ok;

        public static UI_Wnd_Teach CreateInstance()
        {
            return new UI_Wnd_Teach();
        }

        public UI_Wnd_Teach()
        {
            AddChild(m_txt = new GTextField()).name = "txt";
            // Made through UIObjectFactory so a registered loader extension is used; the cast
            // needs that type to derive from GLoader.
            AddChild(m_pic = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "pic";
            AddChild(m_ok = new GButton()).name = "ok";
        }
    }
}
