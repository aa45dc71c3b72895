/*
 * Plain record for one reincarnated character, filled from a table row, with no XML mapping or
 * logic. Features and Experiences are string lists, and Relations maps an int key to a string.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 转世人物(表格Settings/Npc/Reincarnate)
    /// </summary>
    public class ReincarnateData
    {
        public int ID;
        public int Age;
        public int BackStory1;
        public int BackStory2;
        public int BackStory3;
        public string ClothesStuff;
        public string Desc;
        public g_emNpcBodyType BodyType;
        public string FristName;
        public string LastName;
        public int Hair;
        public int Beard;
        public int IsHide;
        public int BodyColor;
        public g_emNpcSex Sex;
        public List<string> Features;
        public List<string> Experiences;
        public Dictionary<int, string> Relations;
    }
}
