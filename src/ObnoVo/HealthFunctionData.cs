/*
 * The effect of a body part on one body function, read from XML. It has a function kind, an amount
 * and a group name.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
    /// <summary>
    /// 部位对身体机能的影响，Kind从g_emNpcBasePropertyType的第5项(意识)开始排
    /// </summary>
    public class HealthFunctionData
    {
        /// <summary>
        /// Members take the values 0 to 4 in the order listed. XmlSerializer reads and writes Kind
        /// by member name.
        /// </summary>
        public enum em_FunctionKind
        {
            Consciousness,
            Movement,
            Operation,
            Feeling,
            Meridian,
        }

        [XmlAttribute] public em_FunctionKind Kind;
        [XmlAttribute] public float Value;
        [XmlAttribute] public string Group;
    }
}
