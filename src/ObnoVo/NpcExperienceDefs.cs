/*
 * XML root whose List element holds one Experience child per NpcExperienceDef, read into Defs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("NpcExperienceDefs")]
    public class NpcExperienceDefs
    {
        [XmlArray("List"), XmlArrayItem("Experience")] public List<NpcExperienceDef> Defs = new List<NpcExperienceDef>();
    }
}
