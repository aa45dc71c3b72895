// Stands in for FairyGUI's GProgressBar and GSlider: min, max and value (onChanged, on GObject, fires when the slider is moved).
namespace FairyGUI
{
    public class GProgressBar : GComponent
    {
        public double min;
        public double max = 100;
        public double value;
    }

    public class GSlider : GComponent
    {
        public double min;
        public double max = 100;
        public double value;
    }
}
