using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// Marks each walkable grid with the smallest key of the walkable region it belongs to (-1 blocked).
	/// </summary>
	public class MapPathFlag
	{
		private Map map;
		private bool fog;

		public MapPathFlag(Map m, bool usefog)
		{
			map = m;
			fog = usefog;
		}

		public int GetFlagNodeKey(int key)
		{
			if (!map.CheckGridWalkAble(key, fog))
			{
				return -1;
			}
			int min = key;
			HashSet<int> seen = new HashSet<int> { key };
			Queue<int> open = new Queue<int>();
			open.Enqueue(key);
			while (open.Count > 0)
			{
				int k = open.Dequeue();
				if (k < min)
				{
					min = k;
				}
				foreach (int n in GridMgr.Inst.GetNeighbor(k))
				{
					if (seen.Add(n) && map.CheckGridWalkAble(n, fog))
					{
						open.Enqueue(n);
					}
				}
			}
			return min;
		}
	}
}
