/*
 * XML root that reads each Damage child of the List element into Defs as an NpcDamageDef.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("NpcDamageDefs")]
    public class NpcDamageDefs
    {
        [XmlArray("List"), XmlArrayItem("Damage")] public List<NpcDamageDef> Defs = new List<NpcDamageDef>();
    }
}
