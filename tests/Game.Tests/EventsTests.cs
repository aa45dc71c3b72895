/*
 * Runs whole games through the test host's text commands (GUI clicks, mouse moves, frame counts
 * and screen dumps) and checks the world state they lead to: rolled weather and its light effect,
 * the prophecy forecast, seasonal temperature and snow, an elixir's mood and memory, map stories
 * and their secrets' lifetimes, a story button, the GM debug overlay, test-map item seeding and
 * the order of mini helps. Most tests enter with "key F1", which toggles the GM window, as the
 * overlay test shows. Time moves through SkipDay. Tests that click on the map press F1 to close
 * the window first and press it again before skipping days. Results are read from singletons such
 * as World.Instance, MapStoryMgr.Instance and MessageMgr.Instance.
 */
using System.Collections.Generic;
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;

/// <summary>The world's events, weather and seasons, map stories and Lua, the story feed and the GM tools.</summary>
public class EventsTests
{
    /// <summary>The GM menu's "skip a day", then two frames of the running game.</summary>
    static void SkipDay(Game g)
    {
        // The click goes to a path in the GM window, so callers keep that window open. The two
        // frames let the skipped day's changes run before the caller reads the world.
        g.Run("click Wnd_GM/roots/跳过一天", "frames 2");
    }

    /// <summary>
    /// Matches a mood by its def name. The LifeTests helper with the same name matches by group
    /// instead.
    /// </summary>
    static bool HasMood(Npc npc, string name)
    {
        // Searches every list in the mood table and is false when the table holds no moods.
        return npc.PropertyMgr.MoodData.MoodList.Values.Any(l => l.Any(m => m.def.Name == name));
    }

