/*
 * Describes one fight skill as read from XML. Fields the XML leaves out keep these defaults: a
 * Damage skill with no element, aimed at the enemy team with the Target selection, a one-second
 * cooldown, missile speed 20, and shown in the UI.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 战技：SelectType为FightDefine.SelectHelpers的键，CD、SingTime以秒计
    /// </summary>
    public class FightSkillDef
    {
        [XmlAttribute] public string Name;
        public string DisplayName;
        public string Desc;
        public string Icon;
        public g_emFightSkillKind Kind = g_emFightSkillKind.Damage;
        public g_emElementKind Element = g_emElementKind.None;
        public g_emSkillShape Shape;
        public string SelectType = "Target";
        public g_emFightSkillTargetTeam TargetCamp = g_emFightSkillTargetTeam.Enemy;
        public float Value;
        public float Value2;
        public float CD = 1f;
        public float LingCost;
        public float SingTime;
        public float Radius;
        public float MissileSpeed = 20f;
        public int HitEffect;
        public int ShowInUI = 1;
        /// <summary>
        /// Above zero marks a normal attack, which FightSkilTemplate keeps out of its random-skill
        /// templates.
        /// </summary>
        public int NormalAtk;

        public string GetIcon()
        {
            // A null or empty Icon falls back to the generic spell icon.
            return string.IsNullOrEmpty(Icon) ? "res/Sprs/ui/icon_fashu" : Icon;
        }
    }
}
