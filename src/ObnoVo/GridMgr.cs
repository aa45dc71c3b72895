using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Square grid of Size x Size cells; key = x + y * Size, cell (x, y) covers [x, x+1) x [y, y+1) in world units.
	/// </summary>
	public class GridMgr
	{
		public static GridMgr Inst = new GridMgr();

		public int Size { get; private set; }

		public int GridCount { get; private set; }

		private static readonly int[,] Dirs = { { 0, 0 }, { 0, 1 }, { 0, -1 }, { -1, 0 }, { 1, 0 }, { -1, 1 }, { 1, 1 }, { -1, -1 }, { 1, -1 } };

		public void Init(int size)
		{
			Size = size;
			GridCount = size * size;
		}

		/// <summary>
		/// With clamp the point is pulled onto the map; without it an off-map point gives -1.
		/// </summary>
		public int P2Key(int x, int y, bool clamp = false)
		{
			if (x < 0 || y < 0 || x >= Size || y >= Size)
			{
				if (!clamp)
				{
					return -1;
				}
				x = Mathf.Clamp(x, 0, Size - 1);
				y = Mathf.Clamp(y, 0, Size - 1);
			}
			return x + y * Size;
		}

		public int[] Key2P(int key)
		{
			return new int[] { key % Size, key / Size };
		}

		public void Key2P(int key, out int x, out int y)
		{
			x = key % Size;
			y = key / Size;
		}

		public bool KeyVaild(int key)
		{
			return key >= 0 && key < GridCount;
		}

		public int GetGrid(int x, int y, g_emGridDir dir, bool clamp = true)
		{
			int d = (int)dir;
			return P2Key(x + Dirs[d, 0], y + Dirs[d, 1], clamp);
		}

		public int GetGrid(int key, g_emGridDir dir, bool clamp = true)
		{
			int x, y;
			Key2P(key, out x, out y);
			return GetGrid(x, y, dir, clamp);
		}

		/// <summary>
		/// The up to eight cells touching key.
		/// </summary>
		public List<int> GetNeighbor(int key)
		{
			List<int> list = new List<int>();
			int x, y;
			Key2P(key, out x, out y);
			for (int d = 1; d < 9; d++)
			{
				int k = P2Key(x + Dirs[d, 0], y + Dirs[d, 1], false);
				if (k >= 0)
				{
					list.Add(k);
				}
			}
			return list;
		}

		/// <summary>
		/// The cells within r of key, key included: a disc when round, else the (2r+1) square.
		/// </summary>
		public List<int> GetAroundGrid(int key, int r, bool round = true)
		{
			List<int> list = new List<int>();
			int x, y;
			Key2P(key, out x, out y);
			for (int j = -r; j <= r; j++)
			{
				for (int i = -r; i <= r; i++)
				{
					if (round && i * i + j * j > r * r)
					{
						continue;
					}
					int k = P2Key(x + i, y + j, false);
					if (k >= 0)
					{
						list.Add(k);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Visits the cells within r of key ring by ring, nearest first; act returns false to stop.
		/// </summary>
		public void DoAroundKey(int key, int r, Func<int, int, bool> act)
		{
			int x, y;
			Key2P(key, out x, out y);
			int index = 0;
			for (int d = 0; d <= r; d++)
			{
				for (int j = -d; j <= d; j++)
				{
					for (int i = -d; i <= d; i++)
					{
						if (Mathf.Max(Mathf.Abs(i), Mathf.Abs(j)) != d)
						{
							continue;
						}
						int k = P2Key(x + i, y + j, false);
						if (k < 0)
						{
							continue;
						}
						if (!act(index++, k))
						{
							return;
						}
					}
				}
			}
		}

		public int sqrDistance(int key1, int key2)
		{
			int x1, y1, x2, y2;
			Key2P(key1, out x1, out y1);
			Key2P(key2, out x2, out y2);
			return (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
		}

		public Vector3 Grid2Postion(int key)
		{
			int x, y;
			Key2P(key, out x, out y);
			return new Vector3(x + 0.5f, y + 0.5f, 0f);
		}

		public int Postion2Key(Vector3 pos, bool clamp = true)
		{
			return P2Key(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y), clamp);
		}

		/// <summary>
		/// The cells of a line from (x1, y1) to (x2, y2) along its longer axis.
		/// </summary>
		public List<int> GetLinearGrid(int x1, int y1, int x2, int y2)
		{
			List<int> list = new List<int>();
			int n = Mathf.Max(Mathf.Abs(x2 - x1), Mathf.Abs(y2 - y1));
			for (int i = 0; i <= n; i++)
			{
				float t = n == 0 ? 0 : (float)i / n;
				int k = P2Key(Mathf.RoundToInt(Mathf.Lerp(x1, x2, t)), Mathf.RoundToInt(Mathf.Lerp(y1, y2, t)), false);
				if (k >= 0 && !list.Contains(k))
				{
					list.Add(k);
				}
			}
			return list;
		}

		public List<int> GetRectGrid(int x1, int y1, int x2, int y2)
		{
			List<int> list = new List<int>();
			for (int y = Mathf.Min(y1, y2); y <= Mathf.Max(y1, y2); y++)
			{
				for (int x = Mathf.Min(x1, x2); x <= Mathf.Max(x1, x2); x++)
				{
					int k = P2Key(x, y, false);
					if (k >= 0)
					{
						list.Add(k);
					}
				}
			}
			return list;
		}
	}
}
