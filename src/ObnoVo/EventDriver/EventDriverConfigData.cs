/*
 * Holds XML-serializable event definitions. Each EventDef carries names, a class name and a string
 * and an int parameter, and EventDefs is the root element listing them as Event items inside a
 * List element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo.EventDriver
{
    //事件
    public class EventDef
    {
        /// <summary>
        /// _Base has _Init set and ParamInt 0, whereas a def read from XML without ParamInt keeps
        /// int.MinValue.
        /// </summary>
        static public EventDef _Base = new EventDef() { _Init = true, ParamInt=0 };
        [XmlIgnore]
        public bool _Init;

        [XmlAttribute]
        public string Parent;     //父Def名称

        [XmlAttribute]
        public string Name;

        public string DisplayName;      //名称
        public string Desc;             //描述
        public string ClassName;        //类名
        public string ParamStr;          //参数
        /// <summary>
        /// int.MinValue is what a def gets when its XML omits ParamInt.
        /// </summary>
        public int ParamInt = int.MinValue;          //参数
    }

    //应用事件列表
    [XmlRoot("Events")]
    public class EventDefs
    {
        [XmlArray("List")][XmlArrayItem("Event")]
        public List<EventDef> Drivers = new List<EventDef>();
    }
}
