using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Values laid on grids by kind (move locks, spirit gain...), added and taken back by their makers.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class MapEffect
	{
		[JsonProperty]
		public Dictionary<g_emMapEffectKind, Dictionary<int, float>> Effects = new Dictionary<g_emMapEffectKind, Dictionary<int, float>>();

		public void Bind(Map m)
		{
		}

		/// <summary>
		/// Adds value on key and every grid within radius; remove takes it back.
		/// </summary>
		public void AddEffect(int key, g_emMapEffectKind kind, float value, float radius = 0f, bool remove = true)
		{
			Dictionary<int, float> grids;
			if (!Effects.TryGetValue(kind, out grids))
			{
				grids = new Dictionary<int, float>();
				Effects[kind] = grids;
			}
			foreach (int k in GridMgr.Inst.GetAroundGrid(key, (int)radius))
			{
				float v;
				grids.TryGetValue(k, out v);
				v += remove ? -value : value;
				if (v <= 0.0001f && v >= -0.0001f)
				{
					grids.Remove(k);
				}
				else
				{
					grids[k] = v;
				}
			}
		}

		public float GetEffect(int key, g_emMapEffectKind kind, float def = 0f, bool clamp = false)
		{
			Dictionary<int, float> grids;
			float v;
			if (Effects.TryGetValue(kind, out grids) && grids.TryGetValue(key, out v))
			{
				return clamp && v < 0 ? 0 : v;
			}
			return def;
		}
	}
}
