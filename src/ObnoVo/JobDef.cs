/*
 * A job definition from XML: Name as an attribute, DriverClass and DisplayName as elements, and
 * Damages as li items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    public class JobDef
    {
        [XmlAttribute()]
        public string Name;
        public string DriverClass;
        public string DisplayName;
        [XmlArrayItem("li")]
        public List<string> Damages;
    }
}
