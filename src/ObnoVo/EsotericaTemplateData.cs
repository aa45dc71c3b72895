/*
 * A random esoterica template whose description gets a rolled value filled in; it reports itself
 * as non-system and maps a level to an entry of Values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 随机秘籍模板(EsotericaLables.txt一行)
    /// </summary>
    public class EsotericaTemplateData : EsoteriacDef
    {
        public g_emEsotericaType Type;
        public g_emEsotericaUnitKind Kind;
        public string PName;
        public bool IsAddv;
        public string[] MidNames;
        public List<float> Values;

        public override bool IsSysEsoteriac { get { return false; } }

        /// <summary>
        /// 第level档的数值，超出表长取最后一档
        /// </summary>
        public float GetValue(int level)
        {
            if (Values == null || Values.Count == 0)
                return 0;
            // The level is clamped to the table: with three values, level 5 reads index 2 and
            // level -1 reads index 0.
            return Values[Mathf.Clamp(level, 0, Values.Count - 1)];
        }

        public override string GetEffectDesc(EsotericaData data)
        {
            if (string.IsNullOrEmpty(Desc))
                return string.Empty;
            // With IsAddv, 2.5 shows as 2.5; otherwise the value is a fraction shown as a whole
            // percent, 0.25 as 25%.
            string v = IsAddv ? data.Value.ToString("F1") : data.Value.ToString("P0");
            return Desc.Replace("[VALUE]", v).Replace("[SVALUE]", data.SValue);
        }
    }
}
