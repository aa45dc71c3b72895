/*
 * Holds one backstory row: race, grade, sex, name and description, start year, base property
 * values and skill levels and interests indexed by their enum types, and up to six feature names.
 */
namespace ObnoVo
{
    /// <summary>
    /// 背景故事(表格Settings/Npc/Backstories)：属性、技能等级与兴趣、特性
    /// </summary>
    public class NpcBackstoryData
    {
        public int ID;
        public string Race;
        public g_emBackstoryGrades Grades;
        public g_emNpcSex Sex;
        public string Name;
        public string Desc;
        public int BeginYear;
        public bool NotJoinGameStart;
        public int[] BaseProperty = new int[(int)g_emNpcBasePropertyType.Count];
        public int[] SkillLevel = new int[(int)g_emNpcSkillType.Count];
        public int[] SkillLove = new int[(int)g_emNpcSkillType.Count];
        public string[] Features = new string[6];
    }
}
