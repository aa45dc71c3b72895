using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// A building footprint turned to a facing: obstacle grid offsets and work space offsets from
	/// the building's key.
	/// </summary>
	public class CollierData
	{
		public List<Vector2Int> Obstacles = new List<Vector2Int>();
		public List<Vector2Int> Workspaces = new List<Vector2Int>();
		public Vector3 RenderOffset;

		/// <summary>
		/// data: [obstacles, work spaces] as ColliderData.GetGridsData gives them.
		/// </summary>
		public void Init(List<Vector2Int>[] data, Vector3 offset)
		{
			Obstacles = data[0];
			Workspaces = data[1];
			RenderOffset = offset;
		}

		/// <summary>
		/// Middle of the obstacle offsets.
		/// </summary>
		public Vector2 Center
		{
			get
			{
				if (Obstacles.Count == 0)
				{
					return Vector2.zero;
				}
				float x = 0, y = 0;
				foreach (var o in Obstacles)
				{
					x += o.x;
					y += o.y;
				}
				return new Vector2(x / Obstacles.Count, y / Obstacles.Count);
			}
		}

		public int GetKey(int key, Vector2Int offset)
		{
			int x, y;
			GridMgr.Inst.Key2P(key, out x, out y);
			return GridMgr.Inst.P2Key(x + offset.x, y + offset.y);
		}

		/// <summary>
		/// The grids the footprint covers when its key is at key.
		/// </summary>
		public List<int> GetObstacle(int key)
		{
			var rs = new List<int>();
			foreach (var o in Obstacles)
			{
				int k = GetKey(key, o);
				if (!rs.Contains(k))
				{
					rs.Add(k);
				}
			}
			return rs;
		}

		public List<int> GetWorkspaces(int key)
		{
			var rs = new List<int>();
			foreach (var o in Workspaces)
			{
				rs.Add(GetKey(key, o));
			}
			return rs;
		}
	}
}
