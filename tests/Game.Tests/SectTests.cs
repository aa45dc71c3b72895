/*
 * Exercises sect-level play through the game's windows: founding and naming the sect, its halls
 * and master, the daily time plan, exploring the world map, manuals learned in the skill tree,
 * relations, the challenge and beginner modes, and the fengshui of buildings and rooms. Each test
 * enters a game through Game, uses Game.MakeDisciple and Game.CreateSect where a sect is needed,
 * then clicks, moves the mouse and advances frames with Game.Run or Game.Until before reading
 * singletons such as SchoolMgr, PlacesMgr and AreaMgr. The helpers at the end send a disciple to
 * the mountain, hand him a manual, aim the mouse at a grid's centre and lay out the blueprints of
 * a walled room that the fengshui tests build on.
 */
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;

/// <summary>The sect, its halls and time plan, the world map, esoterica, relations and the tutorial.</summary>
public class SectTests
{
    [Fact]
    public void ASectIsFoundedThroughItsWindowAndAHallGetsAMaster()
    {
        using (Game g = Game.Enter())
        {
            // Without a disciple the create button is disabled; the window is closed before one is
            // made.
            g.Run("click Wnd_GameMain/school");
            Assert.False(((FairyGUI.GButton)Wnd_School.Instance.contentPane.GetChild("create")).enabled);
            g.Run("click Wnd_School/frame/n5");
            Npc npc = Game.MakeDisciple();
            // CreateSect enters 青云 and 派, so the sect's name is the two joined.
            g.CreateSect();
            Assert.True(SchoolMgr.Instance.Created);
            Assert.Equal("青云派", SchoolMgr.Instance.Name);
            Assert.Contains("frame \"青云派\"", g.Run("screen"));

            // n136 opens the NPC picker; choosing the disciple makes him master, and the button
            // then shows his name.
            g.Run("click Wnd_School/n136", "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "frames 2");
            Assert.Equal(npc.ID, SchoolMgr.Instance.MasterID);
            Assert.Contains("n136 \"" + npc.GetName() + "\"", g.Run("screen"));

            // a hamlet may not have halls
            g.Run("click Wnd_School/n133//n155");
            // The refusal message appears instead of a hall being made, and the hall list stays
            // empty.
            Assert.Contains("门派规模达到洞天才可以建立分堂。", g.Run("screen"));
            g.Run("click Wnd_Message/ok");
            Assert.Empty(SchoolMgr.Instance.Tangs);

            // a famous sect grows to a cave heaven and picks a new suffix
            SchoolMgr.Instance.BaseScore = 10000;
            // With BaseScore raised, one frame brings up the choice window, where entry 1 picks
            // the suffix that turns the name into 青云洞.
            g.Run("frames 1", "click Wnd_SelectCommon/list/1", "click Wnd_SelectCommon/ok", "frames 2");
            Assert.Equal(g_emSchoolLevel.Dong, SchoolMgr.Instance.Level);
            Assert.Equal("青云洞", SchoolMgr.Instance.Name);

            // n155 now takes a hall name; n168, assigning a master, is refused until a specialty
            // is chosen.
            g.Run("click Wnd_School/n133//n155", "text Wnd_Message/input 战堂", "click Wnd_Message/ok", "frames 2",
                "click Wnd_School/n133//n168");
            Assert.Contains("请先为分堂选择专精。", g.Run("screen"));
            // n144 picks specialty entry 0, then n168 assigns the disciple; with both set, the
            // hall reports itself active.
            g.Run("click Wnd_Message/ok", "click Wnd_School/n133//n144", "click Wnd_SelectCommon/list/0", "click Wnd_SelectCommon/ok", "frames 2",
                "click Wnd_School/n133//n168", "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "frames 2");
            SchoolMgr.Tang tang = SchoolMgr.Instance.Tangs.Single();
            Assert.Equal("战堂", tang.Name);
            Assert.Equal(npc.ID, tang.Master);
            Assert.True(tang.IsActive());
            string s = g.Run("screen");
            Assert.Contains("n170 \"战堂\"", s);
            Assert.Contains("n177 \"已激活\"", s);

            // n170 renames the hall in place, so the same Tang object shows the new name; n159
            // removes it after a confirmation.
            g.Run("click Wnd_School/n133//n170", "text Wnd_Message/input 剑堂", "click Wnd_Message/ok", "frames 2");
            Assert.Equal("剑堂", tang.Name);
            g.Run("click Wnd_School/n133//n159", "click Wnd_Message/ok", "frames 2");
            Assert.Empty(SchoolMgr.Instance.Tangs);
            // No exception may have been caught in any frame of the test.
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void ASectNameWithAForbiddenWordIsRefused()
    {
        using (Game g = Game.Enter())
        {
            Game.MakeDisciple();
            // The word is added to the shared list and removed in finally, so tests that run later
            // in the same process see the list as before.
            GameUlt.SensitiveWords.Add("魔头");
            try
            {
                g.Run("click Wnd_GameMain/school", "click Wnd_School/create", "text Wnd_Message/input 魔头", "text Wnd_Message/input2 派", "click Wnd_Message/ok");
                Assert.Contains("文中含有敏感词汇，请斟酌后重书。", g.Run("screen"));
                // The refusal leaves the sect unfounded.
                Assert.False(SchoolMgr.Instance.Created);
            }
            finally
            {
                GameUlt.SensitiveWords.Remove("魔头");
            }
        }
    }

    [Fact]
    public void AClickOnAnHourOfTheTimePlanMovesItToTheNextPlan()
    {
        using (Game g = Game.Enter())
        {
            // Hour 10 starts unplanned; a click on its slot moves it to the next plan, Sleep, and
            // the slot's label then shows the hour and the plan.
            Assert.Equal(g_emTimePlanning.None, SchoolMgr.Instance.TimePlanning[10]);
            g.Run("click Wnd_GameMain/npcwork", "click Wnd_NpcWork/n24/list/10");
            Assert.Equal(g_emTimePlanning.Sleep, SchoolMgr.Instance.TimePlanning[10]);
            Assert.Contains("10 \"10 睡觉\"", g.Run("screen"));
            // practice wraps round to nothing
            g.Run("click Wnd_NpcWork/n24/list/5");
            Assert.Equal(g_emTimePlanning.None, SchoolMgr.Instance.TimePlanning[5]);
        }
    }

    [Fact]
    public void ADiscipleSentToExploreMeetsAStoryAndComesBack()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.MakeDisciple();
            g.CreateSect();
            g.Run("click Wnd_School/frame/n5", "click Wnd_GameMain/world", "click Wnd_World/map/");
            Assert.Contains("name \"青云山\"", g.Run("screen"));
            g.Run("click Wnd_World/exp", "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "click Wnd_World/close", "click Wnd_GameMain/speed3");
            string story = null;
            // && binds tighter than ||, so the loop runs at least three rounds of 200 frames, then
            // goes on, up to 60, while the disciple is still leaving to explore.
            for (int i = 0; i < 60 && npc.JobEngine.CurJob is JobLeave2Explore || i < 3; i++)
            {
                g.Run("frames 200");
                // Whenever the story window shows, its text is kept and the choice 拜谢老者 is
                // clicked, so the last story shown is what the asserts read.
                if (Wnd_StorySelect.Instance.isShowing)
                {
                    story = g.Run("screen");
                    g.Run("click Wnd_StorySelect/list/拜谢老者");
                }
            }
            Assert.Contains("山中奇遇", story);
            Assert.Contains(npc.GetName() + "</font>在途中遇到一位老者", story);
            // Coming back must clear the exploration list, make the disciple visible again and
            // count one arrival at the mountain and one exploration for the sect.
            Assert.Empty(PlacesMgr.Instance.MapExplors);
            Assert.False(npc.IsHide);
            Assert.Equal(1, PlacesMgr.Instance.GetPlaceData("Place_Mountain").ArrivedCount);
            Assert.Equal(1, SchoolMgr.Instance.GetSchoolData(g_emSchoolData.Explore));
        }
    }

    /// <summary>A new disciple of a new sect, sent by the world map's button to the mountain, at full speed.</summary>
    static Npc SendToTheMountain(Game g, string button)
    {
        Npc npc = Game.MakeDisciple();
        g.CreateSect();
        // button is the world window's control name, exp or stay; speed3 is pressed last so the
        // journey runs at top speed.
        g.Run("click Wnd_School/frame/n5", "click Wnd_GameMain/world", "click Wnd_World/map/", "click Wnd_World/" + button, "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "click Wnd_World/close", "click Wnd_GameMain/speed3");
        return npc;
    }

    [Fact]
    public void ADiscipleSentToStayMeetsOnePlaceStoryThere()
    {
        using (Game g = Game.Enter())
        {
            SendToTheMountain(g, "stay");
            // Up to 300 rounds of 10 frames until an exploration entry exists and has reached
            // stage 2.
            for (int i = 0; i < 300 && (PlacesMgr.Instance.MapExplors.Count == 0 || PlacesMgr.Instance.MapExplors[0].Stage < 2); i++)
                g.Run("frames 10");
            Assert.Equal(2, PlacesMgr.Instance.MapExplors.Single().Stage);
            int stories = 0;
            // Clicks the first choice of each story window for as long as one keeps showing,
            // counting them; exactly one must appear.
            for (; stories < 10 && Wnd_StorySelect.Instance != null && Wnd_StorySelect.Instance.isShowing; stories++)
                g.Run("click Wnd_StorySelect/list/#0", "frames 1");
            Assert.Equal(1, stories);
        }
    }

    [Fact]
    public void AnExplorerCalledBackOnTheWayOutTurnsRound()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = SendToTheMountain(g, "exp");
            // Waits up to 1000 frames for the exploration to begin, then 300 more so that he is
            // partway out.
            for (int i = 0; i < 20 && PlacesMgr.Instance.MapExplors.Count == 0; i++)
                g.Run("frames 50");
            g.Run("frames 300");
            PlacesMgr.MapExploreData data = PlacesMgr.Instance.MapExplors.Single();
            float gone = data.StageP;
            Assert.Equal(0, data.Stage);
            // Calling back during stage 0 jumps to the return stage 2 and sets its progress to
            // NeedTime minus the progress already made: with NeedTime 100 and 30 gone, StageP
            // becomes 70, compared to two decimal places.
            Assert.True(PlacesMgr.Instance.CallBackNpc(npc));
            Assert.Equal(2, data.Stage);
            Assert.Equal(data.NeedTime - gone, data.StageP, 2);
            // on the way back he can't be called again
            Assert.False(PlacesMgr.Instance.CallBackNpc(npc));
        }
    }

    [Fact]
    public void ADiscipleEquipsAnEsotericaAndLearnsItInTheSkillTree()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.MakeDisciple();
            // GiveManual leaves the manual equipped in the Tool1 slot.
            ItemThing book = GiveManual(g, npc);
            Assert.Equal(book, npc.GetEquip(g_emEquipType.Tool1));

            // without enough insight the manual can't be learned yet
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Parctice", "click Wnd_NpcInfo/PracticePanel/n249", "click Wnd_SkillTree/equptskill/");
            // Clicking the equipped manual in the skill tree without enough tree experience must
            // show no message.
            Assert.False(Wnd_Message.Instance.isShowing);
            // After 1500 tree experience, reopening the tree and clicking again brings the
            // learning prompt; confirming learns Eso_Base1, consumes the manual and raises DaoHang
            // to 1.
            npc.PropertyMgr.Practice.AddTreeExp(1500);
            g.Run("click Wnd_SkillTree/frame/n5", "click Wnd_NpcInfo/PracticePanel/n249", "click Wnd_SkillTree/equptskill/");
            Assert.Contains("领悟吐纳心得", g.Run("screen"));
            g.Run("click Wnd_Message/ok", "frames 2");
            Assert.True(npc.PropertyMgr.Practice.LearnedEsoterical("Eso_Base1"));
            Assert.Null(npc.GetEquip(g_emEquipType.Tool1));
            Assert.False(book.IsValid);
            Assert.Equal(1, npc.PropertyMgr.Practice.GetDaoHang());

            // the manual's magics come with it: he calms a fellow with the first
            Npc other = Game.Disciples().First(n => n != npc);
            // After the messages and windows are closed, the mouse moves to the other disciple's
            // view position and presses to aim the 安神 magic, which leaves a MagicNormal command
            // pending.
            g.Run("click Wnd_Message/ok", "click Wnd_SkillTree/frame/n5", "click Wnd_NpcInfo/frame/n5", "click Wnd_GameMain/npcs/" + npc.GetName(), "frames 1", "click Wnd_GameMain/ThingInfo/magicbnts/安神", "frames 1",
                "mouse " + other.view.transform.position.x + " " + other.view.transform.position.y, "press", "release", "frames 2");
            Assert.NotNull(npc.CheckCommandSingle("MagicNormal", false));
            // Waits up to 1500 frames for that command to finish before checking that the target
            // gained the Entertainment1 mood.
            g.Until(() => npc.CheckCommandSingle("MagicNormal", false) == null, 1500, 50);
            Assert.Contains(other.PropertyMgr.MoodData.MoodList.Values, l => l.Any(m => m.def.Name == "Entertainment1"));
        }
    }

