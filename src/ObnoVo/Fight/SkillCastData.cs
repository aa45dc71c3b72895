/*
 * Describes a skill cast's target and serializes to JSON through opt-in fields: the skill name, a
 * grid key and a target thing's ID. The Thing object is cached but not serialized. After loading,
 * it is looked up by ID on first access. Key and Pos prefer the thing's position over TargetKey.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace ObnoVo.Fight
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SkillCastData
    {
        [JsonProperty]
        public String Skill;

        [JsonProperty]
        public int TargetKey;

        [JsonProperty]
        public int ThingID;

        private Thing _Thing = null;

        public SkillCastData()
        {
        }

        public Thing Thing
        {
            get
            {
                // ThingID 0 means no thing. A failed lookup leaves the cache null, so the next get
                // tries again.
                if(_Thing == null && ThingID > 0)
                {
                    _Thing = ThingMgr.Instance.FindThingByID(ThingID);
                }
                return _Thing;
            }
            set
            {
                if (value == null)
                {
                    _Thing = null;
                    ThingID = 0;
                    return;
                }
                _Thing = value;
                ThingID = value.ID;
            }
        }

        public int Key
        {
            get
            {
                if (this.Thing != null)
                {
                    return this.Thing.Key;
                }
                return TargetKey;
            }
        }

        public Vector3 Pos
        {
            get
            {
                if (this.Thing != null)
                {
                    return this.Thing.ViewPos;
                }
                return GridMgr.Inst.Grid2Postion(TargetKey);
            }
        }

    }
}
