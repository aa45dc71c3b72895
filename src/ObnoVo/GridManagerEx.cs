/*
 * Keeps at most one T for each cell key of GridMgr.Inst in a flat array. Lookups and writes with a
 * key outside the array return null or do nothing.
 */
using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// One optional T per grid key of GridMgr.Inst.
	/// </summary>
	public class GridManagerEx<T> where T : class
	{
		private T[] m_arrData;

		public GridManagerEx()
		{
			// The array is sized once, here, so GridMgr.Inst.Init must run first. A later Init
			// with another size does not resize it.
			m_arrData = new T[GridMgr.Inst.GridCount];
		}

		public bool IsVaild(int key)
		{
			return key >= 0 && key < m_arrData.Length;
		}

		public T GetGridData(int key)
		{
			if (!IsVaild(key))
			{
				return null;
			}
			return m_arrData[key];
		}

		public T GetGridData(int x, int y)
		{
			// P2Key is called without clamp, so an off-map point gives -1, which IsVaild rejects,
			// and the result is null.
			return GetGridData(GridMgr.Inst.P2Key(x, y));
		}

		public void SetGridData(int key, T data)
		{
			if (IsVaild(key))
			{
				m_arrData[key] = data;
			}
		}

		public List<int> GetExistDataKeys()
		{
			List<int> keys = new List<int>();
			for (int i = 0; i < m_arrData.Length; i++)
			{
				if (m_arrData[i] != null)
				{
					keys.Add(i);
				}
			}
			return keys;
		}
	}
}