    [Fact]
    public void AWeatherEventFiresDaysAfterItsRollAndBeginsTheWeather()
    {
        // A fresh game with the GM window open, so SkipDay can be called straight away.
        using (Game g = Game.Enter("key F1"))
        {
            // Zero means no rain event has been seen yet.
            int firedDay = 0;
            // Stops at the first day whose screen shows one of the two rain frames, or after 10
            // skipped days. If it never shows, firedDay stays 0 and the assert below fails,
            // printing the screen.
            for (int i = 0; i < 10 && firedDay == 0; i++)
            {
                SkipDay(g);
                // The screen dump lists each open window's frame title, so a rain event's story
                // window shows up as a frame line with its name.
                if (System.Text.RegularExpressions.Regex.IsMatch(g.Run("screen"), "frame \"(春雨|雷雨)\""))
                    firedDay = World.Instance.DayCount;
                else // (the days' other events, a visitor, are closed as they come)
                    g.Run("click Wnd_StorySelect/ok");
            }
            string screen = g.Run("screen");
            // the Weather type is protected for 2 days and rolls from day 3; the event comes 2.1-2.9 days after its roll
            Assert.True(firedDay >= 5, "fired on day " + firedDay + "\n" + screen);
            // Log holds what the game printed to the console while it ran.
            Assert.Contains("Weather happen", g.Log);
            Assert.Matches("frame \"(春雨|雷雨)\"", screen);
            // Exactly one weather is active at this point.
            Assert.Single(World.Instance.Weather.Weathers);
            Assert.Equal(g_emWeatherKind.Rain, World.Instance.Weather.CurWeather);
            // Each rain weather lowers the world light by 0.3. The last argument compares to 3
            // decimal places.
            Assert.Equal(-0.3f, World.Instance.map.GetWorldProperty(g_emMapProperty.LightAddP), 3);
            g.Run("click Wnd_StorySelect/ok");
            // Confirming the story closes its selection window.
            Assert.DoesNotContain("Wnd_StorySelect", g.Run("screen"));
            // the weather lasts 1-2 days, then its effect is taken back
            WeatherMapData.WeatherData first = World.Instance.Weather.Weathers[0];
            // Three days are enough for a 1 to 2 day weather. The loop ends early once the weather
            // is gone.
            for (int i = 0; i < 3 && World.Instance.Weather.Weathers.Contains(first); i++)
                SkipDay(g);
            Assert.DoesNotContain(first, World.Instance.Weather.Weathers);
            // Any weather still active adds its own -0.3. With none left the light change is 0,
            // and with one it is -0.3.
            Assert.Equal(-0.3f * World.Instance.Weather.Weathers.Count, World.Instance.map.GetWorldProperty(g_emMapProperty.LightAddP), 3);
            // Engine.Errors collects the exceptions caught during frames, so an empty list means
            // nothing threw.
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void WithTheProphesyTheRolledEventIsForetold()
    {
        // Starts with the GM window open, which the item menu needs.
        using (Game g = Game.Enter("key F1"))
        {
            // a disciple eats the 神算丹, whose modifier sets the prophecy flag while it lasts
            g.Run("click Wnd_GM/roots/刷道具", "click Wnd_GM/childs/Item_Dan_ShenSuan", "frames 1");
            // Single throws unless exactly one such dan lies on the map.
            ItemThing dan = ThingMgr.Instance.GetThingList(g_emThingType.Item).OfType<ItemThing>().Single(t => t.def.Name == "Item_Dan_ShenSuan");
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // F1 closes the GM window so the mouse press selects the dan. The dan is then given to
            // the chosen disciple, and speed3 runs the game fast until he eats it.
            g.Run("key F1", "mouse " + dan.Pos.x + " " + dan.Pos.y, "press", "release", "click Wnd_GameMain/ThingInfo/cmdbnts/食用给与",
                "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "click Wnd_GameMain/speed3");
            // Polls every 30 frames, for up to 1800 frames, until the modifier is present.
            g.Until(() => npc.PropertyMgr.FindModifier("Magic_Prophesy") != null, 1800, 30);
            Assert.Equal(1, World.Instance.GetFlag(g_emWorldFlag.Magic_Prophesy));
            // Reopens the GM window for SkipDay.
            g.Run("key F1");
            // Skips day by day until a message with ID 44 whose text contains 雨 appears, which is
            // the forecast of a rain event.
            while (!MessageMgr.Instance.Messages.Any(m => m.ID == 44 && m.Text.Contains("雨")))
                SkipDay(g);
            string screen = g.Run("screen");
            Assert.Contains("frame \"周天神算\"", screen);
            // it is due 2.1-2.9 days after the roll
            Assert.Matches("txt \"2天\\d+时可能会发生事件:.*\\[color=#D06508\\](春雨|雷雨)\\[/color\\]\"", screen);
            // The same forecast also appears in the shorter "周天神算：" form.
            Assert.Matches("\"周天神算：2天\\d+时\\[(春雨|雷雨)\\]\"", screen);
            // the modifier runs out and takes the flag back
            ModifierBase prophesy = npc.PropertyMgr.FindModifier("Magic_Prophesy");
            // Leaves the modifier one unit of time short of its duration, so it expires within the
            // following frames instead of after its full length.
            prophesy.KeepTime = prophesy.Duration - 1;
            g.Run("frames 30");
            Assert.Null(npc.PropertyMgr.FindModifier("Magic_Prophesy"));
            Assert.Equal(0, World.Instance.GetFlag(g_emWorldFlag.Magic_Prophesy));
        }
    }

    [Fact]
    public void TheWeatherFollowsTheSeason()
    {
        using (Game g = Game.Enter("key F1"))
        {
            WeatherMapData weather = World.Instance.Weather;
            // A new game starts in spring.
            Assert.Equal(g_emSeason.Spring, weather.GetSeason());
            while (weather.GetSeason() != g_emSeason.Summer)
                SkipDay(g);
            // The summer temperature is the baseline for the winter check.
            float summer = World.Instance.map.GetGlobleTemperature();
            // Clears the weather through the GM weather menu, then opens the GM event list that
            // the winter part clicks.
            g.Run("click Wnd_GM/roots/天气", "click Wnd_GM/childs/晴", "frames 2", "click Wnd_GM/roots/事件");
            // In summer, event 1002 does not trigger (it returns false) and adds no weather. In
            // winter the same event adds snow.
            Assert.False(GameEventMgr.Instance.TriggerEvent(1002));
            Assert.Empty(weather.Weathers);
            while (weather.GetSeason() != g_emSeason.Winter)
                SkipDay(g);
            float winter = World.Instance.map.GetGlobleTemperature();
            // Winter must be more than 10 degrees colder than summer. The message shows both
            // values.
            Assert.True(winter < summer - 10f, summer + " " + winter);
            // After the weather is cleared again, event 1001 adds no weather in winter.
            g.Run("click Wnd_GM/roots/天气", "click Wnd_GM/childs/晴", "frames 2", "click Wnd_GM/roots/事件", "click Wnd_GM/childs/1001", "frames 1");
            Assert.Empty(weather.Weathers);
            g.Run("click Wnd_GM/childs/1002", "frames 1");
            Assert.Equal("Weather_Snow", weather.Weathers.Single().Name);
            // snow falls as rain while it is warmer than 1 degree
            Assert.Equal(World.Instance.map.GetGlobleTemperature() <= 1f ? g_emWeatherKind.Snow : g_emWeatherKind.Rain, weather.CurWeather);
        }
    }

    [Fact]
    public void AnElixirsScriptChangesTheDiscipleWhoEatsItAndHisMemoryTellsIt()
    {
        using (Game g = Game.Enter("key F1"))
        {
            g.Run("click Wnd_GM/roots/刷道具", "click Wnd_GM/childs/Item_Dan_XinYue", "frames 1");
            // Single throws unless the GM spawn made exactly one such dan.
            ItemThing dan = ThingMgr.Instance.GetThingList(g_emThingType.Item).OfType<ItemThing>().Single(t => t.def.Name == "Item_Dan_XinYue");
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // Confirms the mood is absent before the dan is eaten.
            Assert.False(HasMood(npc, "Entertainment1"));
            // the player gives the dan to a disciple: select it, "give to eat", choose him
            g.Run("key F1", "mouse " + dan.Pos.x + " " + dan.Pos.y, "press", "release", "click Wnd_GameMain/ThingInfo/cmdbnts/食用给与",
                "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok");
            g.Run("click Wnd_GameMain/speed3");
            // Polls in 30-frame steps, for up to 60 × 30 = 1800 frames, until the mood appears.
            for (int i = 0; i < 60 && !HasMood(npc, "Entertainment1"); i++)
                g.Run("frames 30");
            Assert.True(HasMood(npc, "Entertainment1"));
            // the story feed: the eating toil's story, parsed with the phrase tables
            string memory = npc.MemeriesList.Last().Txt;
            // The whole memory must match. It starts with a prefix containing no comma or bracket,
            // then a comma, the disciple's name in MYCOLOR, one of the listed eating phrases, any
            // text, and ends with the dan's name in OBJCOLOR.
            Assert.Matches("^[^，\\[]+，<font color=MYCOLOR>" + npc.GetName() + "</font>(正觉得很饿|正大口朵颐|吃东西|正一脸不痛快|快乐的享受|刚刚吃饱).*，服下了<font color=OBJCOLOR>心悦丹</font>。$", memory);
            // No "[" may be left in the text, so no bracketed token stayed unparsed.
            Assert.DoesNotContain("[", memory);
        }
    }

    [Fact]
    public void AMapStorysChoiceRunsItsLuaAndFinishesTheSecret()
    {
        using (Game g = Game.Enter("key F1"))
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // Triggers the story directly from the GM story list, with no event involved.
            g.Run("click Wnd_GM/roots/剧情", "click Wnd_GM/childs/Story_Spring", "frames 1");
            string screen = g.Run("screen");
            Assert.Contains("frame \"灵泉\"", screen);
            Assert.Contains(npc.GetName() + "</font>在山间发现一眼灵泉", screen);
            Assert.Contains("饮用泉水", screen);
            Assert.Contains("离去", screen);
            // Only the two choices above are offered.
            Assert.DoesNotContain("取走灵石", screen);
            // The choice's Lua writes the follow-up text and gives the Eat1 mood that the lines
            // below check.
            g.Run("click Wnd_StorySelect/list/饮用泉水");
            Assert.Contains(npc.GetName() + "</font>饮下泉水，神清气爽。", g.Run("screen"));
            Assert.True(HasMood(npc, "Eat1"));
            g.Run("click Wnd_StorySelect/ok");
            Assert.DoesNotContain("Wnd_StorySelect", g.Run("screen"));

            // a secret found by an event is finished by its story's choice
            g.Run("click Wnd_GM/roots/事件", "click Wnd_GM/childs/3001", "frames 1", "click Wnd_StorySelect/ok");
            // The secret is looked up by its place name. It is null when no secret is open there.
            SecretData secret = MapStoryMgr.Instance.GetSecretByPlace("Place_Mountain");
            Assert.NotNull(secret);
            // Opens the cave story at that place and passes the secret in, so the 离开 choice can
            // finish it.
            MapStoryMgr.Instance.TriggerStorySelection("Story_Cave", npc, "Place_Mountain", secret);
            g.Run("frames 1", "click Wnd_StorySelect/list/离开");
            Assert.Null(MapStoryMgr.Instance.GetSecretByPlace("Place_Mountain"));
            // an unvisited secret vanishes when its 10 days are over
            g.Run("click Wnd_GM/childs/3001", "frames 1", "click Wnd_StorySelect/ok");
            for (int i = 0; i < 9; i++)
                SkipDay(g);
            // After 9 days the secret is still open. It goes on the 10th day.
            Assert.NotNull(MapStoryMgr.Instance.GetSecretByPlace("Place_Mountain"));
            SkipDay(g);
            Assert.Null(MapStoryMgr.Instance.GetSecretByPlace("Place_Mountain"));
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void AnAutoSecretOpensOnItsDayAndAgainAfterItsInterval()
    {
        using (Game g = Game.Enter("key F1"))
        {
            // Sets the clock halfway through a day, so that one SkipDay lands on day 100, as the
            // next asserts show.
            World.Instance.TolSecond = World.DaySecond * 98.5f;
            g.Run("frames 2");
            Assert.Null(MapStoryMgr.Instance.GetSecretByPlace("Place_Mountain"));
            SkipDay(g);
            Assert.Equal(100, World.Instance.DayCount);
            // The place's secret with ID 2 opens on day 100.
            Assert.Equal(2, MapStoryMgr.Instance.GetSecretByPlace("Place_Mountain").ID);
            // F1 closes the GM window and the main window's world button opens the world window,
            // which lists the open secret.
            g.Run("key F1", "click Wnd_GameMain/world");
            Assert.Contains("\"灵脉涌动\"", g.Run("screen"));
            // Closes the world window and reopens the GM window for SkipDay.
            g.Run("click Wnd_World/close", "key F1");
            for (int i = 0; i < 10; i++)
                SkipDay(g);
            Assert.Null(MapStoryMgr.Instance.GetSecretByPlace("Place_Mountain"));
            // Jumps halfway into the day before day 130. That is day 100 plus the interval after
            // which the secret opens again.
            World.Instance.TolSecond = World.DaySecond * 128.5f;
            g.Run("frames 2");
            // (the days' events may open the place's other secret meanwhile)
            Assert.DoesNotContain(MapStoryMgr.Instance.lisSecrets, s => s.ID == 2);
            SkipDay(g);
            // One more day reaches day 130 and reopens secret 2.
            Assert.Contains(MapStoryMgr.Instance.lisSecrets, s => s.ID == 2);
        }
    }

    [Fact]
    public void AStoryButtonRunsItsScriptOnTheSelectedThing()
    {
        using (Game g = Game.Enter("key F1"))
        {
            // Closes the GM window so the mouse press selects the tree.
            g.Run("key F1");
            PlantThing tree = ThingMgr.Instance.GetThingList(g_emThingType.Plant).OfType<PlantThing>().First(t => t.def.Name == "Plant_Tree");
            g.Run("mouse " + tree.Pos.x + " " + tree.Pos.y, "press", "release", "frames 1");
            string screen = g.Run("screen");
            // Selecting the tree shows the story button 摇树 among its commands.
            Assert.True(screen.Contains("摇树"), screen);
            // Counts item things, not stack sizes, so the assert below expects one new rough wood
            // block thing.
            int before = ThingMgr.Instance.GetThingList(g_emThingType.Item).Count(t => t.def.Name == "Item_RoughWoodBlock");
            g.Run("click Wnd_GameMain/ThingInfo/cmdbnts/摇树");
            Assert.Equal(before + 1, ThingMgr.Instance.GetThingList(g_emThingType.Item).Count(t => t.def.Name == "Item_RoughWoodBlock"));
        }
    }

    [Fact]
    public void TheGMMenuTurnsOnTheDebugOverlayForTheCellUnderTheMouse()
    {
        using (Game g = Game.Enter("key F1"))
        {
            string screen = g.Run("screen");
            Assert.Contains("Wnd_GM", screen);
            // The overlay text is absent until the GM option turns it on.
            Assert.DoesNotContain("gui: 季节", screen);
            // The mouse at 60, 60 picks the cell the overlay describes.
            g.Run("click Wnd_GM/roots/调试信息", "mouse 60 60", "frames 1");
            screen = g.Run("screen");
            // A new game is on day 1.
            Assert.Contains("gui: Days:1", screen);
            Assert.Contains("gui: 季节:Spring 温度:", screen);
            g.Run("key F1");
            // F1 hides the GM window again.
            Assert.DoesNotContain("Wnd_GM", g.Run("screen"));
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void ATestMapStartsWithAStackOfEveryItem()
    {
        using (Game g = Game.Enter("key F1"))
        {
            TestManager tm = MainManager.GetManager<TestManager>();
            int before = ThingMgr.Instance.GetThingList(g_emThingType.Item).Count;
            // With the scene's test flags off, GameStart adds no items.
            tm.GameStart();
            Assert.Equal(before, ThingMgr.Instance.GetThingList(g_emThingType.Item).Count);
            // the scene's TestMap and TestItem flags
            GameMain.Instance.TestMap = true;
            GameMain.Instance.TestItem = true;
            tm.GameStart();
            // Every item def except those whose name ends in "Base".
            List<ThingDef> defs = ThingMgr.Instance.m_mapThingDefs[(int)g_emThingType.Item].Values.Where(d => !d.Name.EndsWith("Base")).ToList();
            List<ItemThing> items = ThingMgr.Instance.GetThingList(g_emThingType.Item).OfType<ItemThing>().ToList();
            // The stack counts of all things of each def must add up to at least that def's
            // MaxStack. The def name is the failure message.
            Assert.All(defs, d => Assert.True(items.Where(t => t.def.Name == d.Name).Sum(t => t.Count) >= d.MaxStack, d.Name));
        }
    }

    [Fact]
    public void MiniHelpsShowOnceAndARaidsAttacksAreListedOnTheMainWindow()
    {
        // Entered without F1, so the GM window stays closed and map clicks reach the map.
        using (Game g = Game.Enter())
        {
            // Closes any open or waiting helps and clears the record of helps already shown, so
            // each help shows as on a first run.
            g.FirstRunHelps();
            int x, y;
            // Key2P turns the plant's grid key into cell coordinates, and ".5" clicks the cell's
            // centre.
            GridMgr.Inst.Key2P(ThingMgr.Instance.GetThingList(g_emThingType.Plant).First().Key, out x, out y);
            g.Run("mouse " + x + ".5 " + y + ".5", "press", "release", "frames 1");
            Assert.Contains("选中物品", g.Run("screen"));
            // the selected disciple's help is shown over the plant's, which comes back once it is closed
            Assert.Contains("选中弟子", g.Run("click Wnd_GameMain/npcs/" + Game.Disciples()[0].GetName(), "frames 1", "screen"));
            // Closing the disciple help brings back the plant help it covered.
            Assert.Contains("选中物品", g.Run("click Wnd_MiniHelp/ok", "frames 1", "screen"));
            // the raid's help waits for the open one
            GameEventMgr.Instance.AddEvent(5001, World.Instance.TolSecond);
            g.Run("frames 2", "click Wnd_StorySelect/ok");
            // The raid help waits while the plant help is open.
            Assert.DoesNotContain("敌人来袭", g.Run("screen"));
            // Closing the plant help shows the waiting raid help.
            Assert.Contains("敌人来袭", g.Run("click Wnd_MiniHelp/ok", "frames 1", "screen"));
            g.Run("click Wnd_MiniHelp/ok", "click Wnd_GameMain/speed3");
            Assert.DoesNotContain("Wnd_MiniHelp", g.Run("screen"));
            Assert.DoesNotContain("敌人来袭", g.Run("screen"));
            // Runs up to 3000 frames, in steps of 30, until a message with ID 7 is posted.
            g.Until(() => MessageMgr.Instance.Messages.Exists(m => m.ID == 7), 3000, 30);
            // The main window then lists an attack entry ending in 遭到攻击.
            Assert.Matches("\"\\S+遭到攻击\"", g.Run("screen"));
            // a second raid shows no help
            GameEventMgr.Instance.AddEvent(5001, World.Instance.TolSecond);
            g.Run("frames 2", "click Wnd_StorySelect/ok");
            // The raid help was already shown once, so the second raid opens none.
            Assert.DoesNotContain("敌人来袭", g.Run("screen"));
        }
    }
}
