/*
 * Drives the running game through Game's text commands (frames, mouse, press, release, click,
 * screen, key) and then inspects the views, camera, window loaders, map renderers and test scenes
 * those commands leave behind. Each test opens its own Game in a using block, so the session is
 * disposed even when an assertion fails. Game.Enter() starts inside a map, while new Game(scene)
 * loads the named scene. The camera-effect and XML tests change shared state, a stored setting and
 * the working directory, and restore it in finally blocks.
 */
using System.IO;
using System.Linq;
using FairyGUI;
using ObnoVo;
using UnityEngine;
using Xunit;

public class ViewsTests
{
    [Fact]
    public void ADisciplesViewFollowsHisMovesAndTheCameraFollowsHimOnceSelected()
    {
        using (Game g = Game.Enter())
        {
            // Takes the first of the player's active disciples, so the entered map must hold at
            // least one or the indexing throws.
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // his view comes from the "Npc" prefab, with a body built of its parts on a skeleton
            Assert.Equal(npc.ID, npc.view.ID);
            g.Run("frames 30");
            Assert.Equal("Mod", npc.view.skinrender.name);
            Assert.NotNull(npc.view.GetBip("Bip001 Prop1"));

            // the world layer under the windows turns the mouse into a map cell;
            // a drag round him draws the selection rectangle and selects him
            g.Run("mouse " + (npc.Pos.x - 3) + " " + (npc.Pos.y - 3), "press", "mouse " + (npc.Pos.x + 3) + " " + (npc.Pos.y + 3));
            // The mouse ends 3 units right of and above him, so the world layer's cell must equal
            // the grid key of Pos + (3, 3, 0).
            Assert.Equal(World.Instance.Position2GridKey(npc.Pos + new Vector3(3f, 3f, 0f)), UI_WorldLayer.Instance.MouseGridKey);
            // While the button is held the drag rectangle has a start; release clears it, and only
            // then is he expected to be selected.
            Assert.NotNull(MapCamera.Instance.DrawRectBegin);
            g.Run("release");
            Assert.Null(MapCamera.Instance.DrawRectBegin);
            Assert.True(npc.IsSelected);

            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/n24", "frames 60");
            // After picking him in the list, clicking n24 and waiting 60 frames, the camera must
            // be within 1 unit of him.
            Assert.True(Vector2.Distance(MapCamera.Instance.transform.position, npc.Pos) < 1f);

            // he walks off on his own; the view and the camera go with him
            // (his path drawn from where he stands while he goes)
            Vector3 start = npc.Pos;
            // drawn stays -1 unless some frame finds him on a walking toil with a path, so the
            // later equality also demands at least one such frame.
            int drawn = -1;
            // Runs one frame at a time until he is 3 units from his start; the cap of 600 keeps a
            // disciple who never leaves from hanging the test.
            for (int i = 0; i < 600 && Vector2.Distance(npc.Pos, start) < 3f; i++)
            {
                g.Run("frames 1");
                ToilGoto walk = npc.JobEngine.CurJob == null ? null : npc.JobEngine.CurJob.GetCurToil() as ToilGoto;
                // On each walking frame drawn is the line's point count minus the path's cell
                // count; the last value must be 1, e.g. 6 points for a 5-cell path.
                if (walk != null && walk.GetCurPath() != null)
                    drawn = npc.view.LineView.lines[0].positionCount - walk.GetCurPath().Count;
            }
            Assert.True(Vector2.Distance(npc.Pos, start) >= 3f);
            Assert.Equal(1, drawn);
            // Compared as Vector2, so only x and y must match.
            Assert.Equal((Vector2)npc.Pos, (Vector2)npc.view.transform.position);
            // One more frame, then a looser 2-unit bound than the 1 unit used while he stood
            // still.
            g.Run("frames 1");
            // (the camera eases after him, a step behind while he walks on)
            Assert.True(Vector2.Distance(MapCamera.Instance.transform.position, npc.Pos) < 2f);
            // Only errors mentioning View or MapCamera fail this test; other logged errors are let
            // through.
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("View") || e.Contains("MapCamera"));
        }
    }

    [Fact]
    public void TheCameraEffectSettingPicksTheLookupTexture()
    {
        // Stored before the game is entered, so start-up reads value 2; the finally block writes 0
        // back so later tests do not start with the effect on.
        GlobleDataMgr.Instance.SetInt("CameraEffect", 2);
        try
        {
            using (Game g = Game.Enter())
            {
                Assert.True(MapCamera.Instance.Lutify.enabled);
                Assert.Equal("Cold", MapCamera.Instance.Lutify.LookupTexture.name);
                MapCamera.Instance.ChangeCameraEffect(0);
                Assert.False(MapCamera.Instance.Lutify.enabled);
            }
        }
        finally
        {
            GlobleDataMgr.Instance.SetInt("CameraEffect", 0);
        }
    }

    [Fact]
    public void TheWindowsLoadersAreTheGamesPictureLoaders()
    {
        // With no scene the game starts at the main menu, which the newgame click below relies on.
        using (Game g = new Game())
        {
            g.Run("click Wnd_MainMenu/newgame", "frames 5");
            // The casts follow a fixed element path; a missing element or one of another type
            // throws here rather than failing an assertion.
            GComponent panel = (GComponent)((Window)GRoot.inst.GetChild("Wnd_NpcGentrate")).contentPane.GetChild("PropertyPanel");
            GLoader icon = (GLoader)((GComponent)((GComponent)panel.GetChild("n11")).GetChildAt(0)).GetChild("icon");
            Assert.IsType<GMyLoader>(icon);
            Assert.StartsWith("res/Sprs/ui/icon_skill_", icon.url);
            Assert.NotNull(icon.texture);
            // an item's icon is its def's picture
            icon.url = "thing://2,Item_Water,";
            Assert.NotNull(icon.texture);
            // a thing that is not defined shows nothing
            icon.url = "thing://2,NoSuchThing,";
            Assert.Null(icon.texture);
        }
    }

    [Theory]
    [InlineData("NpcViewTest2", "base_zhuangshi")]
    [InlineData("NpcViewTest3", "")]
    [InlineData("NpcViewTestBH", "base_Rhands,base_zhuangshi")]
    public void TheBodyTestScenesPutEachPartInItsSlotOfTheBase(string scene, string left)
    {
        using (Game g = new Game(scene))
        {
            g.Run("frames 60");
            // The body is either man001_body(Clone) or Base(Clone); First throws if neither
            // exists.
            Transform body = Object.FindObjectsOfType(typeof(SkinnedMeshRenderer)).Cast<SkinnedMeshRenderer>().First(r => r.gameObject.name == "man001_body(Clone)" || r.gameObject.name == "Base(Clone)").transform;
            // A Base(Clone) body is itself the root, otherwise its parent is, so every scene
            // counts the children of the same node.
            Transform root = body.name == "Base(Clone)" ? body : body.parent;
            Assert.Equal(17, root.childCount);
            Assert.Equal(left, string.Join(",", Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).name).Where(n => n.StartsWith("base_"))));
            // only the one that merges the parts draws them with one renderer on the root
            Assert.Equal(scene == "NpcViewTestBH", root.GetComponent<SkinnedMeshRenderer>() != null);
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void TheBodyTestSceneDressesALadyInTheLadyParts()
    {
        using (Game g = new Game("NpcViewTestBH"))
        {
            // Sex and combine are set on the added component before any frame runs.
            NpcViewTestBH lady = new GameObject("lady").AddComponent<NpcViewTestBH>();
            lady.Sex = ObnoVo.g_emNpcSex.Female;
            // not merged, each part draws with its own material
            lady.combine = false;
            g.Run("frames 60");
            // The root is the parent of a skinned renderer that has lady001_body(Clone) as a
            // child, which tells the lady apart from the scene's own body.
            Transform root = Object.FindObjectsOfType(typeof(SkinnedMeshRenderer)).Cast<SkinnedMeshRenderer>().Select(r => r.transform.parent).First(t => t != null && t.Find("lady001_body(Clone)") != null);
            Assert.NotNull(root.Find("lady001_1_clothes(Clone)"));
            Assert.NotNull(root.Find("lady_hair001(Clone)"));
            // With combine off, each of the three parts needs its own shared material; a missing
            // part makes Find return null and the lambda throw.
            Assert.All(new[] { "lady001_body(Clone)", "lady001_1_clothes(Clone)", "lady_hair001(Clone)" }, n => Assert.True(root.Find(n).GetComponent<SkinnedMeshRenderer>().sharedMaterial != null));
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void PathTest2FindsBothPathsRoundTheBlockedCells()
    {
        using (Game g = new Game("PathTest2"))
        {
            // Counts log lines holding the printed type name of a list of A* nodes; the scene must
            // print exactly two.
            Assert.Equal(2, g.Log.Split('\n').Count(l => l.Contains("List`1[AStarUtils+AStarNode]")));
        }
        // Then a direct check on a 5 by 5 grid: a zero-cost unit added to x = 2 for y 0 to 3
        // leaves only (2, 4) open in that column.
        AStarUtils astar = new AStarUtils(5, 5);
        AStarUnit wall = new AStarUnit();
        wall.SetCost(0);
        for (int y = 0; y < 4; y++)
            astar.GetNode(2, y).AddUnit(wall, true);
        var path = astar.FindPath(astar.GetNode(0, 0), astar.GetNode(4, 0));
        // 13 nodes is what one-cell straight steps give: 5 up column 0, 3 along row 4 and 5 down
        // column 4, with the goal last.
        Assert.Equal(13, path.Count);
        Assert.Contains(astar.GetNode(2, 4), path);
        Assert.Equal(astar.GetNode(4, 0), path[12]);
        // Closing the gap leaves no route, so FindPath with its third argument true must return
        // null.
        astar.GetNode(2, 4).AddUnit(wall, true);
        Assert.Null(astar.FindPath(astar.GetNode(0, 0), astar.GetNode(4, 0), true));
    }

    [Fact]
    public void XMLTestZipsAndUnzipsItsFile()
    {
        string cwd = Directory.GetCurrentDirectory();
        // The scene runs from a fresh temporary working directory holding its input under a
        // subfolder named d:; finally restores the old directory and deletes this one.
        string dir = Path.Combine(Path.GetTempPath(), "xmltest-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "d:"));
        File.WriteAllText(Path.Combine(dir, "d:", "a.txt"), "七 seven seven seven seven");
        try
        {
            Directory.SetCurrentDirectory(dir);
            using (Game g = new Game("XMLTest"))
            {
                Assert.Empty(Engine.Errors);
            }
            // aa2.txt must hold the original text again, while aa.txt must differ byte for byte
            // from a.txt.
            Assert.Equal("七 seven seven seven seven", File.ReadAllText(Path.Combine(dir, "d:", "aa2.txt")));
            Assert.NotEqual(File.ReadAllBytes(Path.Combine(dir, "d:", "a.txt")), File.ReadAllBytes(Path.Combine(dir, "d:", "aa.txt")));
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
            Directory.Delete(dir, true);
        }
    }

    [Theory]
    [InlineData("NpcViewTest", null)]
    [InlineData("PhyTest", "11")]
    [InlineData("StuffColorTest", "New")]
    [InlineData("TestLine", null)]
    [InlineData("WegameTest", null)]
    [InlineData("meshmake", null)]
    [InlineData("uiTest", null)]
    [InlineData("WeatherMgr", null)]
    public void TheDrawingTestScenesRunTheirFrames(string scene, string button)
    {
        using (Game g = new Game(scene))
        {
            g.Run("frames 3");
            if (button != null)
                g.Run("click " + button, "frames 3");
            Assert.Empty(Engine.Errors);
        }
    }

    [Fact]
    public void TheMapsViewComponentsHoldWhatTheGameSet()
    {
        using (Game g = Game.Enter())
        {
            int size = World.Instance.map.Size;
            // the ling layer covers the whole map, filled, and starts hidden
            CreativeSpore.SuperTilemapEditor.Tilemap ling = MapRender.Instance.LingShow.GetComponent<CreativeSpore.SuperTilemapEditor.Tilemap>();
            // The highest grid x is size - 1, so the layer spans cells 0 to size - 1, e.g. 0 to 99
            // on a 100-cell map.
            Assert.Equal(size - 1, ling.MaxGridX);
            Assert.False(ling.IsVisible);
            CreativeSpore.SuperTilemapEditor.Tilemap.TileData d;
            // Tile id 1 in the far corner cell is taken as the sign that the layer was filled up
            // to its end.
            Assert.True(ling.TryGetTileData(size - 1, size - 1, out d));
            Assert.Equal(1, d.TileId);
            // the terrain layer's control mask holds four mask pixels per cell
            TerrainBurshHelper terrain = MapRender.Instance.TerrainBursh;
            Assert.Equal(size - 1, terrain.GetComponent<CreativeSpore.SuperTilemapEditor.Tilemap>().MaxGridY);
            // Same reference: the material's _ControlMask must be the helper's mask object itself.
            Assert.Same(terrain.mask, terrain.GetComponent<CreativeSpore.SuperTilemapEditor.Tilemap>().Material.GetTexture("_ControlMask"));
            // Four pixels per cell across, so a 100-cell map gives a 400-pixel-wide mask.
            Assert.Equal(size * 4, terrain.mask.width);
            // the sun's light fades as the sunlight rises
            LightHepler sun = MapRender.Instance.SunLight.GetComponent<LightHepler>();
            float light = World.Instance.map.GetSunLight(World.Instance.Position2GridKey(sun.transform.position));
            Assert.True(light > 0);
            // Alpha must be Lerp(1, 0, light / 45) to 3 decimals: light 9 gives 0.8, and 45 or
            // more gives 0 because Lerp clamps.
            Assert.Equal(Mathf.Lerp(1, 0, light / 45), sun.Color.a, 3);
        }
    }

    [Fact]
    public void EachFrameRendersTheDisciplesViewsWhichTurnOnTheirFogUnits()
    {
        using (Game g = Game.Enter())
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            Assert.True(npc.view.fogunit.enabled);
            // the stuck check reads where he stood when last rendered
            g.Run("click Wnd_GameMain/speed3", "frames 60");
            // After speed3 and 60 frames, LastRenderKey must equal his current cell.
            Assert.Equal(npc.Key, npc.LastRenderKey);
        }
    }

    [Fact]
    public void TheMainWindowListsTheMessagesUntilTheCodeRemovesThem()
    {
        using (Game g = Game.Enter("key F1"))
        {
            Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[0];
            // A food need of 0 must put the hunger message on screen after a single frame.
            npc.Needs.GetNeed(g_emNeedType.Food).ChangeValue(0);
            g.Run("frames 1");
            Assert.Contains("\"" + npc.GetName() + "饿了\"", g.Run("screen"));
            // early summer warns of the heat; later in the summer the warning is taken back
            for (int i = 0; i < 100 && !g.Run("screen").Contains("\"盛夏将至，当心弟子中暑\""); i++)
                g.Run("click Wnd_GM/roots/跳过一天", "frames 2");
            // Each loop skips one day at a time, up to 100 times; if the cap is reached first,
            // these asserts fail.
            Assert.Contains("\"盛夏将至，当心弟子中暑\"", g.Run("screen"));
            for (int i = 0; i < 100 && g.Run("screen").Contains("盛夏将至"); i++)
                g.Run("click Wnd_GM/roots/跳过一天", "frames 2");
            Assert.DoesNotContain("盛夏将至", g.Run("screen"));
            Assert.Equal(g_emSeason.Summer, World.Instance.Weather.GetSeason());
            // The warning is gone while it is still summer, and the hunger message has stayed
            // through every skipped day.
            Assert.Contains("\"" + npc.GetName() + "饿了\"", g.Run("screen"));
        }
    }
}
