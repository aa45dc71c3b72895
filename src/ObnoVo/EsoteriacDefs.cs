/*
 * XML root for an esoterica file: a List of Esoteriac entries, empty when none are read.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("EsoteriacDefs")]
    public class EsoteriacDefs
    {
        [XmlArray("List"), XmlArrayItem("Esoteriac")] public List<EsoteriacDef> datas = new List<EsoteriacDef>();
    }
}
