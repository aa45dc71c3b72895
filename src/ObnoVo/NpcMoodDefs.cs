/*
 * XML root reading each Mood child of List into Defs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("NpcMoodDefs")]
    public class NpcMoodDefs
    {
        [XmlArray("List"), XmlArrayItem("Mood")] public List<NpcMoodDef> Defs = new List<NpcMoodDef>();
    }
}
