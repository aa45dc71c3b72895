using System.IO;
using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;

public class SaveLoadTests
{
    static string Jobs()
    {
        return string.Join(" ", World.Instance.map.Things.GetPlayerActiveNpcs().Select(n => n.ID + ":" + (n.JobEngine.CurJob == null ? "-" : n.JobEngine.CurJob.ID + n.JobEngine.CurJob.GetType().Name + n.JobEngine.CurJob.State)));
    }

    [Fact]
    public void Debug()
    {
        using (Game g = new Game())
        {
            g.Run("click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/entergame", "click Wnd_Message/ok", "frames 100");
            g.Run("click Wnd_GameMain/pause");
            string s = Jobs();
            MainManager.Instance.DoSave("dbg1");
            g.Run("click Wnd_GameMain/menu", "click Wnd_Message/ok", "click Wnd_MainMenu/loadgame", "click Wnd_MainMenu/saves/dbg1");
            int n = 0;
            while ((GameMain.Instance == null || !GameMain.Instance.Ready) && n++ < 100)
            {
                Engine.Frame();
                if (World.Instance != null) s += "\n" + n + " " + Jobs();
            }
            s += "\n" + Jobs();
            MainManager.Instance.DoSave("dbg2");
            string log = g.Log;
            File.WriteAllText("/tmp/saves/log.txt", s + "\n" + log + "\nERRORS\n" + string.Join("\n", Engine.Errors));
        }
    }
}
