using System.Linq;
using ObnoVo;
using UnityEngine;
using Xunit;

/// <summary>Relations between the people (talks, favour) and the sect's own chores (auto-cooking).</summary>
public class RelationsTests
{
    static void Play(System.Action<Game> body)
    {
        using (Game g = new Game())
        {
            try
            {
                g.Run("frames 2", "click Wnd_MainMenu/newgame", "frames 30", "click Wnd_NpcGentrate/entergame", "frames 3", "click Wnd_Message/ok", "frames 5");
                body(g);
            }
            finally
            {
                GameWatch.Instance.Back2Menu();
            }
        }
    }

    static Npc MakeDisciple(int i = 0)
    {
        Npc npc = World.Instance.map.Things.GetPlayerActiveNpcs()[i];
        npc.PropertyMgr.Practice.PreGongName = "Gong_Base";
        npc.PropertyMgr.Practice.Up2Disciple();
        return npc;
    }

    static void CreateSect(Game g)
    {
        g.Run("click Wnd_GameMain/school", "click Wnd_School/create", "text Wnd_Message/input 青云", "text Wnd_Message/input2 派", "click Wnd_Message/ok", "frames 2");
    }

    [Fact]
    public void TwoIdleMenWhoMeetTalkTogetherAndTheirFavourChanges()
    {
        Play(g =>
        {
            var ns = World.Instance.map.Things.GetPlayerActiveNpcs();
            Npc a = ns[0], b = ns[1];
            bool talked = false;
            for (int i = 0; i < 30 && (!talked || a.PropertyMgr.RelationData.GetRelationData(b) == null); i++)
            {
                a.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFree"));
                b.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFree"));
                World.Instance.TolSecond += 200;
                a.PropertyMgr.RelationData.InteractiveToNpc(b, 3);
                if (a.JobEngine.CurJob is JobTalk && b.JobEngine.CurJob is JobTalk)
                    talked = true;
                g.Run("frames 5");
            }
            Assert.True(talked);
            NpcRelation.NpcRelationData data = a.PropertyMgr.RelationData.GetRelationData(b);
            Assert.NotEmpty(data.FavourLables.SelectMany(l => l.Value));
            g.Run("frames 60");
            Assert.NotEqual(0f, data.Value + data.CurValue);
            Assert.Empty(Engine.Errors);
        });
    }

    [Fact]
    public void AutoCookingQueuesMealsAtTheKitchenFourHoursBeforeTheFirstMeal()
    {
        Play(g =>
        {
            Npc npc = MakeDisciple();
            CreateSect(g);
            g.Run("screen");
            g.Run("click Wnd_School/n32", "click Wnd_School/frame/n5");
            Assert.True(SchoolMgr.Instance.AutoCook);
            BuildingThing kitchen = ThingMgr.Instance.AddBuildingThing(npc.Key + 4, "Kitchen", npc.map, null, g_emThingDir.Down, ObnoVo.Fight.g_emFightCamp.Player, null, false);
            kitchen.BuildFinish(false);
            for (int h = 0; h < 24; h++)
                if (SchoolMgr.Instance.TimePlanning[h] == g_emTimePlanning.Eat)
                    SchoolMgr.Instance.TimePlanning[h] = g_emTimePlanning.None;
            SchoolMgr.Instance.TimePlanning[12] = g_emTimePlanning.Eat;
            float day = World.Instance.TolSecond - World.Instance.TolSecond % World.DaySecond + World.DaySecond;
            World.Instance.TolSecond = day + World.DaySecond * 7.9f / 24f;
            g.Run("frames 20");
            Assert.Empty(kitchen.ProduceMachine.m_lisProduceList);
            World.Instance.TolSecond = day + World.DaySecond * 8.01f / 24f;
            g.Run("frames 20");
            int need = Mathf.CeilToInt(World.Instance.map.Things.GetPlayerActiveNpcs().Count * 3 / 4f);
            Assert.Equal(need, kitchen.ProduceMachine.m_lisProduceList.Count(d => d.thingDef.Name == "Item_HomeFood"));
        });
    }
}
