/*
 * Describes an esoterica read from XML, what learning it grants, and a summary of those grants.
 * Value fields default to MinValue, None or null, while the static _Base holds concrete values;
 * EsotericaTemplateData overrides IsSysEsoteriac and GetEffectDesc.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 系统秘籍定义(Settings/Esoterica)；学会后获得其中的战技、丹方、法术等
    /// </summary>
    public class EsoteriacDef
    {
        /// <summary>
        /// Not read from XML; of the code here, only _Base sets it true.
        /// </summary>
        [XmlIgnore] public bool _Init = false;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;

        public string DisplayName = null;
        public string Desc = null;
        public string Icon = null;
        public string Modifier = null;
        public g_emElementKind Element = g_emElementKind.None;
        public g_emGongStageLevel GLevel = g_emGongStageLevel.None;
        /// <summary>
        /// These default to MinValue rather than zero, so a field missing from the XML stays apart
        /// from an explicit 0.
        /// </summary>
        public float Exp = float.MinValue;
        public int Difficulty = int.MinValue;
        public int Level = int.MinValue;
        public int StarLevel = int.MinValue;
        public int Hide = int.MinValue;
        public int MyTreasure = int.MinValue;
        [XmlArray("Skills"), XmlArrayItem("li")] public List<string> Skills = null;
        [XmlArray("Dans"), XmlArrayItem("li")] public List<string> Dans = null;
        [XmlArray("Places"), XmlArrayItem("li")] public List<string> Places = null;
        [XmlArray("Secrets"), XmlArrayItem("li")] public List<int> Secrets = null;
        [XmlArray("Flags"), XmlArrayItem("li")] public List<g_emNpcSpecailFlag> Flags = null;
        [XmlArray("Magics"), XmlArrayItem("li")] public List<string> Magics = null;
        [XmlArray("Spells"), XmlArrayItem("li")] public List<string> Spells = null;
        [XmlArray("Buildings"), XmlArrayItem("li")] public List<string> Buildings = null;

        [XmlIgnore] public virtual bool IsSysEsoteriac { get { return true; } }

        public string GetIcon()
        {
            // An empty or missing Icon falls back to the default esoterica sprite path.
            return string.IsNullOrEmpty(Icon) ? "res/Sprs/ui/icon_miji" : Icon;
        }

        /// <summary>
        /// 效果描述，由学会后获得的内容拼成
        /// </summary>
        public virtual string GetEffectDesc(EsotericaData data)
        {
            // Skills and magic show the def's DisplayName, or the raw name when FightMgr or
            // PracticeMgr has no def; spells and pill formulas always show the raw name.
            string desc = string.Empty;
            if (Skills != null)
            {
                foreach (var s in Skills)
                {
                    var def = Fight.FightMgr.Instance.GetSkillDef(s);
                    desc += string.Format(TFMgr.Get("习得战技[{0}]\n"), def == null ? s : def.DisplayName);
                }
            }
            if (Magics != null)
            {
                foreach (var s in Magics)
                {
                    var def = PracticeMgr.Instance.GetMagicDef(s);
                    desc += string.Format(TFMgr.Get("习得神通[{0}]\n"), def == null ? s : def.DisplayName);
                }
            }
            if (Spells != null)
            {
                foreach (var s in Spells)
                {
                    desc += string.Format(TFMgr.Get("习得符咒[{0}]\n"), s);
                }
            }
            if (Dans != null)
            {
                foreach (var s in Dans)
                {
                    desc += string.Format(TFMgr.Get("习得丹方[{0}]\n"), s);
                }
            }
            // Buildings and Modifier add one fixed line each, however many entries there are;
            // Places, Secrets, Flags and Hide add nothing.
            if (Buildings != null && Buildings.Count > 0)
            {
                desc += TFMgr.Get("解锁建筑\n");
            }
            if (!string.IsNullOrEmpty(Modifier))
            {
                desc += TFMgr.Get("获得加成\n");
            }
            // Each line ends in a newline, so the last one is trimmed: one unknown skill s plus a
            // Modifier gives two lines.
            return desc.TrimEnd('\n');
        }

        /// <summary>
        /// Built during static initialisation, so TFMgr.Get runs when EsoteriacDef is first used.
        /// </summary>
        public static EsoteriacDef _Base = new EsoteriacDef()
        {
            DisplayName = TFMgr.Get("秘籍"),
            Desc = string.Empty,
            Exp = 1000,
            Difficulty = 1,
            Level = 0,
            StarLevel = 0,
            Hide = 0,
            MyTreasure = 0,
            _Init = true
        };
    }
}
