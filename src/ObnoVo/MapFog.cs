using FoW;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Darkness over the grids (255 unseen, 0 seen): grids deep in rock stay dark until mined open. The
	/// bytes live in the fog drawer's data, so they are saved and loaded with it.
	/// </summary>
	public class MapFog
	{
		private byte[] Data
		{
			get
			{
				byte[] data = FogOfWar.current.Drawer.GetSaveData();
				if (data == null || data.Length != GridMgr.Inst.GridCount)
				{
					data = new byte[GridMgr.Inst.GridCount];
					FogOfWar.current.Drawer.Load(data);
				}
				return data;
			}
		}

		/// <summary>
		/// Darkens every grid that is closed in by solid things all around (inside mountains).
		/// </summary>
		public void Cover(Map map)
		{
			byte[] data = new byte[GridMgr.Inst.GridCount];
			for (int k = 0; k < data.Length; k++)
			{
				bool dark = map.Things.IsBlock(k);
				if (dark)
				{
					foreach (int n in GridMgr.Inst.GetNeighbor(k))
					{
						if (!map.Things.IsBlock(n))
						{
							dark = false;
							break;
						}
					}
				}
				data[k] = dark ? (byte)255 : (byte)0;
			}
			FogOfWar.current.Drawer.Load(data);
		}

		public void Unfog(int x, int z)
		{
			int k = GridMgr.Inst.P2Key(x, z, false);
			if (k >= 0)
			{
				Data[k] = 0;
			}
		}

		public bool IsInDrak(int key)
		{
			byte[] data = Data;
			return key >= 0 && key < data.Length && data[key] > 128;
		}

		public bool IsInDrak(Vector3 pos)
		{
			return IsInDrak(GridMgr.Inst.Postion2Key(pos, false));
		}

		public byte GetFogValue(Vector3 pos)
		{
			int k = GridMgr.Inst.Postion2Key(pos, false);
			byte[] data = Data;
			return k >= 0 && k < data.Length ? data[k] : (byte)255;
		}
	}
}
