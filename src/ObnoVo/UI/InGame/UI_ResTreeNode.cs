/*
 * Defines a button with a loader child named icon. The loader is created through UIObjectFactory,
 * so a loader type registered there can stand in for GLoader.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_ResTreeNode : GButton
    {
        public const string URL = "ui://InGame/ResTreeNode";

        public GLoader m_icon;

        public static UI_ResTreeNode CreateInstance()
        {
            return new UI_ResTreeNode();
        }

        public UI_ResTreeNode()
        {
            AddChild(m_icon = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "icon";
        }
    }
}
