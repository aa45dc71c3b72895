/*
 * Holds XML-serializable definitions for school event drivers. Each EventDriverDef names a driver,
 * lists the event types it can fire with their weight, unlock level and timing, and carries
 * numeric modifiers such as gold, growth, work and practice boosts. Its float fields default to
 * float.MinValue when absent from the XML, which sets an unset field apart from an explicit 0. The
 * static _Base instance supplies concrete values: 2 seconds per event and zero for the rest.
 * EventDriverDefs is the root element, listing drivers as Driver items inside a List element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo
{
    //事件驱动类型数据
    public class EventDriverTypeData
    {
        [XmlAttribute]
        public string Name;             //类型名
        [XmlAttribute]
        public float Weight = 0;              //权重

        public int UnLockLevel = 0;           // 宗门等级限制

        public float ProtectTime;           //保护时间
        public float IntervalMin;           //触发间隔（最小）
        /// <summary>
        /// IntervalMax defaults to float.MaxValue when omitted, while IntervalMin and ProtectTime
        /// default to 0.
        /// </summary>
        public float IntervalMax = float.MaxValue;           //触发间隔（最大）
    }

    //事件驱动
    public class EventDriverDef
    {
        /// <summary>
        /// Unlike a def read from XML, _Base has every modifier set to a real value and _Init set
        /// to true.
        /// </summary>
        static public EventDriverDef _Base = new EventDriverDef()
        {
            _Init = true,
            AverageTimePerEvent = 2f,
            BlankWeight = 0,         // 随机空权重
            DoubleRate = 0f,         // 双生率
            TripleRate = 0,         // 三生率            
            ThunderAddion = 0f,      // 雷管增幅

            GoldAddtion = 0,          // 金钱增幅
            TreeExpAddtion = 0,       // 果实修炼增幅
            GrowAddp = 0,             // 成长速率增幅(Grow Add)
            DropAddp = 0,             // 凋谢增量(Drop Add)
            BaseMood = 0,             // 基础心情值            
            WorkAddp = 0,             // 劳作增幅(Work Add)
            PracticeAddp = 0,         // 练功增幅（Practice Add)
            MapExploringAddp = 0,     // 地图探索增幅
        };

        [XmlIgnore]
        public bool _Init;

        [XmlAttribute]
        public string Parent;     //父Def名称
        [XmlAttribute]
        public string Name;
        public string DisplayName;
        public string MindStateMoods;
        [XmlArrayItem("Type")]
        public List<EventDriverTypeData> Types;

        /// <summary>
        /// float.MinValue here means the XML gave no value; _Base uses 2 seconds.
        /// </summary>
        public float AverageTimePerEvent = float.MinValue; //每个事件平均秒
        public float BlankWeight = float.MinValue;         // 随机空权重
        public float ThunderAddion = float.MinValue;      // 雷管增幅
        public float DoubleRate = float.MinValue;         // 双生率
        public float TripleRate = float.MinValue;         // 三生率

        public float GoldAddtion = float.MinValue;          // 金钱增幅
        public float TreeExpAddtion = float.MinValue;       // 果实修炼增幅
        public float GrowAddp = float.MinValue;             // 成长速率增幅(Grow Add)
        public float DropAddp = float.MinValue;             // 凋谢增量(Drop Add)
        public float BaseMood = float.MinValue;             // 基础心情值
        public float WorkAddp = float.MinValue;             // 劳作增幅(Work Add)
        public float PracticeAddp = float.MinValue;         // 练功增幅（Practice Add)
        public float MapExploringAddp = float.MinValue;     // 地图探索增幅
    }

    //宗门事件驱动力列表
    [XmlRoot("EventDrivers")]
    public class EventDriverDefs
    {
        [XmlArray("List")][XmlArrayItem("Driver")]
        public List<EventDriverDef> Drivers = new List<EventDriverDef>();
    }
}
