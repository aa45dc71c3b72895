/*
 * XML root whose List element holds Feature children, each read into Defs as an NpcFeatureDef.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("NpcFeatureDefs")]
    public class NpcFeatureDefs
    {
        [XmlArray("List"), XmlArrayItem("Feature")] public List<NpcFeatureDef> Defs = new List<NpcFeatureDef>();
    }
}
