/*
 * Root of a story file: each Story element under List becomes one NpcStoryDef in Defs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("NpcStoryDefs")]
    public class NpcStoryDefs
    {
        [XmlArray("List"), XmlArrayItem("Story")] public List<NpcStoryDef> Defs = new List<NpcStoryDef>();
    }
}
