using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Things that spread over grids, such as fire: each burning grid burns down and may catch the grids
	/// around it where something stands.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class MapSpread
	{
		[JsonProperty]
		public Dictionary<int, float> Fire = new Dictionary<int, float>();

		private Map map;
		private float m_fTime;

		public void Bind(Map m)
		{
			map = m;
		}

		/// <summary>
		/// Sets fire on key: power 0 puts it out; force lights it even on bare or wet ground.
		/// </summary>
		public void AddFireAtKey(int key, int power, bool force = false)
		{
			if (power <= 0)
			{
				PutOut(key);
				return;
			}
			if (!force && (map.Terrain.GetTerrain(key).IsWater || map.Things.GetThingsAtGrid(key).Count == 0))
			{
				return;
			}
			Fire[key] = Mathf.Max(power * 100f, GetSpreadPower(key, g_emSpreadKind.Fire));
			CommandMgr.Instance.AddSingleCMD("OutFire", key);
		}

		/// <summary>
		/// A fire gone takes its order to put it out with it.
		/// </summary>
		private void PutOut(int key)
		{
			if (Fire.Remove(key))
			{
				CommandMgr.Instance.AddSingleCMD("OutFire", key).FinishCommand();
			}
		}

		public float GetSpreadPower(int key, g_emSpreadKind kind)
		{
			float v;
			Fire.TryGetValue(key, out v);
			return v;
		}

		public int GetSpreadCount(g_emSpreadKind kind)
		{
			return Fire.Count;
		}

		public void Step(float dt)
		{
			m_fTime += dt;
			if (m_fTime < 1f || Fire.Count == 0)
			{
				return;
			}
			float t = m_fTime;
			m_fTime = 0;
			List<int> keys = new List<int>(Fire.Keys);
			bool rain = MapRender.Instance.WeatherMaker.Precipitation == DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Rain;
			foreach (int k in keys)
			{
				float v = Fire[k] - t * (rain ? 20f : 5f);
				if (v <= 0)
				{
					PutOut(k);
					continue;
				}
				Fire[k] = v;
				if (World.RandomRate(0.05f * t))
				{
					List<int> n = GridMgr.Inst.GetNeighbor(k);
					int nk = n[World.RandomRange(0, n.Count)];
					if (!Fire.ContainsKey(nk))
					{
						AddFireAtKey(nk, 1);
					}
				}
			}
		}
	}
}
