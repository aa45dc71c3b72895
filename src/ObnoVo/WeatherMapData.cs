/*
 * Tracks a map's seasons, day-night light and temperature, and the active timed weathers, and
 * drives their visuals and sound. Init (or LoadInit after a save loads) derives the season
 * boundaries and the yearly curve MTCurue from the biome's season lengths. ChangeDay then rebuilds
 * the daily sunrise, light and temperature curves, which GetLight, GetBaseTemperature and Update
 * read, so it must have run before them. BeginWeather and Step add and expire WeatherData entries,
 * applying or reverting their map properties and NPC modifiers. UpdateShow rebuilds the render
 * weather state from every active entry, and Update moves the sun and plant tint each frame.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{

    /// <summary>
    /// With opt-in serialization only Weathers and LastBGM are saved; curves, season bounds and
    /// render state are rebuilt by Init, ChangeDay and UpdateShow after loading.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WeatherMapData
    {
        /// <summary>
        /// Daily temperature shape over hours 0-24, 0 at the coldest point and 1 at 14h; built by
        /// ChangeDay.
        /// </summary>
        public AnimationCurve TCurue;
        /// <summary>
        /// Daily brightness over hours 0-24, 0 at night and 1 at noon; built by ChangeDay.
        /// </summary>
        public AnimationCurve LCurue;
        /// <summary>
        /// Hours of daylight by day of year; rebuilt by ChangeDay.
        /// </summary>
        public AnimationCurve DCurue;
        /// <summary>
        /// Yearly warmth factor by day of year, built once in Init and used for TopTemp and the
        /// sun's yaw.
        /// </summary>
        public AnimationCurve MTCurue;

        [JsonProperty]
        public List<WeatherData> Weathers = new List<WeatherData>();

        /// <summary>
        /// Set only by Init; every season and weather query dereferences these.
        /// </summary>
        private Map map;
        private World world;
        /// <summary>
        /// Read through map on each access, so nothing here works before Init assigns map.
        /// </summary>
        BiomeDef biomde { get {return map.Biomedef;}}

        ///-季节
        public int YearLength { get; private set; }
        /// <summary>
        /// Days of the year on which each season begins; spring is 0 and the order is spring,
        /// summer, autumn, winter, with winter running to YearLength.
        /// </summary>
        public int SpringStart { get; private set; }
        public int SummerStart { get; private set; }
        public int AutumnStart { get; private set; }
        public int WinterStart { get; private set; }

        /// <summary>
        /// Peak temperature for the current day, reached at 14h; set by ChangeDay.
        /// </summary>
        private float TopTemp;
        private float m_fLight;
        private float m_fTemperature;
        /// <summary>
        /// World frame numbers at which the cached light and temperature were last computed.
        /// </summary>
        private int m_nFrameUpdateLight;
        private int m_nFrameUpdateTemp;
        private float m_fSunRise;    //日升小时
        private float m_fSunDown;   //日落小时
        /// <summary>
        /// When 0 or above, replaces the world hour for light and sun position; UpdateShow resets
        /// it to -1 and then copies any active weather's LockHour.
        /// </summary>
        public float LockHour = -1f; //锁定的计算小时

        public g_emWeatherKind CurWeather;    //-现在天气
        public float CurWeatherWeight;    //-现在天气权重
        /// <summary>
        /// 0 means no thunder; otherwise the Thunder value of the last active thundering weather,
        /// scaling lightning strike chance in Step.
        /// </summary>
        public float ThunderValue;



        public WeatherMapData()
        {

        }

        ///加载后 UI创建前
        public void LoadInit(Map m)
        {
            // Rebuilds season data, then reapplies the visuals of the deserialized Weathers list.
            Init(m);
            UpdateShow();

            // Saves with exactly this load version drop the summer and autumn seasonal messages
            // that ChangeDay adds (ids 4 and 5).
            if (GameWatch.Instance.LoadVersion > 0 && GameWatch.Instance.LoadVersion == 0.9495f)
            {
                MessageMgr.Instance.RemoveMessage(4);
                MessageMgr.Instance.RemoveMessage(5);
            }

        }

        //以地图数据初始化
        public void Init(Map m)
        {
            map = m;
            world = map.World;

            // Example: four 15-day seasons give YearLength 60, SummerStart 15, AutumnStart 30 and
            // WinterStart 45.
            YearLength = biomde.Seasons.Spring.Length + biomde.Seasons.Autumn.Length + biomde.Seasons.Summer.Length + biomde.Seasons.Winter.Length;
            SpringStart = 0;
            SummerStart = SpringStart + biomde.Seasons.Spring.Length;
            AutumnStart = SummerStart + biomde.Seasons.Summer.Length;
            WinterStart = AutumnStart + biomde.Seasons.Autumn.Length;

            //季节温度浮动曲线         以一年为单位
            MTCurue = new AnimationCurve();

            // Keys rise from 0.2 to 1 at mid-summer, fall to 0 at mid-winter and return to 0.2 at
            // YearLength so the year wraps smoothly; with 15-day seasons the keys sit at days 0,
            // 22, 52 and 60 (integer halves).
            MTCurue.AddKey(0, 0.2f);
            MTCurue.AddKey(SummerStart + biomde.Seasons.Summer.Length/2, 1);
            MTCurue.AddKey(WinterStart + biomde.Seasons.Winter.Length/2, 0);
            MTCurue.AddKey(YearLength, 0.2f);
        }



        //以日升日落时间生成曲线
        public void ChangeDay()
        {
            //每日日升时间
            DCurue = new AnimationCurve();
            // Daylight length peaks at 15 hours mid-summer and bottoms at 10 mid-winter; the first
            // and last keys match so the curve wraps at year end.
            DCurue.AddKey(0, 10.3f);
            DCurue.AddKey(SpringStart, 12);
            DCurue.AddKey(SummerStart + biomde.Seasons.Summer.Length/2, 15);
            DCurue.AddKey(WinterStart + biomde.Seasons.Winter.Length/2, 10);
            DCurue.AddKey(YearLength, 10.3f);

            // The value is the day's daylight length in hours, centered on noon.
            float halflight = DCurue.Evaluate(world.YearDayCount);


            //亮度曲线             以日升小时为单位
            //-日升前1          0
            //-12时(最亮)       1
            //-日落后2          0
            m_fSunRise = 12 - halflight/2;    //日升小时
            // Example: 12 hours of daylight gives sunrise 6 and sundown 18.
            m_fSunDown = 12 + halflight/2;   //日落小时
            LCurue = new AnimationCurve();
            // Brightness is 0 until an hour before sunrise, 1 at noon and back to 0 two hours
            // after sundown; with sunrise 6 the keys are at 0, 5, 12, 20 and 24.
            LCurue.AddKey(0, 0);
            LCurue.AddKey(m_fSunRise - 1, 0);
            LCurue.AddKey(12, 1);
            LCurue.AddKey(m_fSunDown + 2, 0);
            LCurue.AddKey(24, 0);

            //温度曲线
            //-日升前2          -10
            //-14时(最高)      0
            TCurue = new AnimationCurve();
            // The midnight value lets the curve fall to its minimum two hours before sunrise at
            // the same average rate it later rises to 14h; sunrise 6 gives f = 4/10 = 0.4, keys
            // (0,0.4), (4,0), (14,1), (24,0.4).
            float f = (m_fSunRise-2)/(16-m_fSunRise) ;
            TCurue.AddKey(0, f);
            TCurue.AddKey(m_fSunRise - 2, 0);
            TCurue.AddKey(14, 1);
            TCurue.AddKey(24, f);



            //-每日温度
            float tt = biomde.Weather.TempTopMin;
            float tb = biomde.Weather.TempTopMax;
            //保护期温度增加固定温度
            if(world.YearCount < biomde.Weather.ProtectYear)
            {
                // For the first ProtectYear years both bounds are raised by the biome's protection
                // amounts.
                tt = tt + biomde.Weather.ProtectTempMinAdd;
                tb = tb + biomde.Weather.ProtectTempMaxAdd;
            }
            TopTemp = Mathf.Lerp(tt, tb, MTCurue.Evaluate(world.YearDayCount));

            
            // On day 0 or 1 only the curves and TopTemp are set; seasonal messages are skipped.
            if(world.DayCount <= 1){
                return;
            }
            //特殊季节
            g_emSeason se = GetSeason();
            float sev = GetSeasonV();
            // GetSeasonV is the fraction of the season left, so this fires in the last 30% of
            // autumn; with a 15-day autumn ending at day 45, day 41 gives 4/15 = 0.27 and adds the
            // message.
            if(se == g_emSeason.Autumn && sev <= 0.3f){
                // The old and new message systems use paired ids: 38 and 5 for the late-autumn
                // message, 39 and 4 for the early-summer one.
                if(MessageMgr.UseOldMessage)
                {
	                MsgMgr.Instance.AddMsg(38);
                }
                else
                {
                    MessageMgr.Instance.AddMessage(5);
                }
            }
            else if(se == g_emSeason.Winter ){
                if(MessageMgr.UseOldMessage)
                {
                	MsgMgr.Instance.RemoveMsg(38);
                }
                else
                {
                    MessageMgr.Instance.RemoveMessage(5);
                }
            }
            if(se == g_emSeason.Summer){
                // Holds in the first 30% of summer: with summer on days 15-29, day 19 gives 11/15
                // = 0.73 (shown) and day 20 gives 0.67 (removed).
                if(sev >= 0.7f){
                    if(MessageMgr.UseOldMessage)
                    {
                	    MsgMgr.Instance.AddMsg(39);
                    }
                    else
                    {
                        MessageMgr.Instance.AddMessage(4);
                    }
                }else{
                    if(MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.RemoveMsg(39);
                    }
                    else
                    {
                        MessageMgr.Instance.RemoveMessage(4);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the seconds elapsed since autumn began divided by autumn's length in seconds
        /// during autumn, and 0 in any other season.
        /// </summary>
        public float GetAutumnWitherValue()
        {
            int dt = world.YearDayCount;
            if(dt >= AutumnStart && dt < WinterStart)
            {
                //-秋季0 - 1过渡着色
                float v = (world.YearSecond - AutumnStart * World.DaySecond) / (biomde.Seasons.Autumn.Length * World.DaySecond);
                return v;
            }

            return 0;
        }

        /// <summary>
        /// Called every frame from Update to tint plant leaves by season and to add or melt snow.
        /// </summary>
        void UpdateSesson()
        {
            g_emSeason t = GetSeason();
            int dt = world.YearDayCount;
            //-秋季0 - 1过渡着色
            if(t == g_emSeason.Autumn)
            {
                float v = (world.YearSecond - AutumnStart * World.DaySecond) / (biomde.Seasons.Autumn.Length * World.DaySecond);
                // Leaves fade from full color at autumn's start toward 0 at its end.
                RenderPool.Instance.SetPlantLeaf((1-v),true);
            }

            //-植物发芽
            if(t == g_emSeason.Spring)
            {
                // Budding completes over the first 20% of spring, then stays at 1 through the
                // clamp.
                float v = (world.YearSecond - SpringStart * World.DaySecond) / (biomde.Seasons.Spring.Length * World.DaySecond * 0.2f);
                v = Mathf.Clamp01(v);
                RenderPool.Instance.SetPlantLeaf(v,false);
            }
            //-植物褪色
            if(t == g_emSeason.Winter)
            {
                RenderPool.Instance.SetPlantLeaf(0,true);
            }

            // About 0.00278 per second, doubled while CurWeatherWeight exceeds 0.4; it accumulates
            // across frames so the render pool is only touched in steps above 0.001, about every
            // 22 frames at 60 fps at the base rate.
            float snowadd = 1/0.6f/600  * (map.World.Weather.CurWeatherWeight > 0.4f ? 2f : 1f) * Time.deltaTime;
            snowchange += snowadd;

            //-积雪
            if(Mathf.Abs(snowchange) > 0.001f)
            {
                // At or below 1 degree, snow builds only while it is snowing; above 1 degree it
                // melts at twice the build rate. The accumulator is cleared either way.
                if(map.GetGlobleTemperature() <= 1)
                {
                    if(CurWeather == g_emWeatherKind.Snow)
                    {
                        RenderPool.Instance.AddPlantSnow(snowchange);
                        RenderPool.Instance.AddBuildingSnow(snowchange);
                        RenderPool.Instance.AddRoofSnow(snowchange);
                    }
                }
                else
                {
                    RenderPool.Instance.AddPlantSnow(-snowchange * 2);
                    RenderPool.Instance.AddBuildingSnow(-snowchange * 2);
                    RenderPool.Instance.AddRoofSnow(-snowchange * 2);
                }

                snowchange = 0;
            }
        }

        float snowchange = 0;
        [JsonProperty]
        int LastBGM;
        /// <summary>
        /// Last season-and-daytime key for which ambient sound was chosen; ambient sound changes
        /// only when this key changes.
        /// </summary>
        string SoundKey;
        public void UpdateSound()
        {
            g_emSeason se = GetSeason();
            float hour = world.DayHour;
            // Daytime here runs from two hours before sunrise to two hours after sundown, wider
            // than the light curve's window.
            bool isday = true;
            if(hour > m_fSunDown + 2 || hour < m_fSunRise - 2)
            {
                isday = false;
            }


            // Example key: "SummerTrue".
            string key = se.ToString()+isday;
            if(SoundKey != key)
            {
                SoundKey = key;
                BiomeSeasonData sedata = GetSeasonDatas(se);
                if(isday && !string.IsNullOrEmpty(sedata.DaySound))
                {
                    GameWatch.Instance.PlayUnder2(sedata.DaySound);
                }else if(!isday && !string.IsNullOrEmpty(sedata.NightSound))
                {
                    GameWatch.Instance.PlayUnder2(sedata.NightSound);
                }
                else
                {
                    GameWatch.Instance.PlayUnder2(null);
                }
            }

            // Both branches give 1, so music may start once a day has passed since LastBGM, and
            // then only if nothing plays and the small per-call chance succeeds.
            if( world.DayCount - LastBGM >= (world.DayCount >= 5 ? 1 : 1)){
                if(!GameWatch.Instance.IsPlayingBGM() && World.RandomRate(0.0003f))
                {
                    LastBGM = world.DayCount;
                    List<string> bgms = biomde.BGM;
                    // Before day 10 the lower bound is 1, so the list's first entry is left out.
                    GameWatch.Instance.PlayBGM(bgms[World.RandomRange(world.DayCount >= 10 ? 0 : 1,bgms.Count)],false,false);
                }

            }

        }

        /// <summary>
        /// Maps a season to the biome's season data; any other value yields null.
        /// </summary>
        private BiomeSeasonData GetSeasonDatas(g_emSeason season)
        {
            switch(season)
            {
            case g_emSeason.Spring: return biomde.Seasons.Spring;
            case g_emSeason.Summer: return biomde.Seasons.Summer;
            case g_emSeason.Winter: return biomde.Seasons.Winter;
            case g_emSeason.Autumn: return biomde.Seasons.Autumn;
            }

            return null;
        }

        public g_emFunLookSkyType GetFunLookSkyType()
        {
            // Active precipitation decides the type outright; Hail, SandMist and any other
            // non-None kind give Room.
            if(CurWeather == g_emWeatherKind.Rain)
            {
                return g_emFunLookSkyType.Rain;
            }
            if(CurWeather == g_emWeatherKind.Snow)
            {
                return g_emFunLookSkyType.Snow;
            }
            if(CurWeather != g_emWeatherKind.None)
            {
                return g_emFunLookSkyType.Room;
            }

            // In clear weather a random pick among Sky, Room and Cloud, plus SunRise in the hour
            // after sunrise, SunDown in the hour after sundown, and Moon and Star outside the
            // two-hour day margins.
            List<g_emFunLookSkyType> types = new List<g_emFunLookSkyType>(){g_emFunLookSkyType.Sky,g_emFunLookSkyType.Room,g_emFunLookSkyType.Cloud};
            float hour = world.DayHour;
            if(hour > m_fSunRise && hour < m_fSunRise+1)
            {
                types.Add(g_emFunLookSkyType.SunRise);
            }
            if(hour > m_fSunDown && hour < m_fSunDown+1)
            {
                types.Add(g_emFunLookSkyType.SunDown);
            }
            if(hour > m_fSunDown + 2 || hour < m_fSunRise - 2)
            {
                types.Add(g_emFunLookSkyType.Moon);
                types.Add(g_emFunLookSkyType.Star);
            }
            return types[World.RandomRange(0,types.Count)];
        }

        //-返回季节
        public g_emSeason GetSeason()
        {
            // Any day at or past WinterStart, or below SpringStart, counts as winter.
            int dt = world.YearDayCount;
            if(dt >= SpringStart && dt < SummerStart)
            {
                return g_emSeason.Spring;
            }
            if(dt >= SummerStart && dt < AutumnStart)
            {
                return g_emSeason.Summer;
            }
            if(dt >= AutumnStart && dt < WinterStart)
            {
                return g_emSeason.Autumn;
            }

            return g_emSeason.Winter;
        }

        //-返回本季剩余天数
        public int GetSeasonDays()
        {
            // Days left including today; for example day 20 in summer with AutumnStart 30 gives
            // 10.
            int dt = world.YearDayCount;
            switch(GetSeason())
            {
            case g_emSeason.Spring:return SummerStart - dt;
            case g_emSeason.Summer:return AutumnStart - dt;
            case g_emSeason.Autumn:return WinterStart - dt;
            case g_emSeason.Winter:return YearLength - dt;
            }
            return 0;
        }
        //返回本季度剩余0-1
        public float GetSeasonV()
        {
            // Fraction of the season left: 1.0 on its first day and 1/length on its last.
            int dt = world.YearDayCount;
            switch(GetSeason())
            {
                case g_emSeason.Spring:return (SummerStart - dt)*1.0f/biomde.Seasons.Spring.Length;
                case g_emSeason.Summer:return (AutumnStart - dt)*1.0f/biomde.Seasons.Summer.Length;
                case g_emSeason.Autumn:return (WinterStart - dt)*1.0f/biomde.Seasons.Autumn.Length;
                case g_emSeason.Winter:return (YearLength - dt)*1.0f/biomde.Seasons.Winter.Length;
            }
            return 1;
        }


        //返回光线 主角生存状态需要
        public float GetLight()
        {
            // Computed at most once per world frame; the property multiplier below is applied on
            // every call.
            if(m_nFrameUpdateLight != world.FrameCount)
            {
                float hour = world.DayHour;
                if(LockHour >= 0)
                {
                    hour = LockHour;
                }
                float f = LCurue.Evaluate(hour);
                // Dividing by 0.33 makes light reach SunMax once the curve passes 0.33, since
                // Mathf.Lerp clamps; a curve value of 0.165 gives the midpoint between SunMin and
                // SunMax.
                f /= 0.33f;
                m_fLight = Mathf.Lerp((biomde.Weather.SunMin), (biomde.Weather.SunMax), f);
                m_nFrameUpdateLight = world.FrameCount;
            }

            // LightAddP scales the light proportionally, and the result is floored at 0.
            return Mathf.Max(0,m_fLight * (1+map.GetWorldProperty(g_emMapProperty.LightAddP)) );
        }


        //-基础温度     //去掉洞内温度， 洞内温度使用 transtemp统一计算
        public float GetBaseTemperature()
        {
            // Cached per world frame; unlike GetLight this ignores LockHour.
            if(m_nFrameUpdateTemp != world.FrameCount)
            {
                //取小时为0-1
                m_fTemperature = Mathf.Lerp(-10,0,TCurue.Evaluate(world.DayHour)) + TopTemp;
                m_nFrameUpdateTemp = world.FrameCount;
            }

            return m_fTemperature;
        }



        //-计时天气
        public void Step(float dt)
        {
            // Runs first so rain and snow follow the current temperature before entries expire.
            WeatherChange();


            // Ended entries are gathered into endlist because removing from Weathers while
            // enumerating it would throw.
            foreach(WeatherData da in Weathers)
            {
                if(world.TolSecond >= da.EndTime)
                {
                    endlist.Add(da);
                }else
                {
                    //-关联对象不存活
                    if(da.Bind > 0)
                    {
                        Thing t = ThingMgr.Instance.FindThingByID(da.Bind);
                        if(t == null || t.AtG == false || (t.ThingType == g_emThingType.Npc && ((Npc)t).IsDeath))
                        {
                            endlist.Add(da);
                        }
                    }
                }
            }

            if(endlist.Count > 0)
            {
                foreach(WeatherData da in endlist)
                {
                    WeatherDef def = GameEventMgr.Instance.GeWeatherDef(da.Name);
                    UnApplyWeather(def);
                    Weathers.Remove(da);
                }
                endlist.Clear();

                // Visuals and the update event fire once per batch of ended entries.
                UpdateShow();
                EventMgr.Instance.EventTrigger(g_emEvent.WeatherUpdate);
            }


            // Lightning strikes only after day 10, with a per-step chance between 0.00001 and
            // 0.0001 scaled by ThunderValue, and never in a tile inside a "Room" area.
            if(world.DayCount > 10 && ThunderValue > 0 && World.RandomRate(Mathf.Lerp(0.00001f,0.0001f,ThunderValue)))
            {
                int key = World.Instance.map.GetRandomWalkAbleKeyinLifeArea();
                if(AreaMgr.Instance.CheckArea(key,"Room") == null)
                {
                    map.StrikePoint(key,100f,0.2f);
                }
            }
            UpdateSound();


        }

        /// <summary>
        /// True until the first Update, so the sun color snaps to its target instead of easing in.
        /// </summary>
        bool first = true;
        /// <summary>
        /// Swaps between rain and snow around 1 degree; UpdateShow resets precipitation from the
        /// weather defs, so the swap is redone on the next Step.
        /// </summary>
        void WeatherChange()
        {
            if(MapRender.Instance.WeatherMaker.Precipitation == DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Rain)
            {
                if(map.GetGlobleTemperature() <= 1)
                {
                    MapRender.Instance.WeatherMaker.Precipitation = DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Snow;
                    CurWeather = g_emWeatherKind.Snow;
                }
            }
            else if(MapRender.Instance.WeatherMaker.Precipitation == DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Snow)
            {
                if(map.GetGlobleTemperature() > 1)
                {
                    MapRender.Instance.WeatherMaker.Precipitation = DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Rain;
                    CurWeather = g_emWeatherKind.Rain;
                }
            }
        }

        /// <summary>
        /// Only sets EndTime to 1; the entry is reverted and removed by the next Step once
        /// TolSecond is at least 1.
        /// </summary>
        public void StopWeather(string name)
        {
            foreach(WeatherData da in Weathers)
            {
                if(da.Name == name)
                {
                    da.EndTime = 1;
                }
            }
        }

        public void ClearAllWeather()
        {
            foreach(WeatherData da in Weathers)
            {
                da.EndTime = 1;
            }
        }


        /// <summary>
        /// Scratch list reused by Step and cleared after each batch.
        /// </summary>
        List<WeatherData> endlist = new List<WeatherData>();
        /// <summary>
        /// One active weather: Kind groups weathers so one entry per kind is active, Name keys its
        /// WeatherDef, EndTime is in world total seconds, and Bind is a thing ID or 0 for unbound.
        /// </summary>
        public class WeatherData
        {
            public string Kind;
            public string Name;
            public float EndTime;
            public int Bind;
        }


        /// <summary>
        /// Tests whether a weather could start now without starting it; unlike BeginWeather it also
        /// checks the temperature range, and it falls back to Name only when Kind is null.
        /// </summary>
        public bool CheckWeatherHappen(string name)
        {
            WeatherDef def = GameEventMgr.Instance.GeWeatherDef(name);
            if(def == null)
            {
                return false;
            }
            //-季节判定
            if(def.Season != null && !def.Season.Contains(GetSeason()))
            {
                return false;
            }

            //-温度判断
            float temp = map.GetGlobleTemperature();
            if(temp < def.TempMin)
            {
                return false;
            }
            if(temp > def.TempMax)
            {
                return false;
            }

            string kind = def.Kind != null ? def.Kind : def.Name;

            //-天气存在
            WeatherData da2 = Weathers.Find( (data) => {return data.Kind == kind;});
            if(da2 != null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Starts a weather unless one of the same kind is already active; over or a nonzero bind
        /// replaces the existing one, and didnow skips the season check.
        /// </summary>
        public bool BeginWeather(string name, bool over = false, int bind = 0,bool didnow = false)
        {
            WeatherDef def = GameEventMgr.Instance.GeWeatherDef(name);
            if(def == null)
            {
                return false;
            }

            //-季节判定
            if(!didnow && def.Season != null && !def.Season.Contains(GetSeason()))
            {
                return false;
            }

            string kind = !string.IsNullOrEmpty(def.Kind) ? def.Kind : def.Name;

           // 天气存在
            WeatherData da2 = Weathers.Find( (data) => {return (data != null ? data.Kind == kind: false);});
            if(da2 != null)
            {
                if(!over && bind == 0)
                {
                    return false;
                }
                else
                {
                    // The old entry's effects are reverted before the new ones are applied, so map
                    // properties are not counted twice.
                    UnApplyWeather(GameEventMgr.Instance.GeWeatherDef(da2.Name));
                    Weathers.Remove(da2);
                }
            }


            ApplyWeather(def);

            // Unbound weathers last a random number of days; bound ones get an EndTime of 1e8 and
            // in practice end only through their binding or StopWeather.
            Weathers.Add(new WeatherData(){Bind = bind,Name = name,EndTime = bind <= 0  ? World.Instance.TolSecond + World.RandomRange(def.DurationMin,def.DurationMax)*World.DaySecond : 1e8f,Kind = kind});
            // Needed because ApplyWeather's own UpdateShow ran before the new entry was in
            // Weathers.
            UpdateShow();
            EventMgr.Instance.EventTrigger(g_emEvent.WeatherUpdate);

            return true;
        }

        /// <summary>
        /// Shifts the day back by 10, wraps negatives by adding YearLength, and measures in eighths
        /// of the year; with YearLength 60, day 25 gives 15/7.5 = 2 and day 5 gives 55/7.5 ≈ 7.33.
        /// </summary>
        public float GetSeasonPoint(float cday = -1)
        {
            float day = cday >=0 ? cday : world.YearDayCount * 1.0f;
            float halfyear = 10;  //每年春分日期 例如每年0.1开始
            day -= halfyear;
            float duration = YearLength / 8.0f;
            if(day < 0)
            {
                day = YearLength + day;
            }

            float v = day / duration;

            return v;
        }


        /// <summary>
        /// Adds each map effect value, gives the modifier to the player's active NPCs at this
        /// moment, triggers any event and loads any effect object asynchronously.
        /// </summary>
        void ApplyWeather(WeatherDef def)
        {
            if(def.MapEffect != null)
            {
                foreach(WeatherDef.WeatherEffect eff in def.MapEffect)
                {
                    map.AddWorldProperty(eff.Name,eff.Value);
                }
            }

            if(!string.IsNullOrEmpty(def.Modifier))
            {
                List<Npc> npcs = map.Things.GetPlayerActiveNpcs();
                foreach(Npc npc in npcs)
                {
                    npc.AddModifier(def.Modifier);
                }
            }

            if(def.Event > 0)
            {
                GameEventMgr.Instance.TriggerEvent(def.Event);
            }

            if(!string.IsNullOrEmpty(def.Mod))
            {
                ResourceLoader.Inst.NewGameObjectAsync(def.Mod, null, string.Empty);
            }

            UpdateShow();
        }




        /// <summary>
        /// Subtracts the same map effect values and removes the modifier; the event and effect
        /// object from ApplyWeather have no counterpart here. It then reports the weather's end for
        /// achievements.
        /// </summary>
        void UnApplyWeather(WeatherDef def)
        {
            if(def.MapEffect != null)
            {
                foreach(WeatherDef.WeatherEffect eff in def.MapEffect)
                {
                    map.AddWorldProperty(eff.Name,-eff.Value);
                }
            }

            if(!string.IsNullOrEmpty(def.Modifier))
            {
                List<Npc> npcs = map.Things.GetPlayerActiveNpcs();
                foreach(Npc npc in npcs)
                {
                    npc.RemoveModifier(def.Modifier);
                }
            }

            GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.WeatherEnd,0,def.Name);
        }

        /// <summary>
        /// Resets all render weather state to defaults, then replays every active entry in list
        /// order, so later entries win for LockHour, sun color, precipitation and intensity.
        /// </summary>
        void UpdateShow()
        {
            MapRender.Instance.NoonTargetColor = MapRender.Instance.NoonColorBak;
            MapRender.Instance.WeatherMaker.Precipitation = DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.None;
            MapRender.Instance.WeatherMaker.PrecipitationIntensity = 0;
            MapRender.Instance.WeatherMaker.LightningScript.LightningIntervalTimeRange.Maximum = 0;
            MapRender.Instance.WeatherMaker.LightningScript.LightningIntervalTimeRange.Minimum = 0;
            MapRender.Instance.WeatherMaker.LightningScript.EnableLightning = false;
            CurWeather = g_emWeatherKind.None;
            ThunderValue = 0;
            LockHour = -1;

            foreach(WeatherData wea in Weathers)
            {
                WeatherDef def = GameEventMgr.Instance.GeWeatherDef(wea.Name);
                //-换太阳颜色
                if(def.LockHour >= 0f)
                {
                    LockHour = def.LockHour;
                }
                if(def.SunColor != Color.clear)
                {
                    MapRender.Instance.NoonTargetColor = def.SunColor;
                }
                if(def.ShowKind != g_emWeatherKind.None)
                {
                    //-换效果
                    CurWeather = def.ShowKind;
                }


                if(def.ShowKind != g_emWeatherKind.None)
                {
                    if(def.ShowKind == g_emWeatherKind.Rain)
                    {
                        MapRender.Instance.WeatherMaker.Precipitation = DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Rain;
                        CurWeather = g_emWeatherKind.Rain;
                    } else if(def.ShowKind == g_emWeatherKind.Snow)
                    {
                        MapRender.Instance.WeatherMaker.Precipitation = DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Snow;
                        CurWeather = g_emWeatherKind.Snow;
                    } else if(def.ShowKind == g_emWeatherKind.Hail)
                    {
                        MapRender.Instance.WeatherMaker.Precipitation = DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Hail;
                        CurWeather = g_emWeatherKind.Hail;
                    } else if(def.ShowKind == g_emWeatherKind.SandMist)
                    {
                        MapRender.Instance.WeatherMaker.Precipitation = DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.SandMist;
                        CurWeather = g_emWeatherKind.SandMist;
                    }
                    MapRender.Instance.WeatherMaker.PrecipitationIntensity = def.ShowWeight;
                    CurWeatherWeight = def.ShowWeight;
                }



                //-雷云
                if(def.Thunder > 0)
                {
                    MapRender.Instance.WeatherMaker.LightningScript.EnableLightning = true;
                    // Lightning interval runs from 3 s at Thunder 0 down to 0.3 s at 1, with the
                    // maximum at twice the minimum; Thunder 0.5 gives 1.65 to 3.3 s.
                    float v = Mathf.Lerp(3f,0.3f,def.Thunder);
                    MapRender.Instance.WeatherMaker.LightningScript.LightningIntervalTimeRange.Minimum = v;
                    MapRender.Instance.WeatherMaker.LightningScript.LightningIntervalTimeRange.Maximum = v * 2;
                    ThunderValue = def.Thunder;

                }

            }

            // Plant wind follows precipitation intensity, and is 0 when nothing falls.
            RenderPool.Instance.SetPlantWind(MapRender.Instance.WeatherMaker.PrecipitationIntensity *8);
        }

        /// <summary>
        /// Firefly effect shown on summer nights; recycled at daybreak.
        /// </summary>
        GameObject firefly;
        //-每帧更新
        public void Update(float dt)
        {
            // Skipped when day-night is disabled or the world has not started, leaving the sun as
            // it was.
            if(GameMain.Instance.NoDayNight || World.Instance.IsStart == false) return ;

            float hour = world.DayHour;
            if(LockHour >= 0)
            {
                hour = LockHour;
            }
            float f = LCurue.Evaluate(hour);
            Color Suntargetcolor = MapRender.Instance.NoonTargetColor;
            Suntargetcolor.a = 1;

            if(MapRender.Instance.NoonColor != Suntargetcolor)
            {
                if(first)
                {
                    MapRender.Instance.NoonColor = Suntargetcolor;
                }
                else
                {
                    // Eases 0.5% of the way toward the target color each frame.
                    MapRender.Instance.NoonColor = Color.Lerp(MapRender.Instance.NoonColor, Suntargetcolor,0.005f);
                }
            }
            Color cm = MapRender.Instance.MorningColor;
            Color cd = MapRender.Instance.NoonColor;
            float face = 1;
            // The sun's tilt flips sign after noon so it sets on the opposite side.
            if(hour > 12)
            {
                face = -1;
            }
            if(hour < m_fSunDown && hour > m_fSunRise)
            {
                cm = MapRender.Instance.NightColor;
                cd = MapRender.Instance.NoonColor;
                if(firefly != null)
                {
                    ResourceLoader.Inst.Recycle(firefly);
                    firefly = null;
                }
            }
            else
            {
                if(firefly == null && GetSeason() == g_emSeason.Summer)
                {
                    // Spawned at a random grid cell on summer nights if none exists.
                    firefly = EffectPool.Instance.GetEffect(100000,GridMgr.Inst.Grid2Postion(World.RandomRange(1,GridMgr.Inst.GridCount)));
                }
                cm = MapRender.Instance.NightColor;
                cd = MapRender.Instance.NightColor;
            }


            //-  90,90, 0   to  90,   0,   0假设取90
            MapRender.Instance.SunLight.transform.eulerAngles = Vector3.Lerp(new Vector3(90,Mathf.Lerp(0,90,MTCurue.Evaluate(world.YearDayCount)),0) * face, Vector3.zero, f);
            // The light is turned off once brightness drops below 0.001.
            if(f < 0.001f)
            {
                MapRender.Instance.SunLight.gameObject.SetActive(false);
            }
            else
            {
                MapRender.Instance.SunLight.gameObject.SetActive(true);
            }

            MapRender.Instance.SunLight.color = Color.Lerp(cm,cd,f);
            // The shadow light always copies the sun's color.
            MapRender.Instance.ShadowLight.color = MapRender.Instance.SunLight.color;


            UpdateSesson();

            // Cleared last so only the very first frame snaps the sun color.
            first = false;
        }



    }
}
