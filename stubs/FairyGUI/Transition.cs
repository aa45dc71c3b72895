// Stands in for FairyGUI's Transition: nothing is animated, a play completes at once (a looping one plays until stopped).
namespace FairyGUI
{
    public delegate void PlayCompleteCallback();

    public class Transition
    {
        public string name;
        public bool playing { get; private set; }

        public Transition(string name)
        {
            this.name = name;
        }

        public void Play()
        {
            Play(1, 0, null);
        }

        public void Play(int times, float delay, PlayCompleteCallback onComplete)
        {
            playing = times < 0;
            if (!playing && onComplete != null)
                onComplete();
        }

        public void PlayReverse()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
