using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The look of a building (or the build preview): its sprite, element ring, title and work
	/// state. Headless it keeps that state and draws nothing.
	/// </summary>
	public class BuildingView : MonoBehaviour
	{
		public BuildingThing Building;
		public SpriteRenderer Spr;
		public string TexPath { get; private set; }
		public int ElementRadius { get; private set; }
		public g_emElementKind ElementKind { get; private set; }
		public string Title { get; private set; }
		public bool InRoom { get; private set; }
		public bool Working { get; private set; }

		private void Awake()
		{
			Spr = GetComponent<SpriteRenderer>();
			if (Spr == null)
			{
				Spr = gameObject.AddComponent<SpriteRenderer>();
			}
		}

		public void ChangeSpr(string path, ThingDef stuff, string defname, bool preview, bool flip)
		{
			TexPath = path;
			if (stuff != null && stuff.Item != null && stuff.Item.BeMaterial != null)
			{
				Spr.color = stuff.Item.BeMaterial.ColorWhenBeMain;
			}
		}

		public void ShowElementArea(int radius, g_emElementKind kind)
		{
			ElementRadius = radius;
			ElementKind = kind;
		}

		public void CloseElementArea()
		{
			ElementRadius = 0;
		}

		/// <summary>
		/// "SetTitle" (text) sets the shown title; "RemoveItem" clears the shown item.
		/// </summary>
		public void SendViewMessage(string msg, params object[] objs)
		{
			if (msg == "SetTitle")
			{
				Title = objs.Length > 0 ? objs[0] as string : null;
			}
		}

		public void OnWorkFinished(bool success = true)
		{
			Working = false;
		}

		public void EnterRoom()
		{
			InRoom = true;
		}
	}
}
