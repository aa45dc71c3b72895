// Stands in for FairyGUI's ScrollPane: keeps the scroll position (the item scrolled to).
namespace FairyGUI
{
    public class ScrollPane
    {
        public float posX;
        public float posY;

        public void ScrollToView(GObject obj, bool ani = false)
        {
            posX = obj.x;
            posY = obj.y;
        }
    }
}
