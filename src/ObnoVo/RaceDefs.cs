/*
 * XML root listing RaceDef entries under a List element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
namespace ObnoVo
{
    [XmlRoot("RaceDefs")]
    public class RaceDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("RaceDef")]
        public List<RaceDef> Defs = new List<RaceDef>();
    }
}
