/*
 * Adds at most one temperature mood to an npc per Interval of accumulated time. It compares the
 * map temperature at the npc's Key with its tolerance and comfort properties.
 */
namespace ObnoVo
{
    /// <summary>
    /// 人物对环境的感受：每隔一段时间按所处温度给出冷、热的心情，超出耐受范围时更重
    /// </summary>
    public class NpcFeeling
    {
        private const float Interval = 10f;

        private Npc me;
        private float t;

        public NpcFeeling(Npc npc)
        {
            me = npc;
        }

        public void Step(float dt)
        {
            t += dt;
            if (t < Interval)
                return;
            // The timer is reset to zero, dropping any overshoot, before the early-return checks,
            // so a skipped npc waits a full Interval again.
            t = 0;
            if (!me.AtG || me.IsDeath || me.map == null || me.Race.RaceType != g_emNpcRaceType.Wisdom)
                return;
            float temperature = me.map.GetTemperature(me.Key);
            // Tolerance limits are tested first, so a temperature past them gives only Freezing or
            // Scorching, never Cold or Hot as well.
            if (temperature < me.GetProperty("ToleranceTMin"))
            {
                me.AddMood("FeelFreezing", string.Empty);
            }
            else if (temperature > me.GetProperty("ToleranceTMax"))
            {
                me.AddMood("FeelScorching", string.Empty);
            }
            else if (temperature < me.GetProperty("ComfyTMin"))
            {
                me.AddMood("FeelCold", string.Empty);
            }
            else if (temperature > me.GetProperty("ComfyTMax"))
            {
                me.AddMood("FeelHot", string.Empty);
            }
        }
    }
}
