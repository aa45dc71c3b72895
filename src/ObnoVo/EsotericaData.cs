/*
 * A saved esoterica instance, with the listed fields written to JSON under opt-in serialization.
 * Desc is not saved; each read fetches it from the template that TID names through EsotericaMgr.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 一本秘籍的实例；TID指向模板或系统秘籍，NpcExp记录各人参悟进度
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EsotericaData
    {
        [JsonProperty] public string Name;
        [JsonProperty] public string TID;
        [JsonProperty] public string DisplayName;
        [JsonProperty] public g_emElementKind Element;
        [JsonProperty] public g_emGongStageLevel GLevel;
        [JsonProperty] public int Difficulty;
        [JsonProperty] public int LvL;
        [JsonProperty] public float Value;
        [JsonProperty] public string SValue;
        [JsonProperty] public float Exp;
        [JsonProperty] public bool Learned;
        [JsonProperty] public bool IsSys;
        /// <summary>
        /// Keyed by int, one entry per learner; it starts as an empty dictionary, so adding needs
        /// no null check.
        /// </summary>
        [JsonProperty] public Dictionary<int, float> NpcExp = new Dictionary<int, float>();

        public string Desc
        {
            get
            {
                var def = EsotericaMgr.Instance.GetEsotericaTemplate(TID);
                // An unknown TID gives an empty description, not null.
                return def == null ? string.Empty : def.Desc;
            }
        }
    }
}
