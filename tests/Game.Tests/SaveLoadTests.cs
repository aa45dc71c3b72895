/*
 * Checks saving, loading, autosave and bug reports by driving a fresh Game through its menus with
 * scripted commands. Shown and State record what the screen and the world hold, so a loaded game
 * can be compared with the one that was saved. Each test writes real files in the folder
 * MainManager.SavePath points to, and a finally block deletes or restores them even when an assert
 * fails. NewGame is the shared way into a running world, and going back to the menu clears
 * World.Instance or MainManager.Instance, which several asserts check.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ObnoVo;
using Xunit;

public class SaveLoadTests
{
    static string SaveFile(string name)
    {
        return MainManager.SavePath(name);
    }

    static void Delete(params string[] names)
    {
        // File.Delete does not throw for a missing file, so cleanup can name saves that were never
        // written or were already deleted.
        foreach (string n in names)
            File.Delete(SaveFile(n));
    }

    static string NewGame(Game g)
    {
        // Steps from the main menu through npc generation into the game, then lets 60 frames
        // settle.
        return g.Run("click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/entergame", "click Wnd_Message/ok", "frames 60");
    }

    /// <summary>The date and hour, the disciples' heads and their work table as the screen shows them.</summary>
    static string Shown(Game g)
    {
        string s = g.Run("screen");
        // Captures the first three space-separated tokens after the opening quote of the time
        // field.
        string time = Regex.Match(s, "time \"(\\S+ \\S+ \\S+)").Groups[1].Value;
        // Captures the block of lines indented by four spaces right after the "  npcs" line.
        string heads = Regex.Match(s, "  npcs\n((?:    .*\n)*)").Groups[1].Value;
        string work = g.Run("click Wnd_GameMain/npcwork", "click Wnd_MiniHelp/ok", "screen");
        // Only the part from the work window onward is kept, so other windows do not affect the
        // comparison.
        work = work.Substring(work.IndexOf("Wnd_NpcWork"));
        // Closes the work window again, so calling Shown leaves the screen as it was.
        g.Run("click Wnd_NpcWork/frame/n5");
        return time + "\n" + heads + work;
    }

    /// <summary>The stock the warehouse counts, and each disciple's running job with its ID.</summary>
    static string State()
    {
        // Sorted by key so the text does not depend on dictionary order; only the first element of
        // each entry is used.
        string stock = string.Join(",", World.Instance.Warehouse.m_mapItemsAtGround.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value[0]));
        // The job ID is included, so a loaded game must restore the same job instances, not just
        // the same kinds; "-" marks an npc with no job.
        string jobs = string.Join(",", World.Instance.map.Things.GetPlayerActiveNpcs().Select(n => n.GetName() + ":" + (n.JobEngine.CurJob == null ? "-" : n.JobEngine.CurJob.ID + n.JobEngine.CurJob.jobdef.Name + n.JobEngine.CurJob.GetDesc())));
        return stock + "\n" + jobs;
    }

    [Fact]
    public void AGameSavedUnderATypedNameComesBackFromTheMenuAsItWas()
    {
        string name = "SaveLoadTests_Job";
        try
        {
            using (Game g = new Game())
            {
                NewGame(g);
                Map map = World.Instance.map;
                // Items dropped on random cells give the warehouse stock that the save must carry.
                map.DropItems("Item_Water", null, 5, map.RandomBronGrid());
                map.DropItems("Item_Cake", null, 3, map.RandomBronGrid());
                g.Run("frames 30");
                g.Run("click Wnd_GameMain/save");
                // Both records are taken before saving, so they describe exactly what the file
                // holds.
                string shown = Shown(g), state = State();
                g.Run("text Wnd_Save/input " + name, "click Wnd_Save/n3");
                Assert.True(File.Exists(SaveFile(name)));
                g.Run("click Wnd_Save/frame/n5", "frames 20", "click Wnd_GameMain/menu", "click Wnd_Message/ok");
                // Going back to the menu must tear the world down.
                Assert.Null(World.Instance);
                Assert.Contains("newgame", g.Run("screen"));
                // Pausing right after loading keeps the world from changing before it is compared.
                g.Run("click Wnd_MainMenu/loadgame", "click Wnd_MainMenu/saves/" + name, "click Wnd_GameMain/pause");
                Assert.True(GameMain.Instance.Ready);
                Assert.Equal(state, State());
                Assert.Equal(shown, Shown(g));
                // Only errors matching these load-path names fail the test; other logged errors
                // are allowed.
                Assert.DoesNotContain(UnityEngine.Engine.Errors, e => Regex.IsMatch(e, "AfterLoad|LoadSaveData|OnDeserialized|MainManager.Load"));
            }
        }
        finally
        {
            Delete(name);
        }
    }

    [Fact]
    public void TheSaveWindowRefusesBadNamesAsksBeforeOverwritingAndDeletesOnConfirmation()
    {
        string a = "SaveLoadTests_A", b = "SaveLoadTests_B", auto = "AutoSave_SaveLoadTests", broken = "SaveLoadTests_Broken";
        try
        {
            using (Game g = new Game())
            {
                NewGame(g);
                g.Run("click Wnd_GameMain/save", "text Wnd_Save/input", "click Wnd_Save/n3");
                Assert.Contains("msg \"请输入存档名\"", g.Run("screen"));
                // Illegal characters are appended to the name, yet the file exists under the plain
                // name, so they are stripped.
                g.Run("click Wnd_Message/ok", "text Wnd_Save/input " + a + "/:*?<>|,", "click Wnd_Save/n3");
                Assert.True(File.Exists(SaveFile(a)));
                g.Run("text Wnd_Save/input " + b, "click Wnd_Save/n3", "click Wnd_Save/frame/n5");
                // Back-dated timestamps make b newer than a, and the copy with the AutoSave prefix
                // is newer still.
                File.SetLastWriteTime(SaveFile(a), DateTime.Now.AddMinutes(-2));
                File.SetLastWriteTime(SaveFile(b), DateTime.Now.AddMinutes(-1));
                File.Copy(SaveFile(b), SaveFile(auto));

                // Newest first, autosaves hidden.
                string list = g.Run("click Wnd_GameMain/save", "screen");
                // b's entry must sit after the list header n2 and before a's entry.
                Assert.InRange(list.IndexOf("\"" + b + "\""), list.IndexOf("\n  n2\n"), list.IndexOf("\"" + a + "\""));
                Assert.DoesNotContain(auto, list);

                g.Run("text Wnd_Save/input " + a, "click Wnd_Save/n3");
                Assert.Contains("确定要覆盖存档" + a + "吗？", g.Run("screen"));
                g.Run("click Wnd_Message/cancel");
                // Cancel leaves the file as it was, still older than one minute.
                Assert.True(File.GetLastWriteTime(SaveFile(a)) < DateTime.Now.AddMinutes(-1));
                g.Run("click Wnd_Save/n3", "click Wnd_Message/ok");
                Assert.True(File.GetLastWriteTime(SaveFile(a)) > DateTime.Now.AddMinutes(-1));

                // The n113 button on b's row deletes that save, after a confirmation.
                g.Run("click Wnd_Save/n2/" + b + "/n113");
                Assert.Contains("确定要删除存档" + b + "吗？", g.Run("screen"));
                g.Run("click Wnd_Message/cancel");
                Assert.True(File.Exists(SaveFile(b)));
                g.Run("click Wnd_Save/n2/" + b + "/n113", "click Wnd_Message/ok");
                Assert.False(File.Exists(SaveFile(b)));
                Assert.DoesNotContain(b, g.Run("screen"));

                g.Run("click Wnd_Save/frame/n5", "click Wnd_GameMain/menu", "click Wnd_Message/ok");
                list = g.Run("click Wnd_MainMenu/loadgame", "screen");
                Assert.Contains("\"" + a + "\"", list);
                Assert.DoesNotContain(b, list);

                // A save that cannot be read says so and goes back to the menu.
                File.WriteAllText(SaveFile(broken), "{\"Version\":0.95,\"World\":");
                g.Run("click Wnd_MainMenu/back", "click Wnd_MainMenu/loadgame", "click Wnd_MainMenu/saves/" + broken, "frames 2");
                Assert.Contains("msg \"读取存档失败", g.Run("screen"));
                g.Run("click Wnd_Message/ok");
                Assert.Contains("newgame", g.Run("screen"));
                // A failed load leaves no MainManager running.
                Assert.Null(MainManager.Instance);
            }
        }
        finally
        {
            Delete(a, b, auto, broken);
        }
    }

    [Fact]
    public void EachNewDaySavesTheGameAsAutoSaveWhichTheMenuLoads()
    {
        using (Game g = new Game())
        {
            string path = SaveFile("AutoSave");
            // Any existing AutoSave is kept in memory and written back in the finally block.
            byte[] old = File.Exists(path) ? File.ReadAllBytes(path) : null;
            try
            {
                NewGame(g);
                DateTime start = DateTime.Now;
                g.Run("click Wnd_GameMain/speed3");
                // Up to 60 runs of 100 frames at speed3, until the first day has passed.
                for (int i = 0; i < 60 && World.Instance.DayCount == 1; i++)
                    g.Run("frames 100");
                // Allows one second for the file timestamp's precision against the start time.
                Assert.True(File.GetLastWriteTime(path) >= start.AddSeconds(-1));
                // Keeps only the first two time tokens, since the hour can differ after loading.
                string day = Regex.Match(g.Run("screen"), "time \"(\\S+ \\S+)").Groups[1].Value;
                g.Run("click Wnd_GameMain/menu", "click Wnd_Message/ok", "click Wnd_MainMenu/loadgame", "click Wnd_MainMenu/saves/AutoSave");
                Assert.Equal(2, World.Instance.DayCount);
                Assert.Contains("time \"" + day, g.Run("screen"));
            }
            finally
            {
                if (old != null)
                    File.WriteAllBytes(path, old);
                else
                    File.Delete(path);
            }
        }
    }

    [Fact]
    public void ABugReportIsWrittenWithASaveAndTheUpdateNoticeShowsOnce()
    {
        using (Game g = new Game())
        {
            string dir = GFileUtil.LocateFile("BugReport");
            // Files already in the folder are noted so the new report can be found with Except.
            string[] before = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
            string report = null;
            int gotIt = 0;
            try
            {
                gotIt = GlobleDataMgr.Instance.GetInt("UpdateGotIt");
                // Resets the stored flag so the update notice shows on the next return to the
                // menu.
                GlobleDataMgr.Instance.SetInt("UpdateGotIt", 0);
                NewGame(g);
                g.Run("click Wnd_GameMain/bug", "text Wnd_Bug/n98 卡住了", "text Wnd_Bug/n97 弟子不动", "text Wnd_Bug/nLIanxi qq", "click Wnd_Bug/n100", "click Wnd_Bug/n99");
                report = Directory.GetFiles(dir).Except(before).Single();
                // Each of the three fields is written on its own line, in order.
                Assert.Equal("卡住了\n弟子不动\nqq\n", File.ReadAllText(report));
                // A save named "BugReport " plus the report's file name is written with it.
                Assert.True(File.Exists(SaveFile("BugReport " + Path.GetFileNameWithoutExtension(report))));
                Assert.DoesNotContain("Wnd_Bug", g.Run("screen"));
                string s = g.Run("click Wnd_GameMain/bug", "screen");
                Assert.Contains("Wnd_Bug", s);
                // The window opens again empty, without the text just submitted.
                Assert.DoesNotContain("卡住了", s);

                // Back in the menu the notice of this version shows, is read while open, and does not come again.
                s = g.Run("click Wnd_Bug/frame/n5", "click Wnd_GameMain/menu", "click Wnd_Message/ok", "screen");
                // The notice text is Settings/Update.txt with newlines shown as \n, as the screen
                // dump escapes them.
                Assert.Contains("n175 \"" + File.ReadAllText(GFileUtil.LocateFile("Settings/Update.txt")).Replace("\n", "\\n") + "\"", s);
                g.Run("frames 1", "click Wnd_Update/frame/n5", "click Wnd_MainMenu/pic");
                Assert.Contains("Wnd_PicMsg", g.Run("screen"));
                g.Run("click Wnd_PicMsg");
                Assert.DoesNotContain("Wnd_PicMsg", g.Run("screen"));
                s = g.Run("click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/back", "screen");
                Assert.Contains("newgame", s);
                // A new game entered and then left must not bring the notice back.
                Assert.DoesNotContain("Wnd_Update", s);
            }
            finally
            {
                // Restores the flag the test overwrote, whatever the outcome.
                GlobleDataMgr.Instance.SetInt("UpdateGotIt", gotIt);
                if (report != null)
                {
                    Delete("BugReport " + Path.GetFileNameWithoutExtension(report));
                    File.Delete(report);
                    // The folder is removed only if it held no files before this test.
                    if (before.Length == 0)
                        Directory.Delete(dir);
                }
            }
        }
    }
}
