/*
 * Builds the claustrophobia fit as several rounds of running to open ground and catching breath.
 * It inherits the demon state and command finishing from JobDemonBlank.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 心魔·幽闭: runs far out into the open again and again.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobDemonClaustrophobia : JobDemonBlank
    {
        public JobDemonClaustrophobia() : base()
        {
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            // Step + 1 rounds, so Step 1 to 3 gives 2 to 4 runs.
            for (int i = 0; i < Step + 1; i++)
            {
                // The search starts from a random walkable cell in the living area. It then takes
                // a walkable cell within 10 that has no building on it.
                int key = Worker.map.GetWalkableAround(Worker.map.GetRandomWalkAbleKeyinLifeArea(), 10, false, 0, (int k) =>
                {
                    return Worker.map.Things.GetThingAtGrid(k, g_emThingType.Building) == null;
                });
                // Key 0 means nothing was found. The round then has only the 3 s pause.
                if (key != 0)
                {
                    toils.Add(ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos, TFMgr.Get("惊慌")));
                }
                toils.Add(new ToilIdle(3f, false, TFMgr.Get("喘息")));
            }
            return toils;
        }
    }
}
