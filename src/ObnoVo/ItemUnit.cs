/*
 * Pairs a name string with an integer count as one holder.
 */
namespace ObnoVo
{
    public class ItemUnit
    {
        public string name;
        public int count;
        public ItemUnit(string n, int c)
        {
            name = n;
            count = c;
        }
    }
}
