/*
 * What a treasure needs from its target: ids, type, aim point and height, a settable lock count, a
 * validity check, and a hit callback.
 */
using ObnoVo.Fight;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 法宝可攻击的目标：人物的战斗体或另一件法宝
    /// </summary>
    public interface IFaBaoTarget
    {
        int FB_ID { get; }
        int FB_Key { get; }
        g_emFaBaoTargetType FB_Type { get; }
        Vector3 FB_TargetPos { get; }
        float FB_TargetHeight { get; }
        int FB_LockCount { get; set; }
        bool FB_IsVaild(Npc from, bool checkmod = true);
        bool FB_BeHit(FabaoBase fabao);
    }
}
