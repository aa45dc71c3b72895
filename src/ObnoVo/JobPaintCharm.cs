/*
 * Paints a charm. The worker locks the source item, walks to it, locks it again, picks it up and
 * destroys it, and then idles 10 seconds drawing. When drawing begins, the worker loses 200 ling
 * and a "PaintCharm" story fires. On leaving, a finished job (Did) hands out the charm item with
 * rewards, and an unfinished one destroys the charm item. Either way the command is finished and
 * anything still held is removed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobPaintCharm : JobBase
    {
        public JobPaintCharm() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        
        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Releases the command's own locks on the source item so the job's ToilLockThing steps
            // can lock it.
            var t = ThingMgr.Instance.FindThingByID((CMD as CommandPaintCharm).ItemId) as ItemThing;
            if (t != null)
                t.Lock.UnLockAllByOwner(CMD);
        }

        protected override List<ToilBase> GetToilList()
        {
            var item = ThingMgr.Instance.FindThingByID((CMD as CommandPaintCharm).ItemId) as ItemThing;
            List<ToilBase> toilList = new List<ToilBase>();
            
            toilList.Add(new ToilLockThing(item, 1));
            toilList.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch));
            // The second lock, with the extra true argument, is made after arriving and before
            // pickup.
            toilList.Add(new ToilLockThing(item, 1, true));
            toilList.Add(new ToilPickUp(item, 1, 0, false, false).SetFlag("Pick"));
            toilList.Add(new ToilIdle(10f, false, TFMgr.Get("绘制"), "shuhua1").SetFlag("Doing"));
            
            return toilList;
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // After a successful pickup, the source item is taken from the worker's hands and
            // removed from the world, which consumes it.
            if (toil.Flag == "Pick" && state == g_emJobToilState.Succeeded)
            {
                var item = Worker.PutDownItem();
                ThingMgr.Instance.RemoveThing(item);
            }
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            if (toil.Flag  == "Doing")
            {
                // The 200 ling cost is charged when the "Doing" toil begins, not when it ends, so
                // an interrupted drawing has already paid.
                Worker.AddLing(-200);
                var item = ThingMgr.Instance.FindThingByID((CMD as CommandPaintCharm).CharmItemId) as ItemThing;
                NpcMgr.Instance.TriggerNpcStory("PaintCharm", Worker, null, item.GetName());
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            var item = ThingMgr.Instance.FindThingByID((CMD as CommandPaintCharm).CharmItemId) as ItemThing;
            if (Did)
            {
                item.NeedClick = (true);
                // Achievement 2002 unlocks only for a charm with a quality above 0.95.
                if (item.GetQuality() > 0.95f)
                    GameWatch.Instance.Achievement.UnLockAchievement(2002);

                // The finished charm is dropped from the worker's bag and flagged NeedClick.
                Worker.Bag.DropItem(item, 0);
                
                // Tree experience is the item's Rate times 50, so a Rate of 2 gives 100.
                Worker.PropertyMgr.Practice.AddTreeExp(item.Rate * 50);
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Fu);
                GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Fu_Count);
                NpcMgr.Instance.TriggerNpcStory("PaintCharmSucceed", Worker, null, item.GetName());
            }
            else
            {
                // On failure, the charm is dropped from the worker's bag first if any bag holds it
                // (InWhoseBag above 0), then removed from the world.
                if (item.InWhoseBag > 0)
                    Worker.Bag.DropItem(item, 0);
                ThingMgr.Instance.RemoveThing(item);
            }

            if (CMD != null)
                CMD.FinishCommand();
            // Whatever the worker still holds is destroyed, not dropped.
            var pt = Worker.PutDownItem();
            if (pt != null)
                ThingMgr.Instance.RemoveThing(pt);
        }
    }
}
