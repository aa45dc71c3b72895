/*
 * Moves the npc toward the centre of one grid cell at 5 units per second and finishes once it is
 * within one step's travel.
 */
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo {
    ///<summary>
    ///移动
    ///</summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ToilMoveTo : ToilBase
    {
        /// <summary>
        /// Grid key of the target cell; world.Key2Position turns it into a position.
        /// </summary>
        [JsonProperty]
        int nextgrid;

        public ToilMoveTo()
        {

        }

        public ToilMoveTo(int key)
        {
            nextgrid = key;
        }

        //进入
        protected override void OnEnterToil(KStateQUnit unit)
        {
            // Asserts that the npc is not inside a building when the move starts.
            GException.G_Assert(GetActor().InBuilding == null);
        }

        //刷新
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            Npc npc = GetActor();
            Vector3 nextPos = npc.world.Key2Position(nextgrid);
            npc.SetPostion(Vector3.MoveTowards(npc.Pos, nextPos, 5 * dt));

            // Finishes when the distance left is under the travel of one step, e.g. 0.5 with a dt
            // of 0.1. The npc may stop short of the exact centre.
            if (Vector3.Distance(npc.Pos, nextPos) < 5 * dt)
            {
                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        //离开
        protected override void OnLeaveToil(KStateQUnit unit)
        {
        }
    }
}
