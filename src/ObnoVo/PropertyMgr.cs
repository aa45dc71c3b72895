/*
 * Picks one fabao property name from a fixed list of eight. A nonzero seed goes through a fresh
 * System.Random, so the pick repeats for that seed; seed 0 uses World.RandomRange instead.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 法宝附加属性的随机：从可附加的人物属性里抽一条
    /// </summary>
    public class PropertyMgr
    {
        private static PropertyMgr s_Instance;

        public static PropertyMgr Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new PropertyMgr();
                return s_Instance;
            }
        }

        /// <summary>
        /// Seeded picks depend on this order: reordering or adding names changes what an existing
        /// seed yields.
        /// </summary>
        private List<string> m_lisFabaoProperties = new List<string>()
        {
            "NpcFight_FabaoPowerAddP",
            "NpcFight_FabaoLingRecoverAddP",
            "NpcFight_FabaoCoolDownAddP",
            "NpcFight_FabaoFlySpeedAddP",
            "NpcFight_FabaoTurnSpeedAddP",
            "NpcFight_FabaoMaxLingAddP",
            "NpcFight_SpellPowerAddP",
            "NpcFight_ShieldConversionRateAddP",
        };

        /// <summary>
        /// seed不为0时同一seed总是得到同一条
        /// </summary>
        public string RandomProperty(int seed)
        {
            if (seed != 0)
            {
                System.Random r = new System.Random(seed);
                // Next(Count) returns 0..Count-1, so any of the eight entries can be picked.
                return m_lisFabaoProperties[r.Next(m_lisFabaoProperties.Count)];
            }
            return m_lisFabaoProperties[World.RandomRange(0, m_lisFabaoProperties.Count)];
        }
    }
}
