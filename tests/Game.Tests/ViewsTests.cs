using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Xunit;

public class ViewsTests
{
    [Fact]
    public void ADisciplesViewFollowsHimAndTheCameraFollowsTheSelectedOne()
    {
        using (Game g = new Game())
        {
            g.Run("click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/entergame", "click Wnd_Message/ok", "frames 10");
            List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc npc = npcs[0];
            g.Run("click Wnd_GameMain/npcs/" + npc.GetName(), "click Wnd_GameMain/ThingInfo/n24", "click Wnd_GameMain/speed3");
            Vector3 start = npc.Pos;
            string log = "";
            for (int i = 0; i < 40; i++)
            {
                g.Run("frames 30");
                foreach (Npc n in npcs) log += n.Pos + " " + n.view.transform.position + (n.JobEngine.CurJob == null ? "-" : n.JobEngine.CurJob.GetType().Name) + " | "; log += World.Instance.TolSecond + " " + (npc.JobEngine.CurJob == null ? "-" : npc.JobEngine.CurJob.GetType().Name) + " " + npc.Pos + " " + npc.view.transform.position + " " + MapCamera.Instance.transform.position + "\n";
            }
            Assert.True(false, log + Engine.Errors.Count + "\n" + string.Join("\n", Engine.Errors));
        }
    }
}
