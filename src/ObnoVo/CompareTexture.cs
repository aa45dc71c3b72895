using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Compares a drawn charm with its template: both are shrunk to size x size cells of ink (black) or
	/// none (white).
	/// </summary>
	public static class CompareTexture
	{
		/// <summary>
		/// A cell holds ink when any opaque dark pixel falls in it.
		/// </summary>
		public static Texture2D GetSimple(Texture2D tex, int size)
		{
			Texture2D s = new Texture2D(size, size);
			bool[] ink = new bool[size * size];
			if (tex != null)
			{
				for (int y = 0; y < tex.height; y++)
				{
					for (int x = 0; x < tex.width; x++)
					{
						Color c = tex.GetPixel(x, y);
						if (c.a > 0.5f && Gray(c) < 0.5f)
						{
							ink[x * size / tex.width + y * size / tex.height * size] = true;
						}
					}
				}
			}
			for (int i = 0; i < ink.Length; i++)
			{
				s.SetPixel(i % size, i / size, ink[i] ? Color.black : Color.white);
			}
			s.Apply();
			return s;
		}

		private static float Gray(Color c)
		{
			return 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
		}

		private static bool Ink(Texture2D t, int x, int y)
		{
			return Gray(t.GetPixel(x, y)) < 0.5f;
		}

		/// <summary>
		/// Inked in both over inked in either, 0 to 1.
		/// </summary>
		public static float Compare(Texture2D a, Texture2D b)
		{
			if (a == null || b == null || a.width != b.width || a.height != b.height)
			{
				return 0;
			}
			int both = 0, any = 0;
			for (int y = 0; y < a.height; y++)
			{
				for (int x = 0; x < a.width; x++)
				{
					bool ia = Ink(a, x, y), ib = Ink(b, x, y);
					if (ia || ib)
					{
						any++;
						if (ia && ib)
						{
							both++;
						}
					}
				}
			}
			return any == 0 ? 0 : (float)both / any;
		}

		/// <summary>
		/// A number made from the ink cells of a shrunk drawing, 0 for a blank one.
		/// </summary>
		public static int GetKey(this Texture2D tex)
		{
			int key = 0;
			for (int y = 0; y < tex.height; y++)
			{
				for (int x = 0; x < tex.width; x++)
				{
					if (Ink(tex, x, y))
					{
						key = key * 31 + x + y * tex.width + 1;
					}
				}
			}
			return key;
		}
	}
}
