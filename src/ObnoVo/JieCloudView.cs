using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The tribulation cloud of a treasure: its colour and how far it has gathered.
	/// </summary>
	public class JieCloudView : MonoBehaviour
	{
		public Color CloudColor { get; private set; }
		public float P { get; private set; }
		public bool Runing { get; private set; }

		public void SetColor(Color c)
		{
			CloudColor = c;
		}

		public void SetP(float p)
		{
			P = p;
		}

		public void Begin()
		{
			Runing = true;
		}

		public void Kill()
		{
			Runing = false;
			Object.Destroy(gameObject);
		}
	}
}
