/*
 * Stores per-NPC numeric properties, each as a base value plus flat and percent bonuses or an
 * absolute overwrite, and caches the combined result. The setters recompute that cache.
 * GetValue(type) reads the cache and then applies rules that link properties: primary stats clamp
 * to 0..10, pain drops to zero for puppets and zombies, and ratio stats clamp to 0..1 after the
 * pain and consciousness adjustments. Init must supply the Npc, because it is not serialized and
 * those rules read it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class NpcBaseProperty
    {
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class NpcBasePropertyData
        {
            [JsonProperty]
            public float basevalue; // 原始

            [JsonProperty]
            public float addv;      //附加数值

            [JsonProperty]
            public float addp;      //附加比值

            [JsonProperty]
            public float? overwrite;                //绝对覆盖

            [JsonProperty]
            public float? value;


            /// <summary>
            /// With no base argument and make false, the cached value is returned. Otherwise an
            /// overwrite wins; if there is none, the result is base*(1+addp)+addv. For example,
            /// base 4, addp 0.5 and addv 1 give 7.
            /// </summary>
            public float GetValue(float? bvalue = default, bool make = false)
            {
                if (bvalue == null && value.HasValue&&!make) return value.Value;
                if (overwrite != null) return overwrite.Value;
                bvalue = bvalue ?? basevalue;
                return bvalue.Value * (1 + addp) + addv;
            }
        }

        [JsonProperty]
        private Dictionary<int, NpcBasePropertyData> m_mapData = new Dictionary<int, NpcBasePropertyData>();



        public Npc me { get; private set; }

        public void Init(Npc npc)
        {
            me = npc;
        }

        //设置基础数值
        public void SetBaseValue(g_emNpcBasePropertyType t, float v)
        {
            NpcBasePropertyData data;
            if (!m_mapData.TryGetValue((int)t, out data))
            {
                data = new NpcBasePropertyData();
                m_mapData[(int)t] = data;
            }
            data.basevalue = v;
            // make:true bypasses the old cache, so the new base value is used.
            data.value = data.GetValue(make:true);
        }
        //添加加成
        public void AddAddion(g_emNpcBasePropertyType t, float addv = 0, float addp = 0)
        {
            NpcBasePropertyData data;
            if (!m_mapData.TryGetValue((int)t, out data))
            {
                data = new NpcBasePropertyData();
                m_mapData[(int)t] = data;
            }
            data.addv += addv;
            data.addp += addp;

            data.value = data.GetValue(make: true);
            // Unlike the other setters, this one raises NpcPropertyChange with the type's name.
            EventMgr.Instance.EventTrigger(g_emEvent.NpcPropertyChange, me, t.ToString());
        }
        
        //基础值设置覆盖
        public void OverWrite(g_emNpcBasePropertyType t, float v)
        {
            NpcBasePropertyData data;
            if (!m_mapData.TryGetValue((int)t, out data))
            {
                data = new NpcBasePropertyData();
                m_mapData[(int)t] = data;
            }
            data.overwrite = v;
            data.value =data.GetValue(make: true);
        }

        //清除覆盖
        public void CleanOverwrite(g_emNpcBasePropertyType t)
        {
            NpcBasePropertyData data;
            if (!m_mapData.TryGetValue((int)t, out data)) return;
            data.overwrite = null;
            data.value =data.GetValue(make: true);
        }


        //计算出值
        public float GetValue(g_emNpcBasePropertyType t, float? basevalue = default)
        {
            NpcBasePropertyData data;
            // A type that was never set yields 0, with none of the adjustments below.
            if (!m_mapData.TryGetValue((int)t, out data)) return 0;


            var ret = data.GetValue(basevalue);

            // Enum values below 5 are treated as primary stats on a 0..10 scale.
            if ((int)t < 5)
            {
                //基础属性的处理
                if (t == g_emNpcBasePropertyType.Charisma)
                {
                    //脸部的伤势会影响魅力
                    NpcBodyData.NpcBodyPart part=me.PropertyMgr.BodyData.GetPart("Face");
                    // A face integrity of 0.6 scales charisma by 1-0.4*0.5=0.8, and a fully broken
                    // face halves it.
                    if (part != null)
                    {
                        //减的比（0完好，1残废）*0.5
                        ret *= 1 - (1 - part.Integrity) * 0.5f;
                        
                    }
                }
                return Mathf.Clamp(ret, 0, 10);
            }
            else if (t == g_emNpcBasePropertyType.Pain)//特殊处理
            {
                // Pain is never clamped.
                if (me.IsPuppet || me.IsZombie) return 0;   //傀儡和僵尸无痛感
                return ret;
            }
 
            //比值属性的处理
            if (t == g_emNpcBasePropertyType.Consciousness)
            {
                //疼痛会影响意识
                float z = GetValue(g_emNpcBasePropertyType.Pain) / me.GetProperty("PainTolerance");
                // Pain 5 over tolerance 10 gives z 0.5, which lowers consciousness by 0.3. A ratio
                // up to 0.2 has no effect.
                if(z>0.2f)
                {
                    ret -= (z - 0.2f);
                }
            }
            else if(t == g_emNpcBasePropertyType.Movement||t==g_emNpcBasePropertyType.Operation||t==g_emNpcBasePropertyType.Feeling)
            {
                //移动，操作受意识影响
                float c = GetValue(g_emNpcBasePropertyType.Consciousness);
                // Movement, Operation and Feeling recurse into Consciousness, which itself reads
                // Pain, so each is scaled by the already clamped 0..1 consciousness.
                ret *= c;

            }
            return Mathf.Clamp(ret, 0, 1);
             
        }








    }

}
