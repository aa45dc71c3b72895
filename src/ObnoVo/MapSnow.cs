using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Snow depth of each grid (0 to 255): it falls outdoors while it snows and melts above freezing.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class MapSnow
	{
		[JsonProperty]
		public byte[] Snow;

		private Map map;
		private float m_fTime;
		private float m_fAdd;

		public void Bind(Map m)
		{
			map = m;
			// A saved array whose length differs from the current grid count is dropped, and every
			// grid starts at 0.
			if (Snow == null || Snow.Length != GridMgr.Inst.GridCount)
			{
				Snow = new byte[GridMgr.Inst.GridCount];
			}
		}

		public byte GetSnow(int key)
		{
			if (key < 0 || key >= Snow.Length)
			{
				return 0;
			}
			return Snow[key];
		}

		public void Step(float dt)
		{
			m_fTime += dt;
			// Work runs once at least a second has gathered, and t covers the whole span.
			if (m_fTime < 1f)
			{
				return;
			}
			float t = m_fTime;
			m_fTime = 0;
			bool snowing = MapRender.Instance.WeatherMaker.Precipitation == DigitalRuby.WeatherMaker.WeatherMakerPrecipitationType.Snow;
			float temp = map.GetGlobleTemperature();
			// The change per grid is carried as a fraction. Snowing at 1 degree or colder, with
			// intensity 0.5 over 2 s, adds 1. At 4 degrees, 1 s melts 0.5 × 4 = 2.
			m_fAdd += snowing && temp <= 1 ? t * MapRender.Instance.WeatherMaker.PrecipitationIntensity : (temp > 1 ? -t * 0.5f * temp : 0);
			int add = (int)m_fAdd;
			if (add == 0)
			{
				return;
			}
			m_fAdd -= add;
			bool any = false;
			for (int i = 0; i < Snow.Length; i++)
			{
				// Rooms get no new snow but still melt.
				if (add > 0 && AreaMgr.Instance.CheckArea(i, "Room") != null)
				{
					continue;
				}
				Snow[i] = (byte)Mathf.Clamp(Snow[i] + add, 0, 255);
				any |= Snow[i] > 0;
			}
			// With no snow left anywhere, the leftover fraction is dropped.
			if (!any)
			{
				m_fAdd = 0;
			}
		}
	}
}
