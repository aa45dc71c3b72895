using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// One way the map takes the player's input (select, build, mark areas, command); UILogicMgr
	/// passes the map events to the current mode.
	/// </summary>
	public abstract class UILogicModeBase
	{
		public g_emUILogicMode Mode { get; protected set; }

		/// <summary>
		/// The menu entry that opened this mode, or null.
		/// </summary>
		public UIMainMenuListDef_Data MenuData { get; set; }

		public virtual void OnModeEnter(params object[] objs)
		{
		}

		public virtual void OnModeLeave()
		{
		}

		public virtual void OnModeStep(int key, float dt)
		{
		}

		public virtual void OnClickMap(Vector3 v, int key, int bnt)
		{
		}

		public virtual void OnDragBegin(Vector3 pos, int key, int bnt)
		{
		}

		public virtual void OnDraging(Vector3 pos, int key, int bnt)
		{
		}

		public virtual void OnDragEnd(Vector3 pos, int key, int bnt)
		{
		}

		/// <summary>
		/// The wheel zooms the map camera within the sizes MapCamera works with (6 to 20).
		/// </summary>
		public virtual void OnScroll(Vector2 delta)
		{
			Camera camera = MapCamera.Instance.MainCamera;
			camera.orthographicSize = Mathf.Clamp(camera.orthographicSize - delta.y, 6, 20);
		}

		public virtual void OnDestroy()
		{
		}
	}
}
