// Stand-in for the weather-effects asset: only the precipitation kinds that the weather logic compares.
namespace DigitalRuby.WeatherMaker
{
    public enum WeatherMakerPrecipitationType
    {
        None,
        Rain,
        Snow,
        Hail,
        Sleet,
        SandMist,
    }
}
