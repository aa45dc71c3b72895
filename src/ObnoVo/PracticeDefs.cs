/*
 * Maps one practice XML file onto five lists, each read from its own wrapper element and item
 * element name, such as Gongs/Gong or SkillTree/Unit.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// Settings/Practice/*.xml：功法、神通、符咒、丹方与参悟树
    /// </summary>
    [XmlRoot("PracticeDefs")]
    public class PracticeDefs
    {
        /// <summary>
        /// Every list starts empty, so a file that leaves out a section yields an empty list rather
        /// than null.
        /// </summary>
        [XmlArray("Gongs"), XmlArrayItem("Gong")] public List<GongDef> Gongs = new List<GongDef>();
        [XmlArray("Magics"), XmlArrayItem("Magic")] public List<MagicDef> Magics = new List<MagicDef>();
        [XmlArray("Spells"), XmlArrayItem("Spell")] public List<SpellDef> Spells = new List<SpellDef>();
        [XmlArray("DanFormulas"), XmlArrayItem("Dan")] public List<DanFormulaDef> DanFormulas = new List<DanFormulaDef>();
        [XmlArray("SkillTree"), XmlArrayItem("Unit")] public List<NpcSkillTreeDef> SkillTree = new List<NpcSkillTreeDef>();
    }
}
