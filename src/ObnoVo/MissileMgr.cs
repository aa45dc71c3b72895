/*
 * Holds spell missiles in flight: AddMissile starts one at the caster's view position, and Step,
 * given the frame time, moves each toward its target's current position and applies skill damage
 * through FightMgr on arrival. Missiles whose time runs out, or whose target or caster becomes
 * invalid, are dropped without damage.
 */
using System.Collections;
using System.Collections.Generic;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 飞行中的法术弹：按速度飞向目标，到达时结算伤害；最长存在FightDefine.MISSILE_KEEPTIME秒
    /// 存档时不保存，读档后没有飞行中的弹
    /// </summary>
    public class MissileMgr
    {
        private class Missile
        {
            public FightSkillDef Def;
            public Npc From;
            public FightBody Target;
            public Vector3 Pos;
            public float KeepTime;
        }

        private List<Missile> m_lisMissiles = new List<Missile>();

        public void Init()
        {
            m_lisMissiles.Clear();
        }

        public void AddMissile(FightSkillDef def, Npc from, FightBody target)
        {
            m_lisMissiles.Add(new Missile() { Def = def, From = from, Target = target, Pos = from.ViewPos });
        }

        public void Step(float dt)
        {
            // Iterating backwards lets RemoveAt drop the current missile without skipping the next
            // one.
            for (int i = m_lisMissiles.Count - 1; i >= 0; i--)
            {
                Missile m = m_lisMissiles[i];
                m.KeepTime += dt;
                if (m.KeepTime > FightDefine.MISSILE_KEEPTIME || m.Target == null || !m.Target.FB_IsVaild(null) || m.From == null || !m.From.IsValid)
                {
                    m_lisMissiles.RemoveAt(i);
                    continue;
                }
                Vector3 to = m.Target.FB_TargetPos;
                // The target position is read again every step, so the missile follows a moving
                // target, covering at most MissileSpeed times dt per step.
                m.Pos = Vector3.MoveTowards(m.Pos, to, m.Def.MissileSpeed * dt);
                // Arrival means within 0.5 units (squared 0.25); the missile is removed before
                // damage is applied.
                if ((m.Pos - to).sqrMagnitude <= 0.25f)
                {
                    m_lisMissiles.RemoveAt(i);
                    FightMgr.Instance.SkillDamageApply(m.Target, m.From, m.Def);
                }
            }
        }

        public void Save(SL_GAME data)
        {
        }

        public IEnumerator Load(SL_GAME data)
        {
            yield break;
        }

        public void AfterLoad(SL_GAME data)
        {
        }

        public void Destroy()
        {
            m_lisMissiles.Clear();
        }
    }
}
