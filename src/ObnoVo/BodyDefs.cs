/*
 * XML root BodyDefs, whose List element holds Body entries as BodyDef.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("BodyDefs")]
    public class BodyDefs
    {
        [XmlArray("List"), XmlArrayItem("Body")] public List<BodyDef> Defs = new List<BodyDef>();
    }
}