    [Fact]
    public void ARandomEsotericaIsNamedFromItsTemplateAndCountsAsFoundOnceLearned()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.MakeDisciple();
            // A random manual of level 1 is made at the disciple's key; its data and template are
            // looked up through the IDs it carries.
            ItemThing book = ThingMgr.Instance.AddEsotericaItem(npc.Key, 1, World.Instance.map);
            EsotericaData data = EsotericaMgr.Instance.GetEsoterica(book.EsotericaID);
            EsoteriacDef tmp = EsotericaMgr.Instance.GetEsotericaTemplate(data.TID);
            // The display name must contain one of the template's middle names, and the difficulty
            // must lie from 1 to 3.
            Assert.Contains(((EsotericaTemplateData)tmp).MidNames, m => data.DisplayName.Contains(m));
            Assert.InRange(data.Difficulty, 1, 3);

            // EsotericaFinish is called once with its defaults and once with two extra flags;
            // afterwards the manual counts as learned and the sect's found count is 1.
            EsotericaMgr.Instance.EsotericaFinish(npc, data.Name);
            EsotericaMgr.Instance.EsotericaFinish(npc, data.Name, true, false);
            Assert.True(data.Learned);
            Assert.Equal(1, SchoolMgr.Instance.GetSchoolData(g_emSchoolData.FoundEsoterica));
        }
    }

    [Fact]
    public void TheMembersFavourTowardsANewSectMasterShowsInHisRelationPanel()
    {
        using (Game g = Game.Enter())
        {
            Npc master = Game.MakeDisciple();
            Npc other = World.Instance.map.Things.GetPlayerActiveNpcs().First(n => n != master);
            g.CreateSect();
            // The master is set and the sect window closed before another member's mood panel is
            // opened and the master selected in its relation list.
            g.Run("click Wnd_School/n136", "click Wnd_SelectNpc/list/" + master.ID, "click Wnd_SelectNpc/ok", "click Wnd_School/frame/n5");
            g.Run("click Wnd_GameMain/npcs/" + other.GetName(), "click Wnd_GameMain/ThingInfo/NpcInfoBnts/Mood", "click Wnd_NpcInfo/relnpcs/" + master.GetName(), "frames 1");
            string s = g.Run("screen");
            // The relation panel must list the +5 favour line for the sect master and show the
            // relation's current value in quotes.
            Assert.Contains("拥戴掌门 +5", s);
            NpcRelation.NpcRelationData data = other.PropertyMgr.RelationData.GetRelationData(master);
            Assert.Contains("\"" + data.Value + "\"", s);
        }
    }

    [Fact]
    public void TheFirstChallengeTurnsAutoSaveOffAndShowsItsHintsOneAfterAnother()
    {
        using (Game g = new Game())
        {
            // challenge1 starts the first challenge from the menu; 40 frames after entering, auto
            // save must be off and the first hint showing.
            g.Run("frames 2", "click Wnd_MainMenu/challenge1", "frames 30", "click Wnd_NpcGentrate/entergame", "frames 3", "click Wnd_Message/ok", "frames 40");
            Assert.True(GameMain.Instance.CloseAutoSave);
            Assert.Contains("[color=#ff0000]床铺风水[/color]出了问题", g.Run("screen"));
            // Each ok on the teach window brings the next hint; after four oks the window must be
            // closed.
            g.Run("click Wnd_Teach/ok", "frames 2");
            Assert.Contains("所谓风水", g.Run("screen"));
            g.Run("click Wnd_Teach/ok", "frames 2", "click Wnd_Teach/ok", "frames 2", "click Wnd_Teach/ok", "frames 2");
            Assert.False(Wnd_Teach.Instance.isShowing);
        }
    }

    [Fact]
    public void ABeginnerPlaysTheFixedPeopleAndIsLedToTheEnterButton()
    {
        using (Game g = new Game())
        {
            // The beginner mode locks input and clicks, and trying to change the character shows a
            // refusal.
            g.Run("frames 2", "click Wnd_MainMenu/teach", "frames 30");
            Assert.True(Wnd_TeachMash.Instance.isShowing);
            Assert.True(TeachExMgr.Instance.InputLocked);
            Assert.True(UILogicMgr.Instance.NoClick);
            g.Run("click Wnd_NpcGentrate/PropertyPanel/n48");
            Assert.Contains("新人模式下不能改变角色，请直接开始游戏。", g.Run("screen"));
            // Entering the game lifts the locks and leaves nothing selected, as JustThing 0 shows.
            g.Run("click Wnd_Message/ok", "click Wnd_NpcGentrate/entergame", "frames 3");
            Assert.False(Wnd_TeachMash.Instance.isShowing);
            Assert.False(TeachExMgr.Instance.InputLocked);
            Assert.False(UILogicMgr.Instance.NoClick);
            Assert.Equal(0, UILogicMode_Select.Instance.JustThing);
            Assert.Contains("张青山", g.Run("screen"));

            // founding the sect is one of the beginner's tasks
            Game.MakeDisciple();
            // Founding the sect must mark the OpenInfo teaching task finished.
            g.CreateSect();
            Assert.True(TeachMgr.Instance.IsFinished((int)eTeachTask.OpenInfo));
        }
    }

    [Fact]
    public void AFinishedBuildingCountsInTheSectsFengshuiUntilItIsTakenDown()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // The shelf goes on the first neighbour grid the NPC may stand on that holds no
            // things.
            int key = GridMgr.Inst.GetNeighbor(npc.Key).Where(k => npc.CheckKeyStayOK(k) && (npc.map.Things.GetThingsAtGrid(k) == null || npc.map.Things.GetThingsAtGrid(k).Count == 0)).First();
            float before = SchoolMgr.Instance.FengShuiValue;
            // A blueprint leaves the sect's fengshui unchanged; finishing the build adds the
            // amount SchoolFengshuiConvert gives for its rank, Best here, and dismantling takes it
            // away again.
            BuildingThing shelf = ThingMgr.Instance.AddBuildingThing(key, "ItemShelf", npc.map, null, g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            Assert.Equal(before, SchoolMgr.Instance.FengShuiValue);
            shelf.BuildFinish(false);
            Assert.Equal(g_emFengshuiRank.Best, shelf.FengShui);
            Assert.Equal(before + GameDefine.SchoolFengshuiConvert[(int)g_emFengshuiRank.Best], SchoolMgr.Instance.FengShuiValue);
            shelf.DoDismantle();
            Assert.Equal(before, SchoolMgr.Instance.FengShuiValue);
        }
    }

    [Fact]
    public void TheFirstChallengeIsWonOnlyByABuiltBedWithGoodFengshuiInABuiltRoom()
    {
        using (Game g = new Game())
        {
            // Enters the first challenge and clicks through its four hints before building.
            g.Run("frames 2", "click Wnd_MainMenu/challenge1", "frames 30", "click Wnd_NpcGentrate/entergame", "frames 3", "click Wnd_Message/ok", "frames 40");
            g.Run("click Wnd_Teach/ok", "frames 2", "click Wnd_Teach/ok", "frames 2", "click Wnd_Teach/ok", "frames 2", "click Wnd_Teach/ok", "frames 2");
            // walls round a 3x3 room with a gap for the door, and a bed in it, all placed as blueprints
            Map map = World.Instance.map;
            int[] o = PlaceRoom(g);
            // The bed blueprint goes at offset (2,2) from the corner, the middle of the 3x3
            // inside; Escape leaves build mode, and 150 frames pass before the checks.
            g.Run("click Wnd_GameMain/build", "click Wnd_SelectThing/list/Bed", "frames 1", At(o[0] + 2, o[1] + 2), "press", "release", "frames 2", "key Escape", "frames 150");
            BuildingThing bed = (BuildingThing)map.Things.GetThingAtGrid(GridMgr.Inst.P2Key(o[0] + 2, o[1] + 2), g_emThingType.Building);
            Assert.Null(bed.AtRoom);
            // nothing built stands round the bed, so all five elements share its grid alike
            Assert.Equal(g_emFengshuiRank.Funny, bed.FengShui);
            Assert.False(Wnd_Teach.Instance.isShowing);

            // built of wood, the wooden bed in the wooden room stands well
            map.DropItems("Item_RoughWoodBlock", null, 100, GridMgr.Inst.P2Key(o[0] - 2, o[1]));
            // A hundred rough wood blocks dropped just before this lie two cells left of the
            // corner, outside the walls, as material for the blueprints; the speed then goes to
            // top.
            g.Run("click Wnd_GameMain/speed3");
            // Waits up to 9000 frames for the teach window that announces the win.
            g.Until(() => Wnd_Teach.Instance.isShowing, 9000);
            Assert.Equal(g_emBuildingState.Working, bed.BuildingState);
            Assert.NotNull(bed.AtRoom);
            // Lower rank values are better, so a rank below Funny means the built bed now stands
            // well.
            Assert.True(bed.FengShui < g_emFengshuiRank.Funny);
            Assert.Contains("恭喜你完成挑战", g.Run("screen"));
        }
    }

    [Fact]
    public void ARoomsFengshuiShowsInItsPanelAndChangesWithABuildingPutInIt()
    {
        using (Game g = Game.Enter())
        {
            Map map = World.Instance.map;
            int[] o = PlaceRoom(g);
            // Wood is dropped outside the room as in the challenge test; the wait ends once a Room
            // area covers the inner corner cell (1,1).
            map.DropItems("Item_RoughWoodBlock", null, 100, GridMgr.Inst.P2Key(o[0] - 2, o[1]));
            g.Run("click Wnd_GameMain/speed3");
            g.Until(() => AreaMgr.Instance.CheckArea(GridMgr.Inst.P2Key(o[0] + 1, o[1] + 1), "Room") != null, 9000);
            AreaRoom room = (AreaRoom)AreaMgr.Instance.CheckArea(GridMgr.Inst.P2Key(o[0] + 1, o[1] + 1), "Room");
            // an empty room has a bad layout
            // the room is selected, paused, on a grid where nobody stands
            System.Func<string> inRoom = () =>
            {
                // Picks the first of the nine inner cells with nothing on it, numbered row by row:
                // n = 4 is (2,2), the middle, and n = 5 is (3,2).
                int i = Enumerable.Range(0, 9).First(n => map.Things.GetThingsAtGrid(GridMgr.Inst.P2Key(o[0] + 1 + n % 3, o[1] + 1 + n / 3)).Count == 0);
                return At(o[0] + 1 + i % 3, o[1] + 1 + i / 3);
            };
            // The game is paused, then the free cell is clicked to select the room; its panel must
            // show the Bad rank and the empty-room tag.
            g.Run("click Wnd_GameMain/pause", inRoom(), "press", "release", "frames 1");
            string s = g.Run("screen");
            Assert.Contains("Roomfengshui {Fs=" + (int)g_emFengshuiRank.Bad + "}", s);
            Assert.Contains("n114 \"空旷\"", s);

            // The bed is built in the room's middle at top speed; 70 frames after it is working,
            // the game is paused again and a free cell picked afresh, since the bed now fills the
            // middle.
            g.Run("click Wnd_GameMain/speed3", "click Wnd_GameMain/build", "click Wnd_SelectThing/list/Bed", "frames 1", At(o[0] + 2, o[1] + 2), "press", "release", "frames 2", "key Escape");
            BuildingThing bed = (BuildingThing)map.Things.GetThingAtGrid(GridMgr.Inst.P2Key(o[0] + 2, o[1] + 2), g_emThingType.Building);
            g.Until(() => bed.BuildingState == g_emBuildingState.Working, 9000);
            g.Run("frames 70", "click Wnd_GameMain/pause");
            g.Run(inRoom(), "press", "release", "frames 1");
            s = g.Run("screen");
            // The room's fengshui must now follow the bed's, no longer Bad, and the panel must
            // show that rank and a different size tag.
            Assert.Equal(bed.FengShui, room.FengShui);
            Assert.NotEqual(g_emFengshuiRank.Bad, room.FengShui);
            Assert.Contains("Roomfengshui {Fs=" + (int)room.FengShui + "}", s);
            Assert.Contains("n114 \"宽敞\"", s);
            // the bed's line carries its rank's flag
            Assert.Matches("\\+{1,3}床", ((FairyGUI.GComponent)Wnd_GameMain.Instance.contentPane.GetChild("ThingInfo")).GetChild("n130").tooltips);
        }
    }

    [Fact]
    public void TheTaijiButtonShowsTheFiveElementsAtTheMouseSquare()
    {
        using (Game g = Game.Enter())
        {
            int[] p = GridMgr.Inst.Key2P(Game.Disciples()[0].Key);
            // A finished wooden wall is put at offset (23,2) from the first disciple, and the
            // mouse then rests on the cell at (23,1) beside it.
            BuildingThing wall = ThingMgr.Instance.AddBuildingThing(GridMgr.Inst.P2Key(p[0] + 23, p[1] + 2), "Wall", World.Instance.map, "Item_RoughWoodBlock", g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player);
            wall.BuildFinish(false);
            g.Run(At(p[0] + 23, p[1] + 1), "frames 1");
            // With the overlay off no elements readout appears; the fengshui button turns it on.
            Assert.DoesNotContain("elements", g.Run("screen"));
            g.Run("click Wnd_GameMain/fengshui", "frames 1");
            // Beside the wooden wall the reading is all wood; at offset (-23,1), far from it, the
            // five elements share alike.
            Assert.Contains("elements \"金0% 木100% 水0% 火0% 土0%\"", g.Run("screen"));
            g.Run(At(p[0] - 23, p[1] + 1), "frames 1");
            Assert.Contains("elements \"金20% 木20% 水20% 火20% 土20%\"", g.Run("screen"));
            // A second click turns the overlay off again.
            g.Run("click Wnd_GameMain/fengshui", "frames 1");
            Assert.DoesNotContain("elements", g.Run("screen"));
        }
    }

    [Fact]
    public void ADiscipleInTheSkillModeStudiesHisManualUntilHeLearnsIt()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = Game.MakeDisciple();
            GiveManual(g, npc);
            // #3 picks the fourth mode button of n47, after which the disciple must take up the
            // job of studying his manual.
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/n47/#3");
            g.Until(() => npc.JobEngine.CurJob is JobFeelEsoterica, 600, 30);
            Assert.Contains("(参悟秘籍)", g.Run("screen"));
            // Studying may take long, so this wait allows up to 30000 frames.
            g.Until(() => npc.PropertyMgr.Practice.LearnedEsoterical("Eso_Base1"), 30000);
            Assert.Contains(npc.GetName() + "习得[吐纳心得]", g.Run("screen"));
            // the learned manual is put down, and with none left he practises on his own
            g.Run("click Wnd_Message/ok", "frames 60");
            // After the message, the manual must no longer be equipped and the practice mode must
            // be back to None.
            Assert.Null(npc.GetEquip(g_emEquipType.Tool1));
            Assert.Equal(g_emPracticeBehaviourKind.None, npc.PropertyMgr.Practice.PracticeMode);
        }
    }

    /// <summary>Has the manual Eso_Base1, found on the map a few steps from him, given to him to equip; gives the manual.</summary>
    static ItemThing GiveManual(Game g, Npc npc)
    {
        // The manual is made on a walkable grid within 3 of the point six columns right of the
        // disciple, then given through the 装备给与 command and the NPC picker.
        ItemThing book = ThingMgr.Instance.AddSysEsotericaItem(World.Instance.map.GetWalkableAround(GridMgr.Inst.P2Key((int)npc.Pos.x + 6, (int)npc.Pos.y), 3), "Eso_Base1", World.Instance.map);
        g.Run("mouse " + book.Pos.x + " " + book.Pos.y, "press", "release", "click Wnd_GameMain/ThingInfo/cmdbnts/装备给与", "click Wnd_SelectNpc/list/" + npc.ID, "click Wnd_SelectNpc/ok", "click Wnd_GameMain/speed3");
        // Waits up to 1500 frames, in steps of 50, for him to fetch and equip it.
        g.Until(() => npc.GetEquip(g_emEquipType.Tool1) == book, 1500, 50);
        return book;
    }

    static string At(int x, int y)
    {
        // Aims at the centre of a grid cell: At(4, 7) gives "mouse 4.5 7.5".
        return "mouse " + x + ".5 " + y + ".5";
    }

    /// <summary>Places the blueprints of wooden walls round a 3x3 room with a door, on free ground beside the first disciple; gives the room's corner.</summary>
    static int[] PlaceRoom(Game g)
    {
        Map map = World.Instance.map;
        int[] p = GridMgr.Inst.Key2P(Game.Disciples()[0].Key);
        // Starting three columns right of the disciple, moves right one column at a time until a
        // 5x5 block of cells is all walkable and empty; cell i sits at (i % 5, i / 5), so i = 7 is
        // (2,1).
        int r = 3;
        while (!Enumerable.Range(0, 25).All(i => map.CheckGridWalkAble(GridMgr.Inst.P2Key(p[0] + r + i % 5, p[1] + i / 5)) && map.Things.GetThingsAtGrid(GridMgr.Inst.P2Key(p[0] + r + i % 5, p[1] + i / 5)).Count == 0))
            r++;
        int x0 = p[0] + r, y0 = p[1];
        g.Run("click Wnd_GameMain/build", "click Wnd_SelectThing/list/Wall", "frames 1");
        // Each entry is a wall drag from (l[0],l[1]) to (l[2],l[3]): the top row, the bottom row
        // in two pieces leaving (2,4) open, and the left and right columns between them.
        foreach (int[] l in new[] { new[] { 0, 0, 4, 0 }, new[] { 0, 4, 1, 4 }, new[] { 3, 4, 4, 4 }, new[] { 0, 1, 0, 3 }, new[] { 4, 1, 4, 3 } })
            g.Run(At(x0 + l[0], y0 + l[1]), "press", At(x0 + l[2], y0 + l[3]), "release", "frames 2");
        // Escape ends wall placement and the door blueprint fills the gap at (2,4); the corner is
        // returned, so callers reach the inside at offsets 1 to 3.
        g.Run("key Escape", "click Wnd_GameMain/build", "click Wnd_SelectThing/list/Door", "frames 1", At(x0 + 2, y0 + 4), "press", "release", "frames 2", "key Escape");
        return new[] { x0, y0 };
    }
}
