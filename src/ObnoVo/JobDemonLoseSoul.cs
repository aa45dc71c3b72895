/*
 * Builds the lost-soul fit as a chain of short walks to random nearby cells, with a pause after
 * each walk.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 心魔·失魂: wanders about aimlessly.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobDemonLoseSoul : JobDemonBlank
    {
        public JobDemonLoseSoul() : base()
        {
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            int from = Worker.Key;
            // Step * 2 + 1 legs, so Step 2 gives 5 legs.
            for (int i = 0; i < Step * 2 + 1; i++)
            {
                int key = Worker.map.GetWalkableAround(Worker.map.Terrain.RandomTerrain(from, null, true, 3, 12), 3);
                if (key != 0)
                {
                    toils.Add(ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos, TFMgr.Get("游荡")));
                    // The next leg starts from this goal, so the walk drifts on instead of
                    // returning to the start. A failed leg keeps the previous starting cell.
                    from = key;
                }
                // The pause of 2 to 6 s is added even when no goal was found.
                toils.Add(new ToilIdle(World.RandomRange(2f, 6f), false, TFMgr.Get("失魂")));
            }
            return toils;
        }
    }
}
