using System;
using System.Collections.Generic;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Shared render resources (sprites, textures, materials) and the map-wide looks (snow, wind, leaves,
	/// command icons); headless only their state is kept.
	/// </summary>
	public class RenderPool
	{
		private static RenderPool s_Instance;

		public static RenderPool Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new RenderPool();
				}
				return s_Instance;
			}
		}

		public RenderTexture NpcViewTex = new RenderTexture(256, 256, 24);
		public Material ShadowMat = new Material((Shader)null);
		public Material FlyObjMat = new Material((Shader)null);

		public float PlantSnow;
		public float BuildingSnow;
		public float RoofSnow;
		public float PlantLeaf;
		public bool PlantLeafFall;
		public float PlantWind;
		public Dictionary<int, List<string>> CMDIcons = new Dictionary<int, List<string>>();

		private Dictionary<string, Sprite> m_mapSprites = new Dictionary<string, Sprite>();

		public Sprite GetSprite(string path)
		{
			Sprite s;
			if (!m_mapSprites.TryGetValue(path, out s))
			{
				s = Resources.Load<Sprite>(path);
				m_mapSprites[path] = s;
			}
			return s;
		}

		/// <summary>
		/// Loads a texture from a file path and hands it to cb.
		/// </summary>
		public void GetWWWTexture(string path, Action<Texture2D> cb)
		{
			Texture2D tex = new Texture2D(2, 2);
			if (System.IO.File.Exists(path))
			{
				tex.LoadImage(System.IO.File.ReadAllBytes(path));
			}
			cb(tex);
		}

		public void AddPlantSnow(float v)
		{
			PlantSnow = Mathf.Clamp01(PlantSnow + v);
		}

		public void AddBuildingSnow(float v)
		{
			BuildingSnow = Mathf.Clamp01(BuildingSnow + v);
		}

		public void AddRoofSnow(float v)
		{
			RoofSnow = Mathf.Clamp01(RoofSnow + v);
		}

		public void SetPlantLeaf(float v, bool fall)
		{
			PlantLeaf = v;
			PlantLeafFall = fall;
		}

		public void SetPlantWind(float v)
		{
			PlantWind = v;
		}

		public void AddCMDIcon(int key, string icon, float scale = 1f)
		{
			List<string> list;
			if (!CMDIcons.TryGetValue(key, out list))
			{
				list = new List<string>();
				CMDIcons[key] = list;
			}
			list.Add(icon);
		}

		public void RemoveCMDIcon(int key, string icon)
		{
			List<string> list;
			if (CMDIcons.TryGetValue(key, out list) && list.Remove(icon) && list.Count == 0)
			{
				CMDIcons.Remove(key);
			}
		}

		public void RemoveALLUIIcon()
		{
			CMDIcons.Clear();
		}

		/// <summary>
		/// The snow on plants, buildings and roofs goes with the world.
		/// </summary>
		public void Save(SL_World data)
		{
			data.world.RenderSnow = new float[] { PlantSnow, BuildingSnow, RoofSnow };
		}

		/// <summary>
		/// Command icons come back with their commands.
		/// </summary>
		public void Load(SL_World data)
		{
			CMDIcons.Clear();
		}

		public void AfterLoad(SL_World data)
		{
			float[] snow = data.world == null ? null : data.world.RenderSnow;
			if (snow != null && snow.Length == 3)
			{
				PlantSnow = snow[0];
				BuildingSnow = snow[1];
				RoofSnow = snow[2];
			}
		}
	}
}
