using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// A line flying from one point to another over a time, then gone.
	/// </summary>
	public class FlyLineRender : MonoBehaviour
	{
		public Vector3 From;
		public Vector3 To;

		public void Begin(Vector3 from, Vector3 to, float time)
		{
			From = from;
			To = to;
			transform.position = from;
			Object.Destroy(gameObject, time);
		}
	}
}
