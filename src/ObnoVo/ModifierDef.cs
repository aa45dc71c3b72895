/*
 * Gives the shapes XmlSerializer uses to read modifier definitions: a ModifierDefs root holds
 * ModifierDef entries. Each entry carries stat changes, skills, banned jobs and body parts,
 * damages, moods, favours, flags and other modifiers as li lists. Parent, Name and Type are read
 * as attributes, and the other public fields as child elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    [XmlRoot("ModifierDefs")]

    public class ModifierDefs
    {
        [XmlArray("List"), XmlArrayItem("Modifier")] public List<ModifierDef> Defs;
    }
    public class ModifierPropertyData
    {
        [XmlAttribute] public string Name;

        [XmlAttribute] public float AddV = 0f;

        [XmlAttribute] public float AddP = 0f;

        [XmlAttribute] public float BAddV = 0f;

        [XmlAttribute] public float BAddP = 0f;
    }
    public class ModifierSkillData
    {
        [XmlAttribute] public g_emNpcSkillType Name;

        [XmlAttribute] public int Level;

        [XmlAttribute] public float Exp;
    }

    public class ModifierDamageData
    {
        [XmlAttribute] public String Part;

        [XmlAttribute] public String Damage;

        /// <summary>
        /// Stays 1 when the XML leaves out the Value attribute.
        /// </summary>
        [XmlAttribute] public float Value = 1;
    }

    public class ModifierDef
    {

        /// <summary>
        /// Left out of XML, so every loaded def starts false, while _Base starts true.
        /// </summary>
        [XmlIgnore] public bool _Init = false;

        [XmlAttribute] public string Parent;
        [XmlAttribute] public string Name;
        [XmlAttribute] public g_emModifierType Type;

        public string ClassName = null;

        public string DisplayName = null;

        public string Desc = null;

        /// <summary>
        /// The MinValue and null defaults let a missing element be told apart from an explicit zero
        /// or empty value. _Base gives MaxStack, Display, ModScale, Hair, ClassName and DisplayName
        /// real values.
        /// </summary>
        public int MaxStack = int.MinValue;

        public float Duration = float.MinValue;

        public int Display = int.MinValue;

        public string DurationProperty = null;

        public string EndModifier = null;

        public float ModScale = float.MinValue;

        public int Hair = int.MinValue;

        public string BaseFive = null;

        [XmlArray("Properties"), XmlArrayItem("li")] public List<ModifierPropertyData> Properties = null;

        [XmlArray("Skills"), XmlArrayItem("li")] public List<ModifierSkillData> Skills = null;

        [XmlArray("BanJobs"), XmlArrayItem("li")] public List<g_emBehaviourWorkKind> BanJobs = null;

        [XmlArray("BanBodyParts"), XmlArrayItem("li")] public List<string> BanBodyParts = null;
        [XmlArray("Modifiers"), XmlArrayItem("li")] public List<string> Modifiers = null;

        [XmlArray("Damages"), XmlArrayItem("li")] public List<ModifierDamageData> Damages = null;

        [XmlArray("Moods"), XmlArrayItem("li")] public List<string> Moods = null;

        [XmlArray("GiveFavours"), XmlArrayItem("li")] public List<string> GiveFavours = null;
        [XmlArray("GetFavours"), XmlArrayItem("li")] public List<string> GetFavours = null;
        [XmlArray("SpecialFlags"), XmlArrayItem("li")] public List<g_emNpcSpecailFlag> SpecialFlags = null; 
        [XmlArray("GlobleModifiers"), XmlArrayItem("li")] public List<string> GlobleModifiers = null;
        [XmlArray("MapFlags"), XmlArrayItem("li")] public List<g_emWorldFlag> MapFlags = null; 

        [XmlIgnore] public String FromFeature;

        [XmlIgnore] public String FromExperience;

        /// <summary>
        /// Built by the static initializer, so TFMgr.Get runs when ModifierDef is first used.
        /// Because TFMgr's language is fixed to cn, DisplayName keeps the key text unchanged.
        /// </summary>
        public static ModifierDef _Base = new ModifierDef()
        {
            Hair = 0,
            DisplayName = (TFMgr.Get("一个Modifier")),
            ClassName = "Modifier_Normal",
            MaxStack = 1,
            ModScale = 0,
            Display = 0,
            _Init = true
        };
    }
}
