// Stand-in for the weather-effects asset's main script: the precipitation and lightning state the game sets and reads.
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerScript : MonoBehaviour
    {
        public class RangeOfFloats
        {
            public float Minimum;
            public float Maximum;
        }

        public class LightningScriptData
        {
            public bool EnableLightning;
            public RangeOfFloats LightningIntervalTimeRange = new RangeOfFloats();
        }

        public WeatherMakerPrecipitationType Precipitation;
        public float PrecipitationIntensity;
        public LightningScriptData LightningScript = new LightningScriptData();
    }
}
