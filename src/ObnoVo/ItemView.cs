using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The look of an item on the map: its picture path, icon and the ray of a rare item.
	/// </summary>
	public class ItemView : ThingViewBase
	{
		public string TexPath { get; private set; }
		public Color? RayColor { get; private set; }

		public void InitItem(ItemThing item, string path)
		{
			TexPath = path;
		}

		public void ShowItemRay(Color c)
		{
			RayColor = c;
		}

		public void HideItemRay()
		{
			RayColor = null;
		}

		/// <summary>
		/// The item leaves the map: the view goes.
		/// </summary>
		public void Leave()
		{
			PickUp();
			Object.Destroy(gameObject);
		}
	}
}
