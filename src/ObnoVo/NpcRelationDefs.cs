/*
 * XML root wrapper: the Relation items of the List element fill Defs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("NpcRelationDefs")]
    public class NpcRelationDefs
    {
        [XmlArray("List"), XmlArrayItem("Relation")] public List<NpcRelationDef> Defs = new List<NpcRelationDef>();
    }
}
