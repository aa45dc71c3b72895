// Stands in for FairyGUI's GTweener: tweens reach their end value at once, so a tweener is never playing.
namespace FairyGUI
{
    public class GTweener
    {
        public bool IsPlaying()
        {
            return false;
        }
    }
}
