using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// A mode that picks cells or things: a click picks one cell, a drag (when SelectMode allows
	/// more than a click) picks every cell of the rectangle; each accepted one is applied.
	/// </summary>
	public abstract class UILogicMode_SelectThingsBase : UILogicModeBase
	{
		protected Map CurMap;
		protected bool SelectThing;
		protected g_emMagicSelectMode SelectMode;
		protected bool CheckFog;
		protected bool CheckMapVaild;
		protected int TiledID;
		protected int MaxArea;
		protected bool IsDraging;
		protected int beginkey;
		protected List<int> LastGrid = new List<int>();

		public override void OnModeEnter(params object[] objs)
		{
			CurMap = World.Instance.map;
			SelectThing = true;
			SelectMode = g_emMagicSelectMode.Area;
			CheckFog = false;
			CheckMapVaild = false;
			TiledID = 0;
			MaxArea = 0;
			IsDraging = false;
			LastGrid.Clear();
		}

		public override void OnModeLeave()
		{
			IsDraging = false;
			LastGrid.Clear();
		}

		/// <summary>
		/// Shift held: a command applied keeps the mode for the next target.
		/// </summary>
		protected bool InShift
		{
			get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
		}

		protected abstract void Apply2Thing(int key, Thing t);

		protected abstract bool CheckThing(int key, Thing t);

		protected abstract g_emThingType GetThingType();

		protected virtual void OnApplyFinish(bool did)
		{
		}

		/// <summary>
		/// Cells in the dark are refused while CheckFog is on; the rest goes to CheckThing.
		/// </summary>
		protected bool DoCheckThing(int key, Thing t)
		{
			if (CheckFog && CurMap.IsInDark(key))
			{
				return false;
			}
			return CheckThing(key, t);
		}

		private bool ApplyKey(int key)
		{
			if (CheckMapVaild && !CurMap.CheckKeyVaild(key))
			{
				return false;
			}
			Thing t = null;
			if (SelectThing)
			{
				g_emThingType type = GetThingType();
				if (type != g_emThingType.None)
				{
					t = CurMap.Things.GetThingAtGrid(key, type);
					if (t == null || !t.IsValid)
					{
						return false;
					}
				}
			}
			if (!DoCheckThing(key, t))
			{
				return false;
			}
			Apply2Thing(key, t);
			return true;
		}

		public override void OnClickMap(Vector3 v, int key, int bnt)
		{
			if (IsDraging)
			{
				return;
			}
			if (bnt != 0)
			{
				UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
				return;
			}
			OnApplyFinish(ApplyKey(key));
		}

		public override void OnDragBegin(Vector3 pos, int key, int bnt)
		{
			if (bnt != 0 || SelectMode <= g_emMagicSelectMode.Click)
			{
				return;
			}
			IsDraging = true;
			beginkey = key;
			UpdateGrids(key);
		}

		public override void OnDraging(Vector3 pos, int key, int bnt)
		{
			if (IsDraging)
			{
				UpdateGrids(key);
			}
		}

		public override void OnDragEnd(Vector3 pos, int key, int bnt)
		{
			if (!IsDraging)
			{
				return;
			}
			IsDraging = false;
			UpdateGrids(key);
			bool did = false;
			foreach (int k in LastGrid)
			{
				if (ApplyKey(k))
				{
					did = true;
				}
			}
			OnApplyFinish(did);
		}

		/// <summary>
		/// LastGrid becomes the cells of the rectangle from beginkey to key, at most MaxArea of
		/// them when MaxArea is set.
		/// </summary>
		private void UpdateGrids(int key)
		{
			LastGrid.Clear();
			int[] a = GridMgr.Inst.Key2P(beginkey);
			int[] b = GridMgr.Inst.Key2P(key);
			for (int x = Mathf.Min(a[0], b[0]); x <= Mathf.Max(a[0], b[0]); x++)
			{
				for (int y = Mathf.Min(a[1], b[1]); y <= Mathf.Max(a[1], b[1]); y++)
				{
					if (MaxArea > 0 && LastGrid.Count >= MaxArea)
					{
						return;
					}
					LastGrid.Add(GridMgr.Inst.P2Key(x, y));
				}
			}
		}
	}
}
