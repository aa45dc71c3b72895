/*
 * A named group with a MaxValue, both read from XML attributes.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    public class BodyDefGroupDef
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public float MaxValue;
    }
}
