using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The canvas a charm is drawn on with the mouse; keeps the drawn texture. It covers Size x Size
	/// world units from its position, one pixel a unit, and paints while the mouse is held.
	/// </summary>
	public class PaintPanel : MonoBehaviour
	{
		public const int Size = 64;

		public bool Painted;

		private Texture2D m_Texture;
		private Vector3? m_Last;

		public void ResetPaint()
		{
			m_Texture = new Texture2D(Size, Size);
			Painted = false;
			m_Last = null;
		}

		public void Save()
		{
			Painted = true;
		}

		public Texture2D GetPaintMainTexture(string name)
		{
			if (m_Texture == null)
			{
				ResetPaint();
			}
			return m_Texture;
		}

		private void Update()
		{
			if (!Input.GetMouseButton(0))
			{
				m_Last = null;
				return;
			}
			Vector3 p = Input.mousePosition - transform.position;
			Vector3 from = m_Last ?? p;
			int steps = Mathf.CeilToInt(Vector3.Distance(from, p)) + 1;
			for (int i = 0; i <= steps; i++)
			{
				Stamp(Vector3.Lerp(from, p, (float)i / steps));
			}
			m_Last = p;
		}

		private void Stamp(Vector3 c)
		{
			Texture2D tex = GetPaintMainTexture("Painter");
			int cx = Mathf.FloorToInt(c.x), cy = Mathf.FloorToInt(c.y);
			for (int x = cx - 1; x <= cx + 1; x++)
			{
				for (int y = cy - 1; y <= cy + 1; y++)
				{
					if (x >= 0 && y >= 0 && x < Size && y < Size)
					{
						tex.SetPixel(x, y, Color.black);
						Painted = true;
					}
				}
			}
			tex.Apply();
		}
	}
}
