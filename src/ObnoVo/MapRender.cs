using System.Collections.Generic;
using CreativeSpore.SuperTilemapEditor;
using DigitalRuby.WeatherMaker;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The scene's map drawing: tile layers, lights, weather effects, fog and the charm painter. Headless it
	/// keeps their state and draws nothing.
	/// </summary>
	public class MapRender : MonoBehaviour
	{
		private static MapRender s_Instance;

		/// <summary>
		/// Created on first use when the scene holds none. AddComponent runs Awake at once, which
		/// sets s_Instance and fills in every missing part.
		/// </summary>
		public static MapRender Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new GameObject("MapRender").AddComponent<MapRender>();
				}
				return s_Instance;
			}
		}

		public TilemapGroup Tilemaps;
		public LineView LineView;
		public WeatherMakerScript WeatherMaker;
		public Light SunLight;
		public Light ShadowLight;
		public PaintPanel PaintPanel;
		public Renderer PainRender;
		public Behaviour MousePainter;
		public LingShowHelper LingShow;
		public TerrainBurshHelper TerrainBursh;
		public MapFog Fog = new MapFog();
		public Color MorningColor = new Color(1f, 0.8f, 0.6f);
		public Color NoonColor = Color.white;
		public Color NoonColorBak = Color.white;
		public Color NoonTargetColor = Color.white;
		public Color NightColor = new Color(0.2f, 0.25f, 0.45f);

		private Dictionary<g_emTileMapType, Tilemap> m_mapTilemaps = new Dictionary<g_emTileMapType, Tilemap>();

		private void Awake()
		{
			// A later MapRender takes over the instance. OnDestroy clears it only while it still
			// points at this one.
			s_Instance = this;
			if (Tilemaps == null)
			{
				Tilemaps = new GameObject("Tilemaps").AddComponent<TilemapGroup>();
				Tilemaps.transform.SetParent(transform);
			}
			if (LineView == null)
			{
				LineView = new GameObject("LineView").AddComponent<LineView>();
				// The temporary line is a child of the line view and starts inactive with its own
				// LineRenderer.
				LineView.TempLine = new GameObject("TempLine");
				LineView.TempLine.AddComponent<LineRenderer>();
				LineView.TempLine.transform.SetParent(LineView.transform);
				LineView.TempLine.SetActive(false);
			}
			if (WeatherMaker == null)
			{
				WeatherMaker = new GameObject("WeatherMaker").AddComponent<WeatherMakerScript>();
			}
			if (SunLight == null)
			{
				SunLight = new GameObject("SunLight").AddComponent<Light>();
			}
			// The light helper is added even to a sun light assigned in the scene.
			if (SunLight.GetComponent<LightHepler>() == null)
			{
				SunLight.gameObject.AddComponent<LightHepler>();
			}
			if (ShadowLight == null)
			{
				ShadowLight = new GameObject("ShadowLight").AddComponent<Light>();
			}
			if (PaintPanel == null)
			{
				PaintPanel = new GameObject("PaintPanel").AddComponent<PaintPanel>();
				// The paint panel starts hidden.
				PaintPanel.gameObject.SetActive(false);
			}
			if (PainRender == null)
			{
				// This must follow the PaintPanel check, because the renderer goes on the panel's
				// object.
				PainRender = PaintPanel.gameObject.AddComponent<MeshRenderer>();
				PainRender.sharedMaterial = new Material(Shader.Find("Standard"));
			}
			if (MousePainter == null)
			{
				// Without its own painter, the panel itself serves as the mouse painter.
				MousePainter = PaintPanel;
			}
			if (LingShow == null)
			{
				LingShow = new GameObject("LingShow").AddComponent<LingShowHelper>();
				LingShow.gameObject.AddComponent<Tilemap>();
			}
			if (TerrainBursh == null)
			{
				TerrainBursh = new GameObject("Terrain").AddComponent<TerrainBurshHelper>();
				TerrainBursh.gameObject.AddComponent<Tilemap>();
			}
		}

		private void OnDestroy()
		{
			if (s_Instance == this)
			{
				s_Instance = null;
			}
		}

		public Tilemap GetTilemap(g_emTileMapType type)
		{
			Tilemap map;
			// One tilemap per type is created on first request, parented under Tilemaps and added
			// to its group. Tilemaps must therefore exist, which Awake ensures.
			if (!m_mapTilemaps.TryGetValue(type, out map))
			{
				map = new GameObject(type.ToString()).AddComponent<Tilemap>();
				map.transform.SetParent(Tilemaps.transform);
				Tilemaps.Tilemaps.Add(map);
				m_mapTilemaps[type] = map;
			}
			return map;
		}

		public void CleanTileData(g_emTileMapType type)
		{
			GetTilemap(type).ClearMap();
		}

		/// <summary>
		/// Sets tile tid on every grid of the rectangle key1..key2 (key1 alone when key2 is 0).
		/// </summary>
		public void SetTileData(g_emTileMapType type, int key1, int key2, int tid, g_emThingDir dir, Color? color = null)
		{
			Tilemap map = GetTilemap(type);
			foreach (int k in Rect(key1, key2))
			{
				int x, y;
				GridMgr.Inst.Key2P(k, out x, out y);
				map.SetTileData(x, y, tid, 0);
				// With no color given, each grid keeps the color it already had.
				if (color != null)
				{
					map.SetTileColor(x, y, color.Value);
				}
			}
		}

		public void SetTileColor(g_emTileMapType type, int key1, int key2, Color color)
		{
			Tilemap map = GetTilemap(type);
			foreach (int k in Rect(key1, key2))
			{
				int x, y;
				GridMgr.Inst.Key2P(k, out x, out y);
				map.SetTileColor(x, y, color);
			}
		}

		private List<int> Rect(int key1, int key2)
		{
			// A key2 of 0 means a single grid, so grid key 0 cannot serve as the second corner.
			// Otherwise key1 and key2 are opposite corners of a rectangle.
			if (key2 == 0)
			{
				return new List<int> { key1 };
			}
			int[] a = GridMgr.Inst.Key2P(key1);
			int[] b = GridMgr.Inst.Key2P(key2);
			return GridMgr.Inst.GetRectGrid(a[0], a[1], b[0], b[1]);
		}

		/// <summary>
		/// A lightning bolt from one point to another; only its light flash is kept.
		/// </summary>
		public void Strike(Vector3 from, Vector3 to, float width = 1f, float time = 0.5f)
		{
			LastStrike = to;
		}

		public Vector3 LastStrike;
	}
}
