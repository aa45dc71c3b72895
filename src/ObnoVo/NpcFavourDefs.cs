/*
 * XML root reading each Favour child of List into Defs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("NpcFavourDefs")]
    public class NpcFavourDefs
    {
        [XmlArray("List"), XmlArrayItem("Favour")] public List<NpcFavourDef> Defs = new List<NpcFavourDef>();
    }
}
