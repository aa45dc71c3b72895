/*
 * Describes a weather type read from XML, where a Weathers root holds a List of Weather entries.
 * The numeric fields start at MinValue values, while the static _Base holds concrete defaults.
 * Parent and the XML-ignored _Init flag carry the same inheritance fields as the place
 * definitions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
namespace ObnoVo
{
    public class WeatherDef
    {
        [XmlAttribute()]
        public string Parent;
        [XmlIgnore]
        public bool _Init;
        [XmlAttribute()]
        public string Name;
        public string DisplayName;

        public string Icon;
        public string Kind;
        public string ClassName;
        public string Modifier;
        /// <summary>
        /// A field the XML leaves out keeps MinValue, which is distinct from real settings such as
        /// _Base's TempMin of -1000.
        /// </summary>
        public float DurationMin = float.MinValue;
        public float DurationMax = float.MinValue;
        public float TempMin = float.MinValue;
        public float TempMax = float.MinValue;
        public float Thunder = float.MinValue;
        public float ShowWeight = float.MinValue;
        public g_emWeatherKind ShowKind;
        public float LockHour = float.MinValue;
        public int Event = int.MinValue;

        /// <summary>
        /// Each list entry is written as an li element.
        /// </summary>
        [XmlArrayItem("li")]
        public List<g_emSeason> Season;

        [XmlArrayItem("li")]
        public List<WeatherEffect> MapEffect;

        public string Mod;
        public string StoryDesc;
        [XmlElement("SunColor")]
        public string SunColorTxt;

        [XmlIgnore]
        public Color SunColor
        {
            // Parsed from SunColorTxt on every read, with no caching.
            get { return GameUlt.HtmlString2Color(SunColorTxt); }
        }
        public class WeatherEffect
        {
            [XmlAttribute()]
            public g_emMapProperty Name;
            [XmlAttribute()]
            public float Value;
        }
        /// <summary>
        /// _Init is already true, so the base itself needs no resolving.
        /// </summary>
        public static WeatherDef _Base = new WeatherDef()
        {
            _Init = true,
            Event = 0,
            LockHour = -1,
            SunColorTxt = "00000000",
            DurationMin = 1,
            DurationMax = 1,
            Thunder = 0,
            ShowWeight = 0,
            TempMin = -1000,
            TempMax = 1000,

        };
    }



    [XmlRoot("Weathers")]
    public class WeatherDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Weather")]
        public List<WeatherDef> Weathers = new List<WeatherDef>();
    }
}
