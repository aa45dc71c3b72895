/*
 * The JobDefs XML root, holding a Defs list of JobDef items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("JobDefs")]
    public class JobDefs
    {
        [XmlArrayItem("JobDef")]
        public List<JobDef> Defs = new List<JobDef>();
    }
}
