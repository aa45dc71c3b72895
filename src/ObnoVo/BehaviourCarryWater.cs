/*
 * Picks a water source for a CarryWater command and hands the command to JobCarryWater. WorkParam0
 * marks the source kind and WorkParam1 holds the source: 2 with a tank building, 1 with a terrain
 * key. A tank is preferred, and with neither source no job is made.
 */
namespace ObnoVo
{
    //挑水
    public class BehaviourCarryWater : BehaviourBase
    {
        public BehaviourCarryWater(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommand("CarryWater", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return null;
            }
            // Water comes from a water tank that holds some, else from open water.
            BuildingThing tank = npc.map.Things.FindBuilding(npc, 9999, null, 0, true, false, 0, 9999, (BuildingThing b) =>
            {
                int left;
                // Excluding cmd.OwnerThing keeps the building that asked for water from also
                // serving as its source.
                return b != cmd.OwnerThing && b.def.Name == "WaterTank" && b.CheckWorkSpace(true) > 0 && b.Bag.FindItem("Item_Water", 1, out left, true) != null;
            });
            if (tank != null)
            {
                cmd.WorkParam0 = 2;
                cmd.WorkParam1 = tank;
                return JobMgr.Instance.CreateJob("JobCarryWater", cmd);
            }
            // Open water is sought near the carrier first, then near the command's owner. Because
            // the returned key is not taken on trust, each try checks the terrain name.
            int key = npc.map.Terrain.RandomTerrain(npc.Key, "ShallowWater", true, 0, 60);
            if (npc.map.Terrain.GetTerrain(key).Name != "ShallowWater")
            {
                key = npc.map.Terrain.RandomTerrain(cmd.OwnerThing.Key, "ShallowWater", true, 0, 60);
                if (npc.map.Terrain.GetTerrain(key).Name != "ShallowWater")
                {
                    return null;
                }
            }
            cmd.WorkParam0 = 1;
            cmd.WorkParam1 = key;
            return JobMgr.Instance.CreateJob("JobCarryWater", cmd);
        }
    }
}
