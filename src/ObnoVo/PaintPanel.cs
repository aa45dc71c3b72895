using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The canvas a charm is drawn on with the mouse; keeps the drawn texture.
	/// </summary>
	public class PaintPanel : MonoBehaviour
	{
		public bool Painted;

		private Texture2D m_Texture;

		public void ResetPaint()
		{
			m_Texture = new Texture2D(64, 64);
			Painted = false;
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
	}
}
